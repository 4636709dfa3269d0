/*
 * Tests opening, browsing, saving and exporting a GPU capture that GpuCapture builds word by word.
 * GpuCapture packs each record as a header word and its payload, surrounds the records with fixed
 * leading words, render data and a final word, and writes the .pix2 file. It also writes a UPDB
 * and sets the Options registry values the runs depend on. Show flattens a tree grid, children
 * after their parent, into one string so a single assert covers the whole tree. Tests answer file
 * dialogs from a queue in the order their actions open them, and some run twice to check what
 * survives to the next start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Pix;
using Xunit;

// GPU captures: open, the GPU view's tabs, save and export, on a capture in the pixcpp stand-in's record layout.
public partial class PixTests
{
    // A GPU capture: the Gpu opcode, one GpuData opcode holding the stand-in's records (stubs/pixcpp/pixcpp.c), the Last opcode.
    // Then two words of render data. Events: 0 Clear, 1 DrawIndexedVertices 1 (in "Frame" > "Shadow pass"), the marker "Shadows done, 2 left", 2 DrawIndexedVertices 2
    // (with a warning), 3 Resolve, 4 Swap. The vertex shader names its UPDB, written to <dir>/updb, which Options searches.
    string GpuCapture(string name = "gpu", string warning = "Draw with no render target bound")
    {
        // Holds every record's words in order; its length feeds one of the leading words.
        var gpu = new List<uint>();
        // Strings become UTF-8 with a closing NUL, padded to whole words. Floats keep their bit
        // pattern and ints are cast unchecked, so a negative int would wrap.
        Action<int, object[]> rec = (kind, items) => {
            var w = new List<uint>();
            foreach (object o in items) {
                if (o is string s) {
                    byte[] b = Encoding.UTF8.GetBytes(s + "\0");
                    // Rounds the byte count up to a multiple of 4: "Clear" plus NUL is 6 bytes,
                    // and (6 + 3) / 4 * 4 = 8, two words.
                    Array.Resize(ref b, (b.Length + 3) / 4 * 4);
                    for (int i = 0; i < b.Length; i += 4) w.Add(BitConverter.ToUInt32(b, i));
                }
                else w.Add(o is float f ? BitConverter.ToUInt32(BitConverter.GetBytes(f), 0) : unchecked((uint)(int)o));
            }
            // The header holds the kind in the top 8 bits and the payload word count below, so
            // rec(1, "Clear") writes 0x01000002 and then two words.
            gpu.Add((uint)kind << 24 | (uint)w.Count);
            gpu.AddRange(w);
        };
        // For example stat(13, 0) writes rec(5, {12, 0f}), three words with the header.
        Action<int, float> stat = (column, value) => rec(5, new object[] { column - 1, value });   // statistic type = column - 1
        rec(2, new object[] { "Frame" });
        rec(2, new object[] { "Shadow pass" });
        rec(6, new object[] { 0, "D3DRS_ZENABLE", "TRUE", "0N" });
        stat(13, 0); stat(12, 1000);
        rec(1, new object[] { "Clear" });
        rec(7, new object[] { 1, "// Debug Info:\n//   PDB path: \"xe:\\updb\\shadow.updb\"\n// PDB hint 0a1b2c3d-00000000-00000001\n    vs_3_0\n" });
        rec(7, new object[] { 0, "    ps_3_0\n    mov oC0, c0\n" });
        rec(11, new object[] { "xe:\\updb\\shadow.updb" });
        rec(6, new object[] { 2, "DRAW_INDX", "0x00030000", "" });
        stat(1, 300); stat(15, 100); stat(40, 60); stat(166, 30); stat(164, 200); stat(170, 1000); stat(13, 1000); stat(12, 2000);
        rec(1, new object[] { "DrawIndexedVertices 1" });
        rec(3, new object[0]);
        rec(4, new object[] { "Shadows done, 2 left" });
        rec(6, new object[] { 0, "D3DRS_ZENABLE", "FALSE", "0N" });
        stat(1, 600); stat(15, 200); stat(40, 200); stat(166, 0); stat(13, 3000); stat(12, 3000);
        rec(1, new object[] { "DrawIndexedVertices 2" });
        rec(8, new object[] { 2, 1, 0, warning });
        stat(13, 6000); stat(12, 500);
        rec(1, new object[] { "Resolve" });
        rec(3, new object[0]);
        rec(1, new object[] { "Swap" });
        // The first word is written as it is; the two beside it go through Swap, and one of them
        // counts the record words plus two.
        var words = new List<uint> { 0x34000002, 0, Swap(0x80000000 | 32), Swap((uint)gpu.Count + 2) };
        words.AddRange(gpu);
        words.AddRange(new[] { Swap(0x80000000 | 34), Swap(4), 0xCAFE0001, 0xCAFE0002, Swap(24) });   // render data, Last
        string file = Path.Combine(dir, name + ".pix2");
        // BitConverter writes each word in the machine's byte order, which is why Swap is applied
        // to some words first.
        File.WriteAllBytes(file, words.SelectMany(BitConverter.GetBytes).ToArray());
        // The UPDB is written where the second Options search path points; the first names a
        // directory the test never creates, so the lookup must move on.
        Directory.CreateDirectory(Path.Combine(dir, "updb"));
        File.WriteAllText(Path.Combine(dir, "updb", "shadow.updb"), "<shader-pdb version=\"2712\">\n <files>\n"
            + "  <file id=\"0\" path=\"shadow.hlsl\">float4 main(float4 p : POSITION) : POSITION\n{\n    return p;\n}</file>\n </files>\n"
            + " <shaders>\n  <shader entrypoint=\"main\" pdbHint=\"0a1b2c3d-00000000-00000001\">\n   <sourcemap>\n"
            + "    <statement pc=\"0\" file=\"0\" line=\"3\"/>\n   </sourcemap>\n  </shader>\n </shaders>\n</shader-pdb>\n");
        // These values are written to HKEY_CURRENT_USER before Run, so the application reads them
        // when it starts.
        RegistryKey options = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Options");
        options.SetValue("StartSysmon", 0);
        options.SetValue("DisableSaveWarning", 1);     // opening computes the statistics, which makes the capture changed
        options.SetValue("UPDBSearchPaths", Path.Combine(dir, "none") + ";" + Path.Combine(dir, "updb"));
        return file;
    }

    static IEnumerable<TreeGridRow> Rows(System.Collections.IEnumerable rows) =>     // each row, then its children
        rows.Cast<TreeGridRow>().SelectMany(r => new[] { r }.Concat(Rows(r.Items ?? new System.Collections.ArrayList())));

    /// <summary>
    /// NaN cells print as "-", as in the expected rows for events with no statistics, and other
    /// floats print with ToString.
    /// </summary>
    static string Show(TreeGrid grid, params int[] columns) => string.Join("|", Rows(grid.Rows)
        .Select(r => string.Join(" ", columns.Select(c => r.GetValue(c) is float f ? (float.IsNaN(f) ? "-" : f.ToString()) : r.GetValue(c)))));

    [Fact]
    public void GpuCapture_ShowsEventTreeStatisticsAndTimeline_AChangedColumnOrderIsUsedAtTheNextStart()
    {
        string capture = GpuCapture(), rows = null;
        bool timeline = false;
        int[] order = null;
        Run(new[] { capture }, main => {
            GpuView view = main.MdiChildren.OfType<GpuView>().Single();
            // In the expected rows Frame's column 1 is 900, the 300 and 600 the two draws record
            // with stat(1, …).
            rows = Show(view.TreeGridPanel, 0, 6, 14, 1, 173, 176, 182);
            timeline = Field<Control>(view, "_TimelinePanel").Visible;
            Field<MenuItem>(view.TreeGridPanel, "_MenuItem1").PerformClick();     // Select Columns: GPU Event up before Item
            return true;
        }, f => {
            // This second callback handles the dialog the Select Columns item opens.
            var list = Field<CheckedListBox>(f, "_List");
            // Moving entry 2 up puts it at index 1; OK applies it and the order is saved.
            list.SelectedIndex = 2;
            Field<Button>(f, "_Up").PerformClick();
            ((Button)f.AcceptButton).PerformClick();
        });
        // A fresh Run reads the column order back at start-up, so it only matches if the moved
        // order was kept.
        Run(new[] { capture }, main => {
            order = main.MdiChildren.OfType<GpuView>().Single().TreeGridPanel.VisibleColumns.Cast<TreeGridColumn>().Select(c => c.Identifier).Take(4).ToArray();
            return true;
        });
        Assert.Equal("Frame 0 3 900 10 80 32000|Shadow pass 1 1 300 30 80 32000|Clear 2 0 - - - -|DrawIndexedVertices 1 3 1 300 30 80 32000|"
            + "Shadows done, 2 left 4 1 - - - -|DrawIndexedVertices 2 5 2 600 0 - -|Resolve 6 3 - - - -|Swap 7 4 - - - -|Totals 8 4 900 10 80 32000", rows);
        Assert.True(timeline);
        Assert.Equal(new[] { 0, 14, 6, 1 }, order);
        Assert.Equal(new[] { "Select Columns..." }, shown);
    }

    [Fact]
    public void GpuView_TabsFollowTheSelectedEvent_DetachAndBack_SaveImageAndCommands()
    {
        string capture = GpuCapture(), dds = Path.Combine(dir, "rt.dds"), xml = Path.Combine(dir, "commands.pixxml");
        var seen = new List<string>();
        // The command XML is saved before the DDS image, so the queue lists them in that order.
        var files = new Queue<string>(new[] { xml, dds });
        Run(new[] { capture }, main => {
            GpuView view = main.MdiChildren.OfType<GpuView>().Single();
            var doc = (GpuDoc)view.ViewDocument;
            doc.GotoItem(doc.FindItem(3));     // DrawIndexedVertices 1
            Func<string, TabPage> tab = text => view.Tabs.TabPages.Cast<TabPage>().Single(p => p.Text == text);
            var pages = view.Tabs.TabPages.Cast<TabPage>().ToArray();
            foreach (TabPage page in pages)
                view.Tabs.SelectedTab = page;   // each tab shows the event (the stand-in renders nothing)
            view.Tabs.SelectedTab = tab("Shaders");
            // The vertex shader text shows the mapped UPDB line marked with an arrow, proving the
            // UPDB was found through the search paths.
            seen.Add(Field<RichTextBox>(page(view, "Shaders"), "_VertexShader").Text.Contains("====>     return p;").ToString());
            view.Tabs.SelectedTab = tab("D3D State");
            seen.Add(Show(((TreeGrid)page(view, "D3D State")), 0, 1));
            view.Tabs.SelectedTab = tab("Command Buffer");
            var commands = (CommandListView)page(view, "Command Buffer");
            seen.Add(Show(commands, 0, 1));
            // The handler is invoked directly with null sender and args, so it must not use
            // either.
            commands.GetType().GetMethod("_SaveButton_MouseDown", Any).Invoke(commands, new object[] { null, null });
            view.Tabs.SelectedTab = tab("Warnings");
            ListView warnings = Field<ListView>(page(view, "Warnings"), "_EventWarnings");
            warnings.Items[0].Selected = true;   // goes to the warning's event
            seen.Add(warnings.Items[0].SubItems[2].Text + " -> " + view.TreeGridPanel.SelectedItem.GetValue(0));
            view.Tabs.SelectedTab = tab("Frame Buffer");     // the analysis console's image for render target 0 of event 2
            // Eleven words (44 bytes) of image data for the Frame Buffer tab; the expected result
            // is an image of 2 by 1.
            uint[] image = { 0, 0, 1, 2, 2, 1, 0, 1, 0, 0xff102030, 0xff405060 };
            // Each word is split high byte first, so 0xff102030 becomes ff 10 20 30.
            doc.SetGpuData(0x40000005, image.SelectMany(w => new[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w }).ToArray(), 44);
            seen.Add(Field<StdImage>(page(view, "Frame Buffer"), "_ImagePanel").Picture.Image.Size.ToString());
            // The DDS save asks for its path, which takes the second queued name.
            Field<MenuItem>(page(view, "Frame Buffer"), "_DDSMenuItem").PerformClick();
            TreeGrid d3d = (TreeGrid)page(view, "D3D State");
            view.Tabs.SelectedTab = tab("D3D State");     // the shown tab detaches, another is shown in its place
            // The tab whose menu was used is set by hand before the Detach item is clicked.
            view.Tabs.GetType().GetField("_DetachSender", Any).SetValue(view.Tabs, tab("D3D State"));
            Field<MenuItem>(view.Tabs, "_MenuItem1").PerformClick();
            TabView detached = main.MdiChildren.OfType<TabView>().Single();
            doc.GotoItem(doc.FindItem(5));     // DrawIndexedVertices 2: the detached D3D state follows
            // Detaching leaves 11 tabs in the view; after the move the detached grid shows event
            // 5's state, D3DRS_ZENABLE FALSE, and lies within its window.
            seen.Add(detached.Text + " " + view.Tabs.TabPages.Count + " " + view.Tabs.SelectedTab.Visible + " " + Show(d3d, 0, 1) + " "
                + detached.RectangleToScreen(detached.ClientRectangle).Contains(d3d.RectangleToScreen(d3d.ClientRectangle)));   // on the window
            d3d.Focus();     // clicked into, then closed
            detached.Close();
            // Closing the detached window puts the tab back, 12 in all, and it is selected again.
            seen.Add(view.Tabs.TabPages.Count + " " + view.Tabs.SelectedTab.Text);
            return true;
        }, f => Choose(f, files.Dequeue()));
        Assert.Equal(new[] { "True", "D3DRS_ZENABLE TRUE", "DRAW_INDX 0x00030000", "Draw with no render target bound -> DrawIndexedVertices 2",
            "{Width=2, Height=1}", "gpu D3D State 11 True D3DRS_ZENABLE FALSE True", "12 D3D State" }, seen);
        // 128 bytes are the DDS magic and header; 8 are the two 32-bit pixels of the 2 by 1 image.
        Assert.Equal(128 + 8, File.ReadAllBytes(dds).Length);
        Assert.Contains("<command name=\"DRAW_INDX\" value=\"0x00030000\"/>", File.ReadAllText(xml));
    }

    static Control page(GpuView view, string text) => view.Tabs.TabPages.Cast<TabPage>().Single(p => p.Text == text).Controls[0];

    [Fact]
    public void GpuCapture_SaveAsKeepsTreeStatsAndUpdb_SaveAsRtl_ExportCsv()
    {
        Environment.SetEnvironmentVariable("_NTROOT", dir);    // the Internal menu (Save As RTL)
        string capture = GpuCapture(), saved = Path.Combine(dir, "saved.pix2"), rtl = Path.Combine(dir, "gpu.pixrtl");
        string leaves = Path.Combine(dir, "leaves.csv"), tree = Path.Combine(dir, "tree.csv"), before = null, after = null, shader = null;
        var files = new Queue<string>(new[] { saved, rtl, leaves, tree });
        Run(new[] { capture }, main => {
            GpuTreeGrid grid = main.MdiChildren.OfType<GpuView>().Single().TreeGridPanel;
            before = Show(grid, 0, 6, 14, 1, 12, 13, 173);
            Click(main, "_MenuItemSaveAs");
            Click(main, "_MenuItemSaveAsRTL");
            Field<MenuItem>(grid, "_MenuItem2").PerformClick();     // Export CSV
            Field<MenuItem>(grid, "_MenuItem3").PerformClick();     // Export CSV with the hierarchy
            return true;
        }, f => Choose(f, files.Dequeue()));
        Directory.Delete(Path.Combine(dir, "updb"), true);     // the saved capture carries the UPDB
        Run(new[] { saved }, main => {
            GpuView view = main.MdiChildren.OfType<GpuView>().Single();
            after = Show(view.TreeGridPanel, 0, 6, 14, 1, 12, 13, 173);
            ((GpuDoc)view.ViewDocument).GotoItem(((GpuDoc)view.ViewDocument).FindItem(3));
            view.Tabs.SelectedTab = view.Tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Shaders");
            shader = Field<RichTextBox>(page(view, "Shaders"), "_VertexShader").Text;
            return true;
        });
        // The saved capture gives the same rows and statistics as the original.
        Assert.Equal(before, after);
        Assert.Contains("====>     return p;", shader);
        byte[] words = File.ReadAllBytes(capture);     // the GpuData records and the 5 words the end of a command buffer gets
        // Skipping 16 bytes drops the four leading words, and length - 36 drops those plus the
        // five trailing ones, so the RTL must be exactly the record words followed by 20 zero
        // bytes.
        Assert.Equal(words.Skip(16).Take(words.Length - 36).Concat(new byte[20]), File.ReadAllBytes(rtl));
        // The last 20 bytes less the final word are the four render data words, compared as
        // comma-joined byte lists.
        Assert.Contains(string.Join(",", words.Skip(words.Length - 20).Take(16)), string.Join(",", File.ReadAllBytes(saved)));  // render data
        // The regex keeps each line's first CSV field, quoted when it contains a comma, as the
        // marker does. Skip(1) drops the header, and only leaves and Totals are listed.
        Assert.Equal(new[] { "/Frame/Shadow pass/Clear", "/Frame/Shadow pass/DrawIndexedVertices 1", "\"/Frame/Shadows done, 2 left\"",
            "/Frame/DrawIndexedVertices 2", "/Frame/Resolve", "/Swap", "/Totals" }, File.ReadAllLines(leaves).Skip(1).Select(l => Regex.Match(l, "^(\"[^\"]*\"|[^,]*)").Value));
        // The hierarchy export has one line for each of the 8 tree rows and one for Totals.
        Assert.Equal(9, File.ReadAllLines(tree).Length - 1);
        // Every entry in shown must start with Save or Export.
        Assert.DoesNotContain(shown, s => !s.StartsWith("Save") && !s.StartsWith("Export"));
    }

    [Fact]
    public void GpuView_TheMeshTabsViewsDraggedShutByTheirSplitter_OpenAgain()
    {
        string capture = GpuCapture(), sizes = null;
        Run(new[] { capture }, main => {
            GpuView view = main.MdiChildren.OfType<GpuView>().Single();
            view.Tabs.SelectedTab = view.Tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Mesh");
            TabControl views = Field<TabControl>(page(view, "Mesh"), "_ViewTab");
            Splitter splitter = Field<Splitter>(page(view, "Mesh"), "_Splitter");
            // The first position is kept so the splitter can be dragged back to it afterwards.
            int height = splitter.SplitPosition;
            splitter.SplitPosition = splitter.MinSize;     // dragged up as far as it goes
            // At its minimum position the views' tab page is 0 pixels high.
            sizes = views.TabPages[0].Height + " ";
            splitter.SplitPosition = height;
            // Once restored, the page height must equal the mesh image's height.
            sizes += views.TabPages[0].Height == Field<PictureBox>(page(view, "Mesh"), "_Object").Image.Height;     // its views fill it again
            return true;
        });
        Assert.Equal("0 True", sizes);
    }

    [Fact]
    public void GpuView_TheSecondLineOfAWarningSelected_StaysAtItsEvent()
    {
        // The newline in the warning gives two rows in the Warnings list.
        string capture = GpuCapture(warning: "Draw with no render target bound\nBind one before the draw"), seen = null;
        Run(new[] { capture }, main => {
            GpuView view = main.MdiChildren.OfType<GpuView>().Single();
            view.Tabs.SelectedTab = view.Tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Warnings");
            ListView warnings = Field<ListView>(page(view, "Warnings"), "_EventWarnings");
            warnings.Items[0].Selected = true;     // goes to the warning's event
            warnings.Items[1].Selected = true;     // its second line, which names no event
            // The second line names no event, so the selection stays on DrawIndexedVertices 2 from
            // the first line.
            seen = warnings.Items[1].SubItems[2].Text + " -> " + view.TreeGridPanel.SelectedItem.GetValue(0);
            return true;
        });
        Assert.Equal("Bind one before the draw -> DrawIndexedVertices 2", seen);
    }
}
