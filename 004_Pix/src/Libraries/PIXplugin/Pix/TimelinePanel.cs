/*
 * Draws the rows of a TreeGrid on a horizontal timeline: each row's start and duration columns
 * become boxes on one or two TimelineControl strips, with a ruler above and a cursor panel between
 * them. A cursor time is set by mouse, keys, ReceiveEvent or SetCursorTime. It is mapped to the
 * row under it, whose column-0 text becomes the cursor label, and, when a second strip exists, to
 * a matching time there by relative position within that row. The first strip's virtual width is
 * shared state: AdjustSize changes it to zoom or reset, and every paint calls the ruler's SetScale
 * with it and the negated scroll value before converting times to pixels. TimeChanged tells
 * listeners of cursor moves made in this panel.
 */
using SysFont=System.Drawing.Font;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows;
using System.Windows.Forms;

namespace Pix
{
	public class TimelinePanel : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Extra pixels after the widest label; also the pixel step per wheel line in
		/// DrawPanel_MouseWheel.
		/// </summary>
		private const int _RulerPad = 10;
		/// <summary>
		/// Box height; strips are this plus 3 pixels, and the cursor panel is this plus one font
		/// height.
		/// </summary>
		private const int _LineHeight = 30;

		public delegate void TimeChangedHandler(object sender, EventArgs e);
		public event TimeChangedHandler TimeChanged; 

		private TimelineControl _DrawPanel0;
		private TimelineControl _GPUPanel;

		private RulerPanel _Ruler;
		private System.Windows.Forms.Panel _CursorPanel;

		private HScrollBar _HBar;
		private VScrollBar _VBar;

		/// <summary>
		/// Width in pixels of the label column on the left of each strip.
		/// </summary>
		private int _LeftPad = 0;
		/// <summary>
		/// In the same units as the row columns; NaN or infinity is replaced by 0 at the next
		/// cursor panel paint.
		/// </summary>
		private float _CursorTime;
		/// <summary>
		/// Matching time on the second strip, or NaN when there is none; NaN hides the lower marker
		/// and its connecting line.
		/// </summary>
		private float _GPUTime;
		/// <summary>
		/// Set to a run of spaces when no row is under the cursor, so the label box keeps some
		/// width.
		/// </summary>
		private string _CursorLabel;
		StringFormat _TimeLineLabelFormat, _CursorFormat;
		private ContextMenu _TimelineContextMenu;
		private MenuItem _MenuItem1, _MenuItem2, _MenuItem3;

		#region My Data Variables
        
		private TreeGrid _TreeGridView;
		private int _StartColumn;
		private int _DurationColumn;
		private TreeGridRow _Row;

		/// <summary>
		/// True when GPUStartColumn is non-negative; the second strip then exists and timelines
		/// needs at least two entries.
		/// </summary>
		private bool _DrawGPU;
		private Brush _BackBrush;

		#endregion

		public string CursorLabel
		{
			get
			{
				return _CursorLabel;
			}
			set
			{
				_CursorLabel = value;
			}
		}

		public TreeGridRow Row
		{
			get
			{
				return _Row;
			}
		}

		public float CursorTime
		{
			get
			{
				return _CursorTime;
			}
			set
			{
				_CursorTime = value;
			}
		}

