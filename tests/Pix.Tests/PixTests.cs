/*
 * Runs PIX through its real Main entry point against a console folder and a PIX registry key
 * emptied before each test, and checks the main window, command line, options, console choice,
 * units, Window menu, recent files and Internal menu. Run owns the message loop: one timer drives
 * a test's step on the main window while a second records the text of each modal form into shown
 * and answers it, so a test can assert both on state and on which dialogs came up. The tests share
 * the registry, environment variables and MainWindow's static fields, which is why parallel test
 * runs are turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Pix;
using XDevkit;
using View = Pix.View;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// PIX as a user runs it: Pix.exe's Main, its menus, on the stand-in console (a folder) and a fresh PIX registry key.
// A timer inside every message loop records each modal form (message box or dialog) and answers it, so none stays open.
public partial class PixTests : IDisposable
{
    /// <summary>
    /// Reaches private and static members as well as public ones in the reflection calls throughout
    /// the tests.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    /// <summary>
    /// A fresh folder per test instance, named by a new GUID, removed again in Dispose.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pix-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// The title or message box text of each modal form seen, in order, with "timed out" added when
    /// a step never finishes.
    /// </summary>
    readonly List<string> shown = new List<string>();

    public PixTests()
    {
        // Clears all PIX settings so each test starts from defaults; false means a missing key
        // raises no error.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\XenonSDK\PIX", false);
        // Consoles are folders under dir/consoles, which Kit creates.
        Environment.SetEnvironmentVariable("XBOX_STANDIN_DIR", Path.Combine(dir, "consoles"));
        // Hides the Internal menu unless a test sets _NTROOT itself.
        Environment.SetEnvironmentVariable("_NTROOT", null);
        // These statics would otherwise keep command-line values from an earlier Main run in the
        // same process.
        foreach (string name in new[] { "_CmdLineConsoleName", "_CmdLinePixieName" })
            typeof(MainWindow).GetField(name, Any).SetValue(null, string.Empty);
    }

    public void Dispose() => Directory.Delete(dir, true);

    // Runs Main(args); once the main window is up, `step` runs every 200 ms until it returns true, then the window closes
    // (after 20 s, noted as "timed out"). A second timer (Mono fires no timer inside its own tick) records and answers the
    // modal forms, also those a step opens. What a step or an answer throws closes the window and is thrown again here.
    MainWindow Run(string[] args, Func<MainWindow, bool> step, Action<Form> answer = null)
    {
        MainWindow main = null;
        Exception failure = null;
        int ticks = 0;
        var seen = new HashSet<Form>();
        var answerer = new Timer { Interval = 200 };
        answerer.Tick += (s, e) => {
            // Forgetting hidden forms lets a dialog that is shown again, as Options after a
            // refused value, be recorded and answered again.
            seen.RemoveWhere(f => !f.Visible);     // a dialog shown again is answered again
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && seen.Add(f)).ToArray()) {
                // Mono message boxes keep their text in msgbox_text; other forms are recorded by
                // their title.
                shown.Add((string)f.GetType().GetField("msgbox_text", Any)?.GetValue(f) ?? f.Text);
                // With no answer given, each modal form is closed; an answer that throws still
                // closes its form, and only the first failure is kept.
                try { (answer ?? (d => d.Close()))(f); }
                catch (Exception x) { failure = failure ?? x; f.Close(); }
            }
        };
        var stepper = new Timer { Interval = 200 };
        stepper.Tick += (s, e) => {
            // The last found main window is kept, so the step can be given it while it opens.
            main = Application.OpenForms.OfType<MainWindow>().FirstOrDefault() ?? main;
            if (main == null || !main.Visible) return;
            // Stopping before the step means a step that opens a modal form, and so a nested
            // message loop, is not entered again by this timer.
            stepper.Stop();
            bool done = true;
            // A failure in an answer also ends the run at the next step.
            try { done = step(main) || failure != null; }
            catch (Exception x) { failure = x; }
            if (done) main.Close();
            else if (++ticks < 100) stepper.Start();
            else { shown.Add("timed out"); main.Close(); }
        };
        answerer.Start();
        stepper.Start();
        // Main blocks until the main window closes and its message loop ends.
        MainWindow.Main(args);
        answerer.Dispose();
        stepper.Dispose();
        // The failure is thrown only after both timers are disposed, so none of them fires into
        // the next test.
        if (failure != null) throw failure;
        return main;
    }

    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);
    static void Click(MainWindow main, string menuItem) => Field<MenuItem>(main, menuItem).PerformClick();
    static string Status(MainWindow main) => main.Controls.OfType<StatusBar>().Single().Panels[0].Text;

    string Kit(string name)   // a console of the stand-in: its folder
    {
        Directory.CreateDirectory(Path.Combine(dir, "consoles", name));
        return name;
    }

    /// <summary>
    /// Writes three byte-swapped word pairs whose second word holds the bits of 60f; the
    /// command-line test reads back a FrameCount of 3.
    /// </summary>
    string SysMonCapture(string name = "sysmon")   // a saved SysMon capture: preamble, three frame counters of 60, an unread last word
    {
        string file = Path.Combine(dir, name + ".pix2");
        var words = new List<uint> { 50 | 1 << 24 };
        for (int i = 0; i < 3; i++)
            words.AddRange(new[] { Swap(2u << 24 | 0x00200000 | 0x00020002), Swap(BitConverter.ToUInt32(BitConverter.GetBytes(60f), 0)) });
        words.Add(0);
        File.WriteAllBytes(file, words.SelectMany(BitConverter.GetBytes).ToArray());
        return file;
    }

    static void Choose(Form f, string path)   // goes to the path's folder in a file dialog, types the path and presses Open/Save
    {
        // The dialog form's owner field holds the FileDialog object that owns the file view and
        // controls used below.
        object dialog = f.GetType().GetField("owner", Any).GetValue(f);
        object folders = typeof(FileDialog).GetField("mwfFileView", Any).GetValue(dialog);    // Mono starts in Desktop, which may not exist
        // Changing to the target folder first keeps the dialog from failing over a missing start
        // folder.
        folders.GetType().GetMethod("ChangeDirectory", new[] { typeof(object), typeof(string), typeof(string) }).Invoke(folders, new object[] { null, Path.GetDirectoryName(path), null });
        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(dialog)).Text = path;
        ((Button)typeof(FileDialog).GetField("openSaveButton", Any).GetValue(dialog)).PerformClick();
    }

    static uint Swap(uint w) => OpcodeInfo.EndianSwap(w);

    [Fact]
    public void Start_ShowsTheMainWindowAndTheSysMonViewPollsTheStandInConsole()
    {
        string[] menus = null;
        int buttons = 0, sysMonViews = 0;
        string withoutConsole = null;
        SysMonDoc sysMon = null;
        Run(new string[0], main => {
            menus = main.Menu.MenuItems.Cast<MenuItem>().Where(m => m.Visible).Select(m => m.Text.Replace("&", "")).ToArray();
            buttons = main.Controls.OfType<ToolBar>().Single().Buttons.Count;
            sysMon = main.SystemMonitorDoc;
            sysMonViews = main.MdiChildren.OfType<SysMonView>().Count(v => v.Visible);
            // The first status, with no default console set, is "Cannot connect to " with an empty
            // name; the console is then created and made default, and the step waits until the
            // System Monitor reports it connected.
            if (withoutConsole == null && Status(main).StartsWith("Cannot connect")) {
                withoutConsole = Status(main);
                new XboxManagerClass().DefaultConsole = Kit("devkit");
            }
            return Status(main) == "Connected to devkit";
        });
        Assert.Equal(new[] { "File", "Edit", "View", "Window", "Help" }, menus);
        Assert.True(buttons > 5);
        Assert.True(sysMon.IsActive && sysMonViews == 1);
        Assert.Equal(0, sysMon.FrameCount);
        Assert.Equal("Cannot connect to ", withoutConsole);
        Assert.Empty(shown);
    }

    [Fact]
    public void CommandLine_HelpConsoleAnalysisTargetUnknownOptionAndFiles()
    {
        Run(new[] { "-help" }, main => true);
        // /X sets the default console and -a the analysis target; the step waits until the target
        // is "pc1".
        Run(new[] { "/X", Kit("kit2"), "-a", "pc1" }, main => main.AnalysisTarget == "pc1");
        Assert.Equal("kit2", new XboxManagerClass().DefaultConsole);
        Run(new[] { "-bogus", "1" }, main => true);
        string other = Path.Combine(dir, "notes.txt");
        File.WriteAllText(other, "not a capture");
        Run(new[] { other }, main => true);
        // Help, the unknown option and the non-capture file each show one message box, in that
        // order.
        Assert.Equal(new[] { Loc.Get("CommandLineHelp"), Loc.Get("InvalidCommandLine"), Loc.Get("DoesNotContainCapture") }, shown);
        string capture = SysMonCapture();
        View view = null;
        // Waits until the System Monitor view has read frames from the capture.
        Run(new[] { capture }, main => (view = main.MdiChildren.OfType<View>().SingleOrDefault()) != null && ((SysMonDoc)view.ViewDocument).FrameCount > 0);
        Assert.IsType<SysMonView>(view);
        Assert.Equal(capture, view.ViewDocument.FullName);
        Assert.Equal(3, ((SysMonDoc)view.ViewDocument).FrameCount);
    }

    [Fact]
    public void Options_AreKeptInTheRegistryAndReadBackAtTheNextStart()
    {
        string before = null;
        Run(new string[0], main => { Click(main, "_MenuItemOptions"); return true; }, f => {
            if (!(f is Options options)) { f.Close(); return; }
            before = before ?? options.CaptureTimeoutText.Text + " " + options.StartSysMon.Checked;
            // The first showing gets 0, which PIX refuses with a message; the Options dialog then
            // comes back and gets 45.
            options.CaptureTimeoutText.Text = shown.Count == 1 ? "0" : "45";     // 0 is refused and the dialog comes back
            options.StartSysMon.Checked = false;
            options.DisableSaveWarning.Checked = options.DisableAnalysisWarning.Checked = true;
            options.UPDBSearchPaths.Text = "/updb;/more";
            options.DialogResult = DialogResult.OK;
        });
        // A second run reads the options saved by the first.
        var next = Run(new string[0], main => true);
        Assert.Equal("30 True", before);
        Assert.Equal(new[] { "Options", Loc.Get("InvalidTimeout"), "Options" }, shown);
        Assert.Equal(45, next.CaptureTimeout);
        Assert.False(next.StartSysmon);
        Assert.Null(next.SystemMonitorDoc);
        Assert.True(next.DisableSaveWarning && next.DisableAnalysisWarning);
        Assert.Equal("/updb;/more", next.UPDBSearchPaths);
    }

    [Fact]
    public void SelectDevelopmentKit_SetsTheDefaultConsoleThatSysMonThenPolls()
    {
        bool clicked = false;
        string again = null;
        new XboxManagerClass().DefaultConsole = Kit("kit1");
        Kit("kit3");
        Run(new string[0], main => {
            // Opens the selector once; later ticks only wait for the status bar to show the new
            // console.
            if (!clicked)
                Click(main, "_MenuItemSetDevkit");
            clicked = true;
            if (Status(main) != "Connected to kit3")
                return false;
            // Clicking the status bar panel opens the selector again, now showing kit3, which the
            // answer records and closes unchanged.
            StatusBar bar = main.Controls.OfType<StatusBar>().Single();     // the status bar opens it too
            typeof(StatusBar).GetMethod("OnPanelClick", Any).Invoke(bar, new object[] { new StatusBarPanelClickEventArgs(bar.Panels[0], MouseButtons.Left, 1, 0, 0) });
            return true;
        }, f => {
            var selector = (XboxSelector)f;
            if (selector.ConsoleName.Text != "kit1") { again = selector.ConsoleName.Text; f.Close(); return; }
            selector.ConsoleName.Text = "kit3";
            ((Button)selector.AcceptButton).PerformClick();
        });
        Assert.Equal("kit3", new XboxManagerClass().DefaultConsole);
        Assert.Equal("kit3", again);
        Assert.Equal(new[] { "Select Development Kit", "Select Development Kit" }, shown);
    }

    [Fact]
    public void Units_About_HelpTopics()
    {
        var units = new List<string>();
        string about = null;
        Run(new string[0], main => {
            // Each unit item sets the global scale and label and checks itself: microseconds give
            // 0.001, GPU cycles 0.5, nanoseconds 1.
            foreach (string item in new[] { "_MenuItemMicroseconds", "_MenuItemFinalGPU", "_MenuItemNanoseconds" }) {
                Click(main, item);
                units.Add(UnitScale.CurrentScale + " " + UnitScale.CurrentString + " " + Field<MenuItem>(main, item).Checked);
            }
            Click(main, "_MenuItemAbout");
            // Help Topics brings up no modal form, so About PIX is the only one recorded.
            Click(main, "_MenuItemHelpTopics");
            return true;
        }, f => {
            about = ((About)f).Version.Text + " | " + ((About)f).Copyright.Text;
            f.Close();
        });
        Assert.Equal(new[] { "0.001 (us) True", "0.5 (GPUCycles) True", "1 (ns) True" }, units);
        Assert.StartsWith("pixcpp stand-in 1.0 | The pixcpp stand-in", about);
        Assert.Equal(new[] { "About PIX" }, shown);
    }

    [Fact]
    public void WindowMenu_RecentFiles_CloseAll_Exit()
    {
        string one = SysMonCapture("one"), two = SysMonCapture("two");
        RegistryKey recent = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Recent File List");
        recent.SetValue("File1", one);
        recent.SetValue("File2", two);
        var seen = new List<string>();
        Run(new string[0], main => {
            // Recent entries take their numbers from the registry order, File1 as &1.
            seen.Add(Field<MenuItem>(main, "_MenuRecentFile1").Text + "|" + Field<MenuItem>(main, "_MenuRecentFile2").Text);
            Click(main, "_MenuRecentFile2");
            MenuItem window = Field<MenuItem>(main, "_MenuItemWindow");
            typeof(MenuItem).GetMethod("OnPopup", Any).Invoke(window, new object[] { EventArgs.Empty });
            seen.Add(string.Join("|", Field<MenuItem[]>(main, "_MenuItemWindowItem").Where(m => m.Visible).Select(m => m.Text + (m.Checked ? "*" : ""))));
            Field<MenuItem[]>(main, "_MenuItemWindowItem")[0].PerformClick();
            seen.Add(main.ActiveMdiChild.Text);
            Click(main, "_MenuItemTileHorizontal");
            int width = main.Controls.OfType<MdiClient>().Single().ClientSize.Width;
            // Sorted, one child is full width but not at the top and the other full width at the
            // top, which tiling two windows one above the other gives.
            seen.Add(string.Join("|", main.MdiChildren.Select(c => (c.Width == width) + " " + (c.Top == 0)).OrderBy(t => t)));
            Click(main, "_MenuItemTileCascade");
            // Cascading leaves one child at the left edge and moves the other right.
            seen.Add(string.Join("|", main.MdiChildren.Select(c => c.Left > 0).OrderBy(b => b)));
            Click(main, "_MenuItemCloseAll");
            seen.Add(main.MdiChildren.Length + " " + (main.SystemMonitorDoc == null));
            Click(main, "_MenuItemExit");
            return false;
        });
        Assert.Equal(new[] { "&1 " + one + "|&2 " + two, "&0 System Monitor|&1 two *", "System Monitor", "True False|True True", "False|True", "0 True" },
            seen);
        // Opening two moves it to the head of the recent list.
        Assert.Equal(new[] { two, one }, new[] { recent.GetValue("File1"), recent.GetValue("File2") });
        Assert.Empty(shown);
    }

    [Fact]
    public void InternalMenu_ProfileView_ListsTheProfilersRecords()
    {
        bool internalWithout = true;
        // Without _NTROOT the Internal menu is hidden; the second run sets it and also returns
        // true only once the menu is visible.
        Run(new string[0], main => { internalWithout = Field<MenuItem>(main, "_MenuItemInternal").Visible; return true; });
        Environment.SetEnvironmentVariable("_NTROOT", dir);
        string[] records = null;
        Run(new string[0], main => {
            Click(main, "_MenuItemProfileView");
            var list = main.MdiChildren.OfType<ProfileView>().Single().Controls.OfType<ListView>().Single();
            records = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            // The profiler has recorded only the main window's constructor.
            return Field<MenuItem>(main, "_MenuItemInternal").Visible;
        });
        Assert.False(internalWithout);
        Assert.Equal(new[] { "MainWindow Constructor" }, records);
    }
}
