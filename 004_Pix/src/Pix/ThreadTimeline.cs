/*
 * Draws one horizontal timeline row of a profiling view as a Windows Forms control, alongside a
 * small helper that hands out pens in a repeating cycle. Each ThreadTimeline leans on its
 * ThreadsPanel parent for the ruler that maps times to pixels, the horizontal scroll bar, focus
 * tracking, the event grids and the writeback records. A negative hardware thread index makes the
 * row draw writeback-record boxes; otherwise it draws a colored strip of thread intervals from
 * _ThreadList plus task bars clipped to the spans where their thread runs. MoveCursor resolves the
 * thread and event under the cursor time, selects that event in its grid and forces or clears the
 * cursors of sibling timelines through ForceCursor.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// Cycles through a fixed set of six stock pens; the only state is the m_Next counter.
    /// </summary>
    public class PenSelector
    {
        /// <summary>
        /// Prepare to select from the front of the list again.
        /// </summary>
        /// <returns>first pen of the list</returns>
        public Pen Reset()
        {
            // Rewinding before calling NextPen means Reset returns the first pen and leaves m_Next
            // at 1, so the following NextPen call returns the second pen.
            m_Next = 0;
            return NextPen();
        }

        /// <summary>
        /// Select a pen; will start over after exhausting the list.
        /// </summary>
        public Pen NextPen()
        {
            // Post-increment, then reduce by the list length: with m_Next at 7 this returns index
            // 7 % 6 = 1 (DarkGoldenrod) and leaves m_Next at 8.
            return m_PenList[m_Next++ % m_PenList.Length];
        }

        private Pen[] m_PenList = { 
                                      Pens.DarkBlue,
                                      Pens.DarkGoldenrod,
                                      Pens.DarkGreen,
                                      Pens.DarkMagenta,
                                      Pens.DarkOrange,
                                      Pens.DarkRed
                                  };

        /// <summary>
        /// Counts every pen handed out since the last Reset; it is only brought into range by the
        /// modulo in NextPen.
        /// </summary>
        private int m_Next = 0;        
    }

    /// <summary>
    /// One timeline row: a label column on the left, a black axis at TimelinePosition, the bars or
    /// boxes drawn around it, and a movable time cursor with a text label below.
    /// </summary>
    public class ThreadTimeline : System.Windows.Forms.UserControl
    {

        #region boilerplate

        /// <summary>
        /// Y pixel of the black axis line; hardware boxes and task bars span 0 to 20 above it, and
        /// the thread-interval strip starts here and is 9 pixels tall.
        /// </summary>
        private const int TimelinePosition = 20;

        /// <summary>
        /// Width in pixels of the label column; the axis line and the erase area both start here,
        /// shifted by the horizontal scroll value.
        /// </summary>
        public int LeftMargin
        {
            get
            {
                return _LeftMargin;
            }

            set
            {
                _LeftMargin = value;
            }
        }
        /// <summary>
        /// ThreadInterval entries, each marking the time at which a thread becomes current on this
        /// row; Paint and GetCurrentThreadId read them as sorted by ascending Time.
        /// </summary>
        public ArrayList ThreadList
        {
            get
            {
                return _ThreadList;
            }
        }
        /// <summary>
        /// Thread ids whose grids get task bars; the paint loop casts each element to uint, so
        /// anything else stored here throws during painting.
        /// </summary>
        public ArrayList Threads
        {
            get
            {
                return _Threads;
            }
        }
        /// <summary>
        /// Cursor time in ruler units; setting it does not repaint, so callers redraw afterwards.
        /// </summary>
        public float TimelineCursor
        {
            get
            {
                return _Cursor;
            }
            set
            {
                _Cursor = value;
            }
        }
        public ContextMenu TimelineContext
        {
            get
            {
                return _TimelineContext;
            }
        }
        public int HWThread
        {
            get
            {
                return _HWThread;
            }
        }

        string _Label;
        int _LeftMargin;
        ThreadsPanel _Parent;
        ArrayList _ThreadList;
        ArrayList _Threads;
        float _Cursor;
        private System.Drawing.StringFormat _LeftFormat;
        private int _HWThread;
        /// <summary>
        /// When true, Paint draws the cursor even if this row does not have focus; only ForceCursor
        /// changes it.
        /// </summary>
        private bool _CursorForced;

        /// <summary>
        /// Y pixel of the cursor arrow tip; the cursor label is drawn from ArrowTip + 1, and
        /// EraseCursor clears from here down.
        /// </summary>
        private int ArrowTip;
        /// <summary>
        /// Y pixel of the short horizontal stroke that links the cursor stem to its label.
        /// </summary>
        private int LabelCenter;
        private ContextMenu _TimelineContext;
        private MenuItem _MenuItemReset;
        private MenuItem _MenuItemZoomIn;
        private MenuItem _MenuItemZoomOut;
        private System.Drawing.Pen _TicPen;


        /// <summary>
        /// Constructor
        /// </summary>
        public ThreadTimeline(ThreadsPanel parent, string label, int HWThread)
        {
            // Captures the parent, label and hardware index first; the geometry and label margin
            // below depend on them.
            _Parent = parent;
            _Label = label;
            _HWThread = HWThread;
            _TicPen = Pens.LightGray;

            // Hardware rows draw their boxes from 0 to 20, so the arrow sits at 21 just below;
            // thread rows also carry the 9-pixel interval strip from 20 to 29, so the arrow moves
            // down to 31. LabelCenter is then 28 or 38.
            if (_HWThread < 0)
            {
                ArrowTip = 21;
                LabelCenter = ArrowTip + 7;
            }
            else
            {
                ArrowTip = 31;
                LabelCenter = ArrowTip + 7;
            }
            
            // Fifty pixels leaves room under ArrowTip (21 or 31) for the cursor label.
            Height = 50;

            _ThreadList = new ArrayList();
            _Threads = new ArrayList();

            _LeftFormat = new StringFormat();
            // Far alignment right-justifies text at its anchor point, which lets a label end just
            // left of the cursor.
            _LeftFormat.Alignment = StringAlignment.Far;
            _LeftFormat.LineAlignment = StringAlignment.Near;

            this.Paint += new PaintEventHandler(ThreadTimeline_Paint);
            // Gaining and losing focus share one handler, so the parent hears about both and the
            // cursor is redrawn either way.
            this.GotFocus += new EventHandler(ThreadTimeline_ChangeFocus);
            this.LostFocus += new EventHandler(ThreadTimeline_ChangeFocus);

            Graphics g;
            g = CreateGraphics();
            // The label column is sized once, from the label text in the control's font at
            // construction time, plus 5 pixels of padding; e.g. a label measuring 73.6 wide gives
            // a margin of 78.
            _LeftMargin = (int)g.MeasureString(_Label, Font).Width + 5;
            _CursorForced = false;

            _TimelineContext = new ContextMenu();
            _MenuItemReset = new MenuItem();
            _MenuItemZoomIn = new MenuItem();
            _MenuItemZoomOut = new MenuItem();
            // The order given here matches the Index values assigned below: Reset, Zoom In, Zoom
            // Out.
            _TimelineContext.MenuItems.AddRange(new MenuItem[] { _MenuItemReset, _MenuItemZoomIn, _MenuItemZoomOut });
            _MenuItemReset.Index = 0;
            _MenuItemReset.Text = "Reset (ESC)";
            _MenuItemZoomIn.Index = 1;
            _MenuItemZoomIn.Text = "Zoom In (+)";
            _MenuItemZoomOut.Index = 2;
            _MenuItemZoomOut.Text = "Zoom Out (-)";

            _MenuItemReset.Click += new EventHandler(_MenuItemReset_Click);
            _MenuItemZoomIn.Click += new EventHandler(_MenuItemZoomIn_Click);
            _MenuItemZoomOut.Click += new EventHandler(_MenuItemZoomOut_Click);

            // We need focus, but don't want to sit in the Tab loop
            TabStop = false;
        }

        /// <summary>
        /// Tells the parent which row is involved so it can update FocusTimeline, then redraws the
        /// cursor, passing null so a fresh Graphics is created outside a paint cycle.
        /// </summary>
        private void ThreadTimeline_ChangeFocus(object sender, EventArgs ea)
        {
            ThreadTimeline tt = (ThreadTimeline)sender;
            _Parent.GiveMeFocus(tt);
            tt.RedrawTimelineCursor(null);
        }

        /// <summary>
        /// Paints the whole row in a fixed order: grid lines, label, axis, then the hardware boxes
        /// or the thread strip and task bars, and the cursor last so it sits on top.
        /// </summary>
        private void ThreadTimeline_Paint(object sender, PaintEventArgs pea)
        {
            Graphics grfx = pea.Graphics;

            // The first row to paint after a reset records its width as the parent's timeline
            // width and rebuilds the ruler; clearing WasReset keeps the other rows from doing it
            // again.
            if (_Parent.WasReset)
            {
                _Parent.TimelineWidth = Width;
                _Parent.WasReset = false;
                _Parent.UpdateRuler();
            }

            // The ruler scale is refreshed on every paint, before any Tics or GetPos value is read
            // below.
            _Parent.SetRulerScale();
            _Parent.Ruler.Update();

            if (_Parent.FocusTimeline == this)
                BackColor = Color.Yellow;
            else
                BackColor = _Parent.BackColor;

            // Vertical grid lines run the full row height at each ruler tic position.
            foreach (int ticpos in _Parent.Ruler.Tics)
                grfx.DrawLine(_TicPen, ticpos, 0, ticpos, Height);

            // Scrolling shifts the label left: with HBar at 30 and a margin of 80, the label
            // rectangle starts at x = -30 and is 50 wide, and the axis starts at x = 50.
            int scrollamount = -_Parent.HBar.Value;
            grfx.DrawString(
                _Label,
                Font,
                Brushes.Black,
                new RectangleF(scrollamount, 0, _LeftMargin + scrollamount, 40),
                _Parent.TimeLineLabelFormat);

            grfx.DrawLine(Pens.Black, _LeftMargin + scrollamount, TimelinePosition, Width, TimelinePosition);

            // The task-bar section replaces the clip region, so the caller's clip is saved here
            // and restored before the cursor is drawn.
            Region UserClip = grfx.Clip;

            // Hardware timelines are different
            if (_HWThread < 0)
            {
                // One box per writeback record, using column 5 as the start and column 7 as the
                // duration; kickoff records, records with no row, and NaN values are skipped.
                foreach (WritebackRecord wbr in _Parent.WritebackRecords)
                {
                    if (wbr.IsKickoff || wbr.Row == null)
                        continue;
                    float time = (float)wbr.Row.GetValue(5);
                    if (float.IsNaN(time))
                        continue;
                    int pos0 = _Parent.Ruler.GetPos(time);
                    float duration = (float)wbr.Row.GetValue(7);
                    if (float.IsNaN(duration))
                        continue;
                    int pos1 = _Parent.Ruler.GetPos(time + duration);
                    // A record shorter than one pixel is widened to one pixel so it stays visible.
                    if (pos0 == pos1)
                        pos1++;
                    grfx.FillRectangle(Brushes.AliceBlue, pos0, 0, pos1 - pos0, TimelinePosition);
                    grfx.DrawRectangle(Pens.Black, pos0, 0, pos1 - pos0, TimelinePosition);
                }
            }
            else
            {
                // Thread timelines

                if (_ThreadList.Count > 0)
                {
                    // Special case: first timeline
                    int piepos = _Parent.Ruler.GetPos(((ThreadInterval)_ThreadList[0]).Time);
                    // Each interval is filled in the color of the previous entry's thread, from
                    // that entry's position to the next one's. Entries at times 0 (A), 10 (B) and
                    // 25 (A) give an A-colored span from 0 to 10 and a B-colored span from 10 to
                    // 25. Nothing is drawn after the last entry, because it has no end.
                    ThreadInterval prevti = (ThreadInterval)_ThreadList[0];
                    for (int i = 1; i < _ThreadList.Count; i++)
                    {
                        ThreadInterval ti = (ThreadInterval)_ThreadList[i];
                        int pos = _Parent.Ruler.GetPos(ti.Time);
                                    
                        grfx.FillRectangle((Brush)_Parent.ThreadColors[prevti.Thread], piepos, TimelinePosition, pos - piepos, 9);
                        grfx.DrawRectangle(Pens.Black,piepos, TimelinePosition, pos - piepos, 9);
                        piepos = pos;
                        prevti = ti;
                    }
                }

                // Task bars for each task in this timeline
                foreach (uint tid in _Threads)
                {
                    // Grids is looked up by thread id; a missing grid or an empty interval list
                    // means no task bars for that thread.
                    EventTreeGrid grid = (EventTreeGrid)_Parent.Grids[tid];

                    //- clip region depends on piechart positions
                    if (grid != null && _ThreadList.Count > 0)
                    {                        
                        // The clip starts as the paint rectangle. Every span whose thread differs
                        // from the grid's ThreadID is cut out, so task bars show only where their
                        // own thread runs. The open span after the last entry is never cut out.
                        Region clip = new Region(pea.ClipRectangle);

                        int piepos = _Parent.Ruler.GetPos(((ThreadInterval)_ThreadList[0]).Time);                        
                        ThreadInterval prevti = (ThreadInterval)_ThreadList[0];

                        for (int i = 1; i < _ThreadList.Count; i++)
                        {
                            ThreadInterval ti = (ThreadInterval)_ThreadList[i];
                            int pos = _Parent.Ruler.GetPos(ti.Time);
                            // Region exclusion
                            if (prevti.Thread != grid.ThreadID)
                                clip.Exclude(new Rectangle(piepos, 0, pos - piepos, Height));

                            piepos = pos;
                            prevti = ti;
                        }

                        // Replace rather than intersect, because the clip was built from the paint
                        // rectangle already.
                        grfx.SetClip(clip, CombineMode.Replace);                        
                    
                        //Task bars
                        for (TreeGridRow row = grid.FirstItem; row != null; row = row.NextItem)
                        {
                            // The summary row is skipped. Column 1 is read as the start and column
                            // 3 as the duration, and rows with either one NaN are not drawn.
                            if (row == grid.SummaryRow)
                                continue;
                            float time = (float)row.GetValue(1);
                            float duration = (float)row.GetValue(3);
                            if (float.IsNaN(time) || float.IsNaN(duration))
                                continue;
                            int pos = _Parent.Ruler.GetPos(time);

                            // Need to do things differently to designate very short events
                            if (duration <= 0)
                            {
                                // A zero or negative duration becomes a vertical tick from y 4 to
                                // 20 instead of a box.
                                grfx.DrawLine(Pens.Black, pos, 4, pos, 20);
                            }
                            else
                            {
                                int pos2 = _Parent.Ruler.GetPos(time + duration);

                                // A nonzero duration that maps to a single pixel is widened to one
                                // pixel, as in the hardware branch.
                                if (pos == pos2)
                                    pos2 = pos + 1;
                                grfx.FillRectangle(Brushes.AliceBlue, pos, 0, pos2 - pos, 20);
                                grfx.DrawRectangle(Pens.Black, pos, 0, pos2 - pos, 20);
                            }                        
                      }
                    }
                }
            }

            // The saved clip is restored here; otherwise the cursor would be cut off by the
            // task-bar exclusions.
            grfx.SetClip(UserClip, CombineMode.Replace);
            
            // Draw Cursor
            if (_Parent.FocusTimeline == this || _CursorForced)
                RedrawTimelineCursor(grfx);
         }

        /// <summary>
        /// Erase the cursor by redrawing background
        /// </summary>
        /// <param name="grfx">graphics object</param>
        public void EraseCursor(Graphics grfx)
        {
            // Clears a band from ArrowTip to the bottom, starting at the scrolled label margin
            // (clamped at 0) and running the full width. Bars and boxes above ArrowTip stay, but
            // tic lines in the band are wiped, which is why RedrawTimelineCursor redraws them.
            grfx.FillRectangle(new SolidBrush(BackColor), Math.Max(0,_LeftMargin - _Parent.HBar.Value), ArrowTip, Width, Height);
        }

        /// <summary>
        /// Draw the timeline cursor and label
        /// </summary>
        /// <param name="grfx">graphics object</param>
        public void RedrawTimelineCursor(Graphics grfx)
        {
            // A null argument means the call comes from outside Paint, as in the focus handler, so
            // a Graphics is created for the control.
            if (grfx == null)
                grfx = CreateGraphics();

            EraseCursor(grfx);

            // Restores the grid lines inside the band that EraseCursor just cleared.
            foreach (int TicPos in _Parent.Ruler.Tics)
                grfx.DrawLine(_TicPen, TicPos, ArrowTip, TicPos, Height);

            int WidthHalf = Width / 2;
            // The ruler maps the cursor time to x; the stem runs from ArrowTip to LabelCenter,
            // capped by a 6-pixel-wide, 5-pixel-tall upward triangle.
            int p = _Parent.Ruler.GetPos(_Cursor);
            grfx.DrawLine(Pens.Black, p, ArrowTip, p, LabelCenter);
            // Draw the upper triangle
            grfx.FillPolygon(Brushes.Black, new Point[] {
                                                            new Point(p, ArrowTip),
                                                            new Point(p+3, ArrowTip+5),
                                                            new Point(p-3, ArrowTip+5),
                                                            }
                             );

            // Builds the label text from the thread and event at the cursor time; see
            // GetCursorString.
            string str = GetCursorString();

            // Compute width of string
            SizeF strsize = grfx.MeasureString(str, Font);

            // Adjust the label orientation as the cursor gets near 1/2 the width.
            if (p < WidthHalf)
            {
                // This will be triangle pointing inwards
                grfx.DrawLine(Pens.Black, p, LabelCenter, p + 2, LabelCenter);
                // While the parent contains focus, the label is drawn in system highlight colors
                // over a box sized from the measured string.
                if (_Parent.ContainsFocus)
                {
                    // Highlighted labels
                    grfx.FillRectangle(SystemBrushes.Highlight, p + 3, ArrowTip + 1, (int)strsize.Width, (int)strsize.Height);
                    grfx.DrawString(str, Font, SystemBrushes.HighlightText, p + 3, ArrowTip + 1);
                }
                else
                {
                    // Normal labels
                    grfx.DrawString(str, Font, Brushes.Black, p + 3, ArrowTip + 1);
                }
            }
            else
            {
                // This will be triangle pointing inwards
                grfx.DrawLine(Pens.Black, p, LabelCenter, p - 2, LabelCenter); 
                // Same highlight rule for the left-hand label.
                if (_Parent.ContainsFocus)
                {
                    // Highlighted labels
                    grfx.FillRectangle(SystemBrushes.Highlight, p - 3 - (int)strsize.Width, ArrowTip + 1, (int)strsize.Width, (int)strsize.Height);
                    grfx.DrawString(str, Font, SystemBrushes.HighlightText, p - 3, ArrowTip + 1, _LeftFormat);
                }
                else
                {
                    // Normal labels
                    grfx.DrawString(str, Font, Brushes.Black, p - 3, ArrowTip + 1, _LeftFormat);
                }
            }
        }

        /// <summary>
        /// Force the timeline cursor to a specific value; provide a value to match a value
        /// read by a different timeline.
        /// </summary>
        /// <param name="force">Turns on or off this "forcing" mode</param>
        /// <param name="value">Sets the forced cursor at this time value</param>
        public void ForceCursor(bool force, float value)
        {
            // No state change
            if (!force && !_CursorForced)
                return;

            _CursorForced = force;
            Graphics grfx = CreateGraphics();
            if (force)
            {
                // Force a new set of values
                _Cursor = value;
                // Draws at once instead of waiting for a paint, so the sibling timeline follows
                // the cursor immediately.
                RedrawTimelineCursor(grfx);
            }
            else
            {
                // Erase the whole darn thing; we move on.
                EraseCursor(grfx);
            }
        }

        /// <summary>
        /// Identify the string
        /// </summary>
        /// <returns>thread name or EA id or both</returns>
        public string GetCursorString()
        {
            // The label combines the thread current at the cursor with column 0 of its event row.
            // An empty thread name returns only the event text; otherwise it returns "name:event",
            // which is "name:" when no event matches.
            uint TID = GetCurrentThreadId();
            string str = _Parent.GetThreadName(TID);
            TreeGridRow row = GetCurrentEvent((EventTreeGrid)_Parent.Grids[TID]);
            string eastr = string.Empty;
            if (row != null)
                eastr = (string)row.GetValue(0);

            if (str == string.Empty)
                return eastr;
            else
                return str + ":" + eastr;
        }

        /// <summary>
        /// Move the cursor relative to the Timeline boundaries.
        /// </summary>
        /// <param name="time">Time value to set</param>
        /// <param name="updateEvent">Flag to update the corresponding event</param>
        public void MoveCursor(float time, bool updateEvent)
        {
            // Accept if pointer is within boundaries
            time = Math.Max(time, 0);
            // Only a lower bound of 0 is applied; times past the end are stored as given.
            _Cursor = time;
            EventTreeGrid grid = null;
            TreeGridRow Item = null;

            // If hardware timeline...
            if (_HWThread < 0)
            {
                // We worry about this twice, but Item will have the values we want.
                Item = GetCurrentEvent(null);
                if (Item != null)
                {
                    grid = (EventTreeGrid)Item.Owner;
                    _Parent.MakeGridVisible(grid);
                    if (grid.SelectedItem != Item && updateEvent)
                    {
                        grid.SelectedItem = Item;
                        grid.MakeVisible(Item);
                    }
                    // Must refer to the right HW Thread for this event
                    int hwth = (int)((float)Item.GetValue(8));
                    
                    // Match cursor for other timelines
                    ThreadTimeline TimeLine = _Parent.Timelines[hwth];
                    foreach (ThreadTimeline tt in _Parent.Timelines)
                    {
                        if (tt == TimeLine)
                            tt.ForceCursor(true, _Parent.GetCPUStart(Item));
                        else
                            tt.ForceCursor(false, 0);
                    }

                    // show the right grid
                    _Parent.MakeHWGridVisible(hwth, _Parent.GetCPUStart(Item));
                }
                else
                // No event in this HWThread, but no reason to be clumsy...
                {
                    // With no event under the cursor, every forced cursor is cleared and -1 is
                    // passed as the time for this hardware index.
                    foreach (ThreadTimeline tt in _Parent.Timelines)
                        tt.ForceCursor(false, 0);
                    _Parent.MakeHWGridVisible(_HWThread,-1);
               }
            }
            // Applies if not hardware timeline
            else
            {
                // Thread branch: the grid of the thread current at the cursor is shown even when
                // it is null. Here the event is selected whether or not updateEvent is set.
                uint TID = GetCurrentThreadId();
                grid = (EventTreeGrid)_Parent.Grids[TID];

                // Show this even if there's no grid
                _Parent.MakeGridVisible(grid);

                if (grid != null)
                {
                    Item = GetCurrentEvent(grid);
                    if (Item != null)
                    {
                        grid.MakeVisible(Item);
                        if (grid.SelectedItem != Item)
                            grid.SelectedItem = Item;

                        // Column 5 of the selected event becomes the forced cursor on the timeline
                        // at index 6; a NaN value clears that cursor instead.
                        float val = (float)Item.GetValue(5);

                        if (!float.IsNaN(val))
                            _Parent.Timelines[6].ForceCursor(true, val);
                        else
                            _Parent.Timelines[6].ForceCursor(false, 0);
                    }
                    else
                    {
                        _Parent.Timelines[6].ForceCursor(false, 0);
                        grid.SelectedItem = null;
                    }
                }
                else
                    _Parent.Timelines[6].ForceCursor(false, 0);
                // Runs in the thread branch whatever the grid lookup returned, passing this row's
                // hardware index and the clamped time.
                _Parent.MakeHWGridVisible(_HWThread, time);
            }
        }

        /// <summary>
        /// Find out the thread to make current for this timeline area
        /// </summary>
        /// <returns>thread ID</returns>
        [CLSCompliant(false)]
        public uint GetCurrentThreadId()
        {
            // Linear scan that keeps the thread of the last interval starting at or before the
            // cursor. With entries (0, A), (10, B), (25, A): cursor 12 gives B, cursor 25 gives A,
            // and cursor -1 or an empty list gives uint.MaxValue.
            uint ThreadID = uint.MaxValue;
            foreach (ThreadInterval ti in _ThreadList)
            {
                if (ti.Time > _Cursor)
                    return ThreadID;
                else
                    ThreadID = ti.Thread;
            }
            return ThreadID;
        }

        /// <summary>
        /// Get the current event at the timeline cursor
        /// </summary>
        /// <param name="grid">We will look at this grid</param>
        /// <returns>TreeGridRow</returns>
        public TreeGridRow GetCurrentEvent(EventTreeGrid grid)
        {
            // Both branches scan in list order and keep the last entry whose inclusive start..end
            // range contains the cursor, stopping at the first entry that starts after it; when
            // ranges nest, the later-starting one wins, and with no match the result is null.
            TreeGridRow CurrentEvent = null;

            // If we are a HW Thread, we get values from the interval
            if (_HWThread < 0)
            {
                float tbstart, tbend;

                // Hardware rows ignore the grid argument and read each record's column 5 as the
                // start and column 6 as the end.
                foreach (WritebackRecord wbr in _Parent.WritebackRecords)
                {
                    if (wbr.Row == null)
                        continue;

                    tbstart = (float)wbr.Row.GetValue(5);

                    if (float.IsNaN(tbstart))
                        continue;

                    tbend = (float)wbr.Row.GetValue(6);

                    if (float.IsNaN(tbend))
                        continue;

                    if (_Cursor >= tbstart && _Cursor <= tbend)
                        CurrentEvent = wbr.Row;
                    else if (_Cursor < tbstart)
                        return CurrentEvent;
                }

                // None found, maybe between spaces - no choice but to
                // return the last one if there is one.
                return CurrentEvent;
            }

            // Not a hardware thread, iterate over rows

            // No grid, have to return something
            if (grid == null)
                return CurrentEvent;

            // Thread rows read column 1 as the start and column 2 as the end, skipping the summary
            // row and NaN values.
            for (TreeGridRow row = grid.FirstItem; row != null; row = row.NextItem)
            {
                if (row == grid.SummaryRow)
                    continue;
                float eventstart = (float)row.GetValue(1);
                if (float.IsNaN(eventstart))
                    continue;

                float eventend = (float)row.GetValue(2);
                if (float.IsNaN(eventend))
                    continue;

                if (_Cursor >= eventstart && _Cursor <= eventend)
                    CurrentEvent = row;
                else if (_Cursor < eventstart)
                    return CurrentEvent;
            }
            // None found, maybe between spaces - no choice but to
            // return the last one if there is one.
            return CurrentEvent;
        }

        /// <summary>
        /// Each menu handler passes its TimelineAdjustSize value to the parent, which does the
        /// resizing for every row.
        /// </summary>
        private void _MenuItemReset_Click(object sender, System.EventArgs e)
        {
            _Parent.AdjustSize(TimelineAdjustSize.TimelineReset);
        }

        private void _MenuItemZoomIn_Click(object sender, System.EventArgs e)
        {
            // Zoom in delegates to the parent the same way.
            _Parent.AdjustSize(TimelineAdjustSize.TimelineIn2X);
        }

        private void _MenuItemZoomOut_Click(object sender, System.EventArgs e)
        {
            // Zoom out delegates to the parent the same way.
            _Parent.AdjustSize(TimelineAdjustSize.TimelineOut2X);
        }
        #endregion

    }

}
