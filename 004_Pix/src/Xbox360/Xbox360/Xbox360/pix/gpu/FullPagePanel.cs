/*
 * Lays out and paints one of three scrollable reports (a vertex shader trace, a pixel shader
 * trace, or a pixel history) from the parent debugger's instruction list and source text. Each
 * report comes from one routine that runs in two modes: Initialize runs it in measure mode to fill
 * column widths, the overall content bounds and the clickable link rectangles, and the draw
 * panel's Paint handler runs it in draw mode, shifted by the scroll values and limited to the
 * invalidated rectangle. Paint draws nothing until Initialize has stored a state object, and
 * column left edges exist only after a measure pass. Vertical scrolling shifts existing pixels
 * with ScrollWindow and repaints only the uncovered strip, while horizontal scrolling repaints
 * everything. Mouse and keyboard handlers add the scroll values to convert screen points into
 * content coordinates.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace PixGpu
{
    public partial class FullPagePanel : Panel
    {
        /// <summary>
        /// Win32 call that shifts the pixels in a window's client area by cx, cy inside the given
        /// scroll and clip rectangles; the vertical scroll handler uses it so only the newly
        /// exposed strip has to be repainted.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ScrollWindow(IntPtr hwnd, int cx, int cy, ref RECT rectScroll, ref RECT rectClip);
        /// <summary>
        /// Matches the Win32 RECT field order (left, top, right, bottom) so it can be passed by
        /// reference to ScrollWindow.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Bits tested against Debugger.Register.Flags: each _Enable bit decides whether that
        /// component's cell gets its text; a cleared bit still gets an empty bordered box.
        /// </summary>
        private const int _EnableX = 1 << 0;
        private const int _EnableY = 1 << 1;
        private const int _EnableZ = 1 << 2;
        private const int _EnableW = 1 << 3;
        private const int _IsDWORD = 1 << 4;
        private const int _IsINT = 1 << 5;
        private const int _ShowHex = 1 << 6;
        /// <summary>
        /// When set, only the name and X cells of a register row are drawn and the Y, Z and W cells
        /// are skipped entirely.
        /// </summary>
        private const int _OneValue = 1 << 7;

        /// <summary>
        /// Added to every measured cell size, so a string measuring 30 x 13 becomes a 34 x 15 cell.
        /// </summary>
        private const float _ColumnPadWidth = 4.0f;
        private const float _ColumnPadHeight = 2.0f;

        /// <summary>
        /// Child surface that all drawing targets; its Paint, mouse and key events are handled
        /// below.
        /// </summary>
        private NoFlickerPanel _DrawPanel;
        private Debugger _ParentDebugger;
        /// <summary>
        /// Content extent in unscrolled coordinates, grown only during measure; each measure pass
        /// seeds it from the 0,0,100,100 clip, so it never ends up smaller than 100 x 100.
        /// </summary>
        private RectangleF _DrawBounds;
        /// <summary>
        /// LinkTarget rectangles recorded only in measure mode, in unscrolled content coordinates;
        /// Initialize clears the list before measuring so links do not pile up across reports.
        /// </summary>
        private ArrayList _Links;

        private Font _HeadingFont;
        private Font _InstructionCountFont;
        private Font _InstructionFont;
        private Font _LinkFont;
        private Font _RegisterFont;

        /// <summary>
        /// Indexed 0 to 9: entries 0 to 4 are the output name, X, Y, Z and W columns, and 5 to 9
        /// the same for inputs. _Lefts holds the matching pixel left edges, which Initialize
        /// derives from _Widths.
        /// </summary>
        private float[] _Widths;
        private int[] _Lefts;

        private StringFormat _LeftFormat;
        private StringFormat _RightFormat;

        private Brush _OutputBrush;
        private Brush _InputBrush;
        private Brush _OutputBackBrush;
        private Brush _InputBackBrush;

        /// <summary>
        /// Integer padding around each cell: the cell rectangle is inflated by half of it on each
        /// side and the full amount is added to measured extents.
        /// </summary>
        private int _CellPadWidth;
        private int _CellPadHeight;

        private VScrollBar _VScroll;
        private HScrollBar _HScroll;

        /// <summary>
        /// Total scrollable content size in pixels; these become the scroll bar maximums.
        /// </summary>
        private int _DrawPanelHeight;
        private int _DrawPanelWidth;

        /// <summary>
        /// Report state whose exact runtime type picks which report is painted; null means nothing
        /// is painted.
        /// </summary>
        private object _DrawPanelState;

        /// <summary>
        /// In measure mode only valid cells count: the padded text width raises _Widths[column] to
        /// the widest cell seen, and the cell bottom raises _DrawBounds.Height. In draw mode a row
        /// whose vertical span misses the clip is skipped. Invalid cells still get background and
        /// border but no text, so disabled components appear as empty boxes.
        /// </summary>
        private void DrawOrMeasureColumn(bool measure, Graphics grfx, Rectangle clip, string text, Font font, Brush brush, Brush backBrush, int column, float y, bool valid, float x)
        {
            if (measure)
            {
                if (valid)
                {
                    SizeF sizef = grfx.MeasureString(text, font);
                    sizef.Width += _ColumnPadWidth;
                    sizef.Height += _ColumnPadHeight;
                    _Widths[column] = Math.Max(_Widths[column], sizef.Width);
                    _DrawBounds.Height = Math.Max(_DrawBounds.Height, sizef.Height + _CellPadHeight + y);
                }
            }
            else
            {
                StringFormat format = _RightFormat;
                // Vertical-only visibility test: the row spans from y to y plus font height plus
                // cell padding and must overlap the clip; both values are truncated to int.
                if ((int)y <= clip.Bottom && (int)y + font.Height + _CellPadHeight >= clip.Top)
                {
                    // Adding 0.5 before truncating rounds the width to the nearest pixel, so 33.6
                    // becomes 34.
                    Rectangle rect = new Rectangle(_Lefts[column] + (int)x, (int)y, (int)(_Widths[column] + 0.5f), font.Height);
                    // Integer division, so an odd padding loses a pixel: a _CellPadWidth of 5
                    // inflates by 2 on each side.
                    Rectangle rectangle2 = Rectangle.Inflate(rect, _CellPadWidth / 2, _CellPadHeight / 2);
                    // Columns 0 and 5 hold register names and the Outputs/Inputs headings, so they
                    // get neither fill nor border.
                    switch (column)
                    {
                        case 0: //REGISTER
                        case 5: //REGISTER
                            break;
                        default:
                            grfx.FillRectangle(backBrush, rectangle2);
                            break;
                    }

                    // Every column, the name columns included, uses _RightFormat inside the
                    // rounded cell rectangle.
                    if (valid)
                        grfx.DrawString(text, font, brush, rect, format);
                    // The border is drawn after the text so the outline stays on top of it.
                    switch (column)
                    {
                        case 0: //REGISTER
                        case 5: //REGISTER
                            break;
                        default:
                            grfx.DrawRectangle(Pens.Black, rectangle2);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Measure mode extends the bounds to the string's right and bottom edges plus cell
        /// padding, with x and y taken as content coordinates. Draw mode applies the same vertical
        /// clip test as columns and draws at x, y with no layout rectangle.
        /// </summary>
        private void DrawOrMeasureString(bool measure, Graphics grfx, Rectangle clip, string text, Font font, Brush brush, float x, float y)
        {
            if (measure)
            {
                SizeF sizef = grfx.MeasureString(text, font);
                _DrawBounds.Width = Math.Max(_DrawBounds.Width, sizef.Width + x + _CellPadWidth);
                _DrawBounds.Height = Math.Max(_DrawBounds.Height, sizef.Height + y + _CellPadHeight);
            }
            else
                if ((int)y <= clip.Bottom && (int)y + font.Height + _CellPadHeight >= clip.Top)
                    grfx.DrawString(text, font, brush, x, y);
        }

        /// <summary>
        /// Works like DrawOrMeasureString, but measure mode also records a LinkTarget at the
        /// truncated text box with the given target. Because measuring starts at x and y offsets of
        /// 0, the stored box is in content coordinates and the mouse handlers must add the scroll
        /// values before testing it.
        /// </summary>
        private void DrawOrMeasureLink(bool measure, Graphics grfx, Rectangle clip, string text, Font font, Brush brush, float x, float y, object target)
        {
            if (measure)
            {
                SizeF sizef = grfx.MeasureString(text, font);
                _DrawBounds.Width = Math.Max(_DrawBounds.Width, sizef.Width + x + _CellPadWidth);
                _DrawBounds.Height = Math.Max(_DrawBounds.Height, sizef.Height + y + _CellPadHeight);
                _Links.Add(new LinkTarget((int)x, (int)y, (int)sizef.Width, (int)sizef.Height, target));
            }
            else
                if ((int)y <= clip.Bottom && (int)y + font.Height + _CellPadHeight >= clip.Top)
                    grfx.DrawString(text, font, brush, x, y);
        }

        /// <summary>
        /// Measure mode grows the bounds by the rectangle plus padding. Draw mode fills the
        /// rectangle and then outlines it in black, using the vertical clip test with height in
        /// place of a font height.
        /// </summary>
        private void DrawOrMeasureRect(bool measure, Graphics grfx, Rectangle clip, int width, int height, Brush brush, float x, float y)
        {
            if (measure)
            {
                _DrawBounds.Width = Math.Max(_DrawBounds.Width, width + x + _CellPadWidth);
                _DrawBounds.Height = Math.Max(_DrawBounds.Height, height + y + _CellPadHeight);
            }
            else
                if ((int)y <= clip.Bottom && (int)y + height + _CellPadHeight >= clip.Top)
                {
                    grfx.FillRectangle(brush, x, y, width, height);
                    grfx.DrawRectangle(Pens.Black, x, y, width, height);
                }
        }

        /// <summary>
        /// Prepares a new report: clears links, stores the state, then measures the report that
        /// matches the state's exact type (GetType equality, so subclasses match nothing). For any
        /// other type the state is still stored, nothing is measured, and Paint later draws nothing
        /// for it. Scroll values go to 0 so the new report opens at its top-left.
        /// </summary>
        public void Initialize(object currentState)
        {
            _Links.Clear();

            _DrawPanelState = currentState;

            if (currentState.GetType() == typeof(Debugger.VSState))
            {
                _VScroll.Value = 0;
                _HScroll.Value = 0;

                // Widths are zeroed because measuring only takes maxima; leftover values from an
                // earlier report would keep columns too wide.
                for (int index = 0; index < 10; index++)
                    _Widths[index] = 0;
                // Measuring needs a Graphics for MeasureString; the 100 x 100 rectangle serves as
                // the starting _DrawBounds, not as a clip.
                DrawVertexShaderTrace(CreateGraphics(), true, new Rectangle(0, 0, 100, 100));

                // Left edges accumulate rounded widths plus padding from a 20 px margin. With
                // widths 60.4, 34, 34, 34, 34 and padding 4: 20, 84, 122, 160, 198, and column 5
                // starts at 236 before the extra 20 px gap that separates inputs from outputs.
                _Lefts[0] = 20;
                for (int index = 1; index <= 5; index++)
                    _Lefts[index] = _Lefts[index - 1] + (int)(_Widths[index - 1] + 0.5f) + _CellPadWidth;
                _Lefts[5] += 20;
                // Adding the integer padding inside the cast gives the same result as adding it
                // outside, because the widths are non-negative.
                for (int index = 6; index < 10; index++)
                    _Lefts[index] = _Lefts[index - 1] + (int)(_Widths[index - 1] + 0.5f + _CellPadWidth);
                // String measuring does not include column positions, so the bounds are widened to
                // reach the right edge of the last input column.
                if (_DrawBounds.Width < _Lefts[9] + _Widths[9])
                    _DrawBounds.Width = _Lefts[9] + _Widths[9];

                // A 30 px right margin, never narrower than the control; the height gets a 20 px
                // bottom margin.
                _DrawPanelWidth = Math.Max((int)_DrawBounds.Width + 30, Width);
                _DrawPanelHeight = (int)_DrawBounds.Height + 20;

                // Sets up both scroll bars, not only the vertical one.
                AdjustVScroll();
            }
            else
                if (currentState.GetType() == typeof(Debugger.PixelHistoryState))
                {
                    // Pixel history uses no register columns, so widths and left edges are left as
                    // they were.
                    _VScroll.Value = 0;
                    _HScroll.Value = 0;

                    DrawPixelHistory(CreateGraphics(), true, new Rectangle(0, 0, 100, 100));

                    _DrawPanelWidth = Math.Max((int)_DrawBounds.Width + 30, Width);
                    _DrawPanelHeight = (int)_DrawBounds.Height + 20;

                    AdjustVScroll();
                }
                else
                    if (currentState.GetType() == typeof(Debugger.PSState))
                    {
                        // Same sequence as the vertex trace branch, measuring the pixel shader
                        // report instead.
                        _VScroll.Value = 0;
                        _HScroll.Value = 0;

                        for (int index = 0; index < 10; index++)
                            _Widths[index] = 0;
                        DrawPixelShaderTrace(CreateGraphics(), true, new Rectangle(0, 0, 100, 100));

                        _Lefts[0] = 20;
                        for (int index = 1; index <= 5; index++)
                            _Lefts[index] = _Lefts[index - 1] + (int)(_Widths[index - 1] + 0.5f) + _CellPadWidth;
                        _Lefts[5] += 20;
                        for (int index = 6; index < 10; index++)
                            _Lefts[index] = _Lefts[index - 1] + (int)(_Widths[index - 1] + 0.5f + _CellPadWidth);
                        if (_DrawBounds.Width < _Lefts[9] + _Widths[9])
                            _DrawBounds.Width = _Lefts[9] + _Widths[9];

                        _DrawPanelWidth = Math.Max((int)_DrawBounds.Width + 30, Width);
                        _DrawPanelHeight = (int)_DrawBounds.Height + 20;

                        AdjustVScroll();
                    }
        }

        /// <summary>
        /// Shows a bar only when the content is larger than the control. Maximum is the content
        /// size and LargeChange the visible size, so the handlers below clamp to Maximum -
        /// LargeChange. Example: content 1200 px high in a 400 px panel gives Maximum 1200,
        /// LargeChange 400 and positions 0 to 800.
        /// </summary>
        private void AdjustVScroll()
        {
            if (_DrawPanelHeight > Height)
            {
                _VScroll.Visible = true;
                // The vertical value is kept when the bar stays visible, so a resize does not jump
                // back to the top.
                _VScroll.Maximum = Math.Max(0, _DrawPanelHeight);
                _VScroll.LargeChange = Math.Max(0, Height);
                // One wheel or arrow step moves one instruction-font line.
                _VScroll.SmallChange = Math.Max(0, _InstructionFont.Height);
            }
            else
            {
                _VScroll.Visible = false;
                // A hidden bar must read 0, because drawing subtracts the value from every
                // position.
                _VScroll.Value = 0;
            }

            if (_DrawPanelWidth > Width)
            {
                _HScroll.Visible = true;
                // Unlike the vertical bar, the horizontal position goes back to 0 every time this
                // runs while it is visible, which includes every resize.
                _HScroll.Value = 0;
                _HScroll.Maximum = Math.Max(0, _DrawPanelWidth);
                _HScroll.LargeChange = Math.Max(0, Width);
                // A tenth of the visible width, so a 500 px wide panel scrolls 50 px per step.
                _HScroll.SmallChange = Math.Max(0, _HScroll.LargeChange / 10);
            }
            else
            {
                _HScroll.Visible = false;
                _HScroll.Value = 0;
            }
        }

        /// <summary>
        /// Dispatches on the same exact types as Initialize and passes only the invalidated
        /// rectangle, so each report can skip rows outside it.
        /// </summary>
        private void _DrawPanel_Paint(object sender, PaintEventArgs e)
        {
            if (_DrawPanelState == null)
                return;
            if (_DrawPanelState.GetType() == typeof(Debugger.VSState))
                DrawVertexShaderTrace(e.Graphics, false, e.ClipRectangle);
            else
                if (_DrawPanelState.GetType() == typeof(Debugger.PixelHistoryState))
                    DrawPixelHistory(e.Graphics, false, e.ClipRectangle);
                else
                    if (_DrawPanelState.GetType() == typeof(Debugger.PSState))
                        DrawPixelShaderTrace(e.Graphics, false, e.ClipRectangle);
        }

        /// <summary>
        /// In measure mode positions start at 0 and sizes collect into _DrawBounds and _Widths. In
        /// draw mode positions start at minus the scroll values, so content scrolls under a fixed
        /// panel. Every instruction block is laid out twice: the first pass only advances positions
        /// to find the block height, and the second rewinds, shades the block and emits its text.
        /// </summary>
        private void DrawVertexShaderTrace(Graphics grfx, bool measure, Rectangle clip)
        {
            float position;
            float xPosition;

            if (measure)
            {
                position = 0;
                xPosition = 0;
                _DrawBounds = clip;
            }
            else
            {
                position = -_VScroll.Value;
                xPosition = -_HScroll.Value;
                // Clears a band 13 instruction lines tall at the content top before the headings
                // are drawn; it moves with the vertical scroll.
                grfx.FillRectangle(SystemBrushes.Window, 0, (int)position, _DrawPanel.Width, 13 * _InstructionFont.Height);
            }

            DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("VertexShaderTrace"), _HeadingFont, Brushes.Black, xPosition, position);
            position += _HeadingFont.Height;

            DrawOrMeasureString(measure, grfx, clip, _ParentDebugger.IDString, _HeadingFont, Brushes.Black, xPosition, position);
            // 12 px gap between the heading lines and the column headings.
            position += _HeadingFont.Height + 12;

            // Heading row: outputs in columns 0 to 4, then inputs in columns 5 to 9. These are
            // always valid, so they also set the minimum column widths.
            DrawOrMeasureColumn(measure, grfx, clip, Pix.Loc.Get("RegisterOutputs"), _RegisterFont, _OutputBrush, _OutputBackBrush, 0, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "X", _RegisterFont, _OutputBrush, _OutputBackBrush, 1, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "Y", _RegisterFont, _OutputBrush, _OutputBackBrush, 2, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "Z", _RegisterFont, _OutputBrush, _OutputBackBrush, 3, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "W", _RegisterFont, _OutputBrush, _OutputBackBrush, 4, position, true, xPosition);

            DrawOrMeasureColumn(measure, grfx, clip, Pix.Loc.Get("RegisterInputs"), _RegisterFont, _InputBrush, _InputBackBrush, 5, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "X", _RegisterFont, _InputBrush, _InputBackBrush, 6, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "Y", _RegisterFont, _InputBrush, _InputBackBrush, 7, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "Z", _RegisterFont, _InputBrush, _InputBackBrush, 8, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "W", _RegisterFont, _InputBrush, _InputBackBrush, 9, position, true, xPosition);

            // Moves below the heading row by one cell height plus a 12 px gap.
            position += _RegisterFont.Height + _CellPadHeight + 12.0f;

            // Zero-based instruction index, shown in each label and used for alternating shading;
            // only the second pass increments it, so each instruction counts once.
            int count = 0;

            foreach (Debugger.Instruction instruction in _ParentDebugger.Instructions)
            {
                // Positions only increase, so once a block starts below the clip nothing later can
                // be visible. Returning here also skips the closing fill, which would lie below
                // the clip anyway.
                if (!measure && position > clip.Bottom)
                    return;
                float instructionStartPos = position;
                float instructionSetEndPos = position;

                // Pass 0 runs with drawFlag false and only advances position; pass 1 uses the
                // height it found.
                for (int set = 0; set < 2; set++)
                {
                    bool drawFlag;

                    if (set == 0)
                        drawFlag = false;
                    else
                    {
                        // Keeps the block end from pass 0 and rewinds to the block start for pass
                        // 1.
                        instructionSetEndPos = position;
                        position = instructionStartPos;

                        // Full content width and the block height plus 1, so neighbouring block
                        // fills meet without a gap.
                        Rectangle rect = new Rectangle((int)xPosition, (int)position, _DrawPanelWidth, (int)(instructionSetEndPos - instructionStartPos) + 1);
                        // Measure mode always passes, which means strings are measured only in
                        // pass 1; draw mode emits a block only if it touches the clip.
                        drawFlag = clip.IntersectsWith(rect) || measure;
                        if (!measure)
                            if (drawFlag)
                                if (instruction.IsControlFlow)
                                {
                                    // Control-flow instructions get a light fill with a 5 px
                                    // darker stripe along the top edge.
                                    grfx.FillRectangle(Brushes.AliceBlue, rect);
                                    grfx.FillRectangle(Brushes.RoyalBlue, (int)xPosition, (int)position, _DrawPanelWidth, 5);
                                }
                                else
                                {
                                    // Other instructions alternate by index parity; count has not
                                    // been incremented yet, so odd-indexed rows are shaded.
                                    if (count % 2 != 0)
                                        grfx.FillRectangle(Brushes.Linen, rect);
                                    else
                                        grfx.FillRectangle(SystemBrushes.Window, rect);
                                }
                    }

                    // 16 px gap above each instruction label.
                    position += 16;

                    // Control-flow slots are halved and their parity becomes a .0 or .1 suffix, so
                    // index 5 with Slot 7 reads "5 (address 3.1):". A non-control-flow Slot 12
                    // reads "5 (address 12):".
                    if (drawFlag)
                        if (instruction.IsControlFlow)
                            if (instruction.Slot % 2 != 0)
                                DrawOrMeasureString(measure, grfx, clip, count.ToString() + " (address " + (instruction.Slot / 2).ToString() + ".1):", _InstructionCountFont, Brushes.Black, xPosition, position);
                            else
                                DrawOrMeasureString(measure, grfx, clip, count.ToString() + " (address " + (instruction.Slot / 2).ToString() + ".0):", _InstructionCountFont, Brushes.Black, xPosition, position);
                        else
                            DrawOrMeasureString(measure, grfx, clip, count.ToString() + " (address " + instruction.Slot.ToString() + "):", _InstructionCountFont, Brushes.Black, xPosition, position);
                    // The label line advances by the instruction font height plus 2, even though
                    // the label is drawn in the count font.
                    position += _InstructionFont.Height + 2;

                    // Incremented after the label, so labels start at 0.
                    if (set != 0)
                        count++;

                    // Shows source lines Start to Start + Length - 1 from the debugger's Source,
                    // indented 20 px; a Length of 0 shows none.
                    for (int sourceLine = instruction.Start; sourceLine < instruction.Start + instruction.Length; sourceLine++)
                    {
                        if (drawFlag)
                            DrawOrMeasureString(measure, grfx, clip, (string)_ParentDebugger.Source[sourceLine], _InstructionFont, Brushes.Black, 20.0f + xPosition, position);
                        position += _InstructionFont.Height + 2;
                    }

                    position += 2;

                    // Input and output tables start at the same y and sit side by side; inputPos
                    // ends up at the bottom of whichever table is taller.
                    float inputPos = position;
                    float outputPos = position;

                    // Each component cell is valid only if its enable bit is set. Flags 0x3 give X
                    // and Y text with empty Z and W boxes; flags 0x81 draw only the name and X
                    // cells.
                    foreach (Debugger.Register register in instruction.Inputs)
                    {
                        if (drawFlag)
                        {
                            DrawOrMeasureColumn(measure, grfx, clip, register.Name, _RegisterFont, _InputBrush, _InputBackBrush, 5, position, true, xPosition);
                            DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.X, register.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 6, position, (register.Flags & _EnableX) != 0, xPosition);
                            if ((register.Flags & _OneValue) == 0)
                            {
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.Y, register.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 7, position, (register.Flags & _EnableY) != 0, xPosition);
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.Z, register.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 8, position, (register.Flags & _EnableZ) != 0, xPosition);
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.W, register.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 9, position, (register.Flags & _EnableW) != 0, xPosition);
                            }
                        }
                        // Advances whether or not anything was drawn, so both passes reach the
                        // same block height.
                        position += _RegisterFont.Height + _CellPadHeight;
                        if (position > inputPos)
                            inputPos = position;
                    }

                    // Rewinds to the table top so outputs line up with the first input row.
                    position = outputPos;

                    foreach (Debugger.Register register in instruction.Outputs)
                    {
                        if (drawFlag)
                        {
                            DrawOrMeasureColumn(measure, grfx, clip, register.Name, _RegisterFont, _OutputBrush, _OutputBackBrush, 0, position, true, xPosition);
                            DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.X, register.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 1, position, (register.Flags & _EnableX) != 0, xPosition);
                            if ((register.Flags & _OneValue) == 0)
                            {
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.Y, register.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 2, position, (register.Flags & _EnableY) != 0, xPosition);
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.Z, register.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 3, position, (register.Flags & _EnableZ) != 0, xPosition);
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.W, register.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 4, position, (register.Flags & _EnableW) != 0, xPosition);
                            }
                        }
                        position += _RegisterFont.Height + _CellPadHeight;
                        // Outputs also update inputPos, so it holds the taller table's bottom:
                        // three inputs and one output leave it at the third input row's bottom.
                        if (position > inputPos)
                            inputPos = position;
                    }

                    // 12 px gap after each block; at the end of pass 0 this is the block end that
                    // pass 1 uses.
                    position = inputPos + 12;
                }
            }

            // Clears from the end of the content to the panel height, removing pixels left over
            // from a longer earlier report or a scroll.
            if (!measure)
                grfx.FillRectangle(SystemBrushes.Window, 0, (int)position, _DrawPanel.Width, _DrawPanel.Height);
        }

        /// <summary>
        /// Same layout, two-pass scheme and clip handling as DrawVertexShaderTrace; it differs only
        /// in the title string and in using LightGreen for the alternate row shading.
        /// </summary>
        private void DrawPixelShaderTrace(Graphics grfx, bool measure, Rectangle clip)
        {
            float position;
            float xPosition;

            if (measure)
            {
                position = 0;
                xPosition = 0;
                _DrawBounds = clip;
            }
            else
            {
                position = -_VScroll.Value;
                xPosition = -_HScroll.Value;
                // Clears the heading band before drawing, as in the vertex trace.
                grfx.FillRectangle(SystemBrushes.Window, 0, (int)position, _DrawPanel.Width, 13 * _InstructionFont.Height);
            }

            DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("PixelShaderTrace"), _HeadingFont, Brushes.Black, xPosition, position);
            position += _HeadingFont.Height;

            DrawOrMeasureString(measure, grfx, clip, _ParentDebugger.IDString, _HeadingFont, Brushes.Black, xPosition, position);
            position += _HeadingFont.Height + 12.0F;

            DrawOrMeasureColumn(measure, grfx, clip, Pix.Loc.Get("RegisterOutputs"), _RegisterFont, _OutputBrush, _OutputBackBrush, 0, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "X", _RegisterFont, _OutputBrush, _OutputBackBrush, 1, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "Y", _RegisterFont, _OutputBrush, _OutputBackBrush, 2, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "Z", _RegisterFont, _OutputBrush, _OutputBackBrush, 3, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "W", _RegisterFont, _OutputBrush, _OutputBackBrush, 4, position, true, xPosition);

            DrawOrMeasureColumn(measure, grfx, clip, Pix.Loc.Get("RegisterInputs"), _RegisterFont, _InputBrush, _InputBackBrush, 5, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "X", _RegisterFont, _InputBrush, _InputBackBrush, 6, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "Y", _RegisterFont, _InputBrush, _InputBackBrush, 7, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "Z", _RegisterFont, _InputBrush, _InputBackBrush, 8, position, true, xPosition);
            DrawOrMeasureColumn(measure, grfx, clip, "W", _RegisterFont, _InputBrush, _InputBackBrush, 9, position, true, xPosition);

            position += _RegisterFont.Height + _CellPadHeight + 12.0f;

            int count = 0;

            // Each instruction gets a measuring pass and then a shading and drawing pass, exactly
            // as in the vertex trace.
            foreach (Debugger.Instruction instruction in _ParentDebugger.Instructions)
            {
                if (!measure && position > clip.Bottom)
                    return;
                float instructionStartPos = position;
                float instructionSetEndPos = position;

                for (int set = 0; set < 2; set++)
                {
                    bool drawFlag;

                    if (set == 0)
                        drawFlag = false;
                    else
                    {
                        instructionSetEndPos = position;
                        position = instructionStartPos;

                        Rectangle rect = new Rectangle((int)xPosition, (int)position, _DrawPanelWidth, (int)(instructionSetEndPos - instructionStartPos) + 1);
                        drawFlag = clip.IntersectsWith(rect) || measure;
                        if (!measure)
                            if (drawFlag)
                                if (instruction.IsControlFlow)
                                {
                                    grfx.FillRectangle(Brushes.AliceBlue, rect);
                                    grfx.FillRectangle(Brushes.RoyalBlue, (int)xPosition, (int)position, _DrawPanelWidth, 5);
                                }
                                else
                                {
                                    // LightGreen on odd indices distinguishes this report from the
                                    // vertex trace's Linen.
                                    if (count % 2 != 0)
                                        grfx.FillRectangle(Brushes.LightGreen, rect);
                                    else
                                        grfx.FillRectangle(SystemBrushes.Window, rect);
                                }
                    }

                    position += 16;

                    if (drawFlag)
                        if (instruction.IsControlFlow)
                            if (instruction.Slot % 2 != 0)
                                DrawOrMeasureString(measure, grfx, clip, count.ToString() + " (address " + (instruction.Slot / 2).ToString() + ".1):", _InstructionCountFont, Brushes.Black, xPosition, position);
                            else
                                DrawOrMeasureString(measure, grfx, clip, count.ToString() + " (address " + (instruction.Slot / 2).ToString() + ".0):", _InstructionCountFont, Brushes.Black, xPosition, position);
                        else
                            DrawOrMeasureString(measure, grfx, clip, count.ToString() + " (address " + instruction.Slot.ToString() + "):", _InstructionCountFont, Brushes.Black, xPosition, position);
                    position += _InstructionFont.Height + 2;

                    if (set != 0)
                        count++;

                    for (int sourceLine = instruction.Start; sourceLine < instruction.Start + instruction.Length; sourceLine++)
                    {
                        if (drawFlag)
                            DrawOrMeasureString(measure, grfx, clip, (string)_ParentDebugger.Source[sourceLine], _InstructionFont, Brushes.Black, 20.0f + xPosition, position);
                        position += _InstructionFont.Height + 2;
                    }

                    position += 2;

                    float inputPos = position;
                    float outputPos = position;

                    // Inputs use columns 5 to 9 and outputs columns 0 to 4, gated by the same flag
                    // bits as the vertex trace.
                    foreach (Debugger.Register register in instruction.Inputs)
                    {
                        if (drawFlag)
                        {
                            DrawOrMeasureColumn(measure, grfx, clip, register.Name, _RegisterFont, _InputBrush, _InputBackBrush, 5, position, true, xPosition);
                            DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.X, register.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 6, position, (register.Flags & _EnableX) != 0, xPosition);
                            if ((register.Flags & _OneValue) == 0)
                            {
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.Y, register.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 7, position, (register.Flags & _EnableY) != 0, xPosition);
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.Z, register.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 8, position, (register.Flags & _EnableZ) != 0, xPosition);
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.W, register.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 9, position, (register.Flags & _EnableW) != 0, xPosition);
                            }
                        }
                        position += _RegisterFont.Height + _CellPadHeight;
                        if (position > inputPos)
                            inputPos = position;
                    }

                    position = outputPos;

                    foreach (Debugger.Register register in instruction.Outputs)
                    {
                        if (drawFlag)
                        {
                            DrawOrMeasureColumn(measure, grfx, clip, register.Name, _RegisterFont, _OutputBrush, _OutputBackBrush, 0, position, true, xPosition);
                            DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.X, register.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 1, position, (register.Flags & _EnableX) != 0, xPosition);
                            if ((register.Flags & _OneValue) == 0)
                            {
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.Y, register.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 2, position, (register.Flags & _EnableY) != 0, xPosition);
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.Z, register.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 3, position, (register.Flags & _EnableZ) != 0, xPosition);
                                DrawOrMeasureColumn(measure, grfx, clip, FormatValue(register.W, register.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 4, position, (register.Flags & _EnableW) != 0, xPosition);
                            }
                        }
                        position += _RegisterFont.Height + _CellPadHeight;
                        if (position > inputPos)
                            inputPos = position;
                    }

                    // Block end plus a 12 px gap; pass 1 rewinds to the start recorded before pass
                    // 0.
                    position = inputPos + 12;
                }
            }

            if (!measure)
                grfx.FillRectangle(SystemBrushes.Window, 0, (int)position, _DrawPanel.Width, _DrawPanel.Height);
        }

        private const int _PIX_HIST_CONTRIBUTES_A = 0x0001;
        private const int _PIX_HIST_CONTRIBUTES_R = 0x0002;
        private const int _PIX_HIST_CONTRIBUTES_G = 0x0004;
        private const int _PIX_HIST_CONTRIBUTES_B = 0x0008;
        private const int _PIX_HIST_CONTRIBUTES_DEPTH = 0x0010;
        private const int _PIX_HIST_CONTRIBUTES_STENCIL = 0x0020;
        /// <summary>
        /// Bits tested against operation.Flags in the pixel history: HASCOLOR, HASDEPTH and
        /// HASSTENCIL decide which value lines and the colour swatch appear.
        /// </summary>
        private const int _PIX_HIST_HASCOLOR = 0x0100;
        private const int _PIX_HIST_HASDEPTH = 0x0200;
        private const int _PIX_HIST_HASSTENCIL = 0x0400;

        /// <summary>
        /// Uses the same measure/draw and two-pass block scheme, but iterates the debugger's
        /// Instructions as PixelHistoryOperation, and the foreach cast throws if an element is
        /// another type. There are no columns: swatches and labels sit at x + 250 and values at x +
        /// 400, and pixel coordinates for the shader link come from the debugger's current state.
        /// </summary>
        private void DrawPixelHistory(Graphics grfx, bool measure, Rectangle clip)
        {
            float position;
            float xPosition;

            if (measure)
            {
                position = 0;
                xPosition = 0;
                _DrawBounds = clip;
            }
            else
            {
                position = -_VScroll.Value;
                xPosition = -_HScroll.Value;
                grfx.FillRectangle(SystemBrushes.Window, 0, (int)position, _DrawPanel.Width, 13 * _InstructionFont.Height);
            }

            DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("PixelHistoryTrace"), _HeadingFont, Brushes.Black, xPosition, position);
            position += _HeadingFont.Height;

            DrawOrMeasureString(measure, grfx, clip, _ParentDebugger.IDString, _HeadingFont, Brushes.Black, xPosition, position);
            position += _HeadingFont.Height + 12;

            int count = 0;

            // Each entry is one operation affecting the pixel, laid out in list order.
            foreach (Debugger.PixelHistoryOperation operation in _ParentDebugger.Instructions)
            {
                // Same early exit as the shader traces once an operation starts below the clip.
                if (!measure && position > clip.Bottom)
                    return;

                float startPosition = position;
                float endPosition = position;

                for (int set = 0; set < 2; set++)
                {
                    bool drawFlag;

                    if (set == 0)
                        drawFlag = false;
                    else
                    {
                        endPosition = position;
                        position = startPosition;

                        Rectangle rect = new Rectangle((int)xPosition, (int)position, _DrawPanelWidth, (int)(endPosition - startPosition) + 1);

                        // Measure mode always measures in pass 1; draw mode skips operations that
                        // miss the clip.
                        drawFlag = clip.IntersectsWith(rect) || measure;
                        if (!measure)
                        {
                            // count rises on every draw-mode pass 1, visible or not, so the
                            // AliceBlue shading stays tied to the operation's index from the top;
                            // in measure mode it stays 0.
                            if (count % 2 != 0)
                            {
                                if (drawFlag)
                                    grfx.FillRectangle(Brushes.AliceBlue, rect);
                                count++;
                            }
                            else
                            {
                                if (drawFlag)
                                    grfx.FillRectangle(SystemBrushes.Window, rect);
                                count++;
                            }
                        }
                    }

                    // 16 px gap before each operation heading.
                    position += 16;


                    switch (operation.Event)
                    {
                        // Initial contents: a heading, then an optional 50 x 50 swatch with its
                        // colour line, a depth line and a stencil line, each present only if its
                        // flag bit is set.
                        case Debugger.PixelHistoryEvent.PIXEvent_Initial:
                            {
                                if (drawFlag)
                                    DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("InitialFramebufferValues"), _InstructionFont, Brushes.Black, xPosition, position);
                                position += _InstructionFont.Height;
                                if ((operation.Flags & _PIX_HIST_HASCOLOR) != 0)
                                {
                                    if (drawFlag)
                                        DrawOrMeasureRect(measure, grfx, clip, 50, 50, operation.FinalScreenBrush, xPosition + 250, position);
                                    position += 60;
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("InitialFramebufferColor"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, operation.FinalColorString(), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                }
                                if ((operation.Flags & _PIX_HIST_HASDEPTH) != 0)
                                {
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("InitialFramebufferDepth"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, operation.FinalDepth.ToString(), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                }
                                if ((operation.Flags & _PIX_HIST_HASSTENCIL) != 0)
                                {
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("InitialFramebufferStencil"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        // Lower-case hex with a 0x prefix, so a stencil of 255
                                        // shows as 0xff.
                                        DrawOrMeasureString(measure, grfx, clip, "0x" + operation.FinalStencil.ToString("x"), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                }
                                // 20 px gap after the operation.
                                position += 20;
                                break;
                            }
                        // CPU or other modifications and render target changes share one layout: a
                        // heading with the primitive number and kind, then the new colour, depth
                        // and stencil values under the same flag rules as the initial entry.
                        case Debugger.PixelHistoryEvent.PIXEvent_CpuOrOtherModification:
                        case Debugger.PixelHistoryEvent.PIXEvent_RenderTargetChange:
                            {
                                if (drawFlag)
                                    if (operation.Event == Debugger.PixelHistoryEvent.PIXEvent_RenderTargetChange)
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("GPUEventSP") + operation.Primitive + ": " + Pix.Loc.Get("RenderTargetChange"), _InstructionFont, Brushes.Black, xPosition, position);
                                    else
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("GPUEventSP") + operation.Primitive + ": " + Pix.Loc.Get("CpuMod"), _InstructionFont, Brushes.Black, xPosition, position);
                                position += _InstructionFont.Height;
                                if ((operation.Flags & _PIX_HIST_HASCOLOR) != 0)
                                {
                                    if (drawFlag)
                                        DrawOrMeasureRect(measure, grfx, clip, 50, 50, operation.FinalScreenBrush, xPosition + 250, position);
                                    position += 60;
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("NewFramebufferColor"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, operation.FinalColorString(), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                }
                                if ((operation.Flags & _PIX_HIST_HASDEPTH) != 0)
                                {
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("NewFramebufferDepth"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, operation.FinalDepth.ToString(), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                }
                                if ((operation.Flags & _PIX_HIST_HASSTENCIL) != 0)
                                {
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("NewFramebufferStencil"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, "0x" + operation.FinalStencil.ToString("x"), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                }
                                position += 20;

                                break;
                            }
                        // Draw, clear and resolve events: the right side shows the shader's output
                        // swatch, ARGB components and depth, and the left side under the heading
                        // holds the kill reason and a debug link. The block ends 20 px below
                        // whichever side is longer.
                        case Debugger.PixelHistoryEvent.PIXEvent_DrawPrimitive:
                        case Debugger.PixelHistoryEvent.PIXEvent_DrawPrimitiveUP:
                        case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedPrimitive:
                        case Debugger.PixelHistoryEvent.PIXEvent_Clear:
                        case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedPrimitiveUP:
                        case Debugger.PixelHistoryEvent.PIXEvent_DrawVertices:
                        case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedVertices:
                        case Debugger.PixelHistoryEvent.PIXEvent_Resolve:
                            {
                                if (drawFlag)
                                {
                                    // The event name is a fixed English string picked by the inner
                                    // switch, unlike the other looked-up labels.
                                    string str = null;
                                    switch (operation.Event)
                                    {
                                        case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedPrimitive:
                                            str = "DrawIndexedPrimitive";
                                            break;
                                        case Debugger.PixelHistoryEvent.PIXEvent_DrawPrimitive:
                                            str = "DrawPrimitive";
                                            break;
                                        case Debugger.PixelHistoryEvent.PIXEvent_DrawPrimitiveUP:
                                            str = "DrawPrimitiveUP";
                                            break;
                                        case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedPrimitiveUP:
                                            str = "DrawIndexedPrimitiveUP";
                                            break;
                                        case Debugger.PixelHistoryEvent.PIXEvent_DrawVertices:
                                            str = "DrawVertices";
                                            break;
                                        case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedVertices:
                                            str = "DrawIndexedVertices";
                                            break;
                                        case Debugger.PixelHistoryEvent.PIXEvent_Resolve:
                                            str = "Resolve";
                                            break;
                                        case Debugger.PixelHistoryEvent.PIXEvent_Clear:
                                            str = "Clear";
                                            break;
                                    }
                                    DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("GPUEventSP") + operation.Primitive + ": " + str, _InstructionFont, Brushes.Black, xPosition, position);
                                }
                                position += _InstructionFont.Height;
                                // Start of the left-hand column at x + 0, which runs beside the
                                // values at x + 250 and x + 400.
                                float secondaryPosition = position;
                                if ((operation.Flags & _PIX_HIST_HASCOLOR) != 0)
                                {
                                    // The swatch is painted with ShaderScreenBrush, the shader
                                    // result, rather than the final framebuffer brush used by the
                                    // other events.
                                    if (drawFlag)
                                        DrawOrMeasureRect(measure, grfx, clip, 50, 50, operation.ShaderScreenBrush, xPosition + 250, position);
                                    position += 60;
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("ShaderColorAlpha"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, operation.ShaderAlpha.ToString(), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("ShaderColorRed"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, operation.ShaderRed.ToString(), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("ShaderColorGreen"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, operation.ShaderGreen.ToString(), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("ShaderColorBlue"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, operation.ShaderBlue.ToString(), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                }
                                if ((operation.Flags & _PIX_HIST_HASDEPTH) != 0)
                                {
                                    if (drawFlag)
                                    {
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("ShaderDepth"), _InstructionCountFont, Brushes.Black, xPosition + 250, position);
                                        DrawOrMeasureString(measure, grfx, clip, operation.ShaderDepth.ToString(), _InstructionCountFont, Brushes.Black, xPosition + 400, position);
                                    }
                                    position += _InstructionCountFont.Height;
                                }
                                // Leaves a blank line after the values.
                                position += _InstructionCountFont.Height;
                                // Only killed pixels list a reason: a red label and then the
                                // reason text. A reason not covered by the switch leaves an empty
                                // string, but the line is still reserved.
                                if (operation.KillReason != Debugger.PixKillReason.PIXKillReason_NotKilled)
                                {
                                    if (drawFlag)
                                        DrawOrMeasureString(measure, grfx, clip, Pix.Loc.Get("KilledBecause"), _InstructionCountFont, Brushes.Red, xPosition, secondaryPosition);
                                    secondaryPosition += _InstructionCountFont.Height;
                                    if (drawFlag)
                                    {
                                        string str = string.Empty;
                                        switch (operation.KillReason)
                                        {
                                            case Debugger.PixKillReason.PIXKillReason_DepthTest:
                                                str = Pix.Loc.Get("KillDepthTest");
                                                break;
                                            case Debugger.PixKillReason.PIXKillReason_StencilTest:
                                                str = Pix.Loc.Get("KillStencilTest");
                                                break;
                                            case Debugger.PixKillReason.PIXKillReason_AlphaTest:
                                                str = Pix.Loc.Get("KillAlphaTest");
                                                break;
                                            case Debugger.PixKillReason.PIXKillReason_AlphaKill:
                                                str = Pix.Loc.Get("KillAlphaKill");
                                                break;
                                            case Debugger.PixKillReason.PIXKillReason_ClipPlane:
                                                str = Pix.Loc.Get("KillClipPlane");
                                                break;
                                        }
                                        if (drawFlag)
                                            DrawOrMeasureString(measure, grfx, clip, str, _InstructionCountFont, Brushes.Red, xPosition, secondaryPosition);
                                    }
                                    secondaryPosition += _InstructionCountFont.Height;
                                }
                                // Blank line before the debug link.
                                secondaryPosition += _InstructionCountFont.Height;
                                // The link's target is a new PSState built from this operation's
                                // primitive and triangle and the pixel X and Y of the current
                                // state, which is cast to PixelHistoryState. Clicking the link
                                // passes this object to LaunchLink; the rectangle is recorded only
                                // during measuring.
                                if (drawFlag)
                                    DrawOrMeasureLink(measure, grfx, clip, Pix.Loc.Get("DebugPixelShader"), _LinkFont, Brushes.Blue, xPosition, secondaryPosition, new Debugger.PSState(operation.Primitive, operation.Triangle, ((Debugger.PixelHistoryState)_ParentDebugger.CurrentState).X, ((Debugger.PixelHistoryState)_ParentDebugger.CurrentState).Y));
                                secondaryPosition += _InstructionCountFont.Height;
                                // The larger of the two column bottoms, plus a 20 px gap.
                                position = Math.Max(position, secondaryPosition) + 20;
                                break;
                            }
                        // Any other event gets a single plain line and the usual 20 px gap.
                        default:
                            {
                                if (drawFlag)
                                    DrawOrMeasureString(measure, grfx, clip, "Unknown event.", _InstructionCountFont, Brushes.Black, xPosition, position);
                                position += _InstructionCountFont.Height;
                                position += 20;
                                break;
                            }
                    }
                }
            }
            // Clears below the last operation, as in the shader traces.
            if (!measure)
                grfx.FillRectangle(SystemBrushes.Window, 0, (int)position, _DrawPanel.Width, _DrawPanel.Height);
        }

        /// <summary>
        /// The scroll bar updates Value only after this event, so Value is still the old position
        /// here. Scrolling down by 40 (100 to 140) shifts pixels up 40 and invalidates the bottom
        /// 40 px strip. The repaint is queued, so it runs after Value is updated and draws the
        /// strip at the new offset.
        /// </summary>
        private void _VScroll_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.NewValue > _VScroll.Value)
            {
                int scrolled = e.NewValue - _VScroll.Value;
                RECT global;
                global.left = 0;
                global.top = 0;
                global.right = _DrawPanel.Width;
                global.bottom = _DrawPanel.Height;
                ScrollWindow(_DrawPanel.Handle, 0, -scrolled, ref global, ref global);
                // Only the strip ScrollWindow uncovered needs painting; the rest of the panel
                // already shows shifted pixels.
                _DrawPanel.Invalidate(new Rectangle(0, _DrawPanel.Height - scrolled, _DrawPanel.Width, scrolled));
            }
            else
                if (e.NewValue < _VScroll.Value)
                {
                    int scrolled = _VScroll.Value - e.NewValue;
                    RECT global;
                    global.left = 0;
                    global.top = 0;
                    global.right = _DrawPanel.Width;
                    global.bottom = _DrawPanel.Height;
                    // A positive cy moves pixels down to reveal the top strip; the invalidated
                    // strip is one pixel taller than the shift.
                    ScrollWindow(_DrawPanel.Handle, 0, scrolled, ref global, ref global);
                    _DrawPanel.Invalidate(new Rectangle(0, 0, _DrawPanel.Width, scrolled + 1));
                }
        }

        /// <summary>
        /// Content height does not depend on the control size, so only the width is recomputed
        /// before both bars are refreshed.
        /// </summary>
        private void FullPagePanel_Resize(object sender, EventArgs e)
        {
            _DrawPanelWidth = Math.Max((int)_DrawBounds.Width + 30, Width);
            AdjustVScroll();
        }

        /// <summary>
        /// Each 120 units of Delta is one notch, converted to lines and then pixels. With 3 lines
        /// per notch, Delta 120 and SmallChange 13 the value drops by 39 (scrolls up). The result
        /// is clamped to Minimum through Maximum - LargeChange, the scroll handler runs while Value
        /// is still old, and then Value is set.
        /// </summary>
        private void _DrawPanel_MouseWheel(object sender, MouseEventArgs e)
        {
            if (_VScroll.Visible)
            {
                // Integer division: Delta 60 with 3 lines per notch moves 1 line.
                int numberOfTextLinesToMove = SystemInformation.MouseWheelScrollLines * e.Delta / 120;
                int newPosition = _VScroll.Value - numberOfTextLinesToMove * _VScroll.SmallChange;
                newPosition = Math.Min(newPosition, _VScroll.Maximum - _VScroll.LargeChange);
                newPosition = Math.Max(newPosition, _VScroll.Minimum);

                ScrollEventArgs ev = new ScrollEventArgs(ScrollEventType.ThumbPosition, newPosition);
                _VScroll_Scroll(sender, ev);
                // Setting Value in code does not raise Scroll, which is why the handler was called
                // directly first.
                _VScroll.Value = newPosition;
            }
        }

        /// <summary>
        /// Focus lets the draw panel receive key events. The click point is converted to content
        /// coordinates and only the first link containing it is launched.
        /// </summary>
        private void _DrawPanel_MouseDown(object sender, MouseEventArgs e)
        {
            _DrawPanel.Focus();
            Point point = new Point(e.X + _HScroll.Value, e.Y + _VScroll.Value);
            foreach (LinkTarget target in _Links)
                if (target.Bounds.Contains(point))
                {
                    _ParentDebugger.LaunchLink(target.Target);
                    return;
                }
        }

        /// <summary>
        /// Sets this panel's Cursor to a hand while over any link and back to the default
        /// otherwise, using the same content-coordinate test as clicks.
        /// </summary>
        private void _DrawPanel_MouseMove(object sender, MouseEventArgs e)
        {
            Point point = new Point(e.X + _HScroll.Value, e.Y + _VScroll.Value);
            foreach (LinkTarget target in _Links)
                if (target.Bounds.Contains(point))
                {
                    Cursor = Cursors.Hand;
                    return;
                }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Handles only Home, End, PageUp and PageDown, and only when the vertical bar is visible.
        /// With Maximum 1200 and LargeChange 400, End clamps to 800, and PageUp from 100 gives -300
        /// which clamps to 0. It then calls the scroll handler and sets Value, as the mouse wheel
        /// does.
        /// </summary>
        private void _DrawPanel_KeyDown(object sender, KeyEventArgs e)
        {
            if (!_VScroll.Visible)
                return;
            int newPosition = 0;
            switch (e.KeyData)
            {
                case Keys.Home:
                    newPosition = _VScroll.Minimum;
                    break;
                case Keys.End:
                    newPosition = _VScroll.Maximum;
                    break;
                case Keys.PageDown:
                    newPosition = _VScroll.Value + _VScroll.LargeChange;
                    break;
                case Keys.PageUp:
                    newPosition = _VScroll.Value - _VScroll.LargeChange;
                    break;
                default:
                    return;
            }

            newPosition = Math.Max(newPosition, _VScroll.Minimum);
            newPosition = Math.Min(newPosition, _VScroll.Maximum - _VScroll.LargeChange);
            ScrollEventArgs ev = new ScrollEventArgs(ScrollEventType.ThumbPosition, newPosition);
            _VScroll_Scroll(this, ev);
            _VScroll.Value = newPosition;
        }

        /// <summary>
        /// Horizontal moves are not pixel-shifted, so any change repaints the whole panel. The
        /// repaint is queued and reads the updated value.
        /// </summary>
        private void _HScroll_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.NewValue != _HScroll.Value)
                _DrawPanel.Invalidate();
        }

        /// <summary>
        /// Sends focus to the draw panel so the keyboard handler keeps receiving keys after the
        /// scroll bar is clicked.
        /// </summary>
        private void _VScroll_GotFocus(object sender, System.EventArgs e)
        {
            _DrawPanel.Focus();
        }
    }
}