		/// <summary>
		/// Controls docked Top are stacked by the reverse of their Add order, so from the top the
		/// strips read: ruler, first strip, cursor panel, then the second strip.
		/// </summary>
		public TimelinePanel(TreeGrid treeGridView, int startColumn, int durationColumn, string[] timelines, int GPUStartColumn, int GPUDurationColumn)
		{
			// Save the TreeGrid
			_TreeGridView = treeGridView;
			_StartColumn = startColumn;
			_DurationColumn = durationColumn;
			_DrawGPU = (GPUStartColumn >= 0);
			_GPUTime = float.NaN;

			// Initialize the string formats
			_TimeLineLabelFormat = new StringFormat();
			_TimeLineLabelFormat.Alignment = StringAlignment.Far;
			_TimeLineLabelFormat.LineAlignment = StringAlignment.Center;

			_CursorFormat = new StringFormat();
			_CursorFormat.Alignment = StringAlignment.Center;
			_CursorFormat.LineAlignment = StringAlignment.Center;

			_BackBrush = new SolidBrush(this.BackColor);

			// Compute the amount of left padding needed for the timelines' labels
			Graphics g = this.CreateGraphics();
			
			// Example: labels measuring 42.7 and 30 pixels give (int)42.7 + 10 = 52.
			foreach (string timeline in timelines)
				_LeftPad = Math.Max(_LeftPad, (int)g.MeasureString(timeline,this.Font).Width + _RulerPad);
			
			// Create the various timelines
			_Ruler = new RulerPanel();
			_Ruler.Dock = DockStyle.Top;
			_Ruler.Height = _LineHeight;
			// The ruler starts 5 pixels right of the label column.
			_Ruler.LeftPad = _LeftPad + 5;
			_Ruler.Dock = DockStyle.Top;
			// MouseMove reuses the MouseDown handler, so dragging with the left button held moves
			// the cursor; a move with no button held matches neither branch.
			_Ruler.MouseDown += new MouseEventHandler(DrawPanel_MouseDown);   
			_Ruler.MouseMove += new MouseEventHandler(DrawPanel_MouseDown);  

			_DrawPanel0 = new TimelineControl(timelines[0], startColumn, durationColumn);
			_DrawPanel0.Dock = DockStyle.Top;
			_DrawPanel0.Paint += new PaintEventHandler(DrawPanel_Paint);
			_DrawPanel0.MouseDown += new MouseEventHandler(DrawPanel_MouseDown);   
			_DrawPanel0.MouseMove += new MouseEventHandler(DrawPanel_MouseDown);  
			_DrawPanel0.KeyDown += new KeyEventHandler(DrawPanel_KeyDown);
			_DrawPanel0.MouseWheel += new MouseEventHandler(DrawPanel_MouseWheel);
			_DrawPanel0.Height = _LineHeight + 3;

			_CursorPanel = new Panel();
			_CursorPanel.Dock = DockStyle.Top;
			_CursorPanel.Paint += new PaintEventHandler(CursorPanel_Paint);
			_CursorPanel.MouseDown += new MouseEventHandler(DrawPanel_MouseDown);   
			_CursorPanel.MouseMove += new MouseEventHandler(DrawPanel_MouseDown);  

			// Leaves room for the top marker, the label box and the bottom marker.
			_CursorPanel.Height = _LineHeight + _CursorPanel.Font.Height;

			if (_DrawGPU)
			{
				_GPUPanel = new TimelineControl(timelines[1], GPUStartColumn, GPUDurationColumn);
				_GPUPanel.Dock = DockStyle.Top;
				_GPUPanel.Paint += new PaintEventHandler(DrawPanel_Paint);
				// The second strip has its own handler, which picks the row by that strip's
				// columns.
				_GPUPanel.MouseDown += new MouseEventHandler(GPUPanel_MouseDown);   
				_GPUPanel.MouseMove += new MouseEventHandler(GPUPanel_MouseDown);  
				_GPUPanel.KeyDown += new KeyEventHandler(DrawPanel_KeyDown);
				_GPUPanel.MouseWheel += new MouseEventHandler(DrawPanel_MouseWheel);
				_GPUPanel.Height = _LineHeight + 3;
			}

			_HBar = new HScrollBar();
			_VBar = new VScrollBar();

			_HBar.Dock = DockStyle.Bottom;
			_HBar.Scroll += new ScrollEventHandler(HBar_Scroll);

			_VBar.Dock = DockStyle.Right;

			// The horizontal bar stays hidden until AdjustSize finds the virtual width wider than
			// the strip.
			_HBar.Visible = false;
			_VBar.Visible = false;

			// Add the timelines and the horizontal scroll bar
			this.AutoScroll   = false;
			this.Height = _Ruler.Height + _DrawPanel0.Height + _CursorPanel.Height + _HBar.Height;

			this.Controls.Add(_HBar);

			if (_DrawGPU)
			{
				this.Controls.Add(_GPUPanel);
				this.Height += _GPUPanel.Height;
			}

			this.Controls.Add(_CursorPanel);
			this.Controls.Add(_DrawPanel0);
			this.Controls.Add(_Ruler);

			this.Controls.Add(_VBar);

			// Add the event handlers for the context menu
			_TimelineContextMenu = new ContextMenu();
			// The three items reset, zoom in and zoom out through AdjustSize, like Space, plus and
			// minus.
			_MenuItem1 = new MenuItem(Loc.Get("ResetTimeline"),new EventHandler(ResetTimeline));
			_MenuItem2 = new MenuItem(Loc.Get("ZoomIn"),new EventHandler(ZoomInTimeline));
			_MenuItem3 = new MenuItem(Loc.Get("ZoomOut"),new EventHandler(ZoomOutTimeline));
			_MenuItem1.Index = 0;
			_MenuItem2.Index = 1;
			_MenuItem3.Index = 2;
			_TimelineContextMenu.MenuItems.AddRange(new MenuItem[] {_MenuItem1,_MenuItem2,_MenuItem3});

			// Register to catch resize events so that we can fix the timeline width accordingly
			this.Resize += new EventHandler(TimelinePanel_Resize);
		}

