/*
 * Tests the shader debugger panel on a trace file that DebugTrace writes, reading and driving the
 * panel's private controls by field name. DebugTrace writes an HLSL file, its include and a UPDB
 * that maps trace PCs to source lines and describes three constants and one variable. It then
 * writes the trace, whose instructions run in the order PC 0, 1, 3, 4, 2. The static helpers find
 * the one panel, turn list views and tree grids into strings, press toolbar buttons and report the
 * file and line of the PC marker. Margin fakes a click in the breakpoint margin. Each test gathers
 * strings inside its Run callback and asserts on them after the run ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pix;
using View = Pix.View;
using Xunit;

// The shader debugger: File > Open (here the command line) of a .trace, on a trace, its UPDB and sources that the tests write.
public partial class PixTests
{
    // A pixel shader of five instructions: main (shader.hlsl) multiplies the colour by the constant tint (the table also holds
    // two 2x2 matrices m and a struct s, that the code leaves unused), calls brighten
    // (common.hlsli) and writes oC0. Each trace instruction is one source line (pc n is PC 2n); the call sets csp and cs0.
    string DebugTrace(string pdbPathHint = null)
    {
        // All three files go under the test's dir, and the UPDB records the two source paths in
        // full, so tabs and breakpoints key on these exact paths.
        string hlsl = Path.Combine(dir, "shader.hlsl"), hlsli = Path.Combine(dir, "common.hlsli"), updb = Path.Combine(dir, "shader.updb");
        File.WriteAllText(hlsl, "#include \"common.hlsli\"\nfloat4 tint : register(c0);\n\nfloat4 main(float4 color : COLOR0) : COLOR0\n{\n" +
            "    float4 c = color * tint;\n    c.rgb = brighten(c.rgb);\n    return c;\n}\n");
        File.WriteAllText(updb, $@"<shader-pdb version=""2712"" pdbHint=""tint_ps"">
  <files>
    <file id=""1"" path=""{hlsl}"">{File.ReadAllText(hlsl)}</file>
    <file id=""2"" path=""{hlsli}"">float3 brighten(float3 rgb)
{{
    return rgb + 0.25;
}}
</file>
  </files>
  <tool name=""Compiler"">
  </tool>
  <shaders>
    <shader entrypoint=""main"" target=""ps_3_0"" pdbHint=""tint_ps"">
      <constanttable>
        <constant register=""c0"" count=""1"">
          <type name=""tint"" class=""vector"" type=""float"" rows=""1"" columns=""4""/>
        </constant>
        <constant register=""c1"" count=""4"">
          <type name=""m"" class=""matrix_rows"" type=""float"" rows=""2"" columns=""2"" elements=""2""/>
        </constant>
        <constant register=""c5"" count=""2"">
          <type name=""s"" class=""struct""><type name=""a"" class=""vector"" type=""float"" rows=""1"" columns=""2""/>
            <type name=""b"" class=""vector"" type=""float"" rows=""1"" columns=""2""/></type>
        </constant>
      </constanttable>
      <sourcemap>
        <statement pc=""0"" file=""1"" line=""6""/>
        <statement pc=""1"" file=""1"" line=""7""/>
        <statement pc=""2"" file=""1"" line=""8""/>
        <statement pc=""3"" file=""2"" line=""3""/>
        <statement pc=""4"" file=""2"" line=""4""/>
      </sourcemap>
      <variables>
        <variable id=""1"">
          <type name=""c"" class=""vector"" type=""float"" rows=""1"" columns=""4""/>
        </variable>
      </variables>
      <variableDebugInfo>
        {string.Concat(Enumerable.Range(0, 4).Select(i => $@"<info varID=""1"" component=""{i}"" live=""true"" reg=""r1.{"xyzw"[i]}"" at=""true"" pc=""1""/>"))}
      </variableDebugInfo>
    </shader>
  </shaders>
</shader-pdb>");
        // pdbPathHint defaults to the UPDB just written; a caller passes another path to test a
        // trace whose UPDB cannot be loaded.
        string trace = Path.Combine(dir, "tint.trace");
        File.WriteAllText(trace, $@"<shaderDebugPackage pdbHint=""tint_ps"" pdbPathHint=""{pdbPathHint ?? updb}"" shaderType=""ps"">
  <disassembly>xps_3_0
    config AutoSerialize=false
    mul r1, r0, c0
    call l0
    mov oC0, r1
    add r1.xyz, r1, c252.x
    ret
</disassembly>
  <trace>
    <instruction PC=""0""><inputs><register name=""r0"" x=""0.5"" y=""0.25"" z=""1"" w=""1""/><register name=""c0"" x=""2"" y=""2"" z=""0.5"" w=""1""/></inputs>
      <outputs><register name=""r1"" x=""1"" y=""0.5"" z=""0.5"" w=""1""/></outputs></instruction>
    <instruction PC=""1""><outputs><register name=""csp"" x=""0""/><register name=""cs0"" x=""1""/></outputs></instruction>
    <instruction PC=""3""><inputs><register name=""r1"" x=""1"" y=""0.5"" z=""0.5"" w=""1""/><register name=""c252"" x=""0.25""/>
      <register name=""c1"" x=""1"" y=""2""/><register name=""c2"" x=""3"" y=""4""/><register name=""c3"" x=""5"" y=""6""/><register name=""c4"" x=""7"" y=""8""/>
      <register name=""c5"" x=""9"" y=""12""/><register name=""c6"" x=""10"" y=""11""/></inputs>
      <outputs><register name=""r1"" x=""1.25"" y=""0.75"" z=""0.75""/></outputs></instruction>
    <instruction PC=""4""><outputs><register name=""csp"" x=""-1""/></outputs></instruction>
    <instruction PC=""2""><inputs><register name=""r1"" x=""1.25"" y=""0.75"" z=""0.75"" w=""1""/></inputs>
      <outputs><register name=""oC0"" x=""1.25"" y=""0.75"" z=""0.75"" w=""1""/></outputs></instruction>
  </trace>
</shaderDebugPackage>");
        return trace;
    }

    /// <summary>
    /// SingleOrDefault yields null when no MDI child holds a DebuggerPanel and throws if more than
    /// one does.
    /// </summary>
    static DebuggerPanel Debugger(MainWindow main) => main.MdiChildren.SelectMany(v => v.Controls.OfType<DebuggerPanel>()).SingleOrDefault();
    /// <summary>
    /// Each list row becomes its subitem texts joined by spaces, such as "r0 (0.5, 0.25, 1, 1)".
    /// </summary>
    static string[] Rows(DebuggerPanel p, string list) =>
        Field<ListView>(p, list).Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
    /// <summary>
    /// Walks the grid through FirstItem and NextItem and joins the first four column values; after
    /// ExpandAll the expected constants include nested rows such as m[0] and [0].
    /// </summary>
    static string[] Rows(TreeGrid grid)
    {
        var rows = new System.Collections.Generic.List<string>();
        for (TreeGridRow row = grid.FirstItem; row != null; row = row.NextItem)
            rows.Add(string.Join(" ", Enumerable.Range(0, 4).Select(i => row.GetValue(i))));
        return rows.ToArray();
    }
    /// <summary>
    /// The source view shown is the first control on the selected tab of tabControl1.
    /// </summary>
    static SourceViewFrame Source(DebuggerPanel p) => (SourceViewFrame)Field<TabControl>(p, "tabControl1").SelectedTab.Controls[0];
    /// <summary>
    /// Gives file name, colon and the margin's PCLine, such as "shader.hlsl:6". For the generated
    /// disassembly the expected strings begin with ":" alone, so that view's Path has no file name.
    /// </summary>
    static string At(DebuggerPanel p) => Path.GetFileName(Source(p).Path) + ":" + Field<int>(Field<Control>(Source(p), "breakpointView"), "PCLine");
    /// <summary>
    /// Clicks the toolbar item and returns where the PC landed.
    /// </summary>
    static string Press(DebuggerPanel p, string button)
    {
        Field<ToolStripItem>(p, button).PerformClick();
        return At(p);
    }
    Control Margin(DebuggerPanel p, string file, int line, MouseButtons button)   // a click in the breakpoint margin beside the line
    {
        // The sources dictionary is keyed by full path, so the file name is combined with dir.
        var frame = Field<System.Collections.Generic.Dictionary<string, SourceViewFrame>>(p, "sources")[Path.Combine(dir, file)];
        var margin = Field<Control>(frame, "breakpointView");
        var text = Field<RichTextBox>(frame, "sourceView");     // where the source view draws the line, the margin beside it
        // A left click is sent as OnMouseUp and a right click as OnMouseDown. Y is the top of the
        // text line, whose index is line - 1 because GetFirstCharIndexFromLine counts from 0,
        // shifted into the margin's coordinates by subtracting margin.Top, plus 4 pixels to land
        // inside the line.
        margin.GetType().GetMethod(button == MouseButtons.Left ? "OnMouseUp" : "OnMouseDown", Any).Invoke(margin, new object[] {
            new MouseEventArgs(button, 1, 4, text.GetPositionFromCharIndex(text.GetFirstCharIndexFromLine(line - 1)).Y - margin.Top + 4, 0) });
        return margin;
    }

    [Fact]
    public void DebuggerTrace_ShowsTheSourceAtTheCurrentLineRegistersAutosConstantsVariablesAndCallStack()
    {
        string trace = DebugTrace();
        string[] tabs = null, registers = null, autos = null, constants = null, stack = null, variables = null;
        string at = null, text = null;
        // The callback returns true once it has read everything; the reads must happen inside it,
        // while the window exists.
        Run(new[] { trace }, main => {
            DebuggerPanel p = Debugger(main);
            tabs = Field<TabControl>(p, "tabControl1").TabPages.Cast<TabPage>().Select(t => t.Text).ToArray();
            at = At(p);
            text = Field<RichTextBox>(Source(p), "sourceView").Lines[5];
            registers = Rows(p, "RegistersView");
            autos = Rows(p, "AutosView");
            // Without ExpandAll the nested matrix and struct rows would not be walked.
            Field<TreeGrid>(p, "treeGrid1").ExpandAll();
            constants = Rows(Field<TreeGrid>(p, "treeGrid1"));
            stack = Rows(p, "callStackListView");
            Field<ToolStripItem>(p, "stepInToolStripButton").PerformClick();
            variables = Rows(Field<TreeGrid>(p, "variableTreeGrid"));
            return true;
        });
        Assert.Equal(new[] { "common.hlsli", "shader.hlsl" }, tabs);
        Assert.Equal("shader.hlsl:6", at);
        Assert.Equal("    float4 c = color * tint;", text);
        // The c1 to c6 values come from the trace's PC 3 inputs, and underscores stand for
        // components the trace does not give.
        Assert.Equal(new[] { "r0 (0.5, 0.25, 1, 1)", "lsp0 -1", "c0 (2, 2, 0.5, 1)", "c1 (1, 2, _, _)", "c2 (3, 4, _, _)", "c3 (5, 6, _, _)", "c4 (7, 8, _, _)",
            "c5 (9, 12, _, _)", "c6 (10, 11, _, _)", "c252 (0.25, _, _, _)" }, registers);
        // The autos are the operands of the first instruction, mul r1, r0, c0; r1 is not yet
        // written, so all four of its components show as underscores.
        Assert.Equal(new[] { "r0 (0.5, 0.25, 1, 1)", "r1 (_, _, _, _)", "c0 (2, 2, 0.5, 1)" }, autos);
        // m takes c1 to c4 as two 2x2 arrays, one register per float2 row, so m[0] reads c1 (1, 2)
        // and c2 (3, 4). s takes c5 and c6, one per member, so a is (9, 12) and b is (10, 11).
        Assert.Equal(new[] { "tint 2, 2, 0.5, 1 float4 c0", "m[0..1]   ", "m[0]   ",
            "[0] 1, 2 float2 c1.xy", "[1] 3, 4 float2 c2.xy", "m[1]   ", "[0] 5, 6 float2 c3.xy", "[1] 7, 8 float2 c4.xy",
            "s   ", "a 9, 12 float2 c5.xy", "b 10, 11 float2 c6.xy" }, constants);
        Assert.Equal(new[] { Path.Combine(dir, "shader.hlsl") + " line 6" }, stack);
        // After one step in, the PC is past pc 1, where c becomes live in r1, so it shows the
        // mul's output (1, 0.5, 0.5, 1).
        Assert.Equal(new[] { "c 1, 0.5, 0.5, 1 float4 r1" }, variables);
        Assert.Empty(shown);
    }

    [Fact]
    public void DebuggerTrace_StepsContinuesRestartsStopsAtBreakpointsShowsThePC_AndKeepsBreakpointsForTheNextStart()
    {
        string trace = DebugTrace();
        var seen = new System.Collections.Generic.List<string>();
        Run(new[] { trace }, main => {
            DebuggerPanel p = Debugger(main);
            seen.Add(string.Join(" ", new[] { "stepInToolStripButton", "stepInToolStripButton" }.Select(b => Press(p, b))));
            // Inside brighten the stack lists the callee frame first, then the caller at its call
            // line.
            seen.Add(string.Join("|", Rows(p, "callStackListView").Select(Path.GetFileName)));
            seen.Add(string.Join(" ", new[] { "StepOutToolStripButton", "restartToolStripButton", "stepInToolStripButton", "stepOverToolStripButton",
                "restartToolStripButton" }.Select(b => Press(p, b))));
            Margin(p, "common.hlsli", 3, MouseButtons.Left);
            seen.Add(Press(p, "continueToolStripButton"));
            // The right click opens the margin's context menu, whose item disables the breakpoint;
            // the menu is then closed by hand.
            Control margin = Margin(p, "common.hlsli", 3, MouseButtons.Right);
            Field<ToolStripItem>(margin, "enableDisableBreakpointMenuItem").PerformClick();
            Field<ContextMenuStrip>(margin, "breakpointContextMenuStrip").Close();
            Press(p, "restartToolStripButton");
            seen.Add(Press(p, "continueToolStripButton") + " " + p.Model.Stopped);
            Margin(p, "common.hlsli", 3, MouseButtons.Left);
            Margin(p, "shader.hlsl", 7, MouseButtons.Left);
            Field<TabControl>(p, "tabControl1").SelectedIndex = 0;
            // Tab 0 is common.hlsli, but Show PC still reports shader.hlsl:8, the file the PC is
            // in.
            seen.Add(Path.GetFileName(Source(p).Path) + " " + Press(p, "showPCToolStripButton"));
            return true;
        });
        Run(new[] { trace }, main => {
            DebuggerPanel p = Debugger(main);
            seen.Add(string.Join(" ", p.Model.GetBreakpointsFor(Path.Combine(dir, "shader.hlsl")).Select(b => b.Specification.SourceLocation.LineNumber)));
            seen.Add(Press(p, "continueToolStripButton"));
            return true;
        });
        Assert.Equal(new[] { "shader.hlsl:7 common.hlsli:3", "common.hlsli line 3|shader.hlsl line 7",
            "shader.hlsl:8 shader.hlsl:6 shader.hlsl:7 shader.hlsl:8 shader.hlsl:6", "common.hlsli:3", "shader.hlsl:8 True",
            "common.hlsli shader.hlsl:8", "7", "shader.hlsl:7" }, seen);
        Assert.Empty(shown);
    }

    [Fact]
    public void DebuggerTrace_TheFloatFormatPickedInTheGpuViewsDebuggerChangesHowValuesShow()
    {
        string trace = DebugTrace();
        var values = new System.Collections.Generic.List<string>();
        Run(new string[0], main => {
            var debugger = new Pix.Debugger(null, null, main);     // the GPU view's Debugger tab, in a view of its own
            new View(new PixDoc(main), main).Controls.Add(debugger);
            DebuggerPanel p = Field<DebuggerPanel>(debugger, "_SingleStepperPanel");
            p.SetTrace(File.ReadAllText(trace), debugger);          // as its InitializeDebuggerPanels does with the GPU's trace
            debugger.GetType().GetMethod("SelectDebugger", Any).Invoke(debugger, new object[] { true });
            var combo = Field<ComboBox>(debugger, "_FloatFormatCombo");
            // Indexes 1, 2 and 0 give the hex, fixed and default formats the expected values show,
            // ending on the default.
            foreach (int format in new[] { 1, 2, 0 }) {
                combo.SelectedIndex = format;
                // Setting SelectedIndex does not raise SelectionChangeCommitted, so the handler is
                // called directly, as a user's pick would.
                combo.GetType().GetMethod("OnSelectionChangeCommitted", Any).Invoke(combo, new object[] { EventArgs.Empty });
                values.Add(Rows(p, "AutosView")[0] + " | " + Rows(Field<TreeGrid>(p, "treeGrid1"))[0]);
            }
            return true;
        });
        // The hex form is each float's IEEE 754 bits: 0.5 is 0x3f000000 and 2 is 0x40000000.
        Assert.Equal(new[] { "r0 (0x3f000000, 0x3e800000, 0x3f800000, 0x3f800000) | tint 0x40000000, 0x40000000, 0x3f000000, 0x3f800000 float4 c0",
            "r0 (0.500000, 0.250000, 1.000000, 1.000000) | tint 2.000000, 2.000000, 0.500000, 1.000000 float4 c0",
            "r0 (0.5, 0.25, 1, 1) | tint 2, 2, 0.5, 1 float4 c0" }, values);
        Assert.Empty(shown);
    }

    [Fact]
    public void DebuggerTrace_WhoseUpdbIsMissingDebugsTheGeneratedDisassemblySource_AndANonTraceGivesTheMessage()
    {
        // The trace names a UPDB path where nothing is written, and notes.trace holds plain text
        // instead of a trace.
        string trace = DebugTrace(Path.Combine(dir, "missing.updb")), notTrace = Path.Combine(dir, "notes.trace");
        File.WriteAllText(notTrace, "not a trace");
        string tabs = null, at = null;
        Run(new[] { trace }, main => {
            DebuggerPanel p = Debugger(main);
            tabs = string.Join("|", Field<TabControl>(p, "tabControl1").TabPages.Cast<TabPage>().Select(t => t.Text));
            at = At(p) + " " + Field<RichTextBox>(Source(p), "sourceView").Lines[2].Trim() + " " + string.Join(" ", new[] { "stepInToolStripButton",
                "stepInToolStripButton", "stepOverToolStripButton" }.Select(b => Press(p, b)));
            return true;
        });
        // Opening the non-trace file needs no interaction; only the message it records is checked.
        Run(new[] { notTrace }, main => true);
        Assert.Equal("Disassembly", tabs);
        Assert.Equal(":3 mul r1, r0, c0 :4 :6 :7", at);
        Assert.Equal(new[] { "Could not open trace file " + notTrace }, shown);
    }

    [Fact]
    public void DebuggerTrace_AClickInTheMarginBesideALineSetsThatLinesBreakpoint_WhoseMarkIsDrawnBesideIt()
    {
        string trace = DebugTrace(), set = null;
        int mark = 0, line = 0;
        Run(new[] { trace }, main => {
            DebuggerPanel p = Debugger(main);
            Control margin = Margin(p, "shader.hlsl", 8, MouseButtons.Left);     // the margin counted 16 px a line, the text 13: line 6
            set = string.Join(" ", p.Model.GetBreakpointsFor(Path.Combine(dir, "shader.hlsl")).Select(b => b.Specification.SourceLocation.LineNumber));
            // LineToScreen gives the mark's Y relative to the margin, so adding margin.Top puts it
            // in the same coordinates as the text's line position.
            mark = margin.Top + (int)margin.GetType().GetMethod("LineToScreen").Invoke(margin, new object[] { 8 });
            var text = Field<RichTextBox>(Source(p), "sourceView");
            line = text.GetPositionFromCharIndex(text.GetFirstCharIndexFromLine(7)).Y;
            return true;
        });
        Assert.Equal("8", set);
        Assert.Equal(line, mark);
        Assert.Empty(shown);
    }

    [Fact]
    public void DebuggerTrace_AClickOnTheMarkOfABreakpointKeptOnALineThatNowHasNoCode_RemovesIt()
    {
        string trace = DebugTrace(), hlsl = Path.Combine(dir, "shader.hlsl"), set = null;
        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\XenonSDK\PIX\ShaderDebugger", "state",    // set on line 9
            $"<ShaderDebuggerModel><breakpoints><breakpoint path=\"{hlsl}\" line=\"9\" /></breakpoints></ShaderDebuggerModel>");  // in an earlier build
        Run(new[] { trace }, main => {
            DebuggerPanel p = Debugger(main);
            set = string.Join(" ", p.Model.GetBreakpointsFor(hlsl).Select(p.Model.GetEffectiveLineNumber));     // its mark: beside line 8
            // Clicking the mark at its shown line removes the breakpoint even though its stored
            // line is 9.
            Margin(p, "shader.hlsl", 8, MouseButtons.Left);
            set += "|" + string.Join(" ", p.Model.GetBreakpointsFor(hlsl).Select(b => b.Specification.SourceLocation.LineNumber));
            return true;
        });
        // Before the pipe the effective line is 8; after it, nothing is left.
        Assert.Equal("8|", set);
        Assert.Empty(shown);
    }
}
