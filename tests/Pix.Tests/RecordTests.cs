/*
 * Drives the app's recording paths end to end against a console kept as files under dir: Recorder
 * writes one reply file per console command, plus a notification for the capture commands, and
 * places the capture the console will hand over. Each test then records through menus, shortcut
 * keys or command lines, and checks the views opened, the files saved or exported, the log lines
 * and the messages shown. Form handlers passed to Run answer each dialog a recording opens.
 * Removing or rewriting reply files between steps makes later recordings fail in a chosen way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Pix;
using XDevkit;
using Xunit;

// Recording from the stand-in console (File > Record Timing / GPU / CPU Trace, the ATG key) and the -timing / -script command lines.
public partial class PixTests
{
    // The console "devkit" answering `commands` as a title running PIX does: "200- PIX!OK", then its "PIX" notification;
    // its capture is e:\pix\unnamed.pix2. SysMon stays off; a capture times out after a second; received captures go to dir.
    string Recorder(byte[] capture, params string[] commands)
    {
        RegistryKey options = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Options");
        options.SetValue("StartSysmon", 0);
        options.SetValue("CaptureTimeout", 1);
        options.SetValue("DisableSaveWarning", 1);
        // TEMP now names dir, which a later assert searches for leftover Capture files.
        Environment.SetEnvironmentVariable("TEMP", dir + "/");
        new XboxManagerClass().DefaultConsole = Kit("devkit");
        string console = Path.Combine(dir, "consoles", "devkit");
        Directory.CreateDirectory(Path.Combine(console, "replies"));
        Directory.CreateDirectory(Path.Combine(console, "e", "pix"));
        foreach (string command in commands) {
            // Every listed command gets a success reply; a command with no file here has no reply
            // at all.
            File.WriteAllText(Path.Combine(console, "replies", command), "200- PIX!OK\n");
            // The connection check gets no notification; only the capture commands report that a
            // capture is done.
            if (command != "PIX!t")
                File.WriteAllText(Path.Combine(console, "replies", command + ".notify"), "PIX!captured\n");
        }
        File.WriteAllBytes(Path.Combine(console, "e", "pix", "unnamed.pix2"), capture);
        return console;
    }

    // A timing capture: 1 GHz, TitleThread1 on hardware thread 0 runs "Frame" (2000-9000) holding "Draw" (2500-4000); GPUBegin at 1000.
    static byte[] TimingCapture()
    {
        // Pads a name to eight characters with NULs and reads it back as two words in machine
        // order, so GetBytes at the end restores the text bytes unchanged.
        Func<string, uint[]> text = s => Enumerable.Range(0, 2).Select(i => BitConverter.ToUInt32(Encoding.ASCII.GetBytes(s.PadRight(8, '\0')), 4 * i)).ToArray();
        var words = new List<uint> { Swap(0x01000044), Swap(0x03000019), 0, Swap(1000000000), Swap(0x07000046), Swap(0xF9000004), 0, 0, 0, 0, 0,
            Swap(0x0200003C), Swap(1000), Swap(0x0300003E), 0, 0 };
        // Each event is three swapped words followed by the two words of its name.
        foreach (var e in new[] { Tuple.Create(2000u, "Frame"), Tuple.Create(2500u, "Draw") })
            words.AddRange(new[] { Swap(0x02800014), Swap(e.Item1), Swap(0x03000016) }.Concat(text(e.Item2)));
        words.AddRange(new[] { Swap(0x02400014), Swap(4000), Swap(0x02400014), Swap(9000), Swap(0x01000018) });
        // Flattens every word into four bytes in machine order, giving the capture file bytes.
        return words.SelectMany(BitConverter.GetBytes).ToArray();
    }

    /// <summary>
    /// Calls the form's private shortcut handler with an empty message, as a key press would.
    /// </summary>
    static void Key(MainWindow main, Keys keys) => main.GetType().GetMethod("ProcessCmdKey", Any).Invoke(main, new object[] { new Message(), keys });

    static void Answer(Form f)     // closes what a recording shows, but its progress, which closes itself
    {
        if (!(f is RecordProgress))
            f.Close();
    }

    /// <summary>
    /// Drops blank texts and the recording dialog's own title, leaving only texts of messages
    /// shown.
    /// </summary>
    static string[] Messages(IEnumerable<string> shown) => shown.Where(t => t != "" && t != "Record Timing").ToArray();

    [Fact]
    public void RecordTimingAndCpuTrace_OpenTheCaptureTheConsoleSends_ARefusingConsoleGivesTheStepsMessage()
    {
        // No PIX!d reply file exists at this point.
        string console = Recorder(TimingCapture(), "PIX!t", "PIX!a2 unnamed.pix2", "PIX!d unnamed.pix2");
        string capture = Path.Combine(console, "e", "pix", "unnamed.pix2");
        var seen = new List<string>();
        Run(new string[0], main => {
            Click(main, "_MenuItemNew");
            var thread = (ThreadView)main.ActiveMdiChild;
            // Records the view title, whether the document still needs a name, and whether the
            // console's capture file still exists.
            seen.Add(thread.Text + " " + thread.ViewDocument.NeedsRename + " " + File.Exists(capture));
            seen.Add(string.Join(" ", thread.TreeGridPanel.Rows.Cast<TreeGridRow>().Select(r => r.GetValue(0) + " " + r.GetValue(1) + "-" + r.GetValue(2))));
            // The console's next capture becomes this seven-word block, which the trace view is
            // expected to read as 3 instructions.
            File.WriteAllBytes(capture, new uint[] { 0x54524143, 0, 0x82000000, 0x38600001, 0x80640000, 0x40001000, 0x60000000 }
                .Select(w => Swap(w)).SelectMany(BitConverter.GetBytes).ToArray());
            Key(main, Keys.Control | Keys.T);
            Form trace = main.MdiChildren.Single(c => c.Controls.OfType<TextBox>().Any());     // Mono may activate it a moment later
            seen.Add(trace.Text + ": " + trace.Controls.OfType<TextBox>().Single().Lines[0].Trim());
            // Each of the next four recordings fails in a different way; the messages they show
            // are checked in this order.
            File.Delete(capture);                                                   // the title wrote nothing
            Click(main, "_MenuItemNew");
            File.Delete(Path.Combine(console, "replies", "PIX!a2 unnamed.pix2.notify"));  // nor tells it is done
            Click(main, "_MenuItemNew");
            // A non-200 reply to the capture command.
            File.WriteAllText(Path.Combine(console, "replies", "PIX!a2 unnamed.pix2"), "405- busy\n");
            Click(main, "_MenuItemNew");
            File.Delete(Path.Combine(console, "replies", "PIX!t"));                 // no PIX on the console
            Click(main, "_MenuItemNew");
            // Only the timing view and the trace view should exist and be visible; no failed
            // recording adds a window.
            seen.Add(main.MdiChildren.Length + " " + main.MdiChildren.Count(c => c.Visible));
            return true;
        }, f => {
            if (f is CaptureUI ui) {
                // Requests three frames and accepts the dialog.
                Field<NumericUpDown>(ui, "_Frames").Value = 3;
                ui.DialogResult = DialogResult.OK;
            }
            else
                Answer(f);
        });
        // Expects the title to begin with a backslash and "Capture (", the new document to need a
        // name, and the console file to be gone.
        Assert.Matches(@"^\\Capture \(.*\) Timing View True False$", seen[0]);
        // Shown times are the capture's own less 1000: Frame 2000-9000 appears as 1000-8000.
        Assert.Equal("Frame 1000-8000", seen[1]);
        Assert.EndsWith("CPU Trace: 3 instructions", seen[2]);
        // Each localized text is formatted with 1 as its argument before comparing.
        Assert.Equal(new[] { "ErrorCopying", "CaptureTimed", "CaptureFailed", "NotSupportPIXCaptures" }.Select(k => string.Format(Loc.Get(k), 1)), Messages(shown));
        Assert.Equal("2 2", seen[3]);
    }

    [Fact]
    public void RecordGpuAndAtgCapture_OpenTheGpuCaptureTheConsoleSends()
    {
        // One word, then "Draw" as two words in machine order, as TimingCapture stores names.
        var gpuData = new uint[] { 0x01000002 }.Concat(new[] { 0, 4 }.Select(i => BitConverter.ToUInt32(Encoding.ASCII.GetBytes("Draw\0\0\0\0"), i)));
        byte[] capture = new[] { Swap(0x02000034), 0u, Swap(0x80000020), Swap(5) }.Concat(gpuData).Concat(new[] { Swap(0x01000018) })
            .SelectMany(BitConverter.GetBytes).ToArray();
        string console = Recorder(capture, "PIX!t", "PIX!g unnamed.pix2", "PIX!z unnamed.pix2");
        var seen = new List<string>();
        Run(new string[0], main => {
            foreach (Keys key in new[] { Keys.Control | Keys.G, Keys.Control | Keys.F12 }) {
                Key(main, key);
                var gpu = (GpuView)main.ActiveMdiChild;
                // The second recording must also leave exactly one child window.
                seen.Add(gpu.Text.EndsWith(") GPU") + " " + gpu.TreeGridPanel.GetRow(0).GetValue(0) + " " + main.MdiChildren.Length);
                // Puts the capture back so the next key finds one to receive.
                File.WriteAllBytes(Path.Combine(console, "e", "pix", "unnamed.pix2"), capture);
            }
            return true;
        }, Answer);
        Assert.Equal(new[] { "True Draw 1", "True Draw 1" }, seen);
        Assert.Empty(Messages(shown));
    }

    [Fact]
    public void TimingAndScriptCommandLines_RecordSaveExportAndExit()
    {
        string console = Recorder(TimingCapture(), "PIX!t", "PIX!a0 unnamed.pix2");
        string Out(string name) => Path.Combine(dir, name);
        // Records a timing capture straight to timing.pix2 from the command line.
        Run(new[] { "-timing", Out("timing.pix2") }, main => false, Answer);
        // The earlier recording used up the console's capture, so the script's capturetiming needs
        // a fresh one.
        File.WriteAllBytes(Path.Combine(console, "e", "pix", "unnamed.pix2"), TimingCapture());
        // Mixes working commands with an unknown one and a close with nothing open, so the log
        // should hold just those two errors.
        File.WriteAllLines(Out("script.txt"), new[] { "open " + Out("timing.pix2"), "gotoevent last", "exporttocsv " + Out("leaves.csv"),
            "exporttocsvwithhierarchy " + Out("tree.csv"), "close", "capturetiming", "save " + Out("again.pix2"), "frobnicate it", "close",
            "close  // nothing open", "savelogfile " + Out("log.txt"), "exit" });
        Run(new[] { "-script", Out("script.txt") }, main => false, Answer);
        // Both saved files must equal the received capture byte for byte.
        Assert.Equal(TimingCapture(), File.ReadAllBytes(Out("timing.pix2")));
        Assert.Equal(TimingCapture(), File.ReadAllBytes(Out("again.pix2")));
        Assert.Empty(Directory.GetFiles(dir, @"\Capture*"));
        string header = "Event,Item,,CPU Duration (ns),GPU Duration (ns),CPU Begin (ns),CPU End (ns),GPU Begin (ns),GPU End (ns),";
        // Only the leaf event is exported; Draw 2500-4000 becomes 1500-3000, a 1500 ns duration.
        Assert.Equal(new[] { header, "/Frame/Draw,1,,1500,,1500,3000,,," }, File.ReadAllLines(Out("leaves.csv")));
        // The hierarchy export adds its parent Frame after it: 1000-8000, lasting 7000 ns.
        Assert.Equal(new[] { header, "/Frame/Draw,1,,1500,,1500,3000,,,", "/Frame,0,,7000,,1000,8000,,," }, File.ReadAllLines(Out("tree.csv")));
        Assert.Equal(new[] { Loc.Get("Error") + Loc.Get("UnrecognizedCommand") + "frobnicate.", Loc.Get("Error") + Loc.Get("NoFileOpen") },
            File.ReadAllLines(Out("log.txt")).Where(l => l.StartsWith(Loc.Get("Error"))));
        Assert.Empty(Messages(shown));
    }

    [Fact]
    public void Script_GoesOnAfterARefusedCapture()
    {
        // No commands are listed, so only this failing reply to the connection check exists.
        File.WriteAllText(Path.Combine(Recorder(TimingCapture()), "replies", "PIX!t"), "408- PIX!error\n");
        string script = Path.Combine(dir, "script.txt"), log = Path.Combine(dir, "log.txt");
        File.WriteAllLines(script, new[] { "capturetiming", "savelogfile " + log, "exit" });
        Run(new[] { "-script", script }, main => false, Answer);
        // The log exists at all only because the script kept running after the failed capture.
        Assert.Contains(Loc.Get("Error") + Loc.Get("NotSupportPIXCaptures"), File.ReadAllLines(log));
        Assert.Empty(Messages(shown));
    }
}
