/*
 * Declares the user32, gdi32, kernel32 and HTML Help functions this program calls through
 * P/Invoke, with the constants and sequential-layout structures that go with combo box messages
 * and list view notifications. It also has three static helpers: one registers a file type for the
 * current user, one reads a form's normal bounds, and one formats a time_t. Nothing here keeps
 * state; every member is static or a plain struct.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace talrolor
{
    public class Win32APIs
    {
        #region Win32APIs

        /// <summary>
        /// GetSysColor returns a COLORREF packed in an int, with red in the low byte.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetSysColor(int index);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool InvalidateRect(IntPtr hWnd, IntPtr rect, bool erase);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hDC, int index);

        /// <summary>
        /// With FORMAT_MESSAGE_FROM_SYSTEM, messageId is a system error code, source goes unused,
        /// and buffer receives at most size characters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int FormatMessage(int flags, IntPtr source, int messageId, int languageId, StringBuilder buffer, int size, IntPtr arguments);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint LoadLibrary(String fileName);

        [DllImport("hhctrl.ocx", CharSet = CharSet.Auto)]
        public static extern IntPtr HtmlHelp(IntPtr hWndCaller, String file, int command, int data);

        #endregion Win32APIs

        #region Constants and structures

        /// <summary>
        /// Combo box messages that read and store the per-item value, sent through SendMessage with
        /// the item index as wParam.
        /// </summary>
        public const int CB_GETITEMDATA = 0x0150;
        public const int CB_SETITEMDATA = 0x0151;

        public struct WinCOConstants
        {
            public const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        }

        /// <summary>
        /// Sequential layout makes the field order and sizes match the native structure, so
        /// reordering or resizing a field moves every field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LVITEM
        {
            public uint mask;
            public int iItem;
            public int iSubItem;
            public uint state;
            public uint stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public IntPtr lParam;
            public int iIndent;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }

        /// <summary>
        /// NMLISTVIEW begins with an NMHDR, so a notification's lParam can be read as NMHDR first
        /// and its code checked before the larger structure is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NMLISTVIEW
        {
            public NMHDR hdr;
            public int iItem;
            public int iSubItem;
            public uint uNewState;
            public uint uOldState;
            public uint uChanged;
            public Point ptAction;
            public IntPtr lParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LVDISPINFO
        {
            public NMHDR hdr;
            public LVITEM item;
        }

        #endregion Constants and structures

        #region Helpers

        // Makes this program the one that opens ".extension" files, for the current user.
        public static void RegisterShellFileType(String extension, String description)
        {
            // For example, extension "cap" maps Software\Classes\.cap to "capfile", and
            // capfile\shell\open\command runs this executable; pass the extension without its dot,
            // because the dot is added here.
            String fileType = extension + "file";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\." + extension))
            {
                key.SetValue(null, fileType);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + fileType))
            {
                key.SetValue(null, description);
                using (RegistryKey command = key.CreateSubKey(@"shell\open\command"))
                {
                    // Both the executable path and %1 are quoted so that paths containing spaces
                    // each reach the program as one argument.
                    command.SetValue(null, "\"" + Application.ExecutablePath + "\" \"%1\"");
                }
            }
        }

        // The form's position and size in the normal state, also while it is minimized or maximized.
        public static void GetNormalFormSize(Form form, ref int left, ref int top, ref int width, ref int height)
        {
            // RestoreBounds holds the normal-state rectangle while the form is minimized or
            // maximized, and DesktopBounds is current otherwise.
            Rectangle bounds = (form.WindowState == FormWindowState.Normal) ? form.DesktopBounds : form.RestoreBounds;
            left = bounds.Left;
            top = bounds.Top;
            width = bounds.Width;
            height = bounds.Height;
        }

        // A C time_t (seconds since 1970-01-01 UTC) as local time.
        public static String FromTimeT(uint timeT)
        {
            // The result is formatted with the current culture's default date and time pattern.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeT).ToLocalTime().ToString();
        }

        #endregion Helpers
    }
}
