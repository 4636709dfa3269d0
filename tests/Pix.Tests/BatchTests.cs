/*
 * Builds batch captures, image lists and crash dumps word by word, runs PIX on them through Run
 * and checks what its views, messages and written files show. Text and Warning encode the records
 * a frame carries, BatchCapture wraps them in frames, and Write turns any word sequence into a
 * file. Run's form callback answers each file dialog with the next path from a queue, so the menu
 * clicks must come in the same order as the paths. Each test first turns SysMon off in the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Pix;
using XDevkit;
using Xunit;

// Batch captures, -cert and crash dumps, with SysMon off.
public partial class PixTests
{
    /// <summary>
    /// For example, "Bad stride" is 10 bytes plus the 0, which is 11, rounded up to 12, so it takes
    /// three words; each word reads its four bytes in BitConverter's machine byte order.
    /// </summary>
    static uint[] Text(string s)   // a pixcpp stand-in string: its bytes, a 0, zeros up to a whole word
    {
        byte[] b = Encoding.UTF8.GetBytes(s + "\0");
        Array.Resize(ref b, (b.Length + 3) / 4 * 4);
        return Enumerable.Range(0, b.Length / 4).Select(i => BitConverter.ToUInt32(b, 4 * i)).ToArray();
    }

    /// <summary>
    /// The first word has 8 in its top byte and, below it, the count of the words that follow: ev,
    /// priority, fatal and the text. "Bad stride" gives 3 + 3 = 6, so each such warning is 7 words.
    /// </summary>
    static uint[] Warning(uint ev, uint fatal, string text) =>   // a WARNING record of the pixcpp stand-in, priority 1
        new uint[] { 8u << 24 | (uint)(3 + Text(text).Length), ev, 1, fatal }.Concat(Text(text)).ToArray();

    /// <summary>
    /// Each word is written as its four BitConverter bytes with no Swap, unlike the header fields
    /// that BatchCapture swaps.
    /// </summary>
    static void Write(string file, IEnumerable<uint> words) => File.WriteAllBytes(file, words.SelectMany(BitConverter.GetBytes).ToArray());

    // A batch capture as the console writes it: the header, then per frame its time stamp, a CModel word, its GpuData and Last.
    string BatchCapture(string name)
    {
        var words = new List<uint> { 0x4B000002 };
        // Times are in milliseconds, as the expected names show: 1500 lists as "1s" and 125000 as
        // "2m 5s". The 65000 frame has only a warning with fatal 0 and is absent from the frame
        // list, so two of the three frames show.
        var frames = new[] {
            Tuple.Create(1500u, (IEnumerable<uint>) Warning(3, 1, "Bad stride").Concat(Warning(7, 1, "Bad stride")).Concat(Warning(9, 0, "Slow clear"))),
            Tuple.Create(65000u, (IEnumerable<uint>)Warning(1, 0, "Slow clear")),
            Tuple.Create(125000u, (IEnumerable<uint>)Warning(2, 1, "Unresolved tile").Concat(new[] { 1u << 24 | 2 }).Concat(Text("Draw 1"))) };
        foreach (var frame in frames) {
            uint[] data = frame.Item2.ToArray();
            // The GpuData size counts the data plus 2: the first frame's three 7-word warnings
            // give 21 + 2 = 23.
            words.AddRange(new[] { OpcodeInfo.CreateSimpleOpcode(PixFileOpcode.TimeStamp, 2), Swap(frame.Item1), 0x34000001u,
                OpcodeInfo.CreateOpcode(PixFileOpcode.GpuData, true, false), Swap((uint)data.Length + 2) });
            words.AddRange(data);
            words.Add(OpcodeInfo.CreateSimpleOpcode(PixFileOpcode.Last, 1));
        }
        string file = Path.Combine(dir, name);
        Write(file, words);
        return file;
    }

    /// <summary>
    /// StartSysmon is written as 0 before Run, so the run starts with SysMon off.
    /// </summary>
    void NoSysMon() => Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Options").SetValue("StartSysmon", 0);

    /// <summary>
    /// Calls the frame list's private MouseDown handler by reflection at the point (5, 5). In the
    /// first test a left double click shows the selected frame's image and a right click asks
    /// whether to open its data.
    /// </summary>
    static void Mouse(BatchView view, MouseButtons button, int clicks) =>
        view.GetType().GetMethod("listView_Frames_MouseDown", Any).Invoke(view, new object[] { view, new MouseEventArgs(button, clicks, 5, 5, 0) });

    [Fact]
    public void BatchCapture_FramesWarningsImagesErrorLog_SaveOpensAgain_AFrameOpensAsGpuCapture()
    {
        NoSysMon();
        string batch = BatchCapture("batch.pix2"), images = Path.Combine(dir, "images.piximg"), log = Path.Combine(dir, "err.txt"),
            saved = Path.Combine(dir, "saved.pix2");
        // Each image entry is four swapped words: the time in ms, 0, 4 << 16 | 4 for 4x4, and the
        // byte offset into img00.dat, which is 0 and then 64, because 16 pixels take 4 bytes each.
        uint[] name = Text(Path.Combine(dir, "img"));    // the image list: its base name, two 4x4 images at 1 s and 100 s
        Write(images, new[] { OpcodeInfo.CreateSimpleOpcode(PixFileOpcode.ImageBufferHeader, 1 + name.Length) }.Concat(name)
            .Concat(new uint[] { 1000, 0, 4 << 16 | 4, 0, 100000, 0, 4 << 16 | 4, 64 }.Select(Swap)));
        // The 32 pixels, 16 per image, have their index as their blue byte. Pixel (1, 2) of a
        // 4-wide image is index 2 * 4 + 1 = 9, and in the second image 16 + 9 = 25, the numbers in
        // "1s 9" and "1m 40s 25".
        Write(Path.Combine(dir, "img00.dat"), Enumerable.Range(0, 32).Select(i => 0xff000000 | (uint)i));
        // Dequeued in this order by the Load Images, Save Error Log and Save As dialogs, so
        // reordering those clicks hands a dialog the wrong path.
        var paths = new Queue<string>(new[] { images, log, saved });
        Func<Form, bool> skip = f => f is RecordProgress;
        var seen = new List<string>();
        Run(new[] { batch }, main => {
            var view = main.MdiChildren.OfType<BatchView>().Single();
            Func<string> image = () => Field<TextBox>(view, "textBox1").Text + " " + ((Bitmap)Field<PictureBox>(view, "pictureBox_Image").Image).GetPixel(1, 2).B;
            seen.Add(string.Join("|", view.Frames.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text)));
            // Selecting the first frame lists only its fatal warnings, with ev as the prim call: 3
            // and 7, not the non-fatal 9.
            view.Frames.Items[0].Selected = true;
            seen.Add(string.Join("|", Field<ListView>(view, "listView_WarningInfo").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text.Trim())));
            Click(main, "_MenuItemLoadImages");
            seen.Add(image());
            Field<Button>(view, "button_NextImage").PerformClick();
            seen.Add(image());
            Field<Button>(view, "button_PrevImage").PerformClick();
            view.Frames.Items[0].Selected = false;
            // The double click on the 2m 5s frame shows the 100 s image, blue 25, which is the
            // fifth expected entry.
            view.Frames.Items[1].Selected = true;
            Mouse(view, MouseButtons.Left, 2);
            seen.Add(image());
            Click(main, "_MenuItemSaveErrorLog");
            Click(main, "_MenuItemSaveAs");
            // The right click asks "Open the data of this frame?". The callback sets Yes on that
            // form, and a GpuView over a GpuDoc opens.
            Mouse(view, MouseButtons.Right, 1);
            seen.Add(string.Join("|", main.MdiChildren.OfType<GpuView>().Select(v => v.ViewDocument.GetType().Name)));
            return true;
        }, f => { if (skip(f)) return; if (f.GetType().Name == "DialogForm") Choose(f, paths.Dequeue()); else f.DialogResult = DialogResult.Yes; });
        // The file written by Save As must list the same two frames with the same fatal counts
        // when it is opened again.
        Run(new[] { saved }, main => {
            var view = main.MdiChildren.OfType<BatchView>().Single();
            seen.Add(string.Join("|", view.Frames.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text)));
            return true;
        }, f => { if (!skip(f)) f.Close(); });
        Assert.Equal(new[] { "1s 2|2m 5s 1", "1: Bad stride @ prim call 3|1: Bad stride @ prim call 7", "1s 9", "1m 40s 25", "1m 40s 25", "GpuDoc",
            "1s 2|2m 5s 1" }, seen);
        // Each frame is followed by a tab line per warning text giving its fatal count. After a
        // blank line, each text has its total over all frames and its largest count in one frame:
        // Bad stride appears twice in the first frame, so it has total 2 and max 2.
        Assert.Equal("1s\n\t2\tBad stride\n2m 5s\n\t1\tUnresolved tile\n\nBad stride\ttotal 2\tmax 2\nUnresolved tile\ttotal 1\tmax 1\n",
            File.ReadAllText(log));
        Assert.Equal(new[] { "Open the data of this frame?" }, shown.Where(s => s.EndsWith("?")));
    }

    [Fact]
    public void Cert_WritesTheErrorLogOfAFoldersBatchCapturesAndExits()
    {
        NoSysMon();
        Directory.CreateDirectory(Path.Combine(dir, "batches"));
        BatchCapture(Path.Combine("batches", "a.pix2"));
        BatchCapture(Path.Combine("batches", "b.pix2"));
        // The file that is not a capture adds no frame lines, as the count of four tab lines below
        // shows.
        File.WriteAllText(Path.Combine(dir, "batches", "notes.txt"), "not a capture");
        string log = Path.Combine(dir, "cert.txt");
        PixMessageBox.Owner = null;    // as at a fresh start
        // Without an output log name the arguments are incomplete; only the format message,
        // shown[0], is checked from this run.
        Run(new[] { "-cert", Path.Combine(dir, "batches") }, main => true);
        Run(new[] { "-cert", Path.Combine(dir, "batches"), log }, main => true, f => { if (!(f is RecordProgress)) f.Close(); });
        // CreateDelegate with the same target and method gives a delegate equal to the one that
        // was added, so -= removes it from the static Application.Idle event.
        Application.Idle -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), PixMessageBox.Owner, "Cert_Idle");    // it exits the next run too
        Assert.Equal("The format for -cert is: dir_of_files output_log_filename", shown[0]);
        // Two captures of the same frames double each total, 2 + 2 = 4 and 1 + 1 = 2, while each
        // max stays the largest count within a single frame.
        Assert.EndsWith("\nBad stride\ttotal 4\tmax 2\nUnresolved tile\ttotal 2\tmax 1\n", File.ReadAllText(log));
        // Each capture lists two frames with one tab line each, which makes four.
        Assert.Equal(4, File.ReadAllLines(log).Count(l => l.StartsWith("\t")));
    }

    [Fact]
    public void CrashDump_OpenedFromTheConsole_ProcessWritesTheDumps_SaveCannot()
    {
        NoSysMon();
        new XboxManagerClass().DefaultConsole = Kit("devkit");
        Environment.SetEnvironmentVariable("TEMP", Path.Combine(dir, "temp"));
        // The folder file for e:\pix\crashdump.pix2 on the devkit console, with the drive letter
        // lower-cased.
        string onConsole = Path.Combine(dir, "consoles", "devkit", "e", "pix", "crashdump.pix2");
        // After the magic word comes 4. The two output files show that 4 is the length of the mini
        // dump, "mini", and the remaining bytes, "full dump", form the full dump.
        byte[] dump = BitConverter.GetBytes(0x98BADCFE).Concat(BitConverter.GetBytes(4)).Concat(Encoding.ASCII.GetBytes("minifull dump")).ToArray();
        string output = Path.Combine(dir, "Dump");
        Run(new string[0], main => {
            Click(main, "_MenuItemOpenCrashDump");    // none on the console yet
            Directory.CreateDirectory(Path.GetDirectoryName(onConsole));
            File.WriteAllBytes(onConsole, dump);
            Click(main, "_MenuItemOpenCrashDump");
            Field<Button>(main.MdiChildren.OfType<CrashDumpView>().Single(), "_ProcessButton").PerformClick();    // then the view closes
            File.WriteAllBytes(onConsole, dump);
            Click(main, "_MenuItemOpenCrashDump");
            Click(main, "_MenuItemSave");    // a received dump has no name yet: Save As, then it can't
            return true;
        }, f => { if (f is RecordProgress) return; if (f.GetType().Name == "DialogForm") Choose(f, output + ".pix2"); else f.Close(); });
        // By the end, the dump is no longer on the console.
        Assert.False(File.Exists(onConsole));
        // Both names come from the path chosen in Save As, Dump.pix2, with the extension replaced
        // by _mini.dmp and _full.dmp.
        Assert.Equal("mini", File.ReadAllText(output + "_mini.dmp"));
        Assert.Equal("full dump", File.ReadAllText(output + "_full.dmp"));
        Assert.False(File.Exists(output + ".pix2"));
        // Filtering on a space picks the messages and both "Save As" captions out of everything
        // that was shown.
        Assert.Equal(new[] { Loc.Get("NoCrashDump"), "Save As", string.Format(Loc.Get("ProcessCrashDumpOK"), output + "_mini.dmp", output + "_full.dmp"),
            "Save As", Loc.Get("CantSave") }, shown.Where(s => s.Contains(" ")));
    }
}
