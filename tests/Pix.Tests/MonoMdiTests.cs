/*
 * Exercises the menus PIX shows under Mono, where the active view's MergedMenu replaces the main
 * menu, and three ways of closing the System Monitor view. Shown walks a menu path as a user
 * would, raising each Popup on the way, so the items it returns have been updated by PIX's popup
 * handlers before they are read or clicked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Pix;
using XDevkit;
using Xunit;

// Closing views and the menus a user sees under Mono with the System Monitor view active (its own menu merged into a clone of PIX's).
public partial class PixTests
{
    // The item a user clicks: opens each menu on the way (its Popup), in the menu Mono shows for the active view.
    static MenuItem Shown(MainWindow main, params string[] path)
    {
        // With no MDI child active, the main window's own menu is used.
        Menu menu = main.ActiveMdiChild?.MergedMenu ?? main.Menu;
        foreach (string text in path) {
            // Matches the first item whose text equals the path step once "&" is removed.
            menu = menu.MenuItems.Cast<MenuItem>().First(m => m.Text.Replace("&", "") == text);
            // OnPopup runs PIX's Popup handlers, which set the items' visibility, checks and
            // window list before the next step looks them up.
            typeof(MenuItem).GetMethod("OnPopup", Any).Invoke(menu, new object[] { System.EventArgs.Empty });
        }
        return (MenuItem)menu;
    }

    [Fact]
    public void ClosingAView_ByTheSysMonToggleFileCloseOrItsCloseButton_ClosesItAndPixGoesOn()
    {
        new XboxManagerClass().DefaultConsole = Kit("devkit");
        var left = new List<string>();
        int step = 0;
        // Each tick either opens the System Monitor view or closes it in the way chosen by step:
        // the toolbar toggle, File > Close, then the form's Close.
        Run(new string[0], main => {
            if (main.ActiveMdiChild == null)
                Shown(main, "View", "System Monitor").PerformClick();
            else if (step == 0) {
                ToolBar bar = main.Controls.OfType<ToolBar>().Single();
                typeof(ToolBar).GetMethod("OnButtonClick", Any).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(Field<ToolBarButton>(main, "_SysMonButton")) });
            }
            else if (step == 1)
                Shown(main, "File", "Close").PerformClick();
            else
                main.ActiveMdiChild.Close();
            // A record is made only when no view is left active, so the tick that opens the view
            // adds nothing and step advances once per close.
            if (main.ActiveMdiChild == null)
                left.Add(step++ + ": " + main.MdiChildren.Length + " " + (main.SystemMonitorDoc == null));
            return step == 3;
        });
        Assert.Equal(new[] { "0: 0 True", "1: 0 True", "2: 0 True" }, left);
        Assert.Empty(shown);
    }

    [Fact]
    public void WithSysMonActive_ItsMergedMenuRunsTheMainWindowsCommandsShortcutsAndWindowList()
    {
        new XboxManagerClass().DefaultConsole = Kit("devkit");
        string capture = SysMonCapture();
        Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Recent File List").SetValue("File1", capture);
        var seen = new List<string>();
        Run(new string[0], main => {
            Shown(main, "View", "Options...").PerformClick();
            Shown(main, "Help", "About PIX...").PerformClick();
            // Ctrl+O goes through the form's key handling, which opens the Open dialog that Run
            // records as "Open".
            typeof(Form).GetMethod("ProcessCmdKey", Any).Invoke(main, new object[] { new Message(), Keys.Control | Keys.O });
            seen.Add(string.Join("|", Shown(main, "File").MenuItems.Cast<MenuItem>().Where(m => m.Visible).Select(m => m.Text.Replace("&", ""))));
            // Recent file 1 opens the SysMon capture as a second view named "sysmon", the checked
            // entry in the Window list.
            Shown(main, "File", "1 " + capture).PerformClick();
            seen.Add(string.Join("|", Shown(main, "Window").MenuItems.Cast<MenuItem>().Where(m => m.Visible && m.Enabled).Select(m => m.Text.Replace("&", "") + (m.Checked ? "*" : ""))));
            Shown(main, "Window", "Tile Horizontally").PerformClick();
            int width = main.Controls.OfType<MdiClient>().Single().ClientSize.Width;
            seen.Add(string.Join("|", main.MdiChildren.Select(c => c.Width == width)));
            Shown(main, "Window", "0 System Monitor").PerformClick();
            seen.Add(main.ActiveMdiChild.Text);
            // Exit closes the main window, so the step returns false and the run still ends.
            Shown(main, "File", "Exit").PerformClick();
            return false;
        });
        Assert.Equal(new[] { "Record Timing Capture|Record GPU Capture|Record CPU Trace|-|Open...|Open Crash Dump...|Close|Close All|Save|Save As...|-|1 "
            + capture + "|-|Exit", "Tile Horizontally|Tile Vertically|Cascade|-|0 System Monitor|1 sysmon *", "True|True", "System Monitor" }, seen);
        Assert.Equal(new[] { "Options", "About PIX", "Open" }, shown);
    }

    [Fact]
    public void AfterCloseAll_FileCloseSaveAndSaveAsAreHidden()
    {
        new XboxManagerClass().DefaultConsole = Kit("devkit");
        string[] file = null;
        Run(new string[0], main => {
            Shown(main, "File", "Close All").PerformClick();
            file = Shown(main, "File").MenuItems.Cast<MenuItem>().Where(m => m.Visible).Select(m => m.Text.Replace("&", "")).ToArray();
            return true;
        });
        // After Close All, Close, Save and Save As are hidden while Close All stays.
        Assert.Equal(new[] { "Record Timing Capture", "Record GPU Capture", "Record CPU Trace", "-", "Open...", "Open Crash Dump...", "Close All", "-", "Exit" }, file);
    }

    [Fact]
    public void MainWindow_SavesTheSizeItWasRestoredTo()     // Mono's Load scaling made it grow at every start
    {
        // The stored size is set before start; the run must write back exactly 900 by 600.
        RegistryKey position = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Position");
        position.SetValue("Maximized", 0);
        position.SetValue("Width", 900);
        position.SetValue("Height", 600);
        Run(new string[0], main => true);
        position = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\XenonSDK\PIX\Position");
        Assert.Equal("900 600", position.GetValue("Width") + " " + position.GetValue("Height"));
    }
}
