/*
 * Drives the xuifont tool end to end, and its font library directly, against a copy of a DejaVu
 * font in a fresh temporary folder. The constructor copies the font, writes a code set and makes
 * that folder the current directory, so tests can use relative names; Dispose restores the
 * directory and deletes the folder. Command-line tests start the tool as a separate mono process
 * through Run and check the exit status and the combined output, often after Strip has removed the
 * banner. Other tests read the font with FontFile, patch bytes found through TableAt, or load code
 * sets with Optimizations.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.TV.Tools.FontParser;
using Xunit;
using Xui = Microsoft.TV.Tools.FontOptimizer.FontOptimizer;

// Runs xuifont as a user does: in a folder holding the font, with relative paths. One class, so one test at a time (current directory, console).
public class XuifontTests : IDisposable
{
    const string Font = "/usr/share/fonts/truetype/dejavu/DejaVuSans-ExtraLight.ttf";
    /// <summary>
    /// Each instance gets its own folder named by a new GUID, so files written by one test never
    /// meet another's.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xuifont-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the directory from before
    /// the change below.
    /// </summary>
    readonly string home = Environment.CurrentDirectory;

    public XuifontTests()
    {
        File.Copy(Font, Path.Combine(dir, "f.ttf"));
        // Printable ASCII from 32 to the literal '~', then 0xC0 to 0xFF, then 0x2019 mapped onto
        // the apostrophe; CodeSetKeepsItsCharactersAndTheGlyphsTheyUse expects exactly these
        // codes.
        File.WriteAllText(Path.Combine(dir, "set.xml"),
            "<set><range start='32' end='~'/><range start='0xC0' end='0xFF'/><mapping from='0x2019' to=\"'\"/></set>");
        // Relative names such as f.ttf and d.txt now resolve here, and the child processes started
        // by Run inherit this directory.
        Environment.CurrentDirectory = dir;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = home;
        // The recursive delete also removes every output a test wrote, such as o.ttf or d.txt.
        Directory.Delete(dir, true);
    }

    // Main reads its entry assembly's version, so it runs as its own process: mono xuifont.exe ARGS
    static (int rc, string text) Run(params string[] args)
    {
        // Each argument is wrapped in quotes so that it reaches the tool as one argument.
        var start = new ProcessStartInfo("mono", "\"" + typeof(Xui).Assembly.Location + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (var p = Process.Start(start))
        {
            // Standard output comes first in the returned text, then standard error.
            string text = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            // For example, status 255 cast to sbyte gives -1.
            return ((sbyte)p.ExitCode, text);          // the exit status keeps the low byte of Main's -1
        }
    }

    static string Captured(Action f)
    {
        // Only Console.Out is swapped, so text written to standard error in this process is not
        // captured.
        TextWriter o = Console.Out, w = new StringWriter();
        Console.SetOut(w);
        // The finally block puts the old writer back even if f throws.
        try { f(); return w.ToString(); }
        finally { Console.SetOut(o); }
    }

    [Fact]
    public void BannerAndHelp()
    {
        // No arguments, and the help switch in both prefixes and in upper case.
        foreach (var args in new[] { new string[0], new[] { "-help" }, new[] { "/HELP" }, new[] { "-?" }, new[] { "/?" } })
        {
            var (rc, text) = Run(args);
            Assert.Equal(0, rc);
            Assert.Matches(@"^Microsoft .*version \d+\.\d+.*\r?\nCopyright [\s\S]*Usage: xuifont[\s\S]*/codeset:", text);
        }
    }

    [Fact]
    public void OptimizesAndWritesAFontThatReadsBack()
    {
        // After Strip, empty text means the tool printed no warnings or errors.
        Assert.Equal((0, ""), Strip(Run("f.ttf", "/out:o.ttf")));
        Assert.Equal((0, ""), Strip(Run("o.ttf", "/out:p.ttf")));   // reading o.ttf: loca matches the glyph data
        // Optimizing the output again gives the same bytes.
        Assert.Equal(File.ReadAllBytes("o.ttf"), File.ReadAllBytes("p.ttf"));
        byte[] d = File.ReadAllBytes("o.ttf");
        // Reads a big-endian 32-bit value at byte i.
        Func<int, uint> u32 = i => (uint)(d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]);
        // Adds ceil(n/4) words from at, wrapping in uint; for n = 6 that is 2 words, so a table's
        // padding is included.
        Func<int, int, uint> sum = (at, n) => Enumerable.Range(0, (n + 3) / 4).Aggregate(0u, (s, k) => s + u32(at + 4 * k));
        // TrueType sets head's checkSumAdjustment so that the whole file sums to this value; the
        // file length must also be a multiple of 4, or u32 would read past the end.
        Assert.Equal(0xB1B0AFBA, sum(0, d.Length));
        // Bytes 4 and 5 hold the table count; each 16-byte directory record from offset 12 holds
        // tag, checksum, offset and length, and head's adjustment is at offset 8 in that table.
        for (int t = 12; t < 12 + 16 * (d[4] << 8 | d[5]); t += 16)   // each table's checksum (head's without its adjustment)
            Assert.Equal(u32(t + 4), sum((int)u32(t + 8), (int)u32(t + 12)) - (u32(t) == 0x68656164 ? u32((int)u32(t + 8) + 8) : 0));
    }

    /// <summary>
    /// Removes the two banner lines and the blank line after them, only at the very start of the
    /// text.
    /// </summary>
    static (int, string) Strip((int rc, string text) r) => (r.rc, Regex.Replace(r.text, @"^Microsoft.*\r?\nCopyright.*\r?\n\r?\n", ""));

    [Fact]
    public void DumpsTheOptimizedFont()
    {
        Assert.Equal(0, Run("f.ttf", "/dump:d.txt").rc);
        string dump = File.ReadAllText("d.txt");
        Assert.StartsWith("<font version=", dump);
        Assert.EndsWith("</font>" + Environment.NewLine, dump);
        // Captures each line-start tag followed by a space or '>', drops the root, and expects
        // exactly these seven in ordinal order.
        Assert.Equal(new[] { "cmap", "glyf", "head", "hhea", "hmtx", "loca", "name" },
            Regex.Matches(dump, @"\n<(\w+)[ >]").Cast<Match>().Select(m => m.Groups[1].Value).Where(n => n != "font").OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void CodeSetKeepsItsCharactersAndTheGlyphsTheyUse()
    {
        Assert.Equal(0, Run("f.ttf", "/codeset:set.xml", "/dump:d.txt").rc);
        string dump = File.ReadAllText("d.txt");
        // The lookahead skips code 0xFFFF; ToDictionary would throw if a code appeared twice.
        var chars = Regex.Matches(dump, "code=\"0x(?!FFFF)(\\w+)\" glyphIndex=\"(\\d+)\"").Cast<Match>().ToDictionary(m => Convert.ToInt32(m.Groups[1].Value, 16), m => m.Groups[2].Value);
        // 32 to 126 is 95 codes and 0xC0 to 0xFF is 64.
        Assert.Equal(Enumerable.Range(32, 95).Concat(Enumerable.Range(0xC0, 64)).Append(0x2019), chars.Keys.OrderBy(c => c));
        Assert.Equal(chars[0x27], chars[0x2019]);
        // every glyph left is glyph 0, a character's or a component of one
        var used = chars.Values.Concat(Regex.Matches(dump, "<component [^>]*glyphIndex=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value)).Append("0");
        // The glyphs in the dump must be exactly the used set, listed in ascending index order.
        Assert.Equal(used.Distinct().OrderBy(int.Parse), Regex.Matches(dump, "<glyph index=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void OptsTakeSettingNamesAndRejectOthers()
    {
        // Setting names are matched case-insensitively and can be joined by commas.
        Assert.Equal(0, Run("f.ttf", "/opts:desktopcompatible,DEFAULT", "/out:o.ttf").rc);
        Assert.True(File.Exists("o.ttf"));
        var (rc, text) = Run("f.ttf", "/opts:All,Tiny");
        Assert.Equal(-1, rc);
        Assert.Contains("unknown optimization setting 'Tiny'", text);
    }

    [Fact]
    public void DesktopCompatibleAndDefaultKeepMaxpOS2AndPost()
    {
        foreach (string opts in new[] { "/opts:DesktopCompatible", "/opts:Default" })
        {
            Assert.Equal(0, Run("f.ttf", opts, "/dump:d.txt").rc);
            string dump = File.ReadAllText("d.txt");
            // The "\n<" prefix anchors each tag at the start of a line.
            Assert.All(new[] { "maxp", "OS/2", "post" }, t => Assert.Contains("\n<" + t + " length=", dump));
        }
    }

    // The offset of a table, from the font's directory
    static int TableAt(byte[] d, string tag) => Enumerable.Range(0, d[4] << 8 | d[5]).Select(k => 12 + 16 * k)
        .Where(t => Encoding.ASCII.GetString(d, t, 4) == tag).Select(t => d[t + 8] << 24 | d[t + 9] << 16 | d[t + 10] << 8 | d[t + 11]).Single();

    [Fact]
    public void ACmapSegmentBeyondTheGlyphsIsSkipped()
    {
        byte[] d = File.ReadAllBytes("f.ttf");
        // cmap has a 4-byte header, then 8-byte records; the third record's offset field is at
        // cmap+24 and counts from cmap.
        int cmap = TableAt(d, "cmap"), map = cmap + (d[cmap + 24] << 24 | d[cmap + 25] << 16 | d[cmap + 26] << 8 | d[cmap + 27]);  // the third map, (3,1)
        // In format 4, bytes 6-7 hold segCountX2, so map+16+2*segCountX2 is idDelta[0] and +2 is
        // the high byte of idDelta[1].
        d[map + 16 + 2 * (d[map + 6] << 8 | d[map + 7]) + 2] = 0x80;   // segment 1 (' '..'~'): idDelta 0x80xx, past the last glyph
        File.WriteAllBytes("g.ttf", d);
        var (rc, text) = Run("g.ttf", "/dump:d.txt");
        Assert.Equal(0, rc);
        Assert.Contains("WARNING: Skipping segment", text);
        // 'A' lies in the broken segment, so dropping that segment removes it from the dump.
        Assert.DoesNotContain("code=\"0x0041\"", File.ReadAllText("d.txt"));
    }

    [Fact]
    public void AFontWithoutAWindowsCmapGivesBadFormat()
    {
        byte[] d = File.ReadAllBytes("f.ttf");
        // Records start at cmap+4, 8 bytes each; this is the low byte of record 2's platformID.
        d[TableAt(d, "cmap") + 4 + 2 * 8 + 1] = 0;      // the third map, (3,1), becomes (0,1)
        File.WriteAllBytes("g.ttf", d);
        var (rc, text) = Strip(Run("g.ttf", "/out:o.ttf"));
        Assert.Equal((-1, "xuifont: error: Bad format"), (rc, text.Trim()));
        // The error stops the tool before any output file is created.
        Assert.False(File.Exists("o.ttf"));
    }

    [Fact]
    public void ErrorsPrintTheirMessageAndReturnMinusOne()
    {
        foreach (var (args, message) in new[] {
            (new[] { "/out:o.ttf" }, "no input file"),
            (new[] { "none.ttf" }, "the input file does not exist"),
            (new[] { "f.ttf", "g.ttf" }, "more than one input file"),
            (new[] { "f.ttf", "/out:a", "/out:b" }, "the /out: option is given more than once"),
            (new[] { "f.ttf", "/dump:a", "/DUMP:b" }, "the /dump: option is given more than once"),
            (new[] { "f.ttf", "/codeset:set.xml", "/codeset:set.xml" }, "the /codeset: option is given more than once"),
            (new[] { "f.ttf", "/codeset:none.xml" }, "the code set file does not exist") })
        {
            var (rc, text) = Strip(Run(args));
            Assert.Equal(-1, rc);
            Assert.StartsWith("xuifont: error: " + message, text);
        }
        // Even where /out: is given, an error means no file is created.
        Assert.False(File.Exists("a") || File.Exists("o.ttf"));
    }

    /// <summary>
    /// rangesOrError holds either the expected hex ranges or the expected exception message.
    /// </summary>
    [Theory]
    [InlineData("<r start='a' end='c'/><r start='0x100' end='0x17F'/><r start='48' end='57'/><m from='0x2018' to='39'/><m from='1' to='b'/>", "30-39 61-63 100-17F", "2018>27 31>62")]   // one character is literal
    [InlineData("<r start='a'/>", "Missing \"end\" attribute in codeset <range>", "")]
    [InlineData("<m to='a'/>", "Missing \"from\" attribute in codeset <mapping>", "")]
    [InlineData("<r start='z' end='a'/>", "Invalid codeset <range> (007A,0061)", "")]
    [InlineData("<r start='0x0' end='1'/>", "Invalid codeset <range> (0000,0031)", "")]
    [InlineData("<r start='1' end='0xFFFF'/>", "Invalid codeset <range> (0031,FFFF)", "")]
    [InlineData("<r start='a' end='z'/><r start='A' end='a'/>", "Overlapping codeset range detected: 0x0061 <= 0x0061", "")]
    public void CodeSetFileRules(string xml, string rangesOrError, string mappings)
    {
        // The short tags are expanded; the root element here is <x>, whereas set.xml uses <set>.
        File.WriteAllText("c.xml", "<x>" + xml.Replace("<r ", "<range ").Replace("<m ", "<mapping ") + "</x>");
        var opts = new Optimizations();
        try { opts.LoadCodeSet("c.xml"); }
        catch (Exception e) { Assert.Equal(rangesOrError, e.Message); return; }
        Func<ushort[,], string, string> pairs = (a, f) => string.Join(" ", Enumerable.Range(0, a.GetLength(0)).Select(i => string.Format(f, a[i, 0], a[i, 1])));
        // From the first case: '48'-'57' are decimal (30-39), a single character such as '1' is
        // literal (31), 0x is hex, and ranges come out sorted by start.
        Assert.Equal((rangesOrError, mappings), (pairs(opts.CodeRanges, "{0:X}-{1:X}"), pairs(opts.Mappings, "{0:X}>{1:X}")));
    }

    [Fact]
    public void GlyphUpdateReencodesSimpleAndCompositeGlyphs()
    {
        var font = new FontFile();
        using (var s = File.OpenRead("f.ttf"))
            font.Read(s);
        Glyph a = font.CodeSet.GetCharacter('A').Glyph, aGrave = font.CodeSet.GetCharacter(0xC0).Glyph;
        Assert.True(aGrave.IsComposite && !a.IsComposite);
        string before = Dump(a.Dump);
        // Setting lsb 300 above xMin needs point deltas over 255, so the simple glyph must be
        // re-encoded with wider coordinates.
        a.LeftSideBearing = (short)(a.XMin + 300);                    // Optimize moves the outline so that xMin = lsb (point deltas over 255)
        var opts = new Optimizations { Enabled = true };
        opts.LoadCodeSet("set.xml");
        font.Optimize(opts);
        // Every point's x must move by exactly +300.
        Assert.Equal(Regex.Matches(before, "point x=\"(-?\\d+)\"").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value) + 300),
            Regex.Matches(Dump(a.Dump), "point x=\"(-?\\d+)\"").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)));
        var ms = new MemoryStream();
        Assert.Equal("", Captured(() => font.Write(ms)));   // no "didn't write all data"
        var back = new FontFile();
        ms.Position = 0;
        Assert.Equal("", Captured(() => back.Read(ms)));    // no "didn't consume all data"
        // Comparing whole glyf dumps checks that points, flags and components survive the write
        // and read.
        Assert.Equal(Dump(font.GlyfTable.Dump), Dump(back.GlyfTable.Dump));     // points, flags and components as optimized
        Assert.Contains("<component", Dump(back.CodeSet.GetCharacter(0xC0).Glyph.Dump));
    }

    [Fact]
    public void ATwoByTwoComponentKeepsItsTransform()
    {
        var font = new FontFile();
        using (var s = File.OpenRead("f.ttf"))
            font.Read(s);
        int aGrave = font.CodeSet.GetCharacter(0xC0).Glyph.Index, a = font.CodeSet.GetCharacter('A').Glyph.Index;
        byte[] d = File.ReadAllBytes("f.ttf");
        // Short loca entries store half the offset; +10 skips numberOfContours and the bounding
        // box to reach the first component.
        int loca = TableAt(d, "loca") + 2 * aGrave, at = TableAt(d, "glyf") + 2 * (d[loca] << 8 | d[loca + 1]) + 10;  // short loca
        // A-grave's two components (14 bytes) become one: A mirrored by a 2x2 transform (xscale -1, scale01 0, scale10 0, yscale 1)
        new byte[] { 0, 0x82, (byte)(a >> 8), (byte)a, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0x40, 0 }.CopyTo(d, at);
        File.WriteAllBytes("g.ttf", d);
        Assert.Equal((0, ""), Strip(Run("g.ttf", "/codeset:set.xml", "/dump:d.txt")));   // no "didn't consume all data"
        // The transform values are printed as raw F2Dot14 numbers, so -1 and 1 appear as -16384
        // and 16384.
        Assert.Contains("<transform>0 0 -16384 0 0 16384</transform>", File.ReadAllText("d.txt"));
    }

    /// <summary>
    /// Runs a dump method into a StringWriter and returns the text it wrote.
    /// </summary>
    static string Dump(Action<TextWriter> dump)
    {
        var w = new StringWriter();
        dump(w);
        return w.ToString();
    }
}
