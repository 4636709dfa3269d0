/*
 * Writes timing, frame and CPU-trace captures from opcode words, then opens them as a user would.
 * It checks event rows, thread grids, timeline cursors and unit labels, as well as find, copy and
 * column choice, and that Save As and saving on exit write the same bytes back. Op builds an
 * opcode word and Be turns words into file bytes. Text and Event build named events with nested
 * content, and Capture appends the end opcode and writes the file under dir. EventRows and Lines
 * flatten a grid into indented text. At 100 MHz, a time in ns is (tick - GPUBegin) × 10, so
 * Frame's 1100 gives (1100 - 1000) × 10 = 1000.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Pix;
using View = Pix.View;
using Xunit;

// Timing, frame and CPU-trace captures opened, saved and searched as a user does, on captures written here in the layout
// ThreadsPanel, FrameView and TraceDumpEngine read.
public partial class PixTests
{
    /// <summary>
    /// Flag bits or'd into an opcode word: begin and end, plus Gpu, which the end of a GPU event
    /// carries.
    /// </summary>
    const int Begin = 0x800000, End = 0x400000, Gpu = 0x100000;
    const uint A = 0xF9000004, B = 0xF9000008, C = 0xF900000C, S = 0xFB000004;     // title threads 1-3, a system thread

    /// <summary>
    /// The size in words, counting the opcode itself, goes in the top byte: Op(0x14, 2, Begin) is
    /// 0x02800014, the same word TimingCapture writes.
    /// </summary>
    static uint Op(int code, int size, int flags = 0) => (uint)(size << 24 | flags | code);
    /// <summary>
    /// Every word passes through Swap before its bytes are taken.
    /// </summary>
    static byte[] Be(params uint[] words) => words.SelectMany(w => BitConverter.GetBytes(Swap(w))).ToArray();
    static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
    static byte[] Text(uint head, string s)   // an opcode whose payload is a string, as it lies in memory
    {
        byte[] chars = Encoding.ASCII.GetBytes(s + "\0");
        // Rounds the NUL-terminated bytes up to whole words: "Frame" plus its NUL is 6 bytes,
        // which becomes 8, or 2 words.
        Array.Resize(ref chars, (chars.Length + 3) / 4 * 4);
        // Adds the string's word count to the size byte, so Op(0x16, 1) with "Frame" gets size 3.
        return Cat(Be(head + (uint)(chars.Length / 4 << 24)), chars);
    }
    /// <summary>
    /// The begin with t0, the name, the nested parts in order, then the end with t1; nesting
    /// follows byte order alone.
    /// </summary>
    static byte[] Event(string name, uint t0, uint t1, params byte[][] inner) =>
        Cat(Be(Op(0x14, 2, Begin), t0), Text(Op(0x16, 1), name), Cat(inner), Be(Op(0x14, 2, End), t1));

    // 100 MHz ticks (10 ns); from GPUBegin at tick 1000: Frame 1100-2000 > Draw 1200-1500 > DrawPrimitive 1300-1400, which the
    // GPU finished at writeback 100000 (500 MHz) and which was kicked off at 1450; the GPU sync at 3000 is the last writeback, 102500.
    static readonly byte[] Frame = Event("Frame", 1100, 2000, Event("Draw", 1200, 1500, Be(Op(1, 2, Begin), 1300, Op(1, 2, End | Gpu), 1400, Op(0x38, 2), 1450)));
    /// <summary>
    /// The sync's end, at (3000 - 1000) × 10 = 20000 ns, matches the last writeback, 102500. The
    /// writebacks are written with BitConverter directly, so they skip Swap.
    /// </summary>
    static readonly byte[] SyncAndWritebacks = Cat(Be(Op(0x39, 2, Begin), 2900, Op(0x39, 2, End), 3000, 0x80000034, 4),
        BitConverter.GetBytes(100000u), BitConverter.GetBytes(102500u));

    /// <summary>
    /// Every capture ends with Op(0x18, 1), after all its parts.
    /// </summary>
    string Capture(string name, params byte[][] parts)
    {
        string file = Path.Combine(dir, name);
        File.WriteAllBytes(file, Cat(Cat(parts), Be(Op(0x18, 1))));
        return file;
    }

    // Hardware thread 0 runs A ("Render": Frame) and from tick 2100 C (Audio 2200-2600, the sync); hardware thread 1 runs B
    // (Physics 1500-2500 with the marker Step at 1600); 2-4 idle, 5 a system thread.
    string ThreadCapture() => Capture("timing.pix2",
        Be(Op(0x44, 1), Op(0x19, 3), 0, 100000000, Op(0x3C, 2), 1000, Op(0x46, 7), A, B, 0, 0, 0, S, Op(0x3E, 3), 0, 0), Frame,
        Be(Op(0x45, 3), 2100, C), Event("Audio", 2200, 2600), SyncAndWritebacks,
        Cat(Be(Op(0x4A, 2 + 2), A), Encoding.ASCII.GetBytes("Render\0\0")),
        Be(Op(0x3F, 3), 0, 0), Event("Physics", 1500, 2500, Be(Op(0x15, 2), 1600), Text(Op(0x16, 1), "Step")));

    // A grid's rows as a user reads them: name, CPU begin and end, GPU begin and end (ns), children indented
    static string EventRows(TreeGrid grid) => string.Join("|", grid.Rows.Cast<TreeGridRow>().SelectMany(r => Lines(r, "")));
    /// <summary>
    /// Prints columns 0, 1, 2, 5 and 6, adding one "&gt;" per nesting level; a row whose Items is
    /// null contributes only its own line.
    /// </summary>
    static IEnumerable<string> Lines(TreeGridRow row, string indent) =>
        new[] { indent + string.Join(" ", new[] { 0, 1, 2, 5, 6 }.Select(row.GetValue)) }
            .Concat((row.Items ?? new System.Collections.ArrayList()).Cast<TreeGridRow>().SelectMany(r => Lines(r, indent + ">")));

    [Fact]
    public void TimingCapture_EachThreadsEventsAndTimelineFollowEachOtherAndTheUnits()
    {
        string hw0 = null, render = null, cursor = null, grid = null, label = null;
        // The first pass reads and moves everything, then returns false; later passes switch to
        // microseconds and wait for the label.
        Run(new[] { ThreadCapture() }, main => {
            var view = main.MdiChildren.OfType<ThreadView>().SingleOrDefault();
            if (view == null) return false;
            var panel = Field<ThreadsPanel>(view, "_ThreadsPanel");
            if (hw0 == null) {
                // Hardware thread 0 runs Render from 0 until the switch at tick 2100, which is
                // (2100 - 1000) × 10 = 11000 ns, and TitleThread3 from then on.
                hw0 = string.Join("|", panel.HWGridList[0].Rows.Cast<TreeGridRow>().Select(r => r.GetValue(0) + " " + r.GetValue(1) + " " + r.GetValue(3)));
                render = EventRows(view.TreeGridPanel);
                TreeGridRow draw = (TreeGridRow)((TreeGridRow)view.TreeGridPanel.Rows[0]).Items[0];
                view.TreeGridPanel.MakeVisible((TreeGridRow)draw.Items[0]);      // expands Frame and Draw
                // 3500 ns falls inside DrawPrimitive's CPU span of 3000-4000, so DrawPrimitive is
                // selected, and timeline 6's cursor reads its GPU begin, 4500.
                panel.Timelines[0].MoveCursor(3500, true);
                cursor = view.TreeGridPanel.SelectedItem.GetValue(0) + " " + panel.Timelines[6].TimelineCursor;
                // 12500 ns comes after the 11000 switch and inside Audio's 12000-16000, so Audio
                // and TitleThread3 are selected.
                panel.Timelines[0].MoveCursor(12500, true);
                cursor += "|" + view.TreeGridPanel.SelectedItem.GetValue(0) + " " + view.HWTreeGridPanel.SelectedItem.GetValue(0);
                view.TreeGridPanel.Focus();
                view.TreeGridPanel.SelectedItem = (TreeGridRow)view.TreeGridPanel.Rows[0];    // Audio: the cursor goes to its start
                // Expected "0 12000": hardware thread 0, and Audio's start, (2200 - 1000) × 10.
                grid = panel.FocusTimeline.HWThread + " " + panel.CursorTime;
                return false;
            }
            // Clicked only once, since label is set straight after.
            if (label == null)
                Click(main, "_MenuItemMicroseconds");      // the grids shown so far have been painted
            label = view.HWTreeGridPanel.VisibleColumns.Cast<TreeGridColumn>().Single(c => c.Identifier == 1).Label;
            if (!label.EndsWith("(us)")) return false;
            Click(main, "_MenuItemNanoseconds");
            return true;
        });
        Assert.Equal("Render 0 11000|TitleThread3 11000 5000", hw0);
        // DrawPrimitive's GPU begin is its kickoff, (1450 - 1000) × 10 = 4500. Its writeback
        // 100000 is 2500 ticks at 500 MHz, or 5000 ns, before the last writeback at 20000, which
        // gives 15000. Draw and Frame show NaN for the GPU.
        Assert.Equal("Frame 1000 10000 NaN NaN|>Draw 2000 5000 NaN NaN|>>DrawPrimitive 3000 4000 4500 15000", render);
        Assert.Equal("DrawPrimitive 4500|Audio TitleThread3", cursor);
        Assert.Equal("0 12000", grid);
        Assert.Equal("CPU Begin (us)", label);
        Assert.Empty(shown);
    }

    [Fact]
    public void TimingCapture_GridsShownAfterAUnitsSwitchNameTheirUnit()
    {
        string labels = null;
        int step = 0;
        Run(new[] { ThreadCapture() }, main => {
            var view = main.MdiChildren.OfType<ThreadView>().SingleOrDefault();
            if (view == null) return false;
            var timelines = Field<ThreadsPanel>(view, "_ThreadsPanel").Timelines;
            // Passes 0 and 2 move timeline 1's cursor; pass 1 moves timeline 0's cursor and
            // switches units.
            if (step < 3) timelines[step == 1 ? 0 : 1].MoveCursor(6000, true);
            if (step == 1) Click(main, "_MenuItemMicroseconds");      // Thread1's grids, shown and painted before, are hidden now
            if (step++ < 2) return false;
            labels = string.Join("|", new TreeGrid[] { view.HWTreeGridPanel, view.TreeGridPanel }.Select(g => g.VisibleColumns.Cast<TreeGridColumn>().Single(c => c.Identifier == 1).Label));
            // Waits until both labels end in "(us)", stopping at step 10 so the assertion reports
            // the labels instead of the run waiting on.
            if (!labels.EndsWith("(us)") && step < 10) return false;
            Click(main, "_MenuItemNanoseconds");
            return true;
        });
        Assert.Equal("CPU Begin (us)|CPU Begin (us)", labels);
    }

    [Fact]
    public void TimingCapture_EachKickoffMovesItsEventsGpuBegin()
    {
        // DrawPrimitive 1300-1400 kicked off at 1450, written back at 96000; DrawPrimitive 1500-1600 kicked off at 2100, at 100000
        string rows = null;
        // The last writeback, 102500, is 20000 ns; 100000 gives 15000, and 96000 is 6500 ticks × 2
        // ns = 13000 earlier, giving 7000. The kickoffs 1450 and 2100 give GPU begins of 4500 and
        // 11000.
        Run(new[] { Capture("kickoffs.pix2", Be(Op(0x44, 1), Op(0x19, 3), 0, 100000000, Op(0x3C, 2), 1000, Op(0x46, 7), A, 0, 0, 0, 0, S, Op(0x3E, 3), 0, 0),
                Event("Frame", 1100, 2800, Be(Op(1, 2, Begin), 1300, Op(1, 2, End | Gpu), 1400, Op(0x38, 2), 1450, Op(1, 2, Begin), 1500, Op(1, 2, End | Gpu), 1600, Op(0x38, 2), 2100)),
                Be(Op(0x39, 2, Begin), 2900, Op(0x39, 2, End), 3000, 0x80000034, 5), BitConverter.GetBytes(96000u), BitConverter.GetBytes(100000u), BitConverter.GetBytes(102500u)) },
            main => { rows = EventRows(main.MdiChildren.OfType<ThreadView>().Single().TreeGridPanel); return true; });
        Assert.Equal("Frame 1000 18000 NaN NaN|>DrawPrimitive 3000 4000 4500 7000|>DrawPrimitive 5000 6000 11000 15000", rows);
    }

    [Fact]
    public void TimingCapture_ASwitchAfterTwoSeconds_ARenamedThread_MarkersWithoutOrAfterTheirName()
    {
        // A runs Frame and the sync, named Render then Draw; C runs from 2.5 s on; B's Physics holds a marker without a name before Jump
        // and Step, whose name follows a page of its hardware thread
        string hw0 = null, physics = null;
        // The switch at 250001000 ticks is (250001000 - 1000) × 10 = 2.5E+09 ns, and Audio spans
        // 2.6E+09 to 2.7E+09. A is named twice, Render and then Draw, and hw0 expects the later
        // name.
        Run(new[] { Capture("late.pix2", Be(Op(0x44, 1), Op(0x19, 3), 0, 100000000, Op(0x3C, 2), 1000, Op(0x46, 7), A, B, 0, 0, 0, S, Op(0x3E, 3), 0, 0),
                Event("Frame", 1100, 2000), Be(Op(0x39, 2, Begin), 2900, Op(0x39, 2, End), 3000, Op(0x45, 3), 250001000, C), Event("Audio", 260001000, 270001000),
                Cat(Be(Op(0x4A, 2 + 2), A), Encoding.ASCII.GetBytes("Render\0\0")), Cat(Be(Op(0x4A, 2 + 2), A), Encoding.ASCII.GetBytes("Draw\0\0\0\0")),
                Be(Op(0x3F, 3), 0, 0), Event("Physics", 1500, 2500, Be(Op(0x15, 2), 1600), Event("Jump", 1700, 1800),
                    Be(Op(0x15, 2), 1900, Op(0x3F, 3), 0, 0), Text(Op(0x16, 1), "Stepping"))) },
            main => {
                var view = main.MdiChildren.OfType<ThreadView>().Single();
                var panel = Field<ThreadsPanel>(view, "_ThreadsPanel");
                hw0 = string.Join("|", panel.HWGridList[0].Rows.Cast<TreeGridRow>().Select(r => r.GetValue(0) + " " + r.GetValue(1) + " " + r.GetValue(2)));
                panel.Timelines[1].MoveCursor(6000, true);
                physics = EventRows(view.TreeGridPanel);
                return true;
            });
        Assert.Equal("Draw 0 2.5E+09|TitleThread3 2.5E+09 2.7E+09", hw0);
        // The marker at 1600, which has no name, reads User Event at 6000; the marker at 1900
        // takes Stepping, the name that follows the next 0x3F words, and sits at 9000.
        Assert.Equal("Physics 5000 15000 NaN NaN|>User Event 6000 6000 NaN NaN|>Jump 7000 8000 NaN NaN|>Stepping 9000 9000 NaN NaN", physics);
        Assert.Empty(shown);
    }

    [Fact]
    public void FrameCaptureAndCpuTrace_ShowTheirTimesAndCounts()
    {
        string rows = null, trace = null;
        float cursor = 0;
        // A frame capture has no GPUBegin word, and the expected times count from Frame's begin at
        // 1100. Frame spans 0-9000, and each row shows DrawPrimitive's GPU span 1000 ns earlier
        // than in a timing capture: 3500-14000.
        Run(new[] { Capture("frame.pix2", Be(Op(0x1A, 2), 0, Op(0x19, 3), 0, 100000000), Frame, SyncAndWritebacks) }, main => {
            var view = main.MdiChildren.OfType<FrameView>().Single();
            rows = EventRows(view.TreeGridPanel);
            // Selecting Draw, 1000-4000, puts the CPU0 cursor at its middle, (1000 + 4000) / 2 =
            // 2500.
            view.TreeGridPanel.SelectedItem = (TreeGridRow)((TreeGridRow)view.TreeGridPanel.Rows[0]).Items[0];
            cursor = Field<TimelinePanel>(view, "_CPU0Panel").CursorTime;
            return true;
        });
        // TRAC v0 from 0x1000: addi, lwz from 0x2000, stw to 0x2004, nop, b back to 0x1000, addi
        string file = Path.Combine(dir, "cpu.pix2");
        // Six instructions, including one branch and one read, each 1 / 6 = 16.67%.
        File.WriteAllBytes(file, Be(0x54524143, 0, 0x1000, 0x38600001, 0x80830000, 0x2000, 0x90830004, 0x2004, 0x60000000, 0x4BFFFFF0, 0x1000, 0x38600001));
        Run(new[] { file }, main => {
            trace = main.MdiChildren.OfType<View>().Single().Controls.OfType<TextBox>().Single().Text;
            return true;
        });
        Assert.Equal("Frame 0 9000 3500 14000|>Draw 1000 4000 3500 14000|>>DrawPrimitive 2000 3000 3500 14000", rows);
        Assert.Equal(2500, cursor);      // the middle of Draw
        Assert.Contains("6 instructions", trace);
        Assert.Contains("1   16.67% branchInstructions", trace);
        Assert.Contains("1   16.67% read instructions", trace);
        Assert.Contains("00002000:", trace);
        Assert.Empty(shown);
    }

    [Fact]
    public void FrameCapture_AMarkerWhoseNameFollowsAnotherOpcode()
    {
        string rows = null;     // the marker Step at 1200, its name after the begin of DrawPrimitive 1300-1400
        // The marker at 1200 gives 1000 ns from Frame's begin; its name comes after
        // DrawPrimitive's begin and still names it.
        Run(new[] { Capture("marker.pix2", Be(Op(0x1A, 2), 0, Op(0x19, 3), 0, 100000000), Event("Frame", 1100, 2000,
                Be(Op(0x15, 2), 1200, Op(1, 2, Begin), 1300), Text(Op(0x16, 1), "Step"), Be(Op(1, 2, End), 1400))) },
            main => { rows = EventRows(main.MdiChildren.OfType<FrameView>().Single().TreeGridPanel); return true; });
        Assert.Equal("Frame 0 9000 NaN NaN|>Step 1000 1000 NaN NaN|>DrawPrimitive 2000 3000 NaN NaN", rows);
        Assert.Empty(shown);
    }

    [Fact]
    public void TimingCapture_SaveAsOpensTheSameAgain_ClosingAChangedUnnamedCaptureAsksToSave()
    {
        string capture = ThreadCapture(), saved = Path.Combine(dir, "saved.pix2"), kept = Path.Combine(dir, "kept.pix2");
        string before = null, title = null, after = null;
        Run(new[] { capture }, main => {
            var view = main.MdiChildren.OfType<ThreadView>().Single();
            before = EventRows(view.TreeGridPanel);
            // Save As to saved.pix2 renames the view "saved Timing View"; reopening that file is
            // expected to give the same rows and the same bytes.
            Click(main, "_MenuItemSaveAs");
            title = view.Text;
            return true;
        }, f => Choose(f, saved));
        Run(new[] { saved }, main => {
            var view = main.MdiChildren.OfType<ThreadView>().Single();
            after = EventRows(view.TreeGridPanel);
            return true;
        });
        string recorded = Path.Combine(dir, "unnamed.pix2");
        // A copy named unnamed.pix2 is marked as needing a rename and as dirty.
        File.Copy(capture, recorded);
        Run(new[] { recorded }, main => {
            PixDoc doc = main.MdiChildren.OfType<ThreadView>().Single().ViewDocument;
            doc.NeedsRename = doc.IsDirty = true;      // as Record Timing leaves the capture it received
            // Exit asks FileHasBeenModified about unnamed. The message box, recognised by its
            // msgbox_text field, is answered Yes, and Save As gets kept.pix2. The copy in dir is
            // then expected to be gone.
            Click(main, "_MenuItemExit");
            return false;
        }, f => {
            if (f.GetType().GetField("msgbox_text", Any) != null) f.DialogResult = DialogResult.Yes;
            else Choose(f, kept);
        });
        Assert.Equal("saved Timing View", title);
        Assert.Equal(before, after);
        Assert.Equal(File.ReadAllBytes(capture), File.ReadAllBytes(saved));
        Assert.Equal(File.ReadAllBytes(capture), File.ReadAllBytes(kept));
        Assert.False(File.Exists(recorded));
        Assert.Equal(new[] { "Save As", Loc.Get("FileHasBeenModified") + "unnamed?", "Save As" }, shown);
    }

    [Fact]
    public void ThreadView_EditFindsCopiesTheGridAndChoosesColumns()
    {
        var finds = new List<string>();
        string menus = null, found = null, copied = null, columns = null;
        Run(new[] { ThreadCapture() }, main => {
            var view = main.MdiChildren.OfType<ThreadView>().Single();
            EventTreeGrid grid = view.TreeGridPanel;
            // With the grid active, the popups offer the grid's commands.
            view.ActiveControl = grid;
            foreach (string menu in new[] { "_MenuItemEdit", "_MenuItemView" })
                typeof(MenuItem).GetMethod("OnPopup", Any).Invoke(Field<MenuItem>(main, menu), new object[] { EventArgs.Empty });
            menus = string.Join(" ", new[] { "_MenuItemCopyGrid", "_MenuItemFind", "_MenuItemGoto" }.Select(m => Field<MenuItem>(main, m).Visible && Field<MenuItem>(main, m).Enabled));
            Click(main, "_MenuItemFind");
            // "draw" is expected to select Draw.
            found = (string)grid.SelectedItem.GetValue(0);
            // The second find, for "absent", is not found.
            Click(main, "_MenuItemFind");
            Click(main, "_MenuItemCopyGrid");
            copied = Clipboard.GetText();
            ((MenuItem)typeof(GpuTreeGrid).GetField("_MenuItem1", Any).GetValue(grid)).PerformClick();
            columns = string.Join(",", grid.VisibleColumns.Cast<TreeGridColumn>().Select(c => c.Label));
            return true;
        }, f => {
            if (f is TreeGridFindDialog find) {
                find.FindText = finds.Count == 0 ? "draw" : "absent";
                finds.Add(find.FindLabel.Text + " " + find.FindText);
                f.DialogResult = DialogResult.OK;
                // The timer runs only for the second find, since finds.Count is 2 right after it
                // is added. Every 100 ms it checks whether the dialog is visible again with a
                // label other than EnterText. It then records that label, expected NotFound, and
                // cancels.
                var again = new Timer { Interval = 100, Enabled = finds.Count == 2 };    // not found: the dialog comes back, cancelled
                again.Tick += (s, e) => {
                    if (!f.Visible || find.FindLabel.Text == Loc.Get("EnterText")) return;
                    again.Dispose();
                    finds.Add(find.FindLabel.Text);
                    f.DialogResult = DialogResult.Cancel;
                };
            }
            else {
                var list = f.Controls.OfType<CheckedListBox>().Single();
                // Unchecks Item, so the chosen columns no longer include it.
                list.SetItemChecked(list.Items.Cast<object>().Select(c => c.ToString()).ToList().IndexOf("Item"), false);
                f.DialogResult = DialogResult.OK;
            }
        });
        Assert.Equal("True True False", menus);      // Goto Item is offered for GPU captures only
        Assert.Equal("Draw", found);
        Assert.Equal(new[] { Loc.Get("EnterText") + " draw", Loc.Get("EnterText") + " absent", Loc.Get("NotFound") }, finds);
        // The copy comes before the column choice, so its tab-separated header still includes
        // Item.
        Assert.Equal(new[] { "Event", "Item", "", "CPU Duration (ns)" }, copied.Split('\n')[0].Split('\t').Take(4).Select(h => h.Trim()));
        Assert.Contains("DrawPrimitive", copied);
        Assert.Equal("Event,,CPU Duration (ns),GPU Duration (ns),CPU Begin (ns),CPU End (ns),GPU Begin (ns),GPU End (ns)", columns);
        Assert.Equal(new[] { "Find", "Find", Loc.Get("SelectColumns") }, shown);     // the dialogs' titles
    }
}
