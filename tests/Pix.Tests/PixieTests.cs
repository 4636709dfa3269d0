/*
 * Writes a GPU capture and drives the Pixie analysis menu on it, first against a console that does
 * not connect and then against one that does. It checks the messages shown, the status text, the
 * title file the console receives, the measured event spans, the overview and warning lists, and
 * where the timeline sits. AnalysisCapture sets the default console and PIX's registry options,
 * and returns the path of the file it writes under dir; both tests share it. The second test opens
 * a batch capture while the analysis is still connected and reads each GPU view's frame buffer
 * status. Both tests point _NT386TREE at dir, write idw\pixie.xex beneath it, and clear the
 * variable before asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Pix;
using XDevkit;
using View = Pix.View;
using Xunit;

public partial class PixTests
{
    // A GPU capture, its GpuData in pixcpp's record layout: group "Scene" { Draw 0: stats of every column but the analysis's
    // measured start and duration (12, 13); Draw 1: a warning on Draw 1 (item 2) and a scene overview item of pixie's }: 600
    // and 37 words. PIX starts on the console devkit, SysMon off, asking nothing before the analysis or on closing.
    string AnalysisCapture()
    {
        new XboxManagerClass().DefaultConsole = Kit("devkit");
        // CreateSubKey opens the key if it already exists, so these values overwrite whatever an
        // earlier run left under the current user.
        RegistryKey options = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Options");
        options.SetValue("StartSysmon", 0);
        options.SetValue("DisableAnalysisWarning", 1);
        options.SetValue("DisableSaveWarning", 1);
        // Packs a string as UTF-8 followed by one to four NULs, so its byte count is a multiple of
        // four: "Scene" (5 bytes) gets 3 NULs and "Draw" (4 bytes) gets 4, making 8 bytes, or 2
        // words, for each. The words are read in machine byte order.
        Func<string, uint[]> text = s => { byte[] b = Encoding.UTF8.GetBytes(s + "\0".PadRight(4 - s.Length % 4, '\0'));
            return Enumerable.Range(0, b.Length / 4).Select(i => BitConverter.ToUInt32(b, 4 * i)).ToArray(); };
        // A record is one header word, with the kind in the top byte and the payload's word count
        // below it, followed by the parts' words in order: rec(5, {{t, one}}) gives {0x05000002,
        // t, one}, and rec(3, none) gives the single word 0x03000000.
        Func<uint, uint[][], uint[]> rec = (kind, parts) => { uint[] w = parts.SelectMany(p => p).ToArray(); return new[] { kind << 24 | (uint)w.Length }.Concat(w).ToArray(); };
        uint one = BitConverter.ToUInt32(BitConverter.GetBytes(1f), 0), two = BitConverter.ToUInt32(BitConverter.GetBytes(2f), 0);
        uint[] found = { uint.MaxValue, 1, two, 0, 0, 0, 0, 0 };
        // Scene's begin record (3 words), 198 kind-5 records of 3 words each (columns 0 to 199
        // except 11 and 12, 594 words) and the first Draw (3 words) make 600 words. The warning
        // (17 words: its header, 8 words, and a 28-character name padded to 8 words), the overview
        // (17) and the second Draw (3) make 37. These are the 0+600 and 600+37 expected below.
        uint[] capture = new[] {
            rec(2, new[] { text("Scene") }) }.Concat(Enumerable.Range(0, 200).Where(t => t != 11 && t != 12).Select(t => rec(5, new[] { new[] { (uint)t, one } })))
            .Concat(new[] { rec(1, new[] { text("Draw") }), rec(9, new[] { new uint[] { 1, 1, 0, 0, 0, 0, 0, 0 }, text("PixWarning_Event_DoubleDepth") }),
            rec(10, new[] { found, text("PixOverview_HierarchicalBenefit") }), rec(1, new[] { text("Draw") }), rec(3, new uint[0][]) }).SelectMany(r => r).ToArray();
        // The length word counts the capture's words plus two, and a single word closes the file
        // after them.
        uint[] words = new uint[] { 0x34000002, 0, Swap(0x80000020), Swap((uint)capture.Length + 2) }.Concat(capture).Concat(new[] { Swap(0x01000018) }).ToArray();
        string file = Path.Combine(dir, "analysis.pix2");
        // Each word goes to disk as its four BitConverter bytes, in machine order.
        File.WriteAllBytes(file, words.SelectMany(BitConverter.GetBytes).ToArray());
        return file;
    }

    [Fact]
    public void StartStopAnalysis_PixieOnTheAnalysisConsoleMeasuresTheCapture_WithoutOneTheCodesMessage()
    {
        string capture = AnalysisCapture();
        Action<Form> answer = f => { if (!(f is RecordProgress)) f.Close(); };     // the progress closes itself
        // On nokit the analysis cannot connect: the callback clicks Pixie once and returns true,
        // and every form but the progress is closed.
        Run(new[] { "-a", "nokit", capture }, main => { Click(main, "_MenuItemPixie"); return true; }, answer);
        Assert.Equal(new[] { "", Loc.Get("UnableConnectAnalysis") }, shown);     // "": the progress, which has no title

        // Directory.CreateDirectory(dir\idw).Parent is dir itself, so _NT386TREE names dir.
        Environment.SetEnvironmentVariable("_NT386TREE", Directory.CreateDirectory(Path.Combine(dir, "idw")).Parent.FullName);
        File.WriteAllText(Path.Combine(dir, "idw", "pixie.xex"), "the analysis title");     // Pix.exe's own is beside it, not the test's
        string seen = null, title = null;
        // This callback runs over several passes: only the first clicks Pixie, and seen ?? keeps
        // the first pass's status and title file text.
        Run(new[] { "-a", Kit("pc1"), capture }, main => {
            var doc = (GpuDoc)((View)main.ActiveMdiChild).ViewDocument;
            if (seen == null)
                Click(main, "_MenuItemPixie");
            seen = seen ?? Status(main) + "|" + File.ReadAllText(Path.Combine(dir, "consoles", "pc1", "title"));
            // While the document still has _MoreWarnings set, the pass returns false before
            // reading rows, lists or the timeline.
            if (Field<bool>(doc, "_MoreWarnings"))
                return false;
            var view = (View)doc.ViewList[0];
            // Prints column 13 and then column 12 of each event row, as "13+12". These are the
            // word offsets and lengths of the two Draw records: 0+600 and 600+37.
            seen += "|" + string.Join(" ", new[] { 0, 1 }.Select(e => doc.GetEventRow(e).GetValue(13) + "+" + doc.GetEventRow(e).GetValue(12)))
                + "|" + string.Join(" ", Field<ListView>(Field<object>(view, "_Overview"), "_SceneOverview").Items.Cast<ListViewItem>().Select(i => i.Text))
                + "|" + string.Join(" ", Field<ListView>(Field<object>(view, "_Warnings"), "_EventWarnings").Items.Cast<ListViewItem>().Select(i => i.Text));
            Control timeline = Field<Control>(view, "_TimelinePanel");     // hidden at open (no measured times), on its view once measured
            // True when the timeline's on-screen rectangle lies inside the view's client area.
            seen += "|" + view.RectangleToScreen(view.ClientRectangle).Contains(timeline.RectangleToScreen(timeline.ClientRectangle));
            // The second click disconnects; title is expected to read "False" with nothing after
            // it, so the title file is empty by then.
            Click(main, "_MenuItemPixie");
            title = main.Pixie.IsConnected + File.ReadAllText(Path.Combine(dir, "consoles", "pc1", "title"));
            return true;
        }, answer);
        Assert.Equal(@"Connected to devkit|xe:\PIX\pixie.xex|0+600 600+37|Hierarchical Z rejected 2.0% of the pixels.|2|True", seen);
        Environment.SetEnvironmentVariable("_NT386TREE", null);
        Assert.Equal("False", title);
        // This run adds one more untitled form to what was shown.
        Assert.Equal(new[] { "", Loc.Get("UnableConnectAnalysis"), "" }, shown);
    }

    [Fact]
    public void WhileTheAnalysisIsConnected_ABatchFramesDataOpensAsGpuCapture()
    {
        string capture = AnalysisCapture(), batch = BatchCapture("batch.pix2"), seen = null;
        Environment.SetEnvironmentVariable("_NT386TREE", Directory.CreateDirectory(Path.Combine(dir, "idw")).Parent.FullName);
        File.WriteAllText(Path.Combine(dir, "idw", "pixie.xex"), "the analysis title");
        Run(new[] { "-a", Kit("pc1"), capture }, main => {
            // Pixie is clicked only while disconnected, so later passes do not disconnect it
            // before the batch opens.
            if (!main.Pixie.IsConnected)
                Click(main, "_MenuItemPixie");
            if (Field<bool>(main.MdiChildren.OfType<GpuView>().Single().ViewDocument, "_MoreWarnings"))
                return false;
            Click(main, "_MenuItemOpen");     // a batch capture, the analysis still connected
            var view = main.MdiChildren.OfType<BatchView>().Single();
            view.Frames.Items[0].Selected = true;
            Mouse(view, MouseButtons.Right, 1);     // its frame buffer tab waits for the analysis's image
            // The expected value holds two statuses: one GPU view shows nothing, and the other
            // shows RetrievingImage.
            seen = string.Join("|", main.MdiChildren.OfType<GpuView>().Select(v => Field<StdImage>(page(v, "Frame Buffer"), "_ImagePanel").ImageStatus.Text));
            Click(main, "_MenuItemPixie");
            return true;
        }, f => { if (f.GetType().Name == "DialogForm") Choose(f, batch); else if (!(f is RecordProgress)) f.DialogResult = DialogResult.Yes; });
        Environment.SetEnvironmentVariable("_NT386TREE", null);
        Assert.Equal("|" + Loc.Get("RetrievingImage"), seen);
    }
}