		protected virtual void OnTimeChanged(EventArgs e)
		{
			if (TimeChanged != null)
				TimeChanged(this, e);
		}

		public void InvalidateCursorPanel()
		{
			_CursorPanel.Invalidate();
		}

		/// <summary>
		/// Sets the time at the ruler's right end, then resets the width so the whole range fits.
		/// </summary>
		public void SetTimeScale(float timeScale)
		{
			_Ruler.RightTime = timeScale;
			AdjustSize(TimelineAdjustSize.TimelineReset);
		}

		/// <summary>
		/// Finds the latest end time (start plus duration) over every row on both strips. A NaN on
		/// the first strip skips the row's second-strip values too. Returns float.MinValue when no
		/// row has valid values, and then leaves the scale unchanged.
		/// </summary>
		public float CalculateTimeScale()
		{
			float maxTime = float.MinValue;
			
			int rowCount = _TreeGridView.RowCount;
			for( int i = 0; i < rowCount; i++)
			{
				TreeGridRow row = _TreeGridView.GetRow(i);

				float startTime = (float)row.GetValue(_StartColumn);
				float duration =  (float)row.GetValue(_DurationColumn);

				if ( float.IsNaN(startTime) || float.IsNaN(duration))
					continue;

				maxTime = Math.Max(maxTime, startTime + duration);

				if (_GPUPanel != null)
				{
					startTime = (float)row.GetValue(_GPUPanel.StartColumn);
					duration =  (float)row.GetValue(_GPUPanel.DurationColumn);

					if ( float.IsNaN(startTime) || float.IsNaN(duration))
						continue;

					maxTime = Math.Max(maxTime, startTime + duration);
				}
			}

			if (maxTime != float.MinValue)
			{
				// The ruler's right time is kept 1e-9 times the row units; an end of 2,500,000,000
				// gives 2.5.
				SetTimeScale(maxTime * 1e-9f);
				AdjustSize(TimelineAdjustSize.TimelineReset);
			}

			return maxTime;
		}

		/// <summary>
		/// Pos is a pixel x at the current scale. Left of 0, it scrolls so the point lands about a
		/// quarter of the client width in; e.g. Value 500, Pos -100, width 800 gives 500 - 100 -
		/// 200 = 200. Beyond Width, it scrolls so the point lands about three quarters in. Both are
		/// clamped to the bar's range, and the scale is reapplied before repainting.
		/// </summary>
		private void MakeVisible(int Pos)
		{
			int barWidth = ClientRectangle.Width;
			
			// Check left edge
			if (Pos < 0)
			{
				_HBar.Value = Math.Max(_HBar.Minimum, _HBar.Value + Pos - barWidth / 4);
				_Ruler.SetScale(_DrawPanel0.TimelineWidth, -_HBar.Value);
				InvalidateTimelines();
				_Ruler.Invalidate();
			}
			else if (Pos > Width)
			{
				_HBar.Value = Math.Min(_HBar.Maximum, _HBar.Value + Pos - 3 * barWidth / 4);
				_Ruler.SetScale(_DrawPanel0.TimelineWidth, -_HBar.Value);
				InvalidateTimelines();
				_Ruler.Invalidate();
			}
		}

