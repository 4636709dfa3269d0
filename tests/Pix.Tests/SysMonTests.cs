/*
 * Checks the System Monitor, both live and from a saved file. CounterWords encodes one counter
 * sample, SysMonBlock builds the 24-frame block that pixcmd r returns, and CounterRows reads the
 * counter list back as text. The live test answers each pixcmd command through reply files. On
 * successive passes it edits the counters and graph properties, pauses, zooms, exports CSV and
 * saves, then checks the words of the saved preamble. Another test leaves pixcmd e unanswered and
 * closes the view. The last test builds a saved file by hand and opens it paused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pix;
using XDevkit;
using Xunit;

// The System Monitor: live on the stand-in console (its pixcmd answers), and a saved SysMon file opened again.
public partial class PixTests
{
    /// <summary>
    /// A sample is two words: a header with 2 in the top byte, 0x00200000 and the counter id below,
    /// then the float's bits. SysMonBlock's 24 frames of four samples plus the zero word make 193
    /// words, and its idle value 10 * (1 + (f - 1) % 3) gives 10, 20, 30, 10 for f = 1 to 4.
    /// </summary>
    static IEnumerable<uint> CounterWords(uint id, float value) => new[] { 2u << 24 | 0x00200000 | id, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0) };

    // One block of counter data as the console sends it (big-endian words): 24 frames, each its Frame Count, the frame time
    // (Frames per Second), %Thread0 Idle 10, 20, 30 in turn and Frame Time (ms) 20; a word of size 0 ends the block.
    static uint[] SysMonBlock() => Enumerable.Range(1, 24).SelectMany(f => CounterWords(0x20002, f).Concat(CounterWords(0x20001, 0.02f))
        .Concat(CounterWords(0x10009, 10 * (1 + (f - 1) % 3))).Concat(CounterWords(0x20000, 20))).Concat(new[] { 0u }).Select(Swap).ToArray();

    static string CounterRows(SysMonView view)   // the counter list: name, scale, minimum, maximum, average, current
    {
        var rows = new List<string>();
        // Follows NextItem from FirstItem and skips cell 0 of each row; a row whose last cell is
        // empty makes the string end in a space.
        for (TreeGridRow row = Field<CmdTreeGrid>(view, "_Counters").FirstItem; row != null; row = row.NextItem)
            rows.Add(string.Join(" ", row.Cell.Skip(1)));
        return string.Join("|", rows);
    }

    [Fact]
    public void SysMonLive_GraphsTheConsolesCounters_CountersPropertiesPauseZoomCsvAndSave()
    {
        string replies = Directory.CreateDirectory(Path.Combine(dir, "consoles", Kit("devkit"), "replies")).FullName;
        new XboxManagerClass().DefaultConsole = "devkit";
        // An OK reply for each pixcmd command the view sends, including a y for each counter id in
        // use.
        foreach (string command in new[] { "b", "s", "g", "e", "y 00020001", "y 00010009", "y 00020000" })
            File.WriteAllText(Path.Combine(replies, "pixcmd " + command), "200- OK\n");
        byte[] block = SysMonBlock().SelectMany(BitConverter.GetBytes).ToArray();
        // pixcmd r answers "203- OK" with the block's byte length, 772 (193 words × 4), and r.bin
        // holds those bytes.
        File.WriteAllBytes(Path.Combine(replies, "pixcmd r.bin"), block);
        File.WriteAllText(Path.Combine(replies, "pixcmd r"), "203- OK " + block.Length + "\n");
        string csv = Path.Combine(dir, "counters.csv"), saved = Path.Combine(dir, "live.pix2");
        var seen = new List<string>();
        Run(new string[0], main => {
            var view = (SysMonView)main.ActiveMdiChild;
            string rows = CounterRows(view);
            // && binds before ||, so a pass waits while the last cell is empty, or while the view
            // is paused and the cursor label is still empty.
            if (rows.EndsWith(" ") || view.IsPaused && Field<Label>(view, "_CursorText").Text == "")
                return false;     // no poll answered yet, or the paused graph not drawn yet
            seen.Add(rows);
            // The first reading opens the Counters and Graph Properties dialogs, which the form
            // handler fills in. The second pauses the graph through the pause button's OnMouseDown
            // with a left click. The third zooms, exports and saves. The callback never returns
            // true; File > Exit ends the run.
            if (seen.Count == 1) {
                Shown(main, "SystemMonitor", "Counters", "Counters ...").PerformClick();
                Shown(main, "SystemMonitor", "Graph", "Properties ...").PerformClick();
            }
            else if (seen.Count == 2)
                typeof(Control).GetMethod("OnMouseDown", Any).Invoke(Field<Control>(view, "_PauseButton"), new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
            else {
                // Zooming in halves the frames per pixel, so the expected ratio is 0.5, and the
                // cursor stays on frame 24.
                float before = Field<float>(view, "_FramesPerPixel");
                Field<MenuItem>(view, "_MenuItemZoomIn").PerformClick();
                seen.Add("cursor at " + Field<Label>(view, "_CursorText").Text.Split(' ')[1] + ", zoom " + Field<float>(view, "_FramesPerPixel") / before + ", " + view.GraphMin + "-" + view.GraphMax);
                Field<MenuItem>(view, "_MenuItemCSV").PerformClick();
                Shown(main, "File", "Save").PerformClick();
                Shown(main, "File", "Exit").PerformClick();
            }
            return false;
        }, f => {
            // Adds Frame Time (ms) from D3D and removes Frames per Second, leaving %Thread0 Idle
            // and Frame Time.
            if (f is CountersDialog counters) {
                Field<ComboBox>(counters, "_CategoryComboBox").SelectedItem = "D3D";
                Field<ListBox>(counters, "_InactiveCounterList").SelectedItem = "Frame Time (ms)";
                Field<Button>(counters, "_AddButton").PerformClick();
                counters.ActiveCounters.ClearSelected();
                counters.ActiveCounters.SelectedItem = "Frames per Second";
                Field<Button>(counters, "_RemoveButton").PerformClick();
                ((Button)f.AcceptButton).PerformClick();
            }
            else if (f is GraphProperties properties) {
                // A vertical maximum of 40 shows as the 0-40 range and is saved as 40f.
                Field<TextBox>(properties, "_VerticalMax").Text = "40";
                ((Button)f.AcceptButton).PerformClick();
            }
            else
                Choose(f, f.Text == Loc.Get("ExportCSV") ? csv : saved);
        });
        // The 0.02 frame time shows as 50.00 frames per second. Once paused, idle reads min 10,
        // max 30, average 20 and current 30, because frame 24 gives (24 - 1) % 3 = 2, which is 30.
        Assert.Equal(new[] { "Frames per Second 1 50.00 50.00 50.00 50.00|%Thread0 Idle 1 20.00 20.00 20.00 20.00",
            "%Thread0 Idle 1 20.00 20.00 20.00 20.00|Frame Time (ms) 1 20.00 20.00 20.00 20.00",
            "%Thread0 Idle 1 10.00 30.00 20.00 30.00|Frame Time (ms) 1 20.00 20.00 20.00 20.00", "cursor at 24, zoom 0.5, 0-40" }, seen);
        // The CSV header, then frames 1-3 with idle 10, 20 and 30.
        Assert.Equal(new[] { "Frame,%Thread0 Idle,Frame Time (ms)", "1,10,20", "2,20,20", "3,30,20" }, File.ReadLines(csv).Take(4));
        // The preamble is read in machine order, with no Swap, unlike the counter blocks.
        uint[] words = Enumerable.Range(0, 12).Select(i => BitConverter.ToUInt32(File.ReadAllBytes(saved), 4 * i)).ToArray();
        // 50 with 18 in the top byte, the preamble's own word count, which the hand-built file
        // below also carries. Word 4, skipped, holds the colour in that layout.
        Assert.Equal(new uint[] { 50 | 18 << 24, 1, 0x10009, 0x3F800000 }, words.Take(4));     // %Thread0 Idle, scale 1
        Assert.Equal(new uint[] { 1, 0x20000, 0x3F800000 }, words.Skip(5).Take(3));            // Frame Time (ms)
        Assert.Equal(new uint[] { 2, 0, 0x42200000 }, words.Skip(9).Take(3));                  // graph 0 to 40
        Assert.Equal(new[] { "System Monitor Counters", "System Monitor Properties", Loc.Get("ExportCSV"), "Save As" }, shown);
    }

    [Fact]
    public void SysMonLive_ClosedWhenTheConsoleFailsToStopTheCounters_ClosesAndPixGoesOn()
    {
        string replies = Directory.CreateDirectory(Path.Combine(dir, "consoles", Kit("devkit"), "replies")).FullName;
        new XboxManagerClass().DefaultConsole = "devkit";
        // Only pixcmd b has a reply.
        File.WriteAllText(Path.Combine(replies, "pixcmd b"), "200- OK\n");     // the counters start; `pixcmd e` gets no answer
        string left = null;
        Run(new string[0], main => {
            var view = main.ActiveMdiChild as SysMonView;
            // Waits until the view exists and its _StartCounters flag is cleared before closing
            // it.
            if (view == null || Field<bool>(view, "_StartCounters"))
                return false;
            view.Close();
            // Expected "0 True": the view is gone and no SystemMonitorDoc remains.
            left = main.MdiChildren.Length + " " + (main.SystemMonitorDoc == null);
            return true;
        });
        Assert.Equal("0 True", left);
        Assert.Empty(shown);
    }

    [Fact]
    public void SavedSysMonFile_OpensPausedWithTheGraphOfItsCountersAndValues()
    {
        // As Save writes it: the preamble (counters %Thread0 Idle at scale 2 and Frame Time (ms), graph 0 to 80, colours, no grid),
        // then two blocks as the console sent them, each ended by a word of size 0: frames 1-6, %Thread0 Idle 10 to 60.
        var words = new List<uint> { 0, 1, 0x10009, BitConverter.ToUInt32(BitConverter.GetBytes(2f), 0), 0xFFFF0000, 1, 0x20000, 0x3F800000, 0xFF0000FF,
            2, 0, BitConverter.ToUInt32(BitConverter.GetBytes(80f), 0), 3, 0xFFFFFFFF, 5, 0xFF808080, 6, 0 };
        // 50 with the preamble's word count, 18, in the top byte.
        words[0] = 50 | (uint)words.Count << 24;
        // Only the samples are swapped; a zero word after frames 3 and 6 ends each of the two
        // blocks.
        for (int f = 1; f <= 6; f++)
            words.AddRange(CounterWords(0x20002, f).Concat(CounterWords(0x10009, 10 * f)).Concat(CounterWords(0x20000, 16)).Concat(f % 3 == 0 ? new[] { 0u } : new uint[0])
                .Select(Swap));
        string file = Path.Combine(dir, "saved.pix2");
        File.WriteAllBytes(file, words.SelectMany(BitConverter.GetBytes).ToArray());
        string seen = null;
        Run(new string[0], main => {
            if (seen == null)
                typeof(Form).GetMethod("ProcessCmdKey", Any).Invoke(main, new object[] { new Message(), Keys.Control | Keys.O });
            var view = (SysMonView)main.ActiveMdiChild;
            // seen becomes "" before the drawn check, so later passes skip Ctrl+O even while they
            // return false.
            seen = "";
            if (Field<Label>(view, "_CursorText").Text == "")
                return false;      // the graph not drawn yet
            seen = view.Text.Trim() + ", paused " + view.IsPaused + ", frames " + ((SysMonDoc)view.ViewDocument).FrameCount + ", graph " + view.GraphMin + "-" + view.GraphMax
                + " grid " + view.GraphGridEnable + ", " + CounterRows(view);
            return true;
        }, f => Choose(f, file));
        // Idle at scale 2 runs from 10 to 60 and averages 210 / 6 = 35; Frame Time stays at 16;
        // the view opens paused, with the file's 0-80 range and the grid off.
        Assert.Equal("saved, paused True, frames 6, graph 0-80 grid False, %Thread0 Idle 2 10.00 60.00 35.00 60.00|Frame Time (ms) 1 16.00 16.00 16.00 16.00", seen);
        Assert.Equal(new[] { "Open" }, shown);
    }
}
