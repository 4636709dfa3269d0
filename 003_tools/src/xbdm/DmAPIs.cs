/*
 * Wraps the native xbdm.dll debug-manager exports through P/Invoke and adds managed helpers around
 * them. The helpers manage buffers for these calls, copy data in and out of unmanaged memory, and
 * turn HRESULTs into text through either xbdm or the Win32 system message table. It also holds the
 * profiling flag and counter constants, maps counter ids to localized names taken from GlobalData
 * resources, and sends text commands over connection 0.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace talrolor
{
    public class DmAPIs
    {
        #region DMAPIs

        [DllImport("xbdm.dll")]
        public static extern int DmIsFastCAPEnabled();

        [DllImport("xbdm.dll", CharSet = CharSet.Ansi)]
        public static extern int DmTranslateErrorA(int hr, StringBuilder buffer, int size);

        [DllImport("xbdm.dll", CharSet=CharSet.Ansi)]
        public static extern int DmStartProfiling(String logFile, uint bufferSize);

        [DllImport("xbdm.dll", CharSet=CharSet.Ansi)]
        public static extern int DmDeleteFile(String logFile, bool isDirectory);

        [DllImport("xbdm.dll", CharSet=CharSet.Ansi)]
        public static extern int DmReceiveFileA(String localName, String remoteName);

        [DllImport("xbdm.dll", CharSet=CharSet.Ansi)]
        public static extern int DmGetXboxName(StringBuilder localName, ref int bufferSize);

        [DllImport("xbdm.dll")]
        public static extern int DmSetProfilingOptions(uint flags);

        [DllImport("xbdm.dll", CharSet = CharSet.Ansi)]
        public static extern int DmSetXboxName(String xboxName);
        [DllImport("xbdm.dll", CharSet = CharSet.Ansi)]
        public static extern int DmSetXboxNameNoRegister(String xboxName);

        [DllImport("xbdm.dll", CharSet = CharSet.Ansi)]
        public static extern int DmLoadSymbolsForModuleEx(String moduleName, uint baseAddress, uint size, uint timeStamp, [In] ref Guid pdbGuid, String symPath);
        [DllImport("xbdm.dll")]
        public static extern int DmUnloadSymbolsForModule(uint baseAddress);
        [DllImport("xbdm.dll")]
        public static extern int DmGetSymbolFromAddress(uint address, StringBuilder symbolName, uint bufferSize, out uint displacement);
        [DllImport("xbdm.dll")]
        public static extern int DmGetSourceLineFromAddress(uint address, StringBuilder fileName, uint bufferSize, out uint lineNumber);
        [DllImport("xbdm.dll")]
        public static extern int DmSetSymbolSearchPath(String path);

        /// <summary>
        /// EntryPoint "#1" and "#2" import these two functions by export ordinal, not by name.
        /// </summary>
        [DllImport("xbdm.dll", EntryPoint = "#1")]
        public static extern int DmBinaryCompress(IntPtr bufferIn, int sizeIn, IntPtr bufferOut, int sizeOut);
        [DllImport("xbdm.dll", EntryPoint = "#2")]
        public static extern int DmBinaryDecompress(IntPtr bufferIn, int sizeIn, IntPtr bufferOut, int sizeOut);

        [DllImport("xbdm.dll", CharSet = CharSet.Ansi)]
        public static extern int DmSendCommand(int connection, String command, StringBuilder response, ref int sizeInOut);

        #region XBE Info
        /// <summary>
        /// Sequential layout with launchPath as an inline 261-character ANSI buffer, so the native
        /// call fills the string in place.
        /// </summary>
        public struct DM_XBE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public String launchPath;
            public uint timeStamp;
            public uint checkSum;
            public uint stackSize;
        }

        [DllImport("xbdm.dll", CharSet = CharSet.Ansi)]
        public static extern int DmGetXbeInfoEx(String xbeName, ref DM_XBE xbeInfo, uint flags);
        #endregion XBE Info

        [DllImport("xbdm.dll")]
        public static extern int DmStopProfiling();

        #region get system time
        /// <summary>
        /// Eight 16-bit fields in the same order as the Win32 SYSTEMTIME structure, filled by
        /// reference.
        /// </summary>
        public struct SYSTEMTIME
        {
            public UInt16 wYear;
            public UInt16 wMonth;
            public UInt16 wDayOfWeek;
            public UInt16 wDay;
            public UInt16 wHour;
            public UInt16 wMinute;
            public UInt16 wSecond;
            public UInt16 wMilliseconds;
        }

        [DllImport("xbdm.dll")]
        public static extern int DmGetSystemTime(ref SYSTEMTIME time);
        #endregion get system time

        #endregion DMAPIs

        #region Constants

        public struct XProfConstants
        {
            public const uint XPROF_FLAG_CAPTURE_L2_MISSES = 0x00000001;
            public const uint XPROF_FLAG_BUFFER_FULL = 0x80000000;
            public const uint XPROF_FLAG_INTERNAL_MASK = 0x80000000;
            public const uint XPROF_FLAG_HW_THREAD1 = 0x00000002;
            public const uint XPROF_FLAG_HW_THREAD2 = 0x00000004;
            public const uint XPROF_FLAG_HW_THREAD3 = 0x00000008;
            public const uint XPROF_FLAG_HW_THREAD4 = 0x00000010;
            public const uint XPROF_FLAG_HW_THREAD5 = 0x00000020;
            /// <summary>
            /// DEFAULTS is the OR of CAPTURE_L2_MISSES (0x1), HW_THREAD2 (0x4) and HW_THREAD4
            /// (0x10): 0x1 + 0x4 + 0x10 = 0x15.
            /// </summary>
            public const uint XPROF_FLAG_DEFAULTS = 0x00000015;

            public const uint XPROF_PMC_L2 = 0;
            public const uint XPROF_PMC_DL1 = 1;
            public const uint XPROF_PMC_IL1 = 2;
            public const uint XPROF_PMC_LHS = 3;
            public const uint XPROF_PMC_DERAT = 4;
            public const uint XPROF_PMC_IERAT = 5;
            public const uint XPROF_PMC_BRANCH = 6;
            public const uint XPROF_PMC_UCODE = 7;
            public const uint XPROF_PMC_INSTR = 8;
            public const uint XPROF_PMC_MISALIGNED = 9;
            public const uint XPROF_PMC_STQ_FULL = 10;
            public const uint XPROF_PMC_DIVSQRT = 11;
            public const uint XPROF_PMC_DENORM = 12;
            public const uint XPROF_PMC_FPU_NAN = 13;
            public const uint XPROF_PMC_VMX_ABNORMAL = 14;
            public const uint XPROF_PMC_FLUSH = 15;
            public const uint XPROF_PMC_BRANCH_FLUSH = 16;
            public const uint XPROF_PMC_LAST = 17;

            /// <summary>
            /// The BIU ids start where the PMC ids stop (17), so PMC and BIU ids form one run from
            /// 0 to 19.
            /// </summary>
            public const uint XPROF_BIU_FIRST = 17;
            public const uint XPROF_BIU_PARTIAL_READ_REQUESTS = 17;
            public const uint XPROF_BIU_PARTIAL_WRITE_REQUESTS = 18;
            public const uint XPROF_BIU_MC_RESPONSES_TO_PARTIAL_ACCESS = 19;
            public const uint XPROF_BIU_LAST = 20;

            public const uint XPROF_PMC_SHIFT = 6;
            /// <summary>
            /// The mask is 0x1F shifted left by XPROF_PMC_SHIFT (6), a five-bit field that can hold
            /// any id from 0 to 31.
            /// </summary>
            public const uint XPROF_PMC_MASK = 0x7C0;
        }

        public static String GetCounterName(int counterId)
        {
            // Any id below XPROF_BIU_LAST (20) becomes a resource key, so 3 looks up strIdPmc3; 20
            // and above return null.
            if (counterId < DmAPIs.XProfConstants.XPROF_BIU_LAST)
            {
                return GlobalData.GetString("strIdPmc" + counterId.ToString());
            }
            else
            {
                return null;
            }
        }

        public static String GetCounterDescription(int counterId)
        {
            if (counterId < DmAPIs.XProfConstants.XPROF_BIU_LAST)
            {
                return GlobalData.GetString("strIdPmcDesc" + counterId.ToString());
            }
            else
            {
                return null;
            }
        }

        public struct DmConstants
        {
            /// <summary>
            /// 730 is 0x2DA, which matches the high half of the error codes below (0x82DA....) once
            /// the facility bits are masked out.
            /// </summary>
            public const int FACILITY_XBDM = 730; // must shift by 16 bits

            // Errors
            public const int XBDM_UNDEFINED = unchecked((int)0x82DA0000);
            public const int XBDM_INVALIDCMD = unchecked((int)0x82DA0007);
            public const int XBDM_INVALIDCAPCFG = unchecked((int)0x82DA0022);
            public const int XBDM_CAPNOTENABLED = unchecked((int)0x82DA0023);
            public const int XBDM_PROFILENOTSTARTED = unchecked((int)0x82DA0018);
            public const int XBDM_CONNECTIONLOST = unchecked((int)0x82DA0101);
            public const int XBDM_ENDOFLIST = unchecked((int)0x82DA0104);
        }

        public static String GetXboxName()
        {
            StringBuilder xbName = new StringBuilder(256);
            int size = xbName.Capacity;
            // The HRESULT is ignored and whatever the buffer holds is returned; TranslateError
            // treats an empty result as an unknown console name.
            DmGetXboxName(xbName, ref size);
            return xbName.ToString();
        }

        public static int SetXboxName(String xboxName, bool makeDefault)
        {
            // makeDefault picks between the two native setters: DmSetXboxName when true,
            // DmSetXboxNameNoRegister when false.
            if (makeDefault)
                return DmSetXboxName(xboxName);
            else
                return DmSetXboxNameNoRegister(xboxName);
        }

        public static String TranslateError(int hr)
        {
            StringBuilder desc = new StringBuilder(512);
            // An invalid-command error gives a localized mismatch message with the console name
            // put into its format string, and skips both translators.
            if (hr == DmConstants.XBDM_INVALIDCMD)
            {
                String xboxName = DmAPIs.GetXboxName();
                if (xboxName == String.Empty)
                    xboxName = GlobalData.GetString("strIdUnknown");
                return String.Format(GlobalData.GetString("strIdMismatchDevkitVersion"), xboxName);
            }
            else if (((hr >> 16) & 0x1FFF) == DmConstants.FACILITY_XBDM)
            {
                DmTranslateErrorA(hr, desc, desc.Capacity);
            }
            else
            {
                // Other codes are looked up in the Windows system message table; if neither
                // translator writes into the buffer, an empty string is returned.
                Win32APIs.FormatMessage(Win32APIs.WinCOConstants.FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, hr, 0, desc, desc.Capacity, IntPtr.Zero);
            }
                
            return desc.ToString();
        }

        /// <summary>
        /// Copies srcSize bytes into unmanaged memory, runs the native routine, then copies back as
        /// many bytes as it returns; dest must hold at least that count and src at least srcSize.
        /// </summary>
        public static int BinaryCompress(byte[] src, int srcSize, byte[] dest, int destSize)
        {
            int size = 0;
            IntPtr bufferSrc = Marshal.AllocHGlobal(srcSize);
            if (bufferSrc == IntPtr.Zero)
                throw new OutOfMemoryException();
            IntPtr bufferDest = Marshal.AllocHGlobal(destSize);
            if (bufferDest == IntPtr.Zero)
                throw new OutOfMemoryException();
            try
            {
                Marshal.Copy(src, 0, bufferSrc, srcSize);
                size = DmBinaryCompress(bufferSrc, srcSize, bufferDest, destSize);
                Marshal.Copy(bufferDest, dest, 0, size);
            }
            finally
            {
                // Both unmanaged buffers are freed in finally, so they are released even when a
                // copy throws.
                Marshal.FreeHGlobal(bufferSrc);
                Marshal.FreeHGlobal(bufferDest);
            }
            
            return size;
        }

        /// <summary>
        /// Same buffer handling as BinaryCompress, with the decompress export in place of compress.
        /// </summary>
        public static int BinaryDecompress(byte[] src, int srcSize, byte[] dest, int destSize)
        {
            int size = 0;
            IntPtr bufferSrc = Marshal.AllocHGlobal(srcSize);
            if (bufferSrc == IntPtr.Zero)
                throw new OutOfMemoryException();
            IntPtr bufferDest = Marshal.AllocHGlobal(destSize);
            if (bufferDest == IntPtr.Zero)
                throw new OutOfMemoryException();
            try
            {
                Marshal.Copy(src, 0, bufferSrc, srcSize);
                size = DmBinaryDecompress(bufferSrc, srcSize, bufferDest, destSize);
                Marshal.Copy(bufferDest, dest, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(bufferSrc);
                Marshal.FreeHGlobal(bufferDest);
            }
            
            return size;
        }

        public static String SendTextCommand(String command)
        {
            StringBuilder response = new StringBuilder(256);
            int size = response.Capacity;
            int hr = DmSendCommand(0, command, response, ref size);
            if (hr >= 0)
            {
                // trim the return value
                return response.ToString().Substring(4).Trim();
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns the HRESULT as it is and the full reply, leading characters included, so callers
        /// can check both.
        /// </summary>
        public static int SendTextCommand(String command, out String response)
        {
            StringBuilder reply = new StringBuilder(256);
            int size = reply.Capacity;
            int hr = DmSendCommand(0, command, reply, ref size);
            response = reply.ToString();
            return hr;
        }

        public static String GetRunningTitleName()
        {
            DM_XBE xbeInfo = new DM_XBE();
            // A null name with flags 0 fills xbeInfo from the native call, and the HRESULT is
            // ignored.
            DmGetXbeInfoEx(null, ref xbeInfo, 0);
            return xbeInfo.launchPath;
        }

        public static bool IsFastCAPEnabled()
        {
            return (DmIsFastCAPEnabled() >= 0);
        }

        public static bool IsCallCAPEnabled()
        {
            int hr;
            String response;
            // Only the HRESULT decides the answer; the reply text is never looked at.
            hr = SendTextCommand("capctrl callcapenabled", out response);
            return (hr >= 0);
        }

        public static int StartProfiling(String logFile, uint bufferSize)
        {
            SYSTEMTIME st = new SYSTEMTIME();
            DmGetSystemTime(ref st);

            // The native HRESULT comes back unchanged, so a caller can compare it with values such
            // as DmConstants.XBDM_CAPNOTENABLED.
            return DmStartProfiling(logFile, bufferSize);
        }
        #endregion
    }
}
