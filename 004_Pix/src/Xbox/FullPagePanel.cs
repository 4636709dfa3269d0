/*
 * Renders one of three debugger states on a scrollable child panel: a vertex shader trace, a pixel
 * shader trace, or a pixel history. Each drawing routine serves two passes through the same code.
 * Initialize runs it in measure mode to grow _DrawBounds, fill column widths and record clickable
 * link rectangles, then derives column positions and scroll ranges. The Paint handler later runs
 * it in draw mode, shifted by the scroll values and limited to the invalid rectangle. Vertical
 * scrolling moves existing pixels with ScrollWindow and repaints only the exposed strip, and
 * clicks on recorded links pass the link's target state to the parent debugger.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using XDevkit;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Pix
{
	public class FullPagePanel : Panel
	{
		/// <summary>
		/// Child surface that all content is painted on. It takes focus so that the key handlers
		/// attached to it receive Home, End, PageUp, PageDown and F4.
		/// </summary>
		NoFlickerPanel _DrawPanel;
		/// <summary>
		/// Cell padding in pixels. Half of it on each side inflates a cell's border, and the full
		/// value is added to measured extents and to column spacing.
		/// </summary>
		int _CellPadWidth = 2;
		int _CellPadHeight = 2;
		/// <summary>
		/// Owner that supplies the instruction list, source lines, ID string, float format, current
		/// state and link handling.
		/// </summary>
		Debugger _ParentDebugger;
		/// <summary>
		/// Content size in pixels (measured bounds plus a margin) that the scroll bar ranges are
		/// based on. After Initialize or a resize, the width is never less than this control's
		/// width.
		/// </summary>
		int _DrawPanelHeight = 100;
		int _DrawPanelWidth = 100;
		/// <summary>
		/// State chosen by Initialize. Its exact runtime type selects the drawing routine that
		/// Paint uses, and while it is null nothing is drawn.
		/// </summary>
		object _DrawPanelState = null;
		/// <summary>
		/// Extents grown during a measure pass. Each pass first resets them to the 100x100
		/// measuring clip, so content smaller than that still reports 100 in each direction.
		/// </summary>
		RectangleF _DrawBounds;
		/// <summary>
		/// LinkTarget entries recorded in unscrolled content coordinates during the measure pass.
		/// Initialize clears them, and the mouse handlers hit-test them after adding the scroll
		/// offsets.
		/// </summary>
		ArrayList _Links;
		Font _HeadingFont;
		Font _InstructionCountFont;
		Font _InstructionFont;
		Font _LinkFont;
		Font _RegisterFont;
		/// <summary>
		/// Widest measured cell per register-table column. Column 0 holds output names, 1-4 output
		/// X..W, 5 input names and 6-9 input X..W.
		/// </summary>
		float[] _Widths;
		/// <summary>
		/// X origin of each of the ten columns, computed by Initialize from _Widths once measuring
		/// is done.
		/// </summary>
		int[] _Lefts;
		StringFormat _LeftFormat;
		StringFormat _RightFormat;
		/// <summary>
		/// Outputs use dark red text on a pale red fill and inputs use dark blue text on a pale
		/// blue fill, so the two halves of the table stay distinct.
		/// </summary>
		Brush _OutputBrush;
		Brush _InputBrush;
		Brush _OutputBackBrush;
		Brush _InputBackBrush;
		/// <summary>
		/// Only vertical scrolling moves pixels with ScrollWindow; horizontal scrolling repaints
		/// the whole panel.
		/// </summary>
		VScrollBar _VScroll;
		HScrollBar _HScroll;

		/// <summary>
		/// Bits of a register's Flags. The low four bits mark which components hold values,
		/// _IsDWORD and _IsINT choose integer formatting over float, _ShowHex selects hex, and
		/// _OneValue limits the row to the X column.
		/// </summary>
		const int _EnableX = 0x01;
		const int _EnableY = 0x02;
		const int _EnableZ = 0x04;
		const int _EnableW = 0x08;
		const int _IsDWORD = 0x10;
		const int _IsINT = 0x20;
		const int _ShowHex = 0x40;
		const int _OneValue = 0x80;

		const float _ColumnPadWidth = 4;
		const float _ColumnPadHeight = 2;
		/// <summary>
		/// The kill-reason loop doubles a bit from 1 up to _PIX_KILLREASON_MULTISAMPLEMASK, so only
		/// these seven bits are reported. A higher bit would also need the loop bound raised.
		/// </summary>
		const int _PIX_KILLREASON_DEPTHTEST     = 0x1;  // fail depth test
		const int _PIX_KILLREASON_STENCILTEST   = 0x2;  // fail stencil test
		const int _PIX_KILLREASON_ALPHATEST     = 0x4;  // fail alpha test
		const int _PIX_KILLREASON_SHADERKILL    = 0x8;  // sh_Kill instruction
		const int _PIX_KILLREASON_USERCLIPPLANE = 0x10; // fail user clip plane
		const int _PIX_KILLREASON_ALPHATOMASK   = 0x20; // fail alpha to coverage mask
		const int _PIX_KILLREASON_MULTISAMPLEMASK = 0x40; // fail multisampled pixel pipeline

		const int _PIX_HIST_CONTRIBUTES_A	= 1 << 0;	// event fetches the A color channel, possibly affecting the final A color
		const int _PIX_HIST_CONTRIBUTES_R	= 1 << 1;	// event fetches the R color channel, possibly affecting the final R color
		const int _PIX_HIST_CONTRIBUTES_G	= 1 << 2;	// event fetches the G color channel, possibly affecting the final G color
		const int _PIX_HIST_CONTRIBUTES_B	= 1 << 3;	// event fetches the B color channel, possibly affecting the final B color
		const int _PIX_HIST_CONTRIBUTES_DEPTH	= 1 << 4;	// event fetches the depth, possibly affecting the final depth
		const int _PIX_HIST_CONTRIBUTES_STENCIL	= 1 << 5;	// event fetches the stencil, possibly affecting the final stencil


		/// <summary>
		/// Bits of an operation's Flags telling which framebuffer values it carries. Each one gates
		/// a group of rows and the height that group adds.
		/// </summary>
		const int _PIX_HIST_HASCOLOR	= (1 << 8);
		const int _PIX_HIST_HASDEPTH	= (1 << 9);
		const int _PIX_HIST_HASSTENCIL	= (1 << 10);

		/// <summary>
		/// Builds the child controls and wires their events. Fonts, formats and brushes are created
		/// once here and reused by every measure and draw pass.
		/// </summary>
		public FullPagePanel (Debugger parent)
		{
			_ParentDebugger = parent;

			_DrawPanel = new NoFlickerPanel();
			_Links = new ArrayList();

			_VScroll = new VScrollBar();
			_VScroll.Dock = DockStyle.Right;
			// Both scroll bars hand focus back to the draw panel, so keyboard scrolling keeps
			// working after the user clicks a bar.
			_VScroll.GotFocus += new EventHandler(_VScroll_GotFocus);
			_VScroll.Scroll += new ScrollEventHandler(_VScroll_Scroll);
			// Placeholder bounds until the first measure pass replaces them.
			_DrawBounds = new RectangleF(0, 0, 100, 100);
			this.Resize += new EventHandler(FullPagePanel_Resize);

			_HScroll = new HScrollBar();
			_HScroll.Dock = DockStyle.Bottom;
			_HScroll.GotFocus += new EventHandler(_VScroll_GotFocus);
			_HScroll.Scroll += new ScrollEventHandler(_HScroll_Scroll);

			_DrawPanel.BackColor = SystemColors.Window;
			// TabStop lets the panel take focus. MouseDown also focuses it so that its KeyDown
			// handlers fire.
			_DrawPanel.TabStop = true;
			_DrawPanel.Dock = DockStyle.Fill;
			_DrawPanel.Paint += new PaintEventHandler(_DrawPanel_Paint);
			_DrawPanel.MouseWheel += new MouseEventHandler(_DrawPanel_MouseWheel);
			_DrawPanel.MouseDown += new MouseEventHandler(_DrawPanel_MouseDown);
			_DrawPanel.MouseMove += new MouseEventHandler(_DrawPanel_MouseMove);
			_DrawPanel.KeyDown +=new KeyEventHandler(_DrawPanel_KeyDown);

			this.Controls.Add(_VScroll);
			this.Controls.Add(_HScroll);
			this.Controls.Add(_DrawPanel);
			this.BackColor = SystemColors.Control;

			// _InstructionFont.Height also sets the vertical small-scroll step. _LinkFont is the
			// count font underlined.
			_HeadingFont = new Font("Arial", 16);
			_InstructionCountFont = new Font("Arial", 10);
			_InstructionFont = new Font("Arial", 10, FontStyle.Bold);
			_LinkFont = new Font(_InstructionCountFont, FontStyle.Underline);
			_RegisterFont = new Font("Courier New", 9);
			// Ten slots, one per register-table column index.
			_Widths = new float[10];
			_Lefts = new int[10];
			// Both formats centre text vertically. Only the right-aligned one is used, for table
			// cells.
			_LeftFormat = new StringFormat();
			_LeftFormat.Alignment = StringAlignment.Near;
			_LeftFormat.LineAlignment = StringAlignment.Center;
			_RightFormat = new StringFormat();
			_RightFormat.Alignment = StringAlignment.Far;
			_RightFormat.LineAlignment = StringAlignment.Center;
			_OutputBrush = Brushes.DarkRed;
			_InputBrush = Brushes.DarkBlue;
			_OutputBackBrush = new SolidBrush(Color.FromArgb(255, 230, 230));
			_InputBackBrush = new SolidBrush(Color.FromArgb(230, 230, 255));
		}

		/// <summary>
		/// In measure mode a valid cell widens its column to the text width plus _ColumnPadWidth
		/// and extends the height to its bottom edge; invalid cells add nothing. For example, text
		/// 37.6 wide becomes 41.6, replacing a previous column maximum of 40. In draw mode a cell
		/// sits at _Lefts[column] + x with the rounded column width (here 42). Name columns 0 and 5
		/// get no fill or border. An invalid value cell is still filled and boxed but gets no text,
		/// so a disabled component shows as an empty box.
		/// </summary>
		private void DrawOrMeasureColumn(bool measure, Graphics grfx, Rectangle clip, string text, Font font, Brush brush, Brush backBrush, int column, float y, bool valid, float x)
		{
			if (measure)
			{
				if (valid)
				{
					SizeF sz = grfx.MeasureString(text, font);
					sz.Width += _ColumnPadWidth;
					sz.Height += _ColumnPadHeight;
					_Widths[column] = Math.Max(_Widths[column], sz.Width);
					_DrawBounds.Height = Math.Max(_DrawBounds.Height, sz.Height + _CellPadHeight + y);
				}
			}
			else
			{
				// Cells are always right-aligned inside their column.
				StringFormat fmt = _RightFormat;
				// Skips rows that lie wholly above or below the clip. The bottom test includes the
				// font height plus padding, so rows partly inside the clip still draw.
				if ((int)y <= clip.Bottom && (int)y + font.Height + _CellPadHeight >= clip.Top)
				{
					Rectangle rc = new Rectangle(_Lefts[column] + (int)x, (int)y, (int)(_Widths[column] + 0.5f), font.Height);
					Rectangle inflated = Rectangle.Inflate(rc, _CellPadWidth / 2, _CellPadHeight / 2);
					if (column != 0 && column != 5)
						grfx.FillRectangle(backBrush, inflated);
					if (valid)
						grfx.DrawString(text, font, brush, rc, fmt);
					if (column != 0 && column != 5)
						grfx.DrawRectangle(Pens.Black, inflated);
				}
			}
		}

		/// <summary>
		/// Measure mode grows both dimensions to the text's right and bottom edges including its
		/// offset. Draw mode draws the text only when its line overlaps the clip vertically.
		/// </summary>
		private void DrawOrMeasureString(bool measure, Graphics grfx, Rectangle clip, string text, Font font, Brush brush, float x, float y)
		{
			if (measure)
			{
				SizeF sz = grfx.MeasureString(text, font);
				_DrawBounds.Width = Math.Max(_DrawBounds.Width, sz.Width + x + _CellPadWidth);
				_DrawBounds.Height = Math.Max(_DrawBounds.Height, sz.Height + y + _CellPadHeight);
			}
			else
			{
				if ((int)y <= clip.Bottom && (int)y + font.Height + _CellPadHeight >= clip.Top)
					grfx.DrawString(text, font, brush, x, y);
			}
		}

		/// <summary>
		/// Works like DrawOrMeasureString, but the measure pass also records the text's truncated
		/// rectangle with its target. Because measuring runs with a zero origin, the rectangle is
		/// in content coordinates. Draw passes record nothing, so _Links changes only through
		/// Initialize.
		/// </summary>
		private void DrawOrMeasureLink(bool measure, Graphics grfx, Rectangle clip, string text, Font font, Brush brush, float x, float y, object target)
		{
			if (measure)
			{
				SizeF sz = grfx.MeasureString(text, font);
				_DrawBounds.Width = Math.Max(_DrawBounds.Width, sz.Width + x + _CellPadWidth);
				_DrawBounds.Height = Math.Max(_DrawBounds.Height, sz.Height + y + _CellPadHeight);
				_Links.Add(new LinkTarget((int)x, (int)y, (int)sz.Width, (int)sz.Height, target));
			}
			else
			{
				if ((int)y <= clip.Bottom && (int)y + font.Height + _CellPadHeight >= clip.Top)
					grfx.DrawString(text, font, brush, x, y);
			}
		}

		/// <summary>
		/// Fixed-size counterpart used for colour swatches. Measure mode grows the bounds; draw
		/// mode fills the box and outlines it in black when it overlaps the clip.
		/// </summary>
		private void DrawOrMeasureRect(bool measure, Graphics grfx, Rectangle clip, int width, int height, Brush brush, float x, float y)
		{
			if (measure)
			{
				_DrawBounds.Width = Math.Max(_DrawBounds.Width, width + x + _CellPadWidth);
				_DrawBounds.Height = Math.Max(_DrawBounds.Height, height + y + _CellPadHeight);
			}
			else
			{
				if ((int)y <= clip.Bottom && (int)y + height + _CellPadHeight >= clip.Top)
				{
					grfx.FillRectangle(brush, x, y, width, height);
					grfx.DrawRectangle(Pens.Black, x, y, width, height);
				}
			}
		}

		/// <summary>
		/// Attached only for shader traces. F4 saves the trace text, and other keys are ignored
		/// here.
		/// </summary>
		private void _SaveDebuggerState_KeyDown(object sender, KeyEventArgs e)
		{
			Keys keys = e.KeyData;
			switch (keys) 
			{
				case Keys.F4:
					SaveShaderTrace();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Asks for a file and, on OK, lets the parent write the trace through a StreamWriter. The
		/// using blocks flush and close the writer and stream even if writing throws. A cancelled
		/// dialog writes nothing.
		/// </summary>
		private void SaveShaderTrace()
		{
			SaveFileDialog fileDialog = new SaveFileDialog();
			if (fileDialog.ShowDialog(this) == DialogResult.OK)
			{
				using (Stream stream = fileDialog.OpenFile())
				using (TextWriter fileWriter = new StreamWriter(stream))
					_ParentDebugger.WriteShaderTrace(fileWriter);
			}
		}

		/// <summary>
		/// currentState must not be null, since GetType is called on it. Types are compared
		/// exactly, so a subclass of a known state matches no branch. It is stored but nothing is
		/// measured, and Paint draws nothing for it. Each known branch resets scrolling, runs the
		/// matching routine in measure mode on a CreateGraphics surface, then sizes the content and
		/// scroll bars.
		/// </summary>
		public void Initialize(object currentState)
		{
			_Links.Clear();
			_DrawPanelState = currentState;

			int i;
			if (currentState.GetType() == typeof(Debugger.VSState))
			{
				_VScroll.Value = 0;
				_HScroll.Value = 0;
				// Widths must start at zero because DrawOrMeasureColumn only ever raises them with
				// Math.Max.
				for (i = 0; i < 10; i++)
					_Widths[i] = 0;
				DrawVertexShaderTrace(CreateGraphics(), true, new Rectangle(0, 0, 100, 100));
				// Column 0 starts 20 px in, and each later column starts after the previous one's
				// rounded width plus the cell pad. Column 5 gets an extra 20 px gap between
				// outputs and inputs. With widths 60, 30, 30, 30, 30, the lefts are 20, 82, 114,
				// 146, 178 and then 5 = 210 + 20 = 230.
				_Lefts[0] = 20;
				for (i = 1; i <= 5; i++)
					_Lefts[i] = _Lefts[i - 1] + (int)(_Widths[i - 1] + 0.5f) + _CellPadWidth;
				_Lefts[5] += 20;
				// The pad sits inside the cast here, but since it is a whole number the result
				// equals the formula used above.
				for (i = 6; i < 10; i++)
					_Lefts[i] = _Lefts[i - 1] + (int)(_Widths[i - 1] + 0.5f + _CellPadWidth);

				// Column cells never touch _DrawBounds.Width during measuring, so the table's
				// right edge is added once the lefts are known.
				if (_DrawBounds.Width < _Lefts[9] + _Widths[9])
					_DrawBounds.Width = _Lefts[9] + _Widths[9];

				// Adds a 30 px right margin and a 20 px bottom margin. The width is kept at least
				// this control's width, so the horizontal bar hides when content fits.
				_DrawPanelWidth = Math.Max((int)_DrawBounds.Width + 30, this.Width);
				_DrawPanelHeight = (int)_DrawBounds.Height + 20;
				AdjustVScroll();
				// Removing before adding keeps repeated Initialize calls from stacking the
				// handler. Removal with a new delegate works because delegates compare by target
				// and method.
				_DrawPanel.KeyDown -= new KeyEventHandler(_SaveDebuggerState_KeyDown);
				_DrawPanel.KeyDown += new KeyEventHandler(_SaveDebuggerState_KeyDown);
			}
			else if (currentState.GetType() == typeof(Debugger.PixelHistoryState))
			{
				// Pixel history has no register table, so column widths and lefts are left
				// untouched.
				_VScroll.Value = 0;
				_HScroll.Value = 0;
				DrawPixelHistory(CreateGraphics(), true, new Rectangle(0, 0, 100, 100));

				_DrawPanelWidth = Math.Max((int)_DrawBounds.Width + 30, this.Width);
				_DrawPanelHeight = (int)_DrawBounds.Height + 20;
				AdjustVScroll();
			}
			else if (currentState.GetType() == typeof(Debugger.PSState))
			{
				_VScroll.Value = 0;
				_HScroll.Value = 0;
				for (i = 0; i < 10; i++)
					_Widths[i] = 0;
				DrawPixelShaderTrace(CreateGraphics(), true, new Rectangle(0, 0, 100, 100));
				_Lefts[0] = 20;
				for (i = 1; i <= 5; i++)
					_Lefts[i] = _Lefts[i - 1] + (int)(_Widths[i - 1] + 0.5f) + _CellPadWidth;
				_Lefts[5] += 20;
				for (i = 6; i < 10; i++)
					_Lefts[i] = _Lefts[i - 1] + (int)(_Widths[i - 1] + 0.5f + _CellPadWidth);

				if (_DrawBounds.Width < _Lefts[9] + _Widths[9])
					_DrawBounds.Width = _Lefts[9] + _Widths[9];

				_DrawPanelWidth = Math.Max((int)_DrawBounds.Width + 30, this.Width);
				_DrawPanelHeight = (int)_DrawBounds.Height + 20;
				AdjustVScroll();
				_DrawPanel.KeyDown -= new KeyEventHandler(_SaveDebuggerState_KeyDown);
				_DrawPanel.KeyDown += new KeyEventHandler(_SaveDebuggerState_KeyDown);
			}
		}

		/// <summary>
		/// Compares the content size with this control's full size. Vertically, Maximum is the
		/// content height and LargeChange the view height, and the small step is one instruction
		/// line. The horizontal small step is a tenth of the view width, e.g. 80 for an 800-px-wide
		/// control. The Math.Max(0, …) guards keep negative sizes away from ScrollBar properties
		/// that reject them. A hidden bar's value resets to 0 so drawing starts at the origin.
		/// </summary>
		private void AdjustVScroll()
		{
			if (_DrawPanelHeight > this.Height)
			{
				_VScroll.Visible = true;
				_VScroll.Maximum = Math.Max(0, _DrawPanelHeight);
				_VScroll.LargeChange = Math.Max(0, this.Height);
				_VScroll.SmallChange = Math.Max(0, _InstructionFont.Height);
			}
			else
			{
				_VScroll.Visible = false;
				_VScroll.Value = 0;
			}

			if (_DrawPanelWidth > this.Width)
			{
				_HScroll.Visible = true;
				// The horizontal offset returns to 0 every time the bar is shown, including on
				// resize.
				_HScroll.Value = 0;
				_HScroll.Maximum = Math.Max(0, _DrawPanelWidth);
				_HScroll.LargeChange = Math.Max(0, this.Width);
				_HScroll.SmallChange = Math.Max(0, _HScroll.LargeChange / 10);
			}
			else
			{
				_HScroll.Visible = false;
				_HScroll.Value = 0;
			}
		}

		/// <summary>
		/// Passes the invalid rectangle through, so the routine skips rows outside it and stops
		/// once it passes the clip bottom.
		/// </summary>
		private void _DrawPanel_Paint(object sender, PaintEventArgs e)
		{
			if (_DrawPanelState == null)
				return;
			if (_DrawPanelState.GetType() == typeof(Debugger.VSState))
				DrawVertexShaderTrace(e.Graphics, false, e.ClipRectangle);
			else if (_DrawPanelState.GetType() == typeof(Debugger.PixelHistoryState))
				DrawPixelHistory(e.Graphics, false, e.ClipRectangle);
			else if (_DrawPanelState.GetType() == typeof(Debugger.PSState))
				DrawPixelShaderTrace(e.Graphics, false, e.ClipRectangle);
		}

		/// <summary>
		/// DWORD is tested first, so it wins if both integer flags are set. With _IsINT the bits
		/// are reinterpreted as signed, so 0xFFFFFFFF prints as -1, or as 0xffffffff in hex.
		/// Otherwise the same 32 bits are read as an IEEE single through a pointer (0x3F800000
		/// gives 1.0) and formatted with the parent's float format.
		/// </summary>
		private unsafe string FormatValue(uint value, uint flags)
		{
			if ((flags & _IsDWORD) != 0)
			{
				if ((flags & _ShowHex) != 0)
					return "0x" + value.ToString("x8");
				else
					return value.ToString("g");
			}
			else if ((flags & _IsINT) != 0)
			{
				int val = unchecked((int)value);
				if ((flags & _ShowHex) != 0)
					return "0x" + val.ToString("x8");
				else
					return val.ToString("g");
			}
			else
			{
				float val = *(float*)&value;
				return FormatUtil.ToString(val, (int)_ParentDebugger.FloatFormat);
			}
		}

		/// <summary>
		/// Measure mode starts at the origin and resets the bounds. Draw mode offsets everything by
		/// the negated scroll values and first blanks the heading area. Each instruction is laid
		/// out twice. Pass 0 draws nothing and only advances top to find the block height. Pass 1
		/// rewinds to the block start, paints a band covering that height if it meets the clip,
		/// then draws the header, source and registers. In measure mode pass 1 always draws, so
		/// every item grows the bounds.
		/// </summary>
		private void DrawVertexShaderTrace(Graphics grfx, bool measure, Rectangle clip)
		{
			float top;
			float left;

			if (measure)
			{
				top = 0;
				left = 0;
				_DrawBounds = clip;
			}
			else
			{
				top = -_VScroll.Value;
				left = -_HScroll.Value;
				// Blanks a strip 13 instruction lines tall at the scrolled top to erase stale
				// heading pixels.
				grfx.FillRectangle(SystemBrushes.Window, 0, (int)top, _DrawPanel.Width, 13 * _InstructionFont.Height);
			}

			DrawOrMeasureString(measure, grfx, clip, Loc.Get("VertexShaderTrace"), _HeadingFont, Brushes.Black, left, top);
			top += _HeadingFont.Height;
			DrawOrMeasureString(measure, grfx, clip, _ParentDebugger.IDString, _HeadingFont, Brushes.Black, left, top);
			top += _HeadingFont.Height + 12;

			int i;
			DrawOrMeasureColumn(measure, grfx, clip, Loc.Get("RegisterOutputs"), _RegisterFont, _OutputBrush, _OutputBackBrush, 0, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "X", _RegisterFont, _OutputBrush, _OutputBackBrush, 1, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "Y", _RegisterFont, _OutputBrush, _OutputBackBrush, 2, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "Z", _RegisterFont, _OutputBrush, _OutputBackBrush, 3, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "W", _RegisterFont, _OutputBrush, _OutputBackBrush, 4, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, Loc.Get("RegisterInputs"), _RegisterFont, _InputBrush, _InputBackBrush, 5, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "X", _RegisterFont, _InputBrush, _InputBackBrush, 6, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "Y", _RegisterFont, _InputBrush, _InputBackBrush, 7, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "Z", _RegisterFont, _InputBrush, _InputBackBrush, 8, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "W", _RegisterFont, _InputBrush, _InputBackBrush, 9, top, true, left);
			// Moves past the header row plus a 12 px gap to where the first instruction block
			// starts.
			top += _RegisterFont.Height + _CellPadHeight + 12;

			int instructionCount = 0;
			foreach (Debugger.Instruction instruction in _ParentDebugger.Instructions)
			{
				// top only grows, so once it passes the clip bottom no later block can be visible.
				// The trailing blank fill is skipped then, since nothing below the clip needs
				// erasing.
				if (!measure && top > clip.Bottom)
					return;

				float before = top;
				float setTop = top;
				for (i = 0; i < 2; i++)
				{
					bool display;
					if (i == 0)
					{
						display = false;
					}
					else
					{
						setTop = top;
						top = before;
						// Band spanning the full content width and the block height found by pass
						// 0, plus one pixel.
						Rectangle rect = new Rectangle((int)left, (int)top, _DrawPanelWidth, (int)(setTop - before)+1);
						display = clip.IntersectsWith(rect) || measure;
						if (!measure && display)
						{
							// Control-flow instructions get a pale band with a 5 px darker strip
							// along the top. Other blocks alternate by count parity. The count
							// rises even for off-clip blocks, so the colours stay fixed while
							// scrolling.
							if (instruction.IsControlFlow)
							{
								grfx.FillRectangle(Brushes.AliceBlue, rect);
								grfx.FillRectangle(Brushes.RoyalBlue, (int)left, (int)top, _DrawPanelWidth, 5);
							}
							else
							{
								if (instructionCount % 2 != 0)
									grfx.FillRectangle(Brushes.Linen, rect);
								else
									grfx.FillRectangle(SystemBrushes.Window, rect);
							}
						}
					}
					// 16 px gap above each block's header line.
					top += 16;
					if (display)
					{
						if (instruction.IsControlFlow)
						{
							// A control-flow slot shows slot/2 with .1 for odd slots and .0 for
							// even ones: slot 7 shows address 3.1 and slot 6 shows 3.0. Other
							// instructions show the raw slot.
							if (instruction.Slot % 2 != 0)
								DrawOrMeasureString(measure, grfx, clip, instructionCount.ToString() + " (address " + (instruction.Slot / 2).ToString() + ".1):", _InstructionCountFont, Brushes.Black, left, top);
							else
								DrawOrMeasureString(measure, grfx, clip, instructionCount.ToString() + " (address " + (instruction.Slot / 2).ToString() + ".0):", _InstructionCountFont, Brushes.Black, left, top);
						}
						else
						{
							DrawOrMeasureString(measure, grfx, clip, instructionCount.ToString() + " (address " + instruction.Slot.ToString() + "):", _InstructionCountFont, Brushes.Black, left, top);
						}
					}
					top += _InstructionFont.Height + 2;

					// Counted only on the second pass, so both passes format the same number.
					if (i != 0)
						instructionCount++;

					// Source lines Start to Start+Length-1, indented 20 px. A zero Length shows no
					// lines but still reserves the header.
					for (int j = instruction.Start; j < instruction.Start + instruction.Length; j++)
					{
						if (display)
							DrawOrMeasureString(measure, grfx, clip, (string)_ParentDebugger.Source[j], _InstructionFont, Brushes.Black, 20 + left, top);
						top += _InstructionFont.Height + 2;
					}

					top += 2;

					// Inputs and outputs start at the same height side by side. setBottom keeps
					// the taller list's end, so three inputs and one output make the block three
					// rows tall before the 12 px gap.
					float setBottom = top;
					float setTop2 = top;
					foreach (Debugger.Register r in instruction.Inputs)
					{
						if (display)
						{
							DrawOrMeasureColumn(measure, grfx, clip, r.Name, _RegisterFont, _InputBrush, _InputBackBrush, 5, top, true, left);
							DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.X, r.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 6, top, (r.Flags & _EnableX) != 0, left);
							// With _OneValue only the X cell is drawn, and no empty boxes appear
							// for Y to W.
							if ((r.Flags & _OneValue) == 0)
							{
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.Y, r.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 7, top, (r.Flags & _EnableY) != 0, left);
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.Z, r.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 8, top, (r.Flags & _EnableZ) != 0, left);
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.W, r.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 9, top, (r.Flags & _EnableW) != 0, left);
							}
						}
						top += _RegisterFont.Height + _CellPadHeight;
						if (top > setBottom)
							setBottom = top;
					}
					top = setTop2;
					foreach (Debugger.Register r in instruction.Outputs)
					{
						if (display)
						{
							DrawOrMeasureColumn(measure, grfx, clip, r.Name, _RegisterFont, _OutputBrush, _OutputBackBrush, 0, top, true, left);
							DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.X, r.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 1, top, (r.Flags & _EnableX) != 0, left);
							if ((r.Flags & _OneValue) == 0)
							{
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.Y, r.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 2, top, (r.Flags & _EnableY) != 0, left);
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.Z, r.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 3, top, (r.Flags & _EnableZ) != 0, left);
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.W, r.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 4, top, (r.Flags & _EnableW) != 0, left);
							}
						}
						top += _RegisterFont.Height + _CellPadHeight;
						if (top > setBottom)
							setBottom = top;
					}
					top = setBottom + 12;
				}
			}
			// Blanks everything below the last block so pixels shifted in by ScrollWindow don't
			// linger.
			if (!measure)
				grfx.FillRectangle(SystemBrushes.Window, 0, (int)top, _DrawPanel.Width, _DrawPanel.Height);
		}
		/// <summary>
		/// Same layout, passes and registers as the vertex trace. Only the heading text and the
		/// odd-block band colour differ.
		/// </summary>
		private void DrawPixelShaderTrace(Graphics grfx, bool measure, Rectangle clip)
		{
			float top;
			float left;

			if (measure)
			{
				top = 0;
				left = 0;
				_DrawBounds = clip;
			}
			else
			{
				top = -_VScroll.Value;
				left = -_HScroll.Value;
				grfx.FillRectangle(SystemBrushes.Window, 0, (int)top, _DrawPanel.Width, 13 * _InstructionFont.Height);
			}

			DrawOrMeasureString(measure, grfx, clip, Loc.Get("PixelShaderTrace"), _HeadingFont, Brushes.Black, left, top);
			top += _HeadingFont.Height;
			DrawOrMeasureString(measure, grfx, clip, _ParentDebugger.IDString, _HeadingFont, Brushes.Black, left, top);
			top += _HeadingFont.Height + 12;

			int i;
			DrawOrMeasureColumn(measure, grfx, clip, Loc.Get("RegisterOutputs"), _RegisterFont, _OutputBrush, _OutputBackBrush, 0, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "X", _RegisterFont, _OutputBrush, _OutputBackBrush, 1, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "Y", _RegisterFont, _OutputBrush, _OutputBackBrush, 2, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "Z", _RegisterFont, _OutputBrush, _OutputBackBrush, 3, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "W", _RegisterFont, _OutputBrush, _OutputBackBrush, 4, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, Loc.Get("RegisterInputs"), _RegisterFont, _InputBrush, _InputBackBrush, 5, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "X", _RegisterFont, _InputBrush, _InputBackBrush, 6, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "Y", _RegisterFont, _InputBrush, _InputBackBrush, 7, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "Z", _RegisterFont, _InputBrush, _InputBackBrush, 8, top, true, left);
			DrawOrMeasureColumn(measure, grfx, clip, "W", _RegisterFont, _InputBrush, _InputBackBrush, 9, top, true, left);
			top += _RegisterFont.Height + _CellPadHeight + 12;

			int instructionCount = 0;
			foreach (Debugger.Instruction instruction in _ParentDebugger.Instructions)
			{
				// top only grows, so blocks after the clip bottom cannot show and the loop ends
				// early.
				if (!measure && top > clip.Bottom)
					return;

				float before = top;
				float setTop = top;
				for (i = 0; i < 2; i++)
				{
					bool display;
					if (i == 0)
					{
						display = false;
					}
					else
					{
						setTop = top;
						top = before;
						Rectangle rect = new Rectangle((int)left, (int)top, _DrawPanelWidth, (int)(setTop - before)+1);
						display = clip.IntersectsWith(rect) || measure;
						if (!measure && display)
						{
							if (instruction.IsControlFlow)
							{
								grfx.FillRectangle(Brushes.AliceBlue, rect);
								grfx.FillRectangle(Brushes.RoyalBlue, (int)left, (int)top, _DrawPanelWidth, 5);
							}
							else
							{
								// Odd-numbered non-control-flow blocks use a light green band here
								// instead of the vertex trace's linen.
								if (instructionCount % 2 != 0)
									grfx.FillRectangle(Brushes.LightGreen, rect);
								else
									grfx.FillRectangle(SystemBrushes.Window, rect);
							}
						}
					}
					top += 16;
					if (display)
					{
						if (instruction.IsControlFlow)
						{
							if (instruction.Slot % 2 != 0)
								DrawOrMeasureString(measure, grfx, clip, instructionCount.ToString() + " (address " + (instruction.Slot / 2).ToString() + ".1):", _InstructionCountFont, Brushes.Black, left, top);
							else
								DrawOrMeasureString(measure, grfx, clip, instructionCount.ToString() + " (address " + (instruction.Slot / 2).ToString() + ".0):", _InstructionCountFont, Brushes.Black, left, top);
						}
						else
						{
							DrawOrMeasureString(measure, grfx, clip, instructionCount.ToString() + " (address " + instruction.Slot.ToString() + "):", _InstructionCountFont, Brushes.Black, left, top);
						}
					}
					top += _InstructionFont.Height + 2;

					if (i != 0)
						instructionCount++;

					for (int j = instruction.Start; j < instruction.Start + instruction.Length; j++)
					{
						if (display)
							DrawOrMeasureString(measure, grfx, clip, (string)_ParentDebugger.Source[j], _InstructionFont, Brushes.Black, 20 + left, top);
						top += _InstructionFont.Height + 2;
					}

					top += 2;

					float setBottom = top;
					float setTop2 = top;
					foreach (Debugger.Register r in instruction.Inputs)
					{
						if (display)
						{
							DrawOrMeasureColumn(measure, grfx, clip, r.Name, _RegisterFont, _InputBrush, _InputBackBrush, 5, top, true, left);
							DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.X, r.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 6, top, (r.Flags & _EnableX) != 0, left);
							if ((r.Flags & _OneValue) == 0)
							{
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.Y, r.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 7, top, (r.Flags & _EnableY) != 0, left);
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.Z, r.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 8, top, (r.Flags & _EnableZ) != 0, left);
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.W, r.Flags), _RegisterFont, _InputBrush, _InputBackBrush, 9, top, (r.Flags & _EnableW) != 0, left);
							}
						}
						top += _RegisterFont.Height + _CellPadHeight;
						if (top > setBottom)
							setBottom = top;
					}
					top = setTop2;
					foreach (Debugger.Register r in instruction.Outputs)
					{
						if (display)
						{
							DrawOrMeasureColumn(measure, grfx, clip, r.Name, _RegisterFont, _OutputBrush, _OutputBackBrush, 0, top, true, left);
							DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.X, r.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 1, top, (r.Flags & _EnableX) != 0, left);
							if ((r.Flags & _OneValue) == 0)
							{
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.Y, r.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 2, top, (r.Flags & _EnableY) != 0, left);
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.Z, r.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 3, top, (r.Flags & _EnableZ) != 0, left);
								DrawOrMeasureColumn(measure, grfx, clip, FormatValue(r.W, r.Flags), _RegisterFont, _OutputBrush, _OutputBackBrush, 4, top, (r.Flags & _EnableW) != 0, left);
							}
						}
						top += _RegisterFont.Height + _CellPadHeight;
						if (top > setBottom)
							setBottom = top;
					}
					top = setBottom + 12;
				}
			}
			if (!measure)
				grfx.FillRectangle(SystemBrushes.Window, 0, (int)top, _DrawPanel.Width, _DrawPanel.Height);
		}

		/// <summary>
		/// Lays out one block per operation with the same two-pass height scheme, choosing rows by
		/// the operation's event. Values use a label column at x+250 and a value column at x+400,
		/// with 50 px colour swatches above the colour rows. Vertex indices and the pixel-shader
		/// entry become links recorded during the measure pass.
		/// </summary>
		private void DrawPixelHistory(Graphics grfx, bool measure, Rectangle clip)
		{
			float top;
			float left;

			if (measure)
			{
				top = 0;
				left = 0;
				_DrawBounds = clip;
			}
			else
			{
				top = -_VScroll.Value;
				left = -_HScroll.Value;
				grfx.FillRectangle(SystemBrushes.Window, 0, (int)top, _DrawPanel.Width, 13 * _InstructionFont.Height);
			}

			DrawOrMeasureString(measure, grfx, clip, Loc.Get("PixelHistoryTrace"), _HeadingFont, Brushes.Black, left, top);
			top += _HeadingFont.Height;
			DrawOrMeasureString(measure, grfx, clip, _ParentDebugger.IDString, _HeadingFont, Brushes.Black, left, top);
			top += _HeadingFont.Height + 12;

			int instructionCount = 0;
			// Iterates the parent's Instructions as PixelHistoryOperation entries, so the list
			// must hold only that type while this state is shown.
			foreach (Debugger.PixelHistoryOperation operation in _ParentDebugger.Instructions)
			{
				if (!measure && top > clip.Bottom)
					return;

				float before = top;
				float setTop = top;
				for (int i = 0; i < 2; i++)
				{
					bool display;
					if (i == 0)
					{
						display = false;
					}
					else
					{
						setTop = top;
						top = before;
						Rectangle rect = new Rectangle((int)left, (int)top, _DrawPanelWidth, (int)(setTop - before)+1);
						display = clip.IntersectsWith(rect) || measure;
						// The count only alternates band colours here and advances on every
						// draw-mode second pass, visible or not, so colours stay stable while
						// scrolling.
						if (!measure)
						{
							if (instructionCount % 2 != 0)
							{
								if (display)
									grfx.FillRectangle(Brushes.AliceBlue, rect);
							}
							else
							{
								if (display)
									grfx.FillRectangle(SystemBrushes.Window, rect);
							}
							++instructionCount;
						}
					}
					// 16 px gap above each block.
					top += 16;

					// Set only when the block is displayed, inside the draw/resolve/clear case.
					string leftTitle = null;
					switch (operation.Event)
					{
						// Initial state: a title, then colour, depth and stencil rows for
						// whichever HAS bits are set, followed by a 20 px gap.
						case Debugger.PixelHistoryEvent.PIXEvent_Initial:
							if (display)
								DrawOrMeasureString(measure, grfx, clip, Loc.Get("InitialFramebufferValues"), _InstructionFont, Brushes.Black, left, top);
							top += _InstructionFont.Height;
							if ((operation.Flags & _PIX_HIST_HASCOLOR) != 0)
							{
								// draw fill color
								if (display)
									DrawOrMeasureRect(measure, grfx, clip, 50, 50, operation.FinalScreenBrush, left + 250, top);
								// The swatch takes 50 px plus a 10 px gap before its value row.
								top += 50 + 10;
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("InitialFramebufferColor"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, operation.FinalColorString(), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							if ((operation.Flags & _PIX_HIST_HASDEPTH) != 0)
							{
								// draw depth
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("InitialFramebufferDepth"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, FormatUtil.ToString(operation.FinalDepth, (int)_ParentDebugger.FloatFormat), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							if ((operation.Flags & _PIX_HIST_HASSTENCIL) != 0)
							{
								// draw stencil
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("InitialFramebufferStencil"), _InstructionCountFont, Brushes.Black, left + 250, top);
									// Stencil prints in unpadded lowercase hex, e.g. 255 as 0xff.
									DrawOrMeasureString(measure, grfx, clip, "0x" + operation.FinalStencil.ToString("x"), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							top += 20;
							break;
						// Both events share one layout. The header names the primitive and picks
						// the label by event, followed by the new framebuffer values.
						case Debugger.PixelHistoryEvent.PIXEvent_CpuOrOtherModification:
						case Debugger.PixelHistoryEvent.PIXEvent_RenderTargetChange:
							if (display)
								DrawOrMeasureString(measure, grfx, clip, Loc.Get("GPUEventSP") + operation.Primitive + ": " + (operation.Event == Debugger.PixelHistoryEvent.PIXEvent_RenderTargetChange ? Loc.Get("RenderTargetChange") : Loc.Get("CpuMod")), _InstructionFont, Brushes.Black, left, top);
							top += _InstructionFont.Height;
							if ((operation.Flags & _PIX_HIST_HASCOLOR) != 0)
							{
								// draw fill color
								if (display)
									DrawOrMeasureRect(measure, grfx, clip, 50, 50, operation.FinalScreenBrush, left + 250, top);
								top += 50 + 10;
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("NewFramebufferColor"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, operation.FinalColorString(), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							if ((operation.Flags & _PIX_HIST_HASDEPTH) != 0)
							{
								// draw depth
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("NewFramebufferDepth"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, operation.FinalDepth.ToString(), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							if ((operation.Flags & _PIX_HIST_HASSTENCIL) != 0)
							{
								// draw stencil
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("NewFramebufferStencil"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, "0x" + operation.FinalStencil.ToString("x"), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							top += 20;
							break;
						// Two columns build up side by side. The right column (x+250/x+400)
						// advances top through primitive element, vertex links, shader output and
						// final framebuffer values. The left column starts at rightTop, just below
						// the vertex row, and advances it through kill reasons and the debug link.
						// The block ends 20 px below whichever column is lower.
						case Debugger.PixelHistoryEvent.PIXEvent_DrawPrimitive:
						case Debugger.PixelHistoryEvent.PIXEvent_DrawPrimitiveUP:
						case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedPrimitive:
						case Debugger.PixelHistoryEvent.PIXEvent_Clear:
						case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedPrimitiveUP:
						case Debugger.PixelHistoryEvent.PIXEvent_DrawVertices:
						case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedVertices:
						case Debugger.PixelHistoryEvent.PIXEvent_Resolve:
							// draw, resolve, or clear
							if (display)
							{
								switch (operation.Event)
								{
									case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedPrimitive:
										leftTitle = "DrawIndexedPrimitive";
										break;
									case Debugger.PixelHistoryEvent.PIXEvent_DrawPrimitive:
										leftTitle = "DrawPrimitive";
										break;
									case Debugger.PixelHistoryEvent.PIXEvent_DrawPrimitiveUP:
										leftTitle = "DrawPrimitiveUP";
										break;
									case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedPrimitiveUP:
										leftTitle = "DrawIndexedPrimitiveUP";
										break;
									case Debugger.PixelHistoryEvent.PIXEvent_DrawVertices:
										leftTitle = "DrawVertices";
										break;
									case Debugger.PixelHistoryEvent.PIXEvent_DrawIndexedVertices:
										leftTitle = "DrawIndexedVertices";
										break;
									case Debugger.PixelHistoryEvent.PIXEvent_Resolve:
										leftTitle = "Resolve";
										break;
									case Debugger.PixelHistoryEvent.PIXEvent_Clear:
										leftTitle = "Clear";
										break;
								}
								DrawOrMeasureString(measure, grfx, clip, Loc.Get("GPUEventSP") + operation.Primitive + ": " + leftTitle, _InstructionFont, Brushes.Black, left, top);
							}
							top += _InstructionFont.Height;
							if (display)
							{
								DrawOrMeasureString(measure, grfx, clip, Loc.Get("PrimitiveElement"), _InstructionCountFont, Brushes.Black, left + 250, top);
								DrawOrMeasureString(measure, grfx, clip, operation.Triangle.ToString(), _InstructionCountFont, Brushes.Black, left + 400, top);
							}
							top += _InstructionCountFont.Height;
							if (display)
							{
								DrawOrMeasureString(measure, grfx, clip, Loc.Get("PrimitiveVertexIndices"), _InstructionCountFont, Brushes.Black, left + 250, top);
								float x = left + 400;
								// Up to four vertex indices, stopping at the first -1. Each links
								// to a vertex trace for this primitive and index and is followed
								// by two spaces' width. MeasureString runs in both modes so link
								// positions match what is drawn.
								for (int vertexSlot = 0; vertexSlot < 4; ++vertexSlot)
								{
									int index = operation.Vertex[vertexSlot];
									if (index == -1)
										break;
									string str = index.ToString();
									DrawOrMeasureLink(measure, grfx, clip, str, _LinkFont, Brushes.Blue, x, top, new Debugger.VSState(operation.Primitive, index, true));
									SizeF size = grfx.MeasureString(str + "  ", _LinkFont);
									x += size.Width;
								}
							}
							top += _InstructionCountFont.Height;
							// Left-column cursor, starting at the first row under the vertex
							// links.
							float rightTop = top;
							if ((operation.Flags & _PIX_HIST_HASCOLOR) != 0)
							{
								// draw colors
								if (display)
									DrawOrMeasureRect(measure, grfx, clip, 50, 50, operation.ShaderScreenBrush, left + 250, top);
								top += 50 + 10;
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("ShaderColorAlpha"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, FormatUtil.ToString(operation.ShaderAlpha, (int)_ParentDebugger.FloatFormat), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("ShaderColorRed"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, FormatUtil.ToString(operation.ShaderRed, (int)_ParentDebugger.FloatFormat), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
								if (display) 
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("ShaderColorGreen"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, FormatUtil.ToString(operation.ShaderGreen, (int)_ParentDebugger.FloatFormat), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
								if (display) 
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("ShaderColorBlue"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, FormatUtil.ToString(operation.ShaderBlue, (int)_ParentDebugger.FloatFormat), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							if ((operation.Flags & _PIX_HIST_HASDEPTH) != 0)
							{
								// draw depth
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("ShaderDepth"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, FormatUtil.ToString(operation.ShaderDepth, (int)_ParentDebugger.FloatFormat), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							// One blank line separates shader output from the final framebuffer
							// values.
							top += _InstructionCountFont.Height;
							if ((operation.Flags & _PIX_HIST_HASCOLOR) != 0)
							{
								// draw fill color
								if (display)
									DrawOrMeasureRect(measure, grfx, clip, 50, 50, operation.FinalScreenBrush, left + 250, top);
								top += 50 + 10;
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("FramebufferColor"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, operation.FinalColorString(), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							if ((operation.Flags & _PIX_HIST_HASDEPTH) != 0)
							{
								// draw depth
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("FramebufferDepth"), _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, FormatUtil.ToString(operation.FinalDepth, (int)_ParentDebugger.FloatFormat), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							if ((operation.Flags & _PIX_HIST_HASSTENCIL) != 0)
							{
								// draw stencil
								if (display)
								{
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("FramebufferStencil"),  _InstructionCountFont, Brushes.Black, left + 250, top);
									DrawOrMeasureString(measure, grfx, clip, "0x" + operation.FinalStencil.ToString("x"), _InstructionCountFont, Brushes.Black, left + 400, top);
								}
								top += _InstructionCountFont.Height;
							}
							// Lists a heading, then one line per set bit in ascending order:
							// KillReason 0x5 gives a depth-test line then an alpha-test line. Each
							// name is a localized lookup, and every bit the loop visits has a
							// case.
							if (operation.KillReason != 0) 
							{
								if (display)
									DrawOrMeasureString(measure, grfx, clip, Loc.Get("KilledBecause"), _InstructionCountFont, Brushes.Red, left, rightTop);
								rightTop += _InstructionCountFont.Height;
								for (int killBit = 1; killBit <= _PIX_KILLREASON_MULTISAMPLEMASK; killBit <<= 1)
								{
									int reason = killBit & operation.KillReason;
									if (reason != 0)
									{
										string str = string.Empty;
										switch (reason)
										{
											case _PIX_KILLREASON_DEPTHTEST:
												str = Loc.Get("KillDepthTest");
												break;
											case _PIX_KILLREASON_STENCILTEST:
												str = Loc.Get("KillStencilTest");
												break;
											case _PIX_KILLREASON_ALPHATEST:
												str = Loc.Get("KillAlphaTest");
												break;
											case _PIX_KILLREASON_SHADERKILL:
												str = Loc.Get("KillShaderKill");
												break;
											case _PIX_KILLREASON_USERCLIPPLANE:
												str = Loc.Get("KillClipPlane");
												break;
											case _PIX_KILLREASON_ALPHATOMASK:
												str = Loc.Get("KillAlphaToMask");
												break;
											case _PIX_KILLREASON_MULTISAMPLEMASK:
												str = Loc.Get("KillMultisampleMask");
												break;
										}
										if (display)
											DrawOrMeasureString(measure, grfx, clip, str, _InstructionCountFont, Brushes.Red, left, rightTop);
										rightTop += _InstructionCountFont.Height;
									}
								}
							}
							// One blank line before the debug link.
							rightTop += _InstructionCountFont.Height;
							if (display)
								DrawOrMeasureLink(measure, grfx, clip, Loc.Get("DebugPixelShader"), _LinkFont, Brushes.Blue, left, rightTop, new Debugger.PSState(operation.Primitive, operation.Triangle, ((Debugger.PixelHistoryState)_ParentDebugger.CurrentState).X, ((Debugger.PixelHistoryState)_ParentDebugger.CurrentState).Y));
							rightTop += _InstructionCountFont.Height;
							// Moves past whichever column ended lower, plus a 20 px gap.
							top = Math.Max(top, rightTop) + 20;
							break;
						// Unrecognised events show a fixed, non-localized line and still reserve
						// their height in both passes.
						default:
							if (display)
								DrawOrMeasureString(measure, grfx, clip, "Unknown event.", _InstructionCountFont, Brushes.Black, left, top);
							top += _InstructionCountFont.Height;
							top += 20;
							break;
					}
				}
			}
			if (!measure)
				grfx.FillRectangle(SystemBrushes.Window, 0, (int)top, _DrawPanel.Width, _DrawPanel.Height);
		}

		/// <summary>
		/// Four sequential ints matching the Win32 RECT layout for the ScrollWindow call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// Win32 call that shifts a window's existing client pixels by cx, cy within the scroll and
		/// clip rectangles.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int ScrollWindow(IntPtr hwnd, int cx, int cy, ref RECT rectScroll, ref RECT rectClip);

		/// <summary>
		/// Runs before the bar's Value changes, both from the bar's event and from the wheel and
		/// key handlers, which set Value afterwards. NewValue minus Value is therefore the
		/// distance. For example, going from 100 to 140 on a 500-px panel moves pixels up 40 and
		/// repaints rows 460-499. Scrolling up shifts pixels down and repaints the top strip plus
		/// one row. Equal values do nothing.
		/// </summary>
		private void _VScroll_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.NewValue > _VScroll.Value)
			{
				int amount = e.NewValue - _VScroll.Value;
				RECT rc;
				rc.left = 0;
				rc.top = 0;
				rc.right = _DrawPanel.Width;
				rc.bottom = _DrawPanel.Height;
				ScrollWindow(_DrawPanel.Handle, 0, -amount, ref rc, ref rc);
				_DrawPanel.Invalidate(new Rectangle(0, _DrawPanel.Height - amount, _DrawPanel.Width, amount));
			}
			else if (e.NewValue < _VScroll.Value)
			{
				int amount = _VScroll.Value - e.NewValue;
				RECT rc;
				rc.left = 0;
				rc.top = 0;
				rc.right = _DrawPanel.Width;
				rc.bottom = _DrawPanel.Height;
				ScrollWindow(_DrawPanel.Handle, 0, amount, ref rc, ref rc);
				_DrawPanel.Invalidate(new Rectangle(0, 0, _DrawPanel.Width, amount + 1));
			}
		}

		/// <summary>
		/// Only the width is recomputed, since the measured height does not depend on this
		/// control's size.
		/// </summary>
		private void FullPagePanel_Resize(object sender, EventArgs e)
		{
			_DrawPanelWidth = Math.Max((int)_DrawBounds.Width + 30, this.Width);
			AdjustVScroll();
		}

		/// <summary>
		/// Each notch (Delta 120) scrolls the system's line count times SmallChange, with upward
		/// rolls lowering Value. For example, 3 lines, SmallChange 16 and Value 200 give 152. The
		/// result is clamped to [Minimum, Maximum - LargeChange]. The scroll handler runs before
		/// Value is assigned so it sees the old value.
		/// </summary>
		private void _DrawPanel_MouseWheel(object sender, MouseEventArgs e)
		{
			if (_VScroll.Visible)
			{
				int lineCount = SystemInformation.MouseWheelScrollLines * e.Delta / 120;
				int newVal = _VScroll.Value - lineCount * _VScroll.SmallChange;
				newVal = Math.Min(newVal, _VScroll.Maximum - _VScroll.LargeChange);
				newVal = Math.Max(newVal, _VScroll.Minimum);
				ScrollEventArgs scrollArgs = new ScrollEventArgs(ScrollEventType.ThumbTrack, newVal);
				_VScroll_Scroll(sender, scrollArgs);
				_VScroll.Value = newVal;
			}
		}

		/// <summary>
		/// Focuses the panel so its key handlers fire. It then adds the scroll offsets to convert
		/// to the content coordinates the links were recorded in, and launches only the first link
		/// that contains the point.
		/// </summary>
		private void _DrawPanel_MouseDown(object sender, MouseEventArgs e)
		{
			_DrawPanel.Focus();
			Point mousePoint = new Point(e.X + _HScroll.Value, e.Y + _VScroll.Value);
			foreach (LinkTarget lt in _Links)
			{
				if (lt.Bounds.Contains(mousePoint))
				{
					_ParentDebugger.LaunchLink(lt.Target);
					return;
				}
			}
		}

		/// <summary>
		/// Shows a hand cursor over any recorded link and the default cursor elsewhere, using the
		/// same content-coordinate conversion as MouseDown.
		/// </summary>
		private void _DrawPanel_MouseMove(object sender, MouseEventArgs e)
		{
			Point mousePoint = new Point(e.X + _HScroll.Value, e.Y + _VScroll.Value);
			foreach (LinkTarget lt in _Links)
			{
				if (lt.Bounds.Contains(mousePoint))
				{
					this.Cursor = Cursors.Hand;
					return;
				}
			}
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Only works while the vertical bar is visible. Other keys return unchanged, leaving F4 to
		/// the save handler. End targets Maximum but is clamped to Maximum - LargeChange, so with
		/// 2000 and 500 it lands at 1500. PageUp below zero clamps to Minimum.
		/// </summary>
		private void _DrawPanel_KeyDown(object sender, KeyEventArgs e)
		{
			if (!_VScroll.Visible)
				return;
			int newVal = 0;
			switch (e.KeyData)
			{
				case Keys.Home:
					newVal = _VScroll.Minimum;
					break;
				case Keys.End:
					newVal = _VScroll.Maximum;
					break;
				case Keys.PageDown:
					newVal = _VScroll.Value + _VScroll.LargeChange;
					break;
				case Keys.PageUp:
					newVal = _VScroll.Value - _VScroll.LargeChange;
					break;
				default:
					return;
			}
			newVal = Math.Max(newVal, _VScroll.Minimum);
			newVal = Math.Min(newVal, _VScroll.Maximum - _VScroll.LargeChange);
			ScrollEventArgs scrollArgs = new ScrollEventArgs(ScrollEventType.ThumbTrack, newVal);
			_VScroll_Scroll(this, scrollArgs);
			_VScroll.Value = newVal;
		}

		/// <summary>
		/// Horizontal moves can't reuse pixels, so the whole panel is invalidated. The queued paint
		/// runs after the bar stores NewValue and reads the new offset.
		/// </summary>
		private void _HScroll_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.NewValue != _HScroll.Value)
				_DrawPanel.Invalidate();
		}

		/// <summary>
		/// Shared by both bars so they never keep keyboard focus.
		/// </summary>
		private void _VScroll_GotFocus(object sender, EventArgs e)
		{
			_DrawPanel.Focus();
		}

		/// <summary>
		/// Copying is handled entirely by the parent's CopyStateText.
		/// </summary>
		internal void Copy()
		{
			_ParentDebugger.CopyStateText();
		}
	}
}
