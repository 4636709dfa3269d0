using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Pix;
using XDevkit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// PIX as a user runs it: Pix.exe's Main, its menus, on the stand-in console (a folder) and a fresh PIX registry key.
// A timer inside every message loop records each modal form (message box or dialog) and answers it, so none stays open.
public class PixTests : IDisposable
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pix-" + Guid.NewGuid().ToString("N"))).FullName;
    readonly List<string> shown = new List<string>();

    public PixTests()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\XenonSDK\PIX", false);
        Environment.SetEnvironmentVariable("XBOX_STANDIN_DIR", Path.Combine(dir, "consoles"));
        Environment.SetEnvironmentVariable("_NTROOT", null);
        foreach (string name in new[] { "_CmdLineConsoleName", "_CmdLinePixieName" })
            typeof(MainWindow).GetField(name, Any).SetValue(null, string.Empty);
    }

    public void Dispose() => Directory.Delete(dir, true);

    // Runs Main(args); once the main window is up, `step` runs every 200 ms until it returns true, then the window closes.
    MainWindow Run(string[] args, Func<MainWindow, bool> step, Action<Form> answer = null)
    {
        MainWindow main = null;
        bool busy = false;
        int ticks = 0;
        var seen = new HashSet<Form>();
        var timer = new Timer { Interval = 200 };
        timer.Tick += (s, e) => {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && seen.Add(f)).ToArray()) {
                shown.Add((string)f.GetType().GetField("msgbox_text", Any)?.GetValue(f) ?? f.Text);
                (answer ?? (d => d.Close()))(f);
            }
            main = Application.OpenForms.OfType<MainWindow>().FirstOrDefault() ?? main;
            if (busy || main == null || !main.Visible || main.IsDisposed) return;
            busy = true;
            if (step(main) || ++ticks > 100) { timer.Stop(); main.Close(); }
            busy = false;
        };
        timer.Start();
        MainWindow.Main(args);
        timer.Dispose();
        return main;
    }

    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);
    static void Click(MainWindow main, string menuItem) => Field<MenuItem>(main, menuItem).PerformClick();
    static string Status(MainWindow main) => main.Controls.OfType<StatusBar>().Single().Panels[0].Text;

    string Console(string name)
    {
        Directory.CreateDirectory(Path.Combine(dir, "consoles", name));
        return name;
    }

    string SysMonCapture()   // a saved SysMon capture: preamble, three frame counters of 60, an unread last word
    {
        string file = Path.Combine(dir, "sysmon.pix2");
        var words = new List<uint> { 50 | 1 << 24 };
        for (int i = 0; i < 3; i++)
            words.AddRange(new[] { Swap(2u << 24 | 0x00200000 | 0x00020002), Swap(BitConverter.ToUInt32(BitConverter.GetBytes(60f), 0)) });
        words.Add(0);
        File.WriteAllBytes(file, words.SelectMany(BitConverter.GetBytes).ToArray());
        return file;
    }

    static uint Swap(uint w) => OpcodeInfo.EndianSwap(w);

    [Fact]
    public void Start_ShowsTheMainWindowAndTheSysMonViewPollsTheStandInConsole()
    {
        string[] menus = null;
        int buttons = 0;
        string withoutConsole = null;
        SysMonDoc sysMon = null;
        Run(new string[0], main => {
            menus = main.Menu.MenuItems.Cast<MenuItem>().Where(m => m.Visible).Select(m => m.Text.Replace("&", "")).ToArray();
            buttons = main.Controls.OfType<ToolBar>().Single().Buttons.Count;
            sysMon = main.SystemMonitorDoc;
            if (withoutConsole == null && Status(main).StartsWith("Cannot connect")) {
                withoutConsole = Status(main);
                new XboxManagerClass().DefaultConsole = Console("devkit");
            }
            return Status(main) == "Connected to devkit";
        });
        Assert.Equal(new[] { "File", "Edit", "View", "Window", "Help" }, menus);
        Assert.True(buttons > 5);
        Assert.True(sysMon.IsActive);
        Assert.Equal(0, sysMon.FrameCount);
        Assert.Equal("Cannot connect to ", withoutConsole);
        Assert.Empty(shown);
    }
}