		/// <summary>
		/// CursorChange moves the cursor to value, or, when value is negative, to the middle of the
		/// row on the first strip; e.g. start 100 and duration 40 give 120. A NaN or unchanged time
		/// does nothing. Unlike the mouse and key paths, it neither raises TimeChanged nor sets
		/// Row. HierarchyChange only repaints.
		/// </summary>
		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float value)
        {
			if( thisEvent == BCEvent.CursorChange)
			{
				if (value < 0)
				{
					value = (float)row.GetValue(_StartColumn) + (float)row.GetValue(_DurationColumn)/2;
				}

				if (!float.IsNaN(value))
				{
					// Check to see if anything is changed, and if so then update
					if(value != _CursorTime)
					{
						_CursorTime = value;
						if (row == null)
						{
							_GPUTime = float.NaN;
							_CursorLabel = "                ";
						}
						else
						{
							_CursorLabel = (string)row.GetValue(0);
							_GPUTime = GetGPUTime(row,_CursorTime);
						}
					
						// Scrolls the new cursor into view.
						MakeVisible(_Ruler.GetPos(_CursorTime));

						_CursorPanel.Invalidate();
					}
				}
			}
			else if(thisEvent == BCEvent.HierarchyChange)
			{
				InvalidateTimelines();
				_CursorPanel.Invalidate();
			}
		}

		/// <summary>
		/// Maps a first-strip time to the second strip by its fraction through the row. Example:
		/// start 100, duration 50, time 125 give 0.5, so GPU start 400 with duration 20 gives 410.
		/// Zero duration takes the midpoint. Returns NaN with no row, no second strip, a time
		/// outside the closed interval, or NaN GPU values.
		/// </summary>
		public float GetGPUTime(TreeGridRow row, float time)
		{
			if (row == null || _GPUPanel == null)
				return float.NaN;

			float startTime = (float)row.GetValue(_StartColumn);
			float duration  = (float)row.GetValue(_DurationColumn);

			if (time < startTime || time > startTime + duration)
				return float.NaN;

			float percent;

			if (duration == 0)
				percent = 0.5f;
			else
				percent = (time - startTime)/duration;

			float GPUStartTime = (float)row.GetValue(_GPUPanel.StartColumn);
			float GPUDuration = (float)row.GetValue(_GPUPanel.DurationColumn);

			if (float.IsNaN(GPUStartTime) || float.IsNaN(GPUDuration))
				return float.NaN;
			else
				return percent*GPUDuration + GPUStartTime;
		}

		/// <summary>
		/// The reverse of GetGPUTime: takes the fraction through the row's second-strip interval
		/// and applies it to its first-strip interval.
		/// </summary>
		public float GetCursorTime(TreeGridRow row, float time)
		{
			if (row == null || _GPUPanel == null)
				return float.NaN;

			float GPUStartTime = (float)row.GetValue(_GPUPanel.StartColumn);
			float GPUDuration = (float)row.GetValue(_GPUPanel.DurationColumn);

			if (time < GPUStartTime || time > GPUStartTime + GPUDuration)
				return float.NaN;

			float percent;

			if (GPUDuration == 0)
				percent = 0.5f;
			else
				percent = (time - GPUStartTime)/GPUDuration;

			float startTime = (float)row.GetValue(_StartColumn);
			float duration  = (float)row.GetValue(_DurationColumn);

			if (float.IsNaN(startTime) || float.IsNaN(duration))
				return float.NaN;
			else
				return percent*duration + startTime;
		}

		/// <summary>
		/// Walks the rows in grid order, skipping the summary row and NaN starts. It keeps the last
		/// row whose closed interval holds the time, so among overlapping rows the later one wins.
		/// It returns at the first row that starts after the time, so later rows are never checked.
		/// </summary>
		public TreeGridRow GetCurrentNode(float cursorTime)
		{
			TreeGridRow prevRow = null;
			
			// Look through all the rows
			for( TreeGridRow row = _TreeGridView.FirstItem; row != null; row = row.NextItem)
			{
				// Check to make sure this isn't the summary row 
				if (row == _TreeGridView.SummaryRow)
					continue;
				
				float startTime = (float)row.GetValue(_StartColumn);
				if( float.IsNaN(startTime))
					continue;

				// Check to see if this row matches the cursor time
				if ( cursorTime >= startTime && cursorTime <= startTime + (float)row.GetValue(_DurationColumn))
					prevRow = row;
				else if (cursorTime < startTime)
					return prevRow;
			}
			
			return prevRow;
		}
		
		/// <summary>
		/// Same walk on the second strip's columns; rows with a NaN start or a negative duration
		/// are skipped. Returns null without a second strip.
		/// </summary>
		public TreeGridRow GetCurrentNodeGPU(float GPUTime)
		{
			TreeGridRow prevRow = null;
			
			// Check to make sure that GPU is enabled, and return if it isn't
			if (_GPUPanel == null)
				return prevRow;

			// Look through all the rows
			for( TreeGridRow row = _TreeGridView.FirstItem; row != null; row = row.NextItem)
			{
				float GPUStartTime = (float)row.GetValue(_GPUPanel.StartColumn);
				if( float.IsNaN(GPUStartTime) || (float)row.GetValue(_GPUPanel.DurationColumn) < 0)
					continue;

				// Check to see if this row matches the cursor time
				if ( GPUTime >= GPUStartTime && GPUTime <= GPUStartTime + (float)row.GetValue(_GPUPanel.DurationColumn))
					prevRow = row;
				else if (GPUTime < GPUStartTime)
						return prevRow;
			}
		
			return prevRow;
		}

		/// <summary>
		/// The paint handlers read _HBar.Value themselves, so repainting is all a scroll needs.
		/// </summary>
		private void HBar_Scroll(object sender, ScrollEventArgs sea)
		{
			InvalidateTimelines();
			_Ruler.Invalidate();
			_CursorPanel.Invalidate();
		}

		/// <summary>
		/// Shared by the ruler, the first strip and the cursor panel. The left button focuses the
		/// first strip for keys and focused drawing, takes the time at x from the ruler, refreshes
		/// row, label and GPU time, then raises TimeChanged. The right button opens the zoom menu
		/// at the mouse.
		/// </summary>
		void DrawPanel_MouseDown(object sender, MouseEventArgs mea)
		{
			if (mea.Button == MouseButtons.Left)
			{
				_DrawPanel0.Focus();

				_CursorTime = _Ruler.GetTime(mea.X);
				_Row = GetCurrentNode(_CursorTime);

				if (_Row == null)
					_CursorLabel = "                ";
				else
					_CursorLabel = (string)_Row.GetValue(0);
				
				_GPUTime = GetGPUTime(_Row,_CursorTime);
				OnTimeChanged(EventArgs.Empty);
				_CursorPanel.Invalidate();
			}
			else if (mea.Button == MouseButtons.Right)
				// Context menu
				_TimelineContextMenu.Show((Control)sender,new Point(mea.X,mea.Y));
		}

		/// <summary>
		/// Treats x as a second-strip time. A click outside every second-strip row leaves the
		/// cursor unchanged. Otherwise the first-strip time comes from GetCursorTime, which may be
		/// NaN; the cursor panel then paints it at 0.
		/// </summary>
		void GPUPanel_MouseDown(object sender, MouseEventArgs mea)
		{
			if (mea.Button == MouseButtons.Left)
			{
				_DrawPanel0.Focus();

				float gpuTime = _Ruler.GetTime(mea.X);
				_Row = GetCurrentNodeGPU(gpuTime);

				if (_Row == null)
					return;

				_CursorLabel = (string)_Row.GetValue(0);
				_GPUTime = gpuTime;
				_CursorTime = GetCursorTime(_Row,_GPUTime);
				OnTimeChanged(EventArgs.Empty);
				_CursorPanel.Invalidate();
			}
			else if (mea.Button == MouseButtons.Right)
			{
				// Context menu
				_TimelineContextMenu.Show((Control)sender,new Point(mea.X,mea.Y));
			}

		}

		private void ResetTimeline(object sender, EventArgs e)
		{
			AdjustSize(TimelineAdjustSize.TimelineReset);
		}

		private void ZoomInTimeline(object sender, EventArgs e)
		{
			AdjustSize(TimelineAdjustSize.TimelineIn2X);
		}

		private void ZoomOutTimeline(object sender, EventArgs e)
		{
			AdjustSize(TimelineAdjustSize.TimelineOut2X);
		}

		/// <summary>
		/// Catches arrow keys before WinForms uses them for focus navigation. Up and Down match no
		/// case in DrawPanel_KeyDown, so they are only consumed.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.Up || keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Down)
			{
				DrawPanel_KeyDown(null,new KeyEventArgs(keyData));
				return true;
			}
			else
				return base.ProcessCmdKey(ref msg,keyData);
		}

		/// <summary>
		/// Steps in pixels, so the time per step shrinks as zoom grows; the position is clamped to
		/// the virtual width.
		/// </summary>
		private void MoveCursorRight( int distance)
		{
			int pos = Math.Min( _Ruler.GetPos(_CursorTime) + distance, _DrawPanel0.TimelineWidth);
			_CursorTime = _Ruler.GetTime(pos);

			_Row = GetCurrentNode(_CursorTime);

			if (_Row == null)
				_CursorLabel = "                ";
			else
				_CursorLabel = (string)_Row.GetValue(0);
				
			_GPUTime = GetGPUTime(_Row,_CursorTime);
			MakeVisible(pos);
			OnTimeChanged(EventArgs.Empty);
			_CursorPanel.Invalidate();
		}

		/// <summary>
		/// Like the move methods, but starts from a time and scrolls to wherever it lands.
		/// </summary>
		private void SetCursorTime( float time )
		{
			_CursorTime = time;
			_Row = GetCurrentNode(_CursorTime);

			if (_Row == null)
				_CursorLabel = "                ";
			else
				_CursorLabel = (string)_Row.GetValue(0);
				
			_GPUTime = GetGPUTime(_Row,_CursorTime);
			MakeVisible(_Ruler.GetPos(_CursorTime));
			OnTimeChanged(EventArgs.Empty);
			_CursorPanel.Invalidate();
		}

		private void MoveCursorLeft(int distance)
		{
			// Clamped at pixel 0.
			int pos = Math.Max( _Ruler.GetPos(_CursorTime) - distance, 0);
			_CursorTime = _Ruler.GetTime(pos);
			
			_Row = GetCurrentNode(_CursorTime);

			if (_Row == null)
				_CursorLabel = "                ";
			else
				_CursorLabel = (string)_Row.GetValue(0);
				
			_GPUTime = GetGPUTime(_Row, _CursorTime);
			MakeVisible(pos);
			OnTimeChanged(EventArgs.Empty);
			_CursorPanel.Invalidate();
		}

		/// <summary>
		/// Space and Escape reset; plus and minus zoom; arrows move 5 pixels; PageDown and PageUp
		/// move 50; Home goes to time 0; End goes to the ruler's right end.
		/// </summary>
		void DrawPanel_KeyDown(object sender, KeyEventArgs kea)
		{
			switch (kea.KeyCode)
			{
				case Keys.Space:
				case Keys.Escape:
					AdjustSize(TimelineAdjustSize.TimelineReset);
					break;

				case Keys.Add:
				case Keys.Oemplus:
					AdjustSize(TimelineAdjustSize.TimelineIn2X);
					break;

				case Keys.Subtract:
				case Keys.OemMinus:
					AdjustSize(TimelineAdjustSize.TimelineOut2X);
					break;

				case Keys.Right:
					MoveCursorRight(5);
					break;

				case Keys.Left:
					MoveCursorLeft(5);
					break;

				case Keys.Next:  
					MoveCursorRight(50);
					break;

				case Keys.Prior: 
					MoveCursorLeft(50);
					break;

				case Keys.Home:
					SetCursorTime(0);
					break;

				case Keys.End:
					// Go to the end
					SetCursorTime(_Ruler.RightTime*1000000000);
					break;
			}
		}

		/// <summary>
		/// Records the cursor's on-screen x at the current scroll and then changes the virtual
		/// width. If the new width exceeds the strip, it rescales from offset 0 and sets the scroll
		/// so that the cursor keeps that screen x where the clamp allows. TimelineUpdate, sent on
		/// resize, changes no width and only recomputes the bar.
		/// </summary>
		public void AdjustSize(TimelineAdjustSize action)
		{
			// Remember the current cursor position relative to the left edge of the panel
			_Ruler.SetScale(_DrawPanel0.TimelineWidth,-_HBar.Value);
			int ScrollOffset = _Ruler.GetPos(_CursorTime);

			switch (action)
			{
				case TimelineAdjustSize.TimelineReset:
					// Reset to the width of the control
					_DrawPanel0.TimelineWidth = Width;
					_DrawPanel0.WasReset = true;
					break;

				case TimelineAdjustSize.TimelineIn2X:
					// Double the current width up to a limit
					if (_DrawPanel0.TimelineWidth < 80000) _DrawPanel0.TimelineWidth *= 2;
					break;

				case TimelineAdjustSize.TimelineOut2X:
					// Halve the current width down to a minimum
					_DrawPanel0.TimelineWidth /= 2;
					// Floor: both ruler pads plus 20 pixels.
					if (_DrawPanel0.TimelineWidth < _Ruler.RightPad + _Ruler.LeftPad + 20) _DrawPanel0.TimelineWidth = _Ruler.RightPad + _Ruler.LeftPad + 20;
					break;
			}

			if (_DrawPanel0.TimelineWidth > _DrawPanel0.ClientRectangle.Right)
			{
				_Ruler.SetScale(_DrawPanel0.TimelineWidth,0);
				int pos = _Ruler.GetPos(_CursorTime);
				// Adjust the H Bar accordingly, using the cursor position of the current cursor
				// as the original position
				_HBar.Maximum = _DrawPanel0.TimelineWidth;
				_HBar.Value  = Math.Min(_HBar.Maximum, Math.Max(_HBar.Minimum, pos - ScrollOffset));
				// A page is the visible strip width; a small step is 1/32 of it, e.g. 800 gives
				// 25.
				_HBar.LargeChange = _DrawPanel0.ClientRectangle.Right;
				_HBar.SmallChange = _HBar.LargeChange/32;

				_HBar.Visible = true;
			}
			else
			{
				// Everything fits, so the view returns to the left edge.
				_HBar.Value = 0;
				_HBar.Visible = false;
			}

			InvalidateTimelines();
			_CursorPanel.Invalidate();
		}

		private void InvalidateTimelines()
		{
			_DrawPanel0.Invalidate();
			if (_GPUPanel != null)
				_GPUPanel.Invalidate();
		}

		/// <summary>
		/// Shared by both strips. The sender picks which columns are read, but the scale always
		/// comes from the first strip's width, so both strips line up.
		/// </summary>
		void DrawPanel_Paint(object sender, PaintEventArgs e)
		{
			// Draw the line for the timeline
			Graphics g = e.Graphics;
			TimelineControl panel = (TimelineControl)sender;


			if (_DrawPanel0.WasReset)
			{
				_DrawPanel0.TimelineWidth = Width;
				_DrawPanel0.WasReset = false;
			}

			_Ruler.SetScale(_DrawPanel0.TimelineWidth,-_HBar.Value);

			int y = 15;
			int xOffset = -_HBar.Value;
			// The label and the start of the baseline shift left with the scroll.
			g.DrawString(panel.Label, panel.Font,Brushes.Black,new RectangleF(xOffset,y-20,_LeftPad+xOffset,40),_TimeLineLabelFormat);
			g.DrawLine(Pens.Black, _LeftPad+xOffset, y, panel.ClientRectangle.Right, y);

			for( TreeGridRow row = _TreeGridView.FirstItem; row != null; row = row.NextItem)
			{
				// Check to make sure this isn't the summary row 
				if (row == _TreeGridView.SummaryRow)
					continue;

				float startTime = (float)row.GetValue(panel.StartColumn);
				if( float.IsNaN(startTime))
					continue;

				int startTimePos = _Ruler.GetPos(startTime);

				float duration =  (float)row.GetValue(panel.DurationColumn);
				if( float.IsNaN(duration))
					continue;

				// Zero or negative durations draw a vertical tick reaching 4 pixels above the box
				// top.
				if (duration <= 0) // Just draw a line for the instantaneous events (Immediate Write)
				{
					g.DrawLine(Pens.Black,startTimePos,y-15-4,startTimePos,y+15);
				}
				else
				{
					int endTimePos = _Ruler.GetPos(startTime + duration);
					// Keeps very short intervals at least one pixel wide.
					if( startTimePos == endTimePos)
						endTimePos = startTimePos + 1;

					g.FillRectangle(Brushes.AliceBlue, startTimePos,y-15,endTimePos - startTimePos,_LineHeight);
					g.DrawRectangle(Pens.Black,startTimePos,y-15,endTimePos - startTimePos,_LineHeight);
				}
			}
		}

		/// <summary>
		/// Draws a down-pointing triangle at the cursor x and centres the label box on it at y 20.
		/// When a GPU time exists, a line runs from the label centre across to the GPU x and down
		/// to an up-pointing triangle on the bottom edge.
		/// </summary>
		private void CursorPanel_Paint(object sender, PaintEventArgs e)
		{
			if (float.IsInfinity(_CursorTime) || float.IsNaN(_CursorTime))
				_CursorTime = 0; 

			// Draw the line for the timeline
			Graphics g = e.Graphics;
			Panel panel = (Panel)sender;

			_Ruler.SetScale(_DrawPanel0.TimelineWidth,-_HBar.Value);

			// Draw the cursor
			int cursorPos = _Ruler.GetPos(_CursorTime);

			Point[] Pts = new Point[3];
			Pts[0].X = cursorPos; 
			Pts[0].Y = 0;
			Pts[1].X = cursorPos + 5; 
			Pts[1].Y = 8;
			Pts[2].X = cursorPos - 5; 
			Pts[2].Y = 8;

			int gpuPos = _Ruler.GetPos(_GPUTime);

			Point[] Ipts = new Point[3];
			Ipts[0].X = gpuPos; 
			Ipts[0].Y = _CursorPanel.Height-1;
			Ipts[1].X = gpuPos + 5; 
			Ipts[1].Y = _CursorPanel.Height - 9;
			Ipts[2].X = gpuPos - 5; 
			Ipts[2].Y = _CursorPanel.Height - 9;

			SizeF exts = g.MeasureString(_CursorLabel,panel.Font);
			// Adds 5 pixels of padding on each side and 2 above and below.
			exts.Width += 10;
			exts.Height +=4;
			RectangleF stringBounds = new RectangleF(cursorPos-exts.Width/2, 20-exts.Height/2, exts.Width, exts.Height);

			float x = stringBounds.X + stringBounds.Width/2;
			float y = stringBounds.Y + stringBounds.Height/2;

			// Black with highlight colours when focus is anywhere inside this panel, grey with
			// window colours otherwise.
			if (this.ContainsFocus)
			{
				g.DrawLine(Pens.Black, cursorPos, 0 , cursorPos, 12);
				g.FillPolygon(Brushes.Black, Pts);

				if (!float.IsNaN(_GPUTime))
				{
					g.DrawLine(Pens.Black, (int)x, (int)y, gpuPos, (int)y);
					g.DrawLine(Pens.Black, gpuPos, (int)y, gpuPos, _CursorPanel.Height);
					g.FillPolygon(Brushes.Black, Ipts);
				}

				g.FillRectangle(SystemBrushes.Highlight, stringBounds);
				g.DrawString(_CursorLabel, panel.Font,SystemBrushes.HighlightText,stringBounds,_CursorFormat);
			}
			else
			{
				g.DrawLine(Pens.Gray, cursorPos, 0 , cursorPos, 12);
				g.FillPolygon(Brushes.Gray, Pts);

				if (!float.IsNaN(_GPUTime))
				{
					g.DrawLine(Pens.Gray, (int)x, (int)y, gpuPos, (int)y);
					g.DrawLine(Pens.Gray, gpuPos, (int)y, gpuPos, _CursorPanel.Height);
					g.FillPolygon(Brushes.Gray, Ipts);
				}

				g.FillRectangle(SystemBrushes.Window, stringBounds);
				g.DrawString(_CursorLabel, panel.Font,SystemBrushes.WindowText,stringBounds,_CursorFormat);
			}

		}

		/// <summary>
		/// Works only while the bar is shown. A 120-unit notch with 3 lines per notch moves 3 × 10
		/// = 30 pixels; wheel up moves left. The result is clamped so one page always fits. The
		/// repaint only invalidates, so painting sees the new Value.
		/// </summary>
		private void DrawPanel_MouseWheel(object sender, MouseEventArgs e)
		{
			if (_HBar.Visible)
			{
				int numLines = (SystemInformation.MouseWheelScrollLines * e.Delta)/120;

				int pos = _HBar.Value -numLines*_RulerPad;

				pos = Math.Max(pos,_HBar.Minimum);
				pos = Math.Min(pos,_HBar.Maximum - _HBar.LargeChange);

				ScrollEventArgs sea = new ScrollEventArgs(ScrollEventType.ThumbTrack,pos);

				HBar_Scroll(sender,sea);
				_HBar.Value = pos;
			}
		}

		/// <summary>
		/// A resize keeps the zoom and only recomputes whether the bar is needed, and its range.
		/// </summary>
		private void TimelinePanel_Resize(object sender, System.EventArgs e)
		{
			AdjustSize(TimelineAdjustSize.TimelineUpdate);
		}
    }
}
