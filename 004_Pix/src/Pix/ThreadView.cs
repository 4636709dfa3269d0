namespace Pix 
{	
	#region ThreadsPanel
	/// <summary>
	/// Owns both the on-screen timelines and all parse state for the ThreadDoc given to the
	/// constructor; the fields at the end are scratch state shared between ProcessCapture and its
	/// helpers, so each helper depends on values left by earlier steps.
	/// </summary>
	public class ThreadsPanel : System.Windows.Forms.Panel
	{
		#region Constructors & Destructors
		//=============================================
		//	ThreadsPanel.ctor
		//-----------------------------------------------------------------------------
		// Constructor
		//=============================================
		public ThreadsPanel( ThreadDoc document, ThreadView parentView)
		{
			// The document supplies the raw opcode words every parsing method reads; the parent
			// view receives whichever event grid and hardware-thread grid is currently shown.
			_Document = document;
			_ParentView  = parentView;

			//Center the time strings around the tick in the ruler
			_TimeLineLabelFormat = new System.Drawing.StringFormat();
			// Far alignment puts the label text against the end of its layout rectangle
			// horizontally, while Center centres it vertically on the tick.
			_TimeLineLabelFormat.Alignment     =  System.Drawing.StringAlignment.Far;
			_TimeLineLabelFormat.LineAlignment =  System.Drawing.StringAlignment.Center;
			
			//Initialize our bracket row lists
			_TilingBracketRows = new System.Collections.ArrayList();
			// These lists collect cloned rows while a tiling or z-pass bracket is open; TrackRow
			// fills them and ProcessBracketRows turns the finished result into top-level grid
			// rows.
			_ZPassBracketRows  = new System.Collections.ArrayList();
			_BracketRows       = new System.Collections.ArrayList();
			
			_Ruler = new RulerPanel();
			_Ruler.Dock    = System.Windows.Forms.DockStyle.Top;
			_Ruler.Height  = 30;
			this.BackColor = System.Drawing.Color.Ivory;
			_Ruler.BackColor = System.Drawing.Color.Ivory;
			
			//Add the 6 thread timelines and the gpu timelines
			_GPU        = new ThreadTimeline( this, "GPU",     -1 );
			// Thread timelines receive 0 to 5 as their third argument, the same numbers the
			// ThreadPage opcodes select and AddThread receives as HWThread; the GPU timeline gets
			// -1.
			_Thread0    = new ThreadTimeline( this, "Thread0",  0 );
			_Thread1    = new ThreadTimeline( this, "Thread1",  1 );
			_Thread2    = new ThreadTimeline( this, "Thread2",  2 );
			_Thread3    = new ThreadTimeline( this, "Thread3",  3 );
			_Thread4    = new ThreadTimeline( this, "Thread4",  4 );
			_Thread5    = new ThreadTimeline( this, "Thread5",  5 );
			
			// The GPU timeline sits last at index 6: Grid_SelectionChanged reaches it as
			// _Timelines[6], ProcessCapture walks indices 0 to 5 as hardware threads, and the
			// Up/Down keys cycle through the array in this order.
			_Timelines  = new ThreadTimeline[7] {_Thread0, _Thread1, _Thread2, _Thread3, _Thread4, _Thread5, _GPU};			
			// A focused timeline exists from construction on, so CursorTime and GiveMeFocus can
			// dereference _FocusTimeline without a null check.
			_FocusTimeline = _Thread0;
			
			_LeftMargin = 0;
			
			//Set the callbacks for the main 6 timelines, and find the max length of their labels
			foreach( ThreadTimeline timeline in _Timelines )
			{
				// Every timeline sends its keys, clicks and moves to the panel's shared handlers,
				// so cursor and focus handling sits in this panel.
				timeline.KeyDown += new System.Windows.Forms.KeyEventHandler( this.ThreadTimeline_KeyDown );
				// The widest label margin of the seven timelines is found first and then written
				// back to all of them, so every time axis starts at the same x; the ruler gets 5
				// extra pixels of padding on top of it.
				_LeftMargin = System.Math.Max( _LeftMargin, timeline.LeftMargin);
				timeline.MouseDown += new System.Windows.Forms.MouseEventHandler(_Timeline_MouseDown);
				// MouseMove reuses the MouseDown handler, so moving with the left button held
				// keeps dragging the cursor to the pointer.
				timeline.MouseMove += new System.Windows.Forms.MouseEventHandler(_Timeline_MouseDown);
				timeline.Dock = System.Windows.Forms.DockStyle.Top;
			}
			
			//Adjust the left margins
			foreach( ThreadTimeline timeline in _Timelines )
				timeline.LeftMargin = _LeftMargin;
			_Ruler.LeftPad = _LeftMargin + 5;
							
			//Add  the horizonal scroll bar
			_HBar = new System.Windows.Forms.HScrollBar();
			// The vertical bar is docked and added but nothing in this class makes it visible; the
			// horizontal bar is shown by AdjustSize once the timeline outgrows the panel.
			_VBar = new System.Windows.Forms.VScrollBar();
			
			_HBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			_HBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.HBar_Scroll);
			_VBar.Dock = System.Windows.Forms.DockStyle.Right;

			_HBar.Visible = false;
			_VBar.Visible = false;
			
			//Add the help label
			_HelpLabel = new System.Windows.Forms.Label();
			// The help text stays at the bottom while the whole capture fits and is hidden when
			// the scroll bar appears, see AdjustSize.
			_HelpLabel.Text = Pix.Loc.Get( "TimelineHelp" );
			_HelpLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			_HelpLabel.ForeColor = System.Drawing.Color.Gray;
			
			// WinForms docks controls in reverse order of addition, so adding bottom-up yields,
			// from the top, ruler, GPU, Thread0 through Thread5; the horizontal bar takes the very
			// bottom with the help label just above it, and the vertical bar, added last, claims
			// the full right edge first.
			Controls.Add( _HelpLabel );
			Controls.Add( _HBar );
			Controls.Add( _Thread5 );
			Controls.Add( _Thread4 );
			Controls.Add( _Thread3 );
			Controls.Add( _Thread2 );
			Controls.Add( _Thread1 );
			Controls.Add( _Thread0 );
			Controls.Add( _GPU );
			Controls.Add( _Ruler );
			Controls.Add( _VBar );
					
			// AutoScroll is off because horizontal scrolling is done through _HBar and the ruler
			// offset; the height set next stacks the ruler, the seven timelines and the horizontal
			// bar, but not the help label.
			AutoScroll = false;

			//Size the panel
			Height = _Ruler.Height
			       + _GPU.Height
			       + _Thread0.Height
			       + _Thread1.Height
			       + _Thread2.Height
			       + _Thread3.Height
			       + _Thread4.Height
			       + _Thread5.Height
			       + _HBar.Height;
			
			// All three tables are keyed by the boxed uint OS thread id, so lookups must use a
			// uint key; a boxed int of the same value does not match.
			_Grids        = new System.Collections.Hashtable();
			_ThreadColors = new System.Collections.Hashtable();
			_ThreadNames  = new System.Collections.Hashtable();
			
			// One grid per hardware thread lists which OS thread held it over which interval;
			// ProcessCapture fills these from the timelines' interval lists after parsing.
			_HWGridList = new ThreadTreeGrid[6];
			for( int i=0; i<6; ++i )
			{
				_HWGridList[i] = new ThreadTreeGrid(i);
				_HWGridList[i].ParentDoc = _Document;
				_HWGridList[i].Visible   = false;
				_HWGridList[i].TabStop   = false;
				// Column 3 is a Duration calc over columns 1 and 2, so each row only needs begin
				// and end set before CalculateColumn(3) runs.
				_HWGridList[i].AddColumn( 0, Pix.Loc.Get( "OSThread" ), TreeGridColumnType.Tree,
									TreeGridColumn.VisibilityType.Always,
									System.Drawing.ContentAlignment.MiddleCenter, null );		
				_HWGridList[i].AddColumn( 1, Pix.Loc.Get( "CPUBegin" ), TreeGridColumnType.Units,
									TreeGridColumn.VisibilityType.Always,
									System.Drawing.ContentAlignment.MiddleCenter, 
									null, TreeGridCalcType.MinNoOverwrite, 0, 0 );		
				_HWGridList[i].AddColumn( 2, Pix.Loc.Get( "CPUEnd" ), TreeGridColumnType.Units,
									TreeGridColumn.VisibilityType.Always,
									System.Drawing.ContentAlignment.MiddleCenter, 
									null, TreeGridCalcType.MaxNoOverwrite, 0, 0 );
				_HWGridList[i].AddColumn( 3, Pix.Loc.Get( "CPUDuration" ), TreeGridColumnType.Units,
									TreeGridColumn.VisibilityType.Always,
									System.Drawing.ContentAlignment.MiddleCenter, 
									null, TreeGridCalcType.Duration, 1, 2 );
				// Display order puts the thread name first and the duration second, ahead of begin
				// and end.
				_HWGridList[i].SetColumnOrder( new int[]{0,3,1,2} );				
				_HWGridList[i].Dock = System.Windows.Forms.DockStyle.Fill;
				// Selecting a row here moves the cursor of the matching hardware-thread timeline,
				// see _HWGrid_SelectionChanged.
				_HWGridList[i].SelectionChanged += new Pix.TreeGrid.SelectionChangedHandler( this._HWGrid_SelectionChanged );
			}
						
			// _GridList keeps event grids in creation order for MakeGridVisible, beside the _Grids
			// table used for lookup by id.
			_GridList          = new System.Collections.ArrayList();
			_WritebackRecords  = new System.Collections.ArrayList();
			
			// Per hardware thread, the OS thread currently running there; GetThreadOpcodeInfo
			// overwrites entries on each context swap, which is why ProcessCapture snapshots and
			// restores this array around every per-thread pass.
			_InitialThreads = new uint[6];
			
			// Colors are handed out in the order AddThread first sees thread ids; ids past the end
			// of this palette are drawn white.
			_ThreadBrushes = new System.Drawing.Brush[] 
			{ System.Drawing.Brushes.Firebrick,
				System.Drawing.Brushes.ForestGreen,
				System.Drawing.Brushes.Yellow,
				System.Drawing.Brushes.DodgerBlue,
				System.Drawing.Brushes.Goldenrod,
				System.Drawing.Brushes.Violet,
				System.Drawing.Brushes.Sienna,
				System.Drawing.Brushes.Indigo,
				System.Drawing.Brushes.PaleTurquoise,
				System.Drawing.Brushes.Azure,
				System.Drawing.Brushes.Beige,
				System.Drawing.Brushes.Blue,
				System.Drawing.Brushes.Brown,
				System.Drawing.Brushes.Coral,
				System.Drawing.Brushes.GreenYellow,
				System.Drawing.Brushes.HotPink,
				System.Drawing.Brushes.Lavender,
				System.Drawing.Brushes.Magenta,
				System.Drawing.Brushes.MintCream,
				System.Drawing.Brushes.Olive,
				System.Drawing.Brushes.OrangeRed,
				System.Drawing.Brushes.RoyalBlue,
				System.Drawing.Brushes.Silver,
				System.Drawing.Brushes.Wheat,
				System.Drawing.Brushes.Teal };
		}
		#endregion
		#region Methods
		//=============================================
		//	ThreadsPanel.SetDefaultCursor
		//-----------------------------------------------------------------------------
		// Sets the cursor on Thread0 into a known location
		//=============================================
		public void SetDefaultCursor()
		{
			// Time 0 is the capture start; GiveMeFocus makes Thread0 the logical focus and Focus
			// gives it keyboard input, so key handling and the focus mark agree.
			_Timelines[0].MoveCursor( 0.0f, true );
			GiveMeFocus( _Timelines[0] );
			_Timelines[0].Focus();
			_Timelines[0].RedrawTimelineCursor( null );
		}
		
		//=============================================
		//	ThreadsPanel.GiveMeFocus
		//-----------------------------------------------------------------------------
		// So that we draw a special mark for the user so that they know where the
		// cursor is.  Note: this will also remove focus from all other timelines
		//=============================================
		public void GiveMeFocus( ThreadTimeline me )
		{
			// Re-focusing the current timeline only restores its TabStop; nothing is repainted.
			if( _FocusTimeline == me )
				_FocusTimeline.TabStop = true;
			else
			{
				// Every timeline drops any forced cursor and its tab stop, leaving only the new
				// focus tabbable; old and new are both invalidated so the focus mark moves. The
				// constructor's initial focus keeps oldFocus non-null.
				ThreadTimeline oldFocus = _FocusTimeline;
				_FocusTimeline = me;
				foreach( ThreadTimeline timeline in _Timelines )
				{
					timeline.ForceCursor( false, 0.0f );
					timeline.TabStop = false;
				}
				oldFocus.Invalidate();
				_FocusTimeline.TabStop = true;
				_FocusTimeline.Invalidate();
			}
		}

		//=============================================
		//	ThreadsPanel.SetRulerScale
		//-----------------------------------------------------------------------------
		// Set the values of the ruler scale
		//=============================================
		public void SetRulerScale()
		{
			// The ruler offset is the negated scroll value: scrolled 400 pixels right, the ruler's
			// origin sits at x = -400.
			_Ruler.SetScale( _TimelineWidth, -_HBar.Value );
		}
		
		//=============================================
		//	ThreadsPanel.UpdateRuler
		//=============================================
		public void UpdateRuler()
		{
			// Same scaling as SetRulerScale, followed by a repaint of the ruler.
			_Ruler.SetScale( TimelineWidth, -_HBar.Value );
			_Ruler.Invalidate();
		}
		
		//=============================================
		//	ThreadsPanel.HBar_Scroll
		//-----------------------------------------------------------------------------
		// When the user scrolls, move the ruler with the timelines and repaint
		//=============================================
		private void HBar_Scroll( System.Object sender, System.Windows.Forms.ScrollEventArgs e )
		{
			// The ruler is rescaled before the timelines repaint so ticks and events use the same
			// offset.
			UpdateRuler();
			InvalidateTimelines();
		}
		
		//=============================================
		//	ThreadsPanel.ProcessCapture
		//=============================================
		public void ProcessCapture()
		{			
			// One OpcodeInfo is reused for the whole first scan; each GetOpcodeInfo call
			// overwrites it with the opcode at offset.
			OpcodeInfo opInfo = new OpcodeInfo();
			int offset        = 0;
			uint hwThread = 0;
			
			//Scan the raw pix data and pull out the information we care about
			while( offset < _Document.RawData.Length )
			{
				// This first scan only registers threads and reads the timing base; event opcodes
				// fall to default and are stepped over.
				opInfo.GetOpcodeInfo( offset, _Document );
				switch( opInfo.Opcode )
				{
				// Jumping to the end of the data ends the loop even if words remain after the Last
				// opcode.
				case PixFileOpcode.Last:
					offset = _Document.RawData.Length;
					break;
				case PixFileOpcode.Frequency:
					// The frequency is a 64-bit tick rate split into high word [0] and low word
					// [1]; _Period becomes nanoseconds per tick, e.g. 50,000,000 ticks per second
					// gives 20 ns.
					_Period = 1000000000.0 / ((((ulong)opInfo[0])<<32) + opInfo[1] );
					offset += opInfo.NextOpcodeOffset;
					break;
				case PixFileOpcode.GPUBegin:
					// GPUBegin fixes _BeginTime; every displayed time is (_CurrentTime -
					// _BeginTime) * _Period nanoseconds after this point.
					SetTime( opInfo[0] );
					_BeginTime = _CurrentTime;
					offset += opInfo.NextOpcodeOffset;
					break;
				case PixFileOpcode.InitialThreads:
			        // Each hardware thread's starting OS thread gets a color, grid and timeline
			        // entry; the same six payload words are then read straight from the raw data
			        // through EndianSwap, starting one word past the opcode, into _InitialThreads.
			        for( int i=0; i<6; ++i ) AddThread( opInfo[i], (uint)i );
			        _InitialThreads[0] = OpcodeInfo.EndianSwap(_Document.GetRawData()[offset+1]);
		 	        _InitialThreads[1] = OpcodeInfo.EndianSwap(_Document.GetRawData()[offset+2]);
		 	        _InitialThreads[2] = OpcodeInfo.EndianSwap(_Document.GetRawData()[offset+3]);
		 	        _InitialThreads[3] = OpcodeInfo.EndianSwap(_Document.GetRawData()[offset+4]);
		 	        _InitialThreads[4] = OpcodeInfo.EndianSwap(_Document.GetRawData()[offset+5]);
		 	        _InitialThreads[5] = OpcodeInfo.EndianSwap(_Document.GetRawData()[offset+6]);
					offset += opInfo.NextOpcodeOffset;
					break;
				case PixFileOpcode.ThreadPage0:
					// ThreadPage opcodes carry the high 32 bits of the timestamp in [1] and select
					// the hardware thread that following ContextSwap opcodes belong to; low bits
					// arrive later through SetTime.
					_CurrentTime = (ulong)opInfo[1]<<32;
					offset += opInfo.NextOpcodeOffset;
					hwThread = 0;
					break;
				case PixFileOpcode.ThreadPage1:
					_CurrentTime = (ulong)opInfo[1]<<32;
					offset += opInfo.NextOpcodeOffset;
					hwThread = 1;
					break;
				case PixFileOpcode.ThreadPage2:
					_CurrentTime = (ulong)opInfo[1]<<32;
					offset += opInfo.NextOpcodeOffset;
					hwThread = 2;
					break;
				case PixFileOpcode.ThreadPage3:
					_CurrentTime	= (ulong)opInfo[1]<<32;
					offset += opInfo.NextOpcodeOffset;
					hwThread = 3;
					break;
				case PixFileOpcode.ThreadPage4:
					_CurrentTime = (ulong)opInfo[1]<<32;
					offset		+= opInfo.NextOpcodeOffset;
					hwThread = 4;
					break;
				case PixFileOpcode.ThreadPage5:
					_CurrentTime = (ulong)opInfo[1]<<32;
					offset		+= opInfo.NextOpcodeOffset;
					hwThread = 5;
					break;
				case PixFileOpcode.ContextSwap:
					// Payload [1] of a context swap is the OS thread switched in, registered
					// against the hardware thread of the current page.
					AddThread( opInfo[1], hwThread );
					offset += opInfo.NextOpcodeOffset;
					break;
				default:
					offset += opInfo.NextOpcodeOffset;
					break;
				}
			}
			
			// Runs once all threads are registered; besides the CPU/GPU sync point it collects the
			// GPU writeback words and the thread names GetThreadName uses.
			FindGPUSync( 0 );
			// _PreviousEnd holds the previous GPU event's end in nanoseconds; -1 marks that none
			// has been seen.
			_PreviousEnd   = -1.0;
						
			//Loop through the threads
			uint[] initialThreads = (uint[])_InitialThreads.Clone();
			// Each OS thread gets its own full pass over the raw data, restarting from the
			// capture-start thread layout; _WritebackIndex restarts at 0 on every pass, so GPU
			// offsets of different threads overlap until BuildGPU shifts them apart.
			foreach( System.Collections.DictionaryEntry entry in _Grids )
			{						
				_InitialThreads = (uint[])initialThreads.Clone();
				_RowCounter = 0;
				_TreeGrid      = (EventTreeGrid)entry.Value;
				_WritebackIndex = 0;
				_PreviousEnd   = -1.0;
				// uint.MaxValue matches no thread, so nothing is collected until a ThreadPage
				// opcode sets the current thread.
				_CurrentThread  = uint.MaxValue;
				// Top-level call: whole data range, no parent row, nesting level 0, keeping only
				// opcodes that ran on this OS thread.
				BuildTiming( 0, _Document.RawData.Length, null, 0, (uint)entry.Key );
			}
			
			//Build our gpu grid data.
			if( _HasGPUData )
				BuildGPU();
			
			// Thread id 0 is named [Idle] by GetThreadName and its event grid is emptied here. The
			// uint cast is required for the Hashtable key, and the grid is null when thread 0 was
			// never seen.
			_TreeGrid = (EventTreeGrid)_Grids[(uint)0];
			if( _TreeGrid != null ) _TreeGrid.ClearRows();
		
			//Find the end of capture so we can set the scale of the timeline				
			_EndTime = 0.0;
			// _EndTime becomes the latest CPU end (column 2) or GPU end (column 6) of any row in
			// any grid, in nanoseconds.
			foreach( System.Collections.DictionaryEntry entry in _Grids )
			{
				_TreeGrid      = (EventTreeGrid)entry.Value;
				foreach( TreeGridRow row in _TreeGrid.Rows )
					_EndTime = FindMaxTime( row, _EndTime );
			}
			
			// The ruler's right edge is in seconds, so nanoseconds are scaled by 1e-9; the End key
			// multiplies back by 1e9.
			SetTimeScale( (float)(_EndTime * 1e-9f) );
			
			//Add the initial threads to our timeline
			_InitialThreads = initialThreads;
			// Uses the restored snapshot so each timeline starts at time 0 with the thread that
			// ran at capture start.
			_Thread0.ThreadList.Add( new ThreadInterval( _InitialThreads[0], 0.0f ) );
			_Thread1.ThreadList.Add( new ThreadInterval( _InitialThreads[1], 0.0f ) );
			_Thread2.ThreadList.Add( new ThreadInterval( _InitialThreads[2], 0.0f ) );
			_Thread3.ThreadList.Add( new ThreadInterval( _InitialThreads[3], 0.0f ) );
			_Thread4.ThreadList.Add( new ThreadInterval( _InitialThreads[4], 0.0f ) );
			_Thread5.ThreadList.Add( new ThreadInterval( _InitialThreads[5], 0.0f ) );
			
			// BuildThreads appends one interval per context swap between the start markers and the
			// end markers added next, which repeat the starting thread at _EndTime so the last
			// real interval has an end time.
			BuildThreads( 0, _Thread0, _Thread1, _Thread2, _Thread3, _Thread4, _Thread5 );
			
			//Add the final markers to the timeline
			_Thread0.ThreadList.Add( new ThreadInterval( _InitialThreads[0], (float)_EndTime ) );
			_Thread1.ThreadList.Add( new ThreadInterval( _InitialThreads[1], (float)_EndTime ) );
			_Thread2.ThreadList.Add( new ThreadInterval( _InitialThreads[2], (float)_EndTime ) );
			_Thread3.ThreadList.Add( new ThreadInterval( _InitialThreads[3], (float)_EndTime ) );
			_Thread4.ThreadList.Add( new ThreadInterval( _InitialThreads[4], (float)_EndTime ) );
			_Thread5.ThreadList.Add( new ThreadInterval( _InitialThreads[5], (float)_EndTime ) );
			
			//Go through and elminate empty spaces in the hardware threads
			//and add them to our hardware thread grid.
			for( int i=0; i<6; ++i )
			{
				// Consecutive intervals are paired: the earlier one's thread occupies the hardware
				// thread from its time until the later one's time. Pairs with equal times, such as
				// a start marker followed by a swap at time 0, add no row.
				ThreadInterval lastInterval = null;
				foreach( ThreadInterval interval in _Timelines[i].ThreadList )
				{
					if( lastInterval == null )
						lastInterval = interval;
					else
					{
						if( interval.Time > lastInterval.Time )
						{
							TreeGridRow row = new TreeGridRow( -1, _HWGridList[i] );
							// A [Reserved] (0xFFFFFFFE) stretch longer than 1020000 ns is
							// relabelled thread 0, shown as [Idle]; the interval object itself
							// changes, so the timeline's list sees the new id too.
							if( lastInterval.Thread == 0xFFFFFFFE &&
							    interval.Time-lastInterval.Time > 1020000 )
								lastInterval.Thread = 0;
								
							// GetThreadName gives the displayed name; begin and end stay as float
							// nanoseconds.
							row.SetValue( 0, GetThreadName( lastInterval.Thread ) );
							row.SetValue( 1, lastInterval.Time );
							row.SetValue( 2, interval.Time );
							_HWGridList[i].AddRow( row );
						}
						lastInterval = interval;
					}
				}
				// Durations are computed once all rows exist, from columns 1 and 2.
				_HWGridList[i].CalculateColumn( 3 );
			}
		}		
		
		//=============================================
		//	ThreadsPanel.SetTimeScale
		//-----------------------------------------------------------------------------
		// Sets the total amount visible (in seconds) and adjusts.
		//=============================================
		public void SetTimeScale( float timeScale )
		{
			// RightTime is the capture length in seconds; the reset that follows fits all of it to
			// the panel width.
			_Ruler.RightTime = timeScale;
			AdjustSize( TimelineAdjustSize.TimelineReset );
		}
		
		//=============================================
		//	ThreadsPanel.AdjustSize
		//-----------------------------------------------------------------------------
		// Adjust the timelime in, out, or size to reset
		//=============================================
		public void AdjustSize( TimelineAdjustSize action )
		{
			//Throw the info into our ruler
			_Ruler.SetScale( TimelineWidth, -_HBar.Value );
			
			//Record the old absolute time for the cursor position
			int cursorPos = _Ruler.GetPos( CursorTime );

			// cursorPos, the cursor's screen x under the old scale and scroll, is kept so the view
			// can be re-scrolled to hold the cursor at the same x after the width changes.
			switch( action )
			{
				case TimelineAdjustSize.TimelineReset:
					// Reset sets the logical timeline width to the panel width, so the whole
					// capture fits without scrolling.
					TimelineWidth = Width;
					WasReset = true;
					break;
				
				case TimelineAdjustSize.TimelineIn2X:
					// Doubling only happens below 6,400,000 pixels, so the width stays under
					// 12,800,000.
					if( TimelineWidth < 32 * 200 * 1000 )
						TimelineWidth *= 2;
					break;
				
				case TimelineAdjustSize.TimelineOut2X:
					// Zooming out halves the width but keeps at least the ruler pads plus 20
					// pixels, e.g. pads of 5 and 10 give a 35-pixel floor.
					TimelineWidth /= 2;
					if( TimelineWidth < _Ruler.RightPad + _Ruler.LeftPad + 20 )
						TimelineWidth = _Ruler.RightPad + _Ruler.LeftPad + 20;
					break;
			}
			
			//Go to the new logical size
			if( TimelineWidth > ClientRectangle.Right )
			{
				// The ruler is first scaled with no scroll so pos is the cursor's unscrolled x;
				// scrolling by pos - cursorPos returns it to its old screen x. E.g. a cursor at
				// 300 before zooming in and at 1000 unscrolled after gives a scroll of 700.
				_Ruler.SetScale( TimelineWidth, 0 );
				int pos = _Ruler.GetPos( CursorTime );
				_HBar.Maximum = TimelineWidth;
				// Value is clamped between Minimum and Maximum because a ScrollBar throws
				// ArgumentOutOfRangeException outside that range.
				_HBar.Value   = System.Math.Min( _HBar.Maximum,
									System.Math.Max( _HBar.Minimum, pos-cursorPos ) );
				// One page of the bar is the visible width; small steps are 1/32 of it.
				_HBar.LargeChange = ClientRectangle.Right;
				_HBar.SmallChange = _HBar.LargeChange / 32;
				_HBar.Visible     = true;
				_HelpLabel.Visible = false;
				// Rescales the ruler with the new scroll offset so ruler and timelines match.
				_Ruler.SetScale( TimelineWidth, -_HBar.Value );
			}
			else
			{
				// When the timeline fits, scrolling is reset to 0 and the help label takes the
				// bar's place.
				_HBar.Value            = 0;
				_HBar.Visible  = false;
				_HelpLabel.Visible = true;
			}

			InvalidateTimelines();
		}

		//=============================================
		//	ThreadsPanel.MakeGridVisible
		//=============================================
		public void MakeGridVisible( EventTreeGrid grid )
		{
			// A null grid leaves the current grid in place.
			if( grid == null )
				return;

			// Already showing this grid: only TabStop is refreshed, so an empty grid is not
			// tabbable.
			if( _ParentView.TreeGridPanel == grid && grid.Visible == true )
			{			
				_ParentView.TreeGridPanel.TabStop = _ParentView.TreeGridPanel.RowCount > 0;
				return;
			}

			// The requested grid is docked right and shown; every other grid in _GridList is
			// hidden, loses its tab stop and is undocked.
			foreach( EventTreeGrid headerGrid in _GridList )
			{
				if( headerGrid == grid )
				{
					// A zero VerticalOffset means this grid has no header yet; the header is built
					// once and its height stored in VerticalOffset, which then doubles as the
					// built flag.
					if( headerGrid.VerticalOffset == 0 )
					{
						System.Windows.Forms.Panel colorPanel = new System.Windows.Forms.Panel();
						colorPanel.Width   = 17;
						colorPanel.Height  = 17;
						colorPanel.Location = new System.Drawing.Point(5, 5);
						// The swatch color comes from _ThreadColors, which AddThread fills before
						// it creates the grid, and the cast relies on that brush being a
						// SolidBrush.
						colorPanel.BackColor = ((System.Drawing.SolidBrush)_ThreadColors[headerGrid.ThreadID]).Color;
						
						System.Windows.Forms.Label l;
						l = new System.Windows.Forms.Label();
						l.Font = new System.Drawing.Font("Arial",16);
						l.Location = new System.Drawing.Point(25, 1);						
						l.Text = string.Format(Pix.Loc.Get( "EventsinThread" ), GetThreadName(headerGrid.ThreadID) );
						// The label is sized from its measured text plus padding, and the header
						// panel is 6 pixels taller than the label.
						System.Drawing.Graphics g = l.CreateGraphics();
						System.Drawing.SizeF    s = g.MeasureString( l.Text, l.Font );
						l.Width  = (int)s.Width  + 10;
						l.Height = (int)s.Height + 6;
						
						
						System.Windows.Forms.Panel headerPanel = new System.Windows.Forms.Panel();
						headerPanel.Height    = l.Height + 6;
						headerPanel.BackColor = System.Drawing.SystemColors.Control;
						headerPanel.Dock      = System.Windows.Forms.DockStyle.Top;
						
						headerGrid.VerticalOffset = headerPanel.Height;
				
						headerPanel.Controls.Add( l );
						headerPanel.Controls.Add( colorPanel );
						headerGrid.Controls.Add( headerPanel );
						headerGrid.ResizeAndRedraw();
					}
					headerGrid.Dock      = System.Windows.Forms.DockStyle.Right;
					
					int width;
					// The first grid ever shown uses its own NativeWidth; later ones inherit the
					// width of the grid currently shown, so a width the user set carries over
					// between threads, with the first grid in GridList and then 250 pixels as
					// fallbacks.
					if( !_HaveSetEventGridWidth )
					{
						width = grid.NativeWidth;
						_HaveSetEventGridWidth = true;
					}
					else if( _ParentView.TreeGridPanel != null )
						width = _ParentView.TreeGridPanel.Width;
					else if( GridList.Count > 0 )
						width = ((EventTreeGrid)GridList[0]).Width;
					else
						width = 250;
						
					headerGrid.Width     = width;		
					// The parent view now refers to this grid, which is what the early-return
					// check above compares against.
					_ParentView.TreeGridPanel = headerGrid;
					headerGrid.Visible   = true;
					headerGrid.Invalidate();	// paints in the units chosen while it was hidden
					headerGrid.TabStop   = headerGrid.RowCount > 0;
				}
				else
				{
					headerGrid.Visible  = false;
					headerGrid.TabStop  = false;
					headerGrid.Dock     = System.Windows.Forms.DockStyle.None;
				}
			}
		}
		
		//=============================================
		//	ThreadsPanel.MakeHWGridVisible
		//=============================================
		public void MakeHWGridVisible( int which, float time )
		{
			// A negative time means no position, so only the current selection is cleared.
			if( time < 0.0f )
			{
				if( _ParentView.HWTreeGridPanel != null )
					_ParentView.HWTreeGridPanel.SelectedItem = null;
				return;
			}
			
			TreeGrid freshGrid = _HWGridList[which];
			
			// Grids are switched only when another one is showing or this one is hidden; otherwise
			// just the selection below is updated.
			if( _ParentView.HWTreeGridPanel != freshGrid || freshGrid.Visible == false)
			{
				for( int i=0; i<6; ++i )
				{
					ThreadTreeGrid headerGrid = _HWGridList[i];
					if( headerGrid == freshGrid )
					{
						// As in MakeGridVisible, the header is built once and VerticalOffset
						// records that it exists.
						if( headerGrid.VerticalOffset == 0 )
						{
							System.Windows.Forms.Label   l             = new System.Windows.Forms.Label();
							System.Windows.Forms.Panel   headerPanel   = new System.Windows.Forms.Panel();
							l.Font         = new System.Drawing.Font("Arial",16);
							l.Location     = new System.Drawing.Point( 5, 1 );
							// The header names the hardware thread by its index i.
							l.Text         = string.Format( Pix.Loc.Get( "ThreadsinThread" ), i );
							System.Drawing.Graphics g = l.CreateGraphics();
							System.Drawing.SizeF s    = g.MeasureString( l.Text, l.Font );
							l.Width  = (int)s.Width  + 10;
							l.Height = (int)s.Height + 6;

							headerPanel.Height    = l.Height + 6;
							headerPanel.BackColor = System.Drawing.SystemColors.Control;
							headerPanel.Dock      = System.Windows.Forms.DockStyle.Top;
							
							headerGrid.VerticalOffset = headerPanel.Height;
							headerPanel.Controls.Add( l );
							headerGrid.Controls.Add( headerPanel );
							headerGrid.ResizeAndRedraw();
						}
						_ParentView.HWTreeGridPanel = headerGrid;
						headerGrid.Visible   = true;
						headerGrid.Invalidate();
					}
					else
					{
						headerGrid.Visible  = false;
						headerGrid.TabStop  = false;
					}
				}
			}
			// The selected row is the one whose [begin, end) range contains time; a time on a
			// boundary picks the later row, and no match clears the selection.
			if( freshGrid.Visible == true )
			{
				freshGrid.TabStop   = freshGrid.RowCount > 0;
				TreeGridRow row     = null;
				foreach( TreeGridRow curRow in freshGrid.Rows )
				{
					if( time >= (float)curRow.GetValue( 1 )
					 && time <  (float)curRow.GetValue( 2 ) )
					 {
						 row = curRow;
						 break;
					 }
				}
				if( freshGrid.SelectedItem != row )
					freshGrid.SelectedItem = row;
			}
		}
		
		//=============================================
		//	ThreadsPanel.InvalidateTimelines
		//-----------------------------------------------------------------------------
		// Invalidte the entire timeline rect
		//=============================================
		private void InvalidateTimelines()
		{
			// All eight controls are invalidated first and then updated, so each repaints
			// synchronously before the method returns rather than on a later paint message.
			_Ruler.Invalidate();
			_GPU.Invalidate();
			_Thread0.Invalidate();
			_Thread1.Invalidate();
			_Thread2.Invalidate();
			_Thread3.Invalidate();
			_Thread4.Invalidate();
			_Thread5.Invalidate();
			_Ruler.Update();
			_GPU.Update();
			_Thread0.Update();
			_Thread1.Update();
			_Thread2.Update();
			_Thread3.Update();
			_Thread4.Update();
			_Thread5.Update();
		}
		
		//=============================================
		//	ThreadsPanel.FindMaxTime
		//=============================================
		private double FindMaxTime( TreeGridRow row, double endTime )
		{
			// Columns 2 (CPU end) and 6 (GPU end) must hold boxed floats, which
			// SetDefaultRowValues sets for built rows; NaN means no value and is skipped.
			float time = (float)row.GetValue( 2 );
			if( !float.IsNaN( time ) )
				endTime = System.Math.Max( endTime, time );
			
			time = (float)row.GetValue( 6 );		
			if( !float.IsNaN( time ) )
				endTime = System.Math.Max( endTime, time );
			
			// Children are searched recursively, so nested events that end after their parent
			// still extend the capture.
			if( row.Items != null )
			{
				foreach( TreeGridRow curRow in row.Items )
					endTime = System.Math.Max( endTime, FindMaxTime( curRow, endTime ) );
			}
			return endTime;
		}

		//=============================================
		//	ThreadsPanel.AddThread
		//=============================================
		private void AddThread( uint ThreadId, uint HWThread )
		{
			// A color is assigned once per thread id: white for thread 0, black for 0xFFFFFFFE,
			// otherwise the next palette entry.
			if( _ThreadColors.ContainsKey( ThreadId ) == false )
			{
				if( ThreadId == 0 )
					_ThreadColors.Add( ThreadId, System.Drawing.Brushes.White );
				else if( ThreadId == 0xFFFFFFFE )
					_ThreadColors.Add( ThreadId, System.Drawing.Brushes.Black );
				else
				{
					// The palette index is the number of ids already colored, including thread 0
					// and 0xFFFFFFFE; if thread 0 was seen first, the next id gets index 1
					// (ForestGreen) and Firebrick is skipped.
					if( _ThreadColors.Count < _ThreadBrushes.Length )
						_ThreadColors.Add( ThreadId, _ThreadBrushes[_ThreadColors.Count] );
					else
						_ThreadColors.Add( ThreadId, System.Drawing.Brushes.White );
				}
			}
			
			EventTreeGrid grid;
			
			// Each id gets one event grid, stored both in _Grids for lookup by id and in GridList
			// for ordered iteration.
			if( _Grids.ContainsKey( ThreadId ) == false )
			{
				grid = MakeGrid( ThreadId );
				
				_Grids.Add( ThreadId, grid );
				GridList.Add( grid );
			}
			
			ThreadTimeline timeline = null;
			// HWThread must be 0 to 5; only those values select a timeline.
			switch( HWThread )
			{
			case 0:
				timeline = _Thread0;
				break;
			case 1:
				timeline = _Thread1;
				break;
			case 2:
				timeline = _Thread2;
				break;
			case 3:
				timeline = _Thread3;
				break;
			case 4:
				timeline = _Thread4;
				break;
			case 5:
				timeline = _Thread5;
				break;
			}
			
			// Each timeline keeps a list of distinct OS thread ids seen on it; a repeat id returns
			// before adding.
			foreach( uint id in timeline.Threads )
				if( id == ThreadId )
					return;
			timeline.Threads.Add( ThreadId );
		}
		
		//=============================================
		//	ThreadsPanel.MakeGrid
		//=============================================
		private EventTreeGrid MakeGrid( uint threadId )
		{
			// Column layout: 0 event name tree, 1-3 CPU begin/end/duration, 4 item number from
			// _RowCounter, 5-7 GPU begin/end/duration, 8 hardware thread, 9 GPU writeback index,
			// 10 the source row of a bracket copy. Other methods address these by number.
			EventTreeGrid theGrid = new EventTreeGrid();
			theGrid.TabStop = false;
			theGrid.ThreadID = threadId;
			theGrid.ParentDoc = _Document;
			
			theGrid.AddColumn( 0, Pix.Loc.Get("Event "), TreeGridColumnType.Tree, 
								TreeGridColumn.VisibilityType.Always, 
								System.Drawing.ContentAlignment.MiddleCenter, null );
			
			theGrid.AddColumn( 1, Pix.Loc.Get("CPUBegin"), TreeGridColumnType.Units,  
								TreeGridColumn.VisibilityType.Always, 
								System.Drawing.ContentAlignment.MiddleCenter, 
								null, TreeGridCalcType.MinNoOverwrite, 0, 0 );
			theGrid.AddColumn( 2, Pix.Loc.Get("CPUEnd"), TreeGridColumnType.Units,  
								TreeGridColumn.VisibilityType.Always, 
								System.Drawing.ContentAlignment.MiddleCenter, 
								null, TreeGridCalcType.MaxNoOverwrite, 0, 0 );
			theGrid.AddColumn( 3, Pix.Loc.Get("CPUDuration"), TreeGridColumnType.Units,  
								TreeGridColumn.VisibilityType.Always, 
								System.Drawing.ContentAlignment.MiddleCenter, 
								null, TreeGridCalcType.Duration, 1, 2);
								
			// Column 4 holds the row's sequence number within its thread's parse.
			theGrid.AddColumn( 4, Pix.Loc.Get("Item"), TreeGridColumnType.Float0,  
								TreeGridColumn.VisibilityType.Always, 
								System.Drawing.ContentAlignment.MiddleCenter, null );								

			theGrid.AddColumn( 5, Pix.Loc.Get("GPUBegin"), TreeGridColumnType.Units,  
								TreeGridColumn.VisibilityType.Always, 
								System.Drawing.ContentAlignment.MiddleCenter,
								null, TreeGridCalcType.MinNoOverwrite, 0, 0 );
			theGrid.AddColumn( 6, Pix.Loc.Get("GPUEnd"), TreeGridColumnType.Units, 
								TreeGridColumn.VisibilityType.Always, 
								System.Drawing.ContentAlignment.MiddleCenter, 
								null, TreeGridCalcType.MaxNoOverwrite, 0, 0 );
			theGrid.AddColumn( 7, Pix.Loc.Get("GPUDuration"), TreeGridColumnType.Units, 
								TreeGridColumn.VisibilityType.Always, 
								System.Drawing.ContentAlignment.MiddleCenter, 
								null, TreeGridCalcType.Duration, 5, 6 );

			// Column 8 is hidden; Grid_SelectionChanged reads it to pick which hardware-thread
			// timeline to focus.
			theGrid.AddColumn( 8, "", TreeGridColumnType.Float0,  
								TreeGridColumn.VisibilityType.Never, 
								System.Drawing.ContentAlignment.MiddleCenter, 
								null, TreeGridCalcType.None, 0, 0 );
			// Column 9 holds the writeback index as a float: non-negative for real GPU events,
			// negative placeholders from TrackRow until ProcessBracketRows replaces them.
			theGrid.AddColumn( 9, "", TreeGridColumnType.Float0,  
								TreeGridColumn.VisibilityType.Always, 
								System.Drawing.ContentAlignment.MiddleCenter, 
								null, TreeGridCalcType.None, 0, 0 );
			// Column 10 is hidden and holds a TreeGridRow rather than a number; GetCPUStart
			// follows it back to the original row.
			theGrid.AddColumn( 10, "", TreeGridColumnType.Float0,  
								TreeGridColumn.VisibilityType.Never, 
								System.Drawing.ContentAlignment.MiddleCenter, 
								null, TreeGridCalcType.None, 0, 0 );

			// Column 10 is left out of the display order.
			theGrid.SetColumnOrder( new int[]{0,4,9,3,7,1,2,5,6,8} );

			theGrid.Dock         = System.Windows.Forms.DockStyle.Right;
			theGrid.Name         = "_TreeGridPanel";
			theGrid.TabIndex     = 2;

			// Selecting a row moves the matching timeline cursor, see Grid_SelectionChanged.
			theGrid.SelectionChanged += new Pix.TreeGrid.SelectionChangedHandler( this.Grid_SelectionChanged );
			return theGrid;
		}
		
		#region Support Methods
		//=============================================
		//	ThreadsPanel.GetThreadName
		//=============================================
		[System.CLSCompliant(false)]
		public string GetThreadName( uint threadId )
		{
			// Three reserved ids map to fixed text before any lookup; 0xFFFFFFFF yields an empty
			// name.
			if( threadId == 0 )
				return "[Idle]";
			else if( threadId == 0xFFFFFFFE )
				return "[Reserved]";
			else if( threadId == 0xFFFFFFFF )
				return string.Empty;
		
			// Names read from ThreadName opcodes in FindGPUSync take precedence over generated
			// names.
			string t = (string) _ThreadNames[threadId];
			if( t != null )
				return t;
		
			// Ids with top byte 0xFB or 0xF9 get a prefix plus the low 24 bits shifted right by 2,
			// e.g. 0xFB000010 gives SystemThread4.
			if( threadId>>24 == 0xFB )
				return "SystemThread" + ((threadId & 0x00FFFFFF) >> 2) .ToString();
			else if( threadId>>24 == 0xF9 )
 				return "TitleThread" + ((threadId & 0x00FFFFFF) >> 2) .ToString();
 		
 			// Anything else is shown as eight hex digits, e.g. 0x1234 gives [00001234].
 			return "[" + threadId.ToString("x8") + "]";
		}
		
		//=============================================
		//	ThreadsPanel.GetWritebackTime
		//=============================================
		private double GetWritebackTime( int index )
		{
			// Writeback values are GPU ticks; subtracting _GPUBase and scaling by 1e9/5e8 gives
			// nanoseconds on the CPU timeline, e.g. 1000 ticks past the base is 2000 ns. The entry
			// must already be the unwrapped ulong stored by BuildGPU, since unboxing a boxed uint
			// as ulong throws InvalidCastException.
			if( _HasGPUData )
				return ( ((ulong)_Writebacks[index]) - _GPUBase) * 1000000000.0 / 500000000.0;
			else
				return 0.0;
		}

		//=============================================
		//	ThreadsPanel.FindGPUSync
		//=============================================		
		private void FindGPUSync( int loc )
		{
			// Starts from a fresh writeback list on each call.
			_Writebacks                 = new System.Collections.ArrayList();
			OpcodeInfo opInfo           = new OpcodeInfo();
			
			// First find the GPU and CPU sync at the beginning of the capture
			while( true )
			{
				// Reaching Last before a Synchronize end opcode leaves _HasGPUData false and
				// _CPUSync unset.
				opInfo.GetOpcodeInfo( loc, _Document );
				if( opInfo.Opcode == PixFileOpcode.Last )
					return;
				loc += opInfo.NextOpcodeOffset;
				if( opInfo.Opcode != PixFileOpcode.Synchronize )
					continue;
					
				if( opInfo.IsEndOpcode == false )
					continue;
				// The end of the first Synchronize pair is the CPU side of the sync point; SetTime
				// extends its 32-bit stamp from whatever _CurrentTime holds after the first scan,
				// and the result becomes _CPUSync.
				SetTime( opInfo[0] );
				_CPUSync = _CurrentTime;
				break;
			}
			
			// The second loop starts right after the sync opcode, so ThreadName opcodes before it
			// are not recorded.
			while( true )
			{	
				opInfo.GetOpcodeInfo( loc, _Document );
				if( opInfo.Opcode == PixFileOpcode.Last )
					return;	
							
				// Truncated only warns; scanning continues.
				if( opInfo.Opcode == PixFileOpcode.Truncated )
					PixMessageBox.OK( Pix.Loc.Get("TimingTruncated") );
					
				if( opInfo.Opcode == PixFileOpcode.ThreadName )
				{
					uint id = opInfo[0];
					string s  = opInfo.GetString( 1, _Document );
					_ThreadNames[id] = s;
				}

				// The offset is advanced before the Gpu test so non-GPU opcodes are stepped over
				// by continue.
				loc += opInfo.NextOpcodeOffset;
				
				if( opInfo.Opcode != PixFileOpcode.Gpu )
					continue;
				//Record all of the writebacks into our list
				for( int i = opInfo.ThisOpcodeOffset + opInfo.PayloadOffset;
				         i < opInfo.ThisOpcodeOffset + opInfo.NextOpcodeOffset;
				         ++i )
				{
 					// Every payload word between the payload start and the next opcode is appended
 					// unchanged; BuildGPU later indexes this list by each record's GPU event
 					// offset.
 					_Writebacks.Add( _Document.GetRawData()[i] );
				}
				// Any Gpu opcode turns GPU processing on and clears _KickoffTarget.
				_HasGPUData = true;
				_KickoffTarget = null;
			}
		}
		
		//=============================================
		//	ThreadsPanel.GetThreadOpcodeInfo
		//=============================================
		private int GetThreadOpcodeInfo( ref OpcodeInfo Op, int offset, Pix.ThreadDoc doc, uint thread )
		{	
			// Consumes ThreadPage and ContextSwap bookkeeping opcodes itself and returns the
			// offset of the next other opcode that runs on thread, or of Last; Op then describes
			// that opcode, so callers read it without another lookup.
			while( true )
			{
				Op.GetOpcodeInfo( offset, doc );
				switch( Op.Opcode )
				{
					// A page switch resumes whichever OS thread last ran on that hardware thread,
					// as tracked in _InitialThreads, and resets the high half of the timestamp.
					case PixFileOpcode.ThreadPage0:
						_CurrentThread  = _InitialThreads[0];
						_CurrentHWThread = 0;	
						_CurrentTime     = (ulong)Op[1]<<32;
						offset		  += Op.NextOpcodeOffset;
						break;
					case PixFileOpcode.ThreadPage1:
						_CurrentThread  = _InitialThreads[1];
						_CurrentHWThread = 1;	
						_CurrentTime     = (ulong)Op[1]<<32;
						offset		  += Op.NextOpcodeOffset;
						break;
					case PixFileOpcode.ThreadPage2:
						_CurrentThread  = _InitialThreads[2];
						_CurrentHWThread = 2;
						_CurrentTime     = (ulong)Op[1]<<32;
						offset		  += Op.NextOpcodeOffset;
						break;
					case PixFileOpcode.ThreadPage3:
						_CurrentThread  = _InitialThreads[3];
						_CurrentHWThread = 3;
						_CurrentTime     = (ulong)Op[1]<<32;
						offset		  += Op.NextOpcodeOffset;
						break;
					case PixFileOpcode.ThreadPage4:
						_CurrentThread  = _InitialThreads[4];
						_CurrentHWThread = 4;
						_CurrentTime     = (ulong)Op[1]<<32;
						offset		  += Op.NextOpcodeOffset;
						break;
					case PixFileOpcode.ThreadPage5:
						_CurrentThread  = _InitialThreads[5];
						_CurrentHWThread = 5;
						_CurrentTime     = (ulong)Op[1]<<32;
						offset		  += Op.NextOpcodeOffset;
						break;
					case PixFileOpcode.ContextSwap:
						// The incoming thread id is read from the raw word two past the opcode;
						// storing it in _InitialThreads lets later pages for this hardware thread
						// resume with it.
						_CurrentThread  = OpcodeInfo.EndianSwap(doc.GetRawData()[offset+2]);
						_InitialThreads[_CurrentHWThread] = _CurrentThread;
						offset		  += Op.NextOpcodeOffset;
						break;
					default:
						// Opcodes of other threads are skipped; Last is returned regardless of
						// thread so callers can stop.
						if( _CurrentThread == thread || Op.Opcode == PixFileOpcode.Last )
							return offset;
						offset		  += Op.NextOpcodeOffset;
						break;
				}
			}
		}
		
		//=============================================
		//	ThreadsPanel.BuildThreads
		//=============================================
		private void BuildThreads( int offset,
		                           ThreadTimeline thread0,
		                           ThreadTimeline thread1,
		                           ThreadTimeline thread2,
		                           ThreadTimeline thread3,
		                           ThreadTimeline thread4,
		                           ThreadTimeline thread5)
		{
			// Third pass over the data, appending a ThreadInterval to the current page's timeline
			// for each context swap.
			OpcodeInfo Op = new OpcodeInfo();
			// dest is set by the first ThreadPage opcode, so a ContextSwap must not come before
			// any page.
			System.Collections.ArrayList dest = null;
			while( true )
			{
				Op.GetOpcodeInfo( offset, _Document );
				switch( Op.Opcode )
				{
					case PixFileOpcode.ThreadPage0:
						_CurrentTime = (ulong)Op[1]<<32;
						dest         = thread0.ThreadList;
						break;
					case PixFileOpcode.ThreadPage1:
						_CurrentTime = (ulong)Op[1]<<32;
						dest         = thread1.ThreadList;
						break;
					case PixFileOpcode.ThreadPage2:
						_CurrentTime = (ulong)Op[1]<<32;
						dest         = thread2.ThreadList;
						break;
					case PixFileOpcode.ThreadPage3:
						_CurrentTime = (ulong)Op[1]<<32;
						dest         = thread3.ThreadList;
						break;
					case PixFileOpcode.ThreadPage4:
						_CurrentTime = (ulong)Op[1]<<32;
						dest         = thread4.ThreadList;
						break;
					case PixFileOpcode.ThreadPage5:
						_CurrentTime = (ulong)Op[1]<<32;
						dest         = thread5.ThreadList;
						break;
					case PixFileOpcode.ContextSwap:
						SetTime( Op[0] );
						// Interval times are nanoseconds since _BeginTime, matching the row times
						// in the event grids.
						dest.Add( new ThreadInterval( Op[1], (float)((_CurrentTime-_BeginTime) * _Period) ));
						break;
					case PixFileOpcode.Last:
						return;
				}
				// The loop has no length check, so the data must end with a Last opcode.
				offset += Op.NextOpcodeOffset;
			}
		}
		
		//=============================================
		//	ThreadsPanel.BuildGPU
		//=============================================
		private void BuildGPU()
		{				
			//Sort the events based on their gpu event offset
			_WritebackRecords.Sort();

			// These track the previous non-kickoff record so offsets from different threads can be
			// shifted apart.
			uint           previousThread   = 0;
			int            previousOffset   = 0;
			bool           firstRow         = true;
			int            adjust           = 0;

			foreach( WritebackRecord record in _WritebackRecords )
			{
				//Skip kick off at rows so they aren't the same as an actual event
				if( record.IsKickoff == true )
					continue;
				
				//If there was a previous record, make sure of its overlap
				//if there is, adjust the following by the same offset.
				if( firstRow == false )
				{
					// On a thread change, adjust is chosen to place this record one past the
					// previous one and is kept for the rest of that thread's run. E.g. records A0,
					// A1, A2, then B0, B1 give adjust = 2 - 0 + 1 = 3, so B's offsets become 3 and
					// 4.
					if( previousThread != record.ThreadID )
						adjust = previousOffset-record.GPUEventOffset+1;

					if( adjust != 0 )
					{
						// Column 9 is updated too, so the row's stored writeback index matches the
						// shifted offset.
						record.GPUEventOffset += adjust;
						//Let the row now so the GPU times are right
						record.Row.SetValue( 9, (float)record.GPUEventOffset );
					}
				}
				
				previousThread   = record.ThreadID;
				previousOffset   = record.GPUEventOffset;
				firstRow         = false;
			}
			
			
			//The next problem is wrap around, we need adjust it.
			//by figuring out if it is wrapping early, or we got
			//events from previous cycles and we are wrapping there
			uint           currentRawValue  = 0;
			// GPU values are 32-bit and wrap, so each is extended to 64 bits from the previous
			// value's high half.
			ulong          previousGpuSync  = 0;
			int            wrapCounter      = 0;
			
			foreach( WritebackRecord record in _WritebackRecords )
			{
				//Skip kick off at rows so they aren't the same as an actual event
				if( record.IsKickoff == true )
					continue;
					
				// An offset past the collected writebacks aborts GPU processing: an error is
				// shown, _HasGPUData is cleared and rows keep their earlier GPU columns.
				if( record.GPUEventOffset >= _Writebacks.Count )
				{
					PixMessageBox.Error( Pix.Loc.Get( "NotEnoughGPUEvents" ), "" );
					_HasGPUData = false;
					return;
				}
				
				//If we are tracking the ID, this is a tag, not really the records fault,
				//so skip it
				if( _Writebacks[record.GPUEventOffset].GetType() != typeof(uint) )
					continue;
					
				// The type check above skips offsets an earlier record already converted to ulong,
				// so no entry is unwrapped twice.
				currentRawValue = (uint)_Writebacks[record.GPUEventOffset];
				// A value below the previous low half is taken as a wrap and adds 2^32, e.g.
				// previous 0x00000000FFFFFFF0 and raw 0x10 give 0x0000000100000010.
				if( currentRawValue < (uint)(previousGpuSync&0xFFFFFFFF) )
				{
					++wrapCounter;
					_GPUSync = currentRawValue + (previousGpuSync&0xFFFFFFFF00000000) + 0x100000000L;
				}
				else
					_GPUSync = currentRawValue + (previousGpuSync & 0xFFFFFFFF00000000);


				//As a convenience, update this value to the updated value
				//so we don't have to do these calcs later
				_Writebacks[record.GPUEventOffset] = _GPUSync;
				// Storing the extended value back lets GetWritebackTime read it without redoing
				// the wrap logic, and previousGpuSync carries the high half forward.
				previousGpuSync = _GPUSync;
			}

			//If there was only one wrap, we are fine and correct.
			//If not, we need to adjust all the reamining actual writebacks
			if( _Writebacks.Count - _WritebackRecords.Count > 2 )
				PixMessageBox.Warning( Pix.Loc.Get("WritebackMismatch"), "" );

			// The final writeback, which need not belong to any record, is extended the same way
			// and becomes _GPUSync. _GPUBase is then _GPUSync minus the CPU sync offset in 500 MHz
			// ticks (ns / 2), e.g. a sync 1,000,000 ns after begin subtracts 500,000 ticks, so
			// that writeback lands at the CPU sync time.
			currentRawValue = (uint)(_Writebacks[_Writebacks.Count-1]);			
			if( currentRawValue < (uint)(previousGpuSync&0xFFFFFFFF) )
				_GPUSync = (_GPUSync &0xFFFFFFFF00000000) + (uint)_Writebacks[_Writebacks.Count-1] + 0x100000000;
			else
				_GPUSync = (_GPUSync &0xFFFFFFFF00000000) + (uint)_Writebacks[_Writebacks.Count-1];
			
			//We want the last write back to be at the first corresponding CPU event
			//but the first write back to map on the CPU timeline at nanosecond resolution
			//but the gpu time is in 500 Mhz ticks.  Convert from time to ticks
			_GPUBase = _GPUSync - (ulong)((_CPUSync - _BeginTime) * _Period * 500000000 / 1000000000);
			
			// GPU columns are filled in sorted record order.
			foreach( WritebackRecord record in _WritebackRecords )
			{
				if( record.IsKickoff == true )
				{
					// A kickoff that falls strictly inside its target row's GPU window moves the
					// GPU begin up to the kickoff's CPU time and recomputes the duration.
					if( record.Row != null && 
					    record.CPUEnd > (float)record.Row.GetValue( 5 ) &&
					    record.CPUEnd < (float)record.Row.GetValue( 6 ) )
					{
						record.Row.SetValue( 5, record.CPUEnd );
						record.Row.SetValue( 7, (float)record.Row.GetValue( 6 )-(float)record.Row.GetValue( 5 ) );
					}
				}
				else
				{
					// Non-kickoff events are laid end to end: each GPU begin is the previous
					// event's GPU end, across all threads in sorted order. The first begins at
					// _PreviousEnd as left by ProcessCapture, -1.
					record.Row.SetValue( 5, (float)_PreviousEnd );
					double end = GetWritebackTime( record.GPUEventOffset );
					record.Row.SetValue( 6, (float)end );
					record.Row.SetValue( 7, (float)(end - (float)record.Row.GetValue( 5 )) );
					_PreviousEnd = end;
				}

				// Synchronize and GPUBegin rows still take part in the chaining above, so their
				// end becomes the next begin, but their records are then dropped by the loop
				// below.
				string rowName = (string)record.Row.GetValue( 0 );
				if( rowName == "Synchronize" || rowName == "GPUBegin" )
					record.Row = null;
			}
			
			//Remove all of the noop rows
			for( int i=_WritebackRecords.Count-1; i>=0; --i )
				if( ((WritebackRecord)_WritebackRecords[i]).Row == null )
					_WritebackRecords.RemoveAt( i );
		}

		//=============================================
		//	ThreadsPanel.BuildTiming
		//=============================================
		private int BuildTiming( int first, int last, TreeGridRow parentRow, int level, uint thread )
		{
			// Builds the rows between first and last for one OS thread, recursing once per begin
			// opcode. At nesting level 1 or deeper it returns the offset of the end opcode it
			// stopped at so the caller can match it; running out of data, a missing end or a
			// mismatch returns -1 and the callers unwind. The buffer holds user strings.
			char[] buff = new char[ 1024 ];
		
			OpcodeInfo Op = new OpcodeInfo();
			OpcodeInfo next = new OpcodeInfo();
			OpcodeInfo arg = new OpcodeInfo();
	
			while( first < last )
			{
				// Returns the next opcode of this thread, with ThreadPage and ContextSwap
				// bookkeeping already applied.
				first = GetThreadOpcodeInfo( ref Op, first, _Document, thread );
				switch( Op.Opcode )
				{
				case PixFileOpcode.Last:
					first = last;
					break;
				// A kickoff records a marker for the first GPU row since the previous kickoff,
				// with the kickoff's CPU time and that row's writeback index from column 9;
				// clearing _KickoffTarget lets the next GPU row become the new target.
				case PixFileOpcode.Kickoff:
					if( _HasGPUData && _KickoffTarget != null )
					{
						SetTime( Op[0] );
						float cpuTime = (float)((_CurrentTime - _BeginTime) * _Period );
						_WritebackRecords.Add( new WritebackRecord( _KickoffTarget, cpuTime, true, (int)(float)_KickoffTarget.GetValue( 9 ), 0 ) );
					}
					_KickoffTarget = null;
					first += Op.NextOpcodeOffset;
	 				break;
	 			default:
	 				// An end opcode at level 0 has no begin in this call and is skipped; at deeper
	 				// levels it closes the caller's begin, so its offset is returned unconsumed.
	 				if( Op.IsEndOpcode == true )
		 			{
		 				// The prompt appears only while _ShowErrors is true, and answering No
		 				// turns further prompts off.
		 				if( level == 0 && _ShowErrors == true )
		 				if( PixMessageBox.YesNo( Pix.Loc.Get("ExtraEndEvent"), System.Windows.Forms.DialogResult.Yes ) == System.Windows.Forms.DialogResult.No )
		 					_ShowErrors = false;
		 				if( level == 0 )
		 				{
		 					first += Op.NextOpcodeOffset;
		 					break;
		 				}
		 				else
		 					return first;
		 			}
		 			else if( Op.IsBeginOpcode == false )
		 			{
		 				// Tile counts only set how TrackRow expands the next tiling bracket;
		 				// OnePassTileCount also limits the z-pass copy to the first tile.
		 				if( Op.Opcode == PixFileOpcode.TileCount )
		 				{
		 					_OnePass = false;
		 					_TileCount = (int) Op[0];
		 					first += Op.NextOpcodeOffset;
		 				}
		 				else if( Op.Opcode == PixFileOpcode.OnePassTileCount )
		 				{
		 					_OnePass = true;
		 					_TileCount = (int) Op[0];
		 					first += Op.NextOpcodeOffset;
		 				}
			 			else if( Op.Opcode == PixFileOpcode.UserMarker )
			 			{
							// A user marker becomes a zero-length row at its timestamp with no GPU
							// data.
							TreeGridRow row = new TreeGridRow( -1, _TreeGrid );
							SetDefaultRowValues( row );
							row.SetValue( 4, (float)(_RowCounter++) );
							// The marker's name is taken from the next opcode of this thread when
							// that opcode is a UserString.
							GetThreadOpcodeInfo( ref arg, first+Op.NextOpcodeOffset, _Document, thread ); 
							if( arg.Opcode == PixFileOpcode.UserString )
							{
								for( int i=0; i<6; ++i )
								{
									if( arg.Opcode == PixFileOpcode.UserString || arg.Opcode == PixFileOpcode.Last )
										break;
									arg.GetOpcodeInfo( arg.ThisOpcodeOffset + arg.NextOpcodeOffset, _Document );
								}
								int off    = arg.ThisOpcodeOffset;
								int offEnd = off + arg.NextOpcodeOffset;
								int k      = 0;
								// Each payload word after the opcode word yields four chars,
								// lowest byte first, e.g. 0x64636261 gives "abcd".
								for( int j=off+1; j<offEnd; ++j )
								{
									buff[k++] = (char)((_Document.GetRawData()[j] & 0x000000FF) >>  0);
									buff[k++] = (char)((_Document.GetRawData()[j] & 0x0000FF00) >>  8);
									buff[k++] = (char)((_Document.GetRawData()[j] & 0x00FF0000) >>  16);
									buff[k++] = (char)((_Document.GetRawData()[j] & 0xFF000000) >>  24);
								}
								
								// The name ends at the first NUL char; an empty name is kept as an
								// empty string.
								for( k=0; k<1024; ++k )
									if( buff[k] == '\0' )
										break;
								if( k == 0 ) 
									row.SetValue( 0, "" );
								else
									row.SetValue( 0, new string( buff, 0, k ) );
							}
							else
								row.SetValue( 0, "User Event" );   			

							// Top-level rows go straight into the grid; nested ones hang under the
							// begin row that encloses them.
							if( parentRow == null )
								_TreeGrid.AddRow( row );
							else
								parentRow.AddChild( row );

							SetTime( Op[0] );
							row.SetValue( 1, (float)((_CurrentTime-_BeginTime)*_Period) );						
							row.SetValue( 2, (float)row.GetValue(1) );
							row.SetValue( 3, 0.0f );
							row.SetValue( 5, float.NaN );
							row.SetValue( 6, float.NaN );
							row.SetValue( 7, float.NaN );
							row.SetValue( 8, (float)(_CurrentHWThread) );

							first += Op.NextOpcodeOffset;
						}
						else
							first += Op.NextOpcodeOffset;
							
						break;
					}

	 				//Time to build the logical tree...
					int curOffset = first + Op.NextOpcodeOffset;
					// Scans ahead for the next begin, end or marker of this thread before the row
					// is created.
					while( curOffset < last )
					{
						curOffset = GetThreadOpcodeInfo( ref next, curOffset, _Document, thread );
						if( next.IsBeginOpcode || next.IsEndOpcode || next.Opcode == PixFileOpcode.UserMarker )
							break;
						curOffset += next.NextOpcodeOffset;
					}
					// If the data ends first, this begin can never be closed and the whole pass
					// stops with -1.
					if( curOffset == last )
						return -1;
		 			// The row is created before its children so they can be attached to it during
		 			// the recursion.
		 			TreeGridRow row1 = new TreeGridRow( -1, _TreeGrid );
					SetDefaultRowValues( row1 );
					row1.SetValue( 4, (float)(_RowCounter++) );
					row1.SetValue( 8, (float)_CurrentHWThread );
	 				// UserEvent rows are named from the following UserString; other rows take the
	 				// opcode's enum name, which the later Synchronize and GPUBegin string checks
	 				// rely on.
	 				if( Op.Opcode == PixFileOpcode.UserEvent )
	 				{
						GetThreadOpcodeInfo( ref arg, first+Op.NextOpcodeOffset, _Document, thread ); 
						if( arg.Opcode == PixFileOpcode.UserString )
						{
							for( int i=0; i<6; ++i )
							{
								if( arg.Opcode == PixFileOpcode.UserString || arg.Opcode == PixFileOpcode.Last )
									break;
								arg.GetOpcodeInfo( arg.ThisOpcodeOffset + arg.NextOpcodeOffset, _Document );
							}
							int off    = arg.ThisOpcodeOffset;
							int offEnd = off + arg.NextOpcodeOffset;
							int k      = 0;
							for( int j=off+1; j<offEnd; ++j )
							{
								buff[k++] = (char)((_Document.GetRawData()[j] & 0x000000FF) >>  0);
								buff[k++] = (char)((_Document.GetRawData()[j] & 0x0000FF00) >>  8);
								buff[k++] = (char)((_Document.GetRawData()[j] & 0x00FF0000) >>  16);
								buff[k++] = (char)((_Document.GetRawData()[j] & 0xFF000000) >>  24);
							}
							
							for( k=0; k<1024; ++k )
								if( buff[k] == '\0' )
									break;
							if( k == 0 ) 
								row1.SetValue( 0, "" );
							else
								row1.SetValue( 0, new string( buff, 0, k ) );
						}
						else
							row1.SetValue( 0, "User Event" );      					
	 				}
					else
						row1.SetValue( 0, Op.Opcode.ToString() );
					
					if( parentRow == null )
						_TreeGrid.AddRow( row1 );
					else
						parentRow.AddChild( row1 );
					
 					// Begin time, in nanoseconds since _BeginTime.
 					SetTime( Op[0] );
					row1.SetValue( 1, (float)( (_CurrentTime-_BeginTime) * _Period ) );

 					//Do the recursive nesting
 					int startOfRecursion = first + Op.NextOpcodeOffset;
 					
 					// The recursion covers everything after the begin opcode and returns where it
 					// stopped, normally at the matching end.
 					first = BuildTiming( startOfRecursion, last, row1, level+1, thread );
 					if( first < 0 )
 					{
 						// A failed nested pass leaves this row zero length and passes -1 up, which
 						// ends the whole thread's pass since ProcessCapture ignores the result.
 						row1.SetValue( 2, row1.GetValue( 1 ) );
 						row1.SetValue( 3, 0.0f );
 						return -1;
 					}
 						
	 				// Reads the opcode at the returned offset; the offset is unchanged because it
	 				// is not a bookkeeping opcode.
	 				first = GetThreadOpcodeInfo( ref next, first, _Document, thread );
	 				
	 				//Check for Begin/End mismatches (inc. Lock)
	 				if( MatchOpcodes( Op.Opcode, next.Opcode ) == false )
	 				{
	 					// On a mismatch the row is kept with zero CPU length and no GPU data, and
	 					// the pass stops with -1.
	 					if( _ShowErrors == true )
	 					PixMessageBox.Error(Pix.Loc.Get( "NoEndEvent" ) + row1.GetValue( 0 ), "" );
	 					row1.SetValue( 2, row1.GetValue( 1 ) );
	 					row1.SetValue( 3, 0.0f ); //0 length so its easy to spot
						row1.SetValue( 5, float.NaN );
						row1.SetValue( 6, float.NaN );
						row1.SetValue( 7, float.NaN );
						row1.SetValue( 8, (float)_CurrentHWThread );
	 					return -1;
	 				}
 					
 					// End time from the end opcode, so column 3 is end minus begin.
 					SetTime( next[0] );
					row1.SetValue( 2, (float)((_CurrentTime-_BeginTime) * _Period) );		
					row1.SetValue( 3, (float)(row1.GetValue(2)) - (float)(row1.GetValue(1)) );

					// Only end opcodes flagged HasGPU outside any tiling or z-pass bracket get a
					// sequential writeback index here; inside a bracket TrackRow hands out
					// negative placeholders instead.
					if( next.HasGPU == true && _InTilingBracket == false && _InZPassBracket == false )
					{
						// The first GPU row after a kickoff becomes the row the next Kickoff
						// opcode attaches to.
						if( _KickoffTarget == null )
							_KickoffTarget = row1;
						row1.SetValue( 9, (float) _WritebackIndex );
						// The record holds the row, its CPU end, the writeback index and the
						// thread id; BuildGPU later fills the row's GPU columns from it.
						_WritebackRecords.Add( new WritebackRecord( row1, (float)row1.GetValue(2), false,  _WritebackIndex++, _TreeGrid.ThreadID ) );
					}
					
					string p = (string)row1.GetValue( 0 );
					// Synchronize and GPUBegin rows, and rows with no positive duration, are
					// removed from the grid, but any writeback record already made for them stays
					// and keeps its index.
					if( p == "Synchronize" || p == "GPUBegin" || (float)row1.GetValue( 3 ) <= 0.0f )
					{
						_TreeGrid.DeleteRow( row1 );
					}
					else
					{
						// TrackRow returns true when a bracket just closed; the expanded copies
						// are then appended to the grid.
						if( TrackRow( row1, next ) == true )
							ProcessBracketRows();
					}
	 				// Steps past the matched end opcode before the next iteration.
	 				first += next.NextOpcodeOffset;
	 				break;
				}
			}
			return -1;
		}
		
		//=============================================
		//	ThreadsPanel.ProcessBracketRows
		//=============================================
		private void ProcessBracketRows()
		{
			// Placeholder ids -1 down to _RowID + 1 are replaced in id order, each matching leaf
			// in every copy getting its own next writeback index. With two tiles and ids -1 and
			// -2: tile 0's -1 gets 5, tile 1's -1 gets 6, then the -2 leaves get 7 and 8. Because
			// _RowID is never reset, ids from earlier brackets are rechecked but no longer match.
			for( int i=-1; i>_RowID; --i )
			{
				foreach( TreeGridRow row in _BracketRows )
					AssignGPUEvent( row, i );
			}			
			// Copies lose their CPU times, get item numbers and are added at the top level of the
			// grid.
			foreach( TreeGridRow row in _BracketRows )
			{
				ProcessBracketRowsHelper( row );
				_TreeGrid.AddRow( row );
			}
		}
		
		//=============================================
		//	ThreadsPanel.ProcessBracketRowsHelper
		//=============================================
		private void ProcessBracketRowsHelper( TreeGridRow row )
		{
			// Copies have no CPU times of their own, so Grid_SelectionChanged sends their
			// selections to the GPU timeline.
			row.SetValue( 4, (float)(_RowCounter++) );
			row.SetValue( 1, float.NaN );
			row.SetValue( 2, float.NaN );
			row.SetValue( 3, float.NaN );
			
			// Only leaves with a writeback index get a record, with NaN CPU end; parents recurse
			// into their children.
			if( row.Items != null )
			{
				foreach( TreeGridRow curRow in row.Items )
					ProcessBracketRowsHelper( curRow );
			}
			else if( float.IsNaN((float)row.GetValue( 9 )) == false )
				_WritebackRecords.Add( new WritebackRecord( row, float.NaN, false, (int)(float)row.GetValue( 9 ), _TreeGrid.ThreadID) );
		}
		
		//=============================================
		//	ThreadsPanel.AssignGPUEvent
		//=============================================
		void AssignGPUEvent( TreeGridRow row, float target )
		{
			// Walks the whole tree, replacing every column-9 value equal to target with the next
			// writeback index.
			object v = row.GetValue( 9 );
			if( v != null && (float)v == target )
			{
				row.SetValue( 9, (float)(_WritebackIndex++) );
			}
			if( row.Items != null )
			{
				foreach( TreeGridRow curRow in row.Items )
					AssignGPUEvent( curRow, target );
			}
		}
		
		//=============================================
		//	ThreadsPanel.TrackRow
		//-----------------------------------------------------------------------------
		// Tracks recursive rows for tilings, z-pass nesting
		//=============================================
		private bool TrackRow( TreeGridRow row, OpcodeInfo opcodeInfo )
		{
			// Called for each completed row with its end opcode; returns true when a bracket has
			// closed and _BracketRows holds rows ready to add.
			bool finish = false;
			switch( opcodeInfo.Opcode )
			{
				// The close of a BeginTiling pair opens the tiling bracket and clears rows
				// collected earlier.
				case PixFileOpcode.BeginTiling:
					_InTilingBracket = true;
					_TilingBracketRows.Clear();
					break;
				case PixFileOpcode.EndTiling:
					//Copy the current bracket h-tree _TileCount times
					_BracketRows.Clear();
					// One "Tile i" row per tile, each with its own copy of the collected tree;
					// with OnePass, tiles after the first leave out ZPass subtrees. _TileCount
					// defaults to 1.
					for( int i=0; i<_TileCount; ++i ) 
					{
						TreeGridRow newRow = new TreeGridRow( -1, _TreeGrid );
						SetDefaultRowValues( newRow );
						newRow.SetValue( 0, "Tile " + i.ToString() );
						newRow.SetValue( 8, (float)_CurrentHWThread );
						
						//Only copy the z-pass if we are tiling - 1
						if( _OnePass == true && i != 0 )
							newRow.CopyTreeExcept( _TilingBracketRows, "ZPass" );
						else
							newRow.CopyTree( _TilingBracketRows );
						_BracketRows.Add( newRow );
					}
					_InTilingBracket = false;
					finish = true;
					break;
				// The close of a BeginZPass pair opens the z-pass bracket and clears its earlier
				// rows.
				case PixFileOpcode.BeginZPass:
					_InZPassBracket = true;
					_ZPassBracketRows.Clear();
					break;				
				// The z-pass tree is copied twice, as a ZPass row and a RenderPass row. Nested
				// inside a tiling bracket they join the tiling rows; otherwise they form a
				// finished bracket on their own.
				case PixFileOpcode.EndZPass:
					System.Collections.ArrayList list;
					if( _InTilingBracket == true )
						list = _TilingBracketRows;
					else
					{
						list = _BracketRows;
						list.Clear();
						finish = true;
					}
					
					TreeGridRow zpass = new TreeGridRow( -1, _TreeGrid );
					SetDefaultRowValues( zpass );
					zpass.SetValue( 0, "ZPass" );
					zpass.SetValue( 8, (float)_CurrentHWThread );					
					zpass.CopyTree( _ZPassBracketRows );
					list.Add( zpass );
					
					TreeGridRow render = new TreeGridRow( -1, _TreeGrid );
					SetDefaultRowValues( render );
					render.SetValue( 0, "RenderPass" );
					render.SetValue( 8, (float)_CurrentHWThread );					
					render.CopyTree( _ZPassBracketRows );
					list.Add( render );
					_InZPassBracket = false;
					break;
				default:
					// Rows outside any bracket are not copied.
					if( _InZPassBracket == false && _InTilingBracket == false  )
						break;
					
					//Copy all of the rows, once we have copied them 
					//remove null ones, but we need to keep the tree
					//structure. Also, we need negative gpu offsets
					TreeGridRow clonedRow = row.Clone();
					// Only GPU rows are cloned; the clone gets the next negative placeholder in
					// column 9 and a link to the original row in column 10.
					if( opcodeInfo.HasGPU == true )
					{
						clonedRow.SetValue( 9, (float)(_RowID--) );
						clonedRow.SetValue( 10, row );
						if( _InZPassBracket == true )
							_ZPassBracketRows.Add( clonedRow );
						else
							_TilingBracketRows.Add( clonedRow );
					}
					
					break;
			}			
			return finish;
		}
		#endregion

		//=============================================
		//	ThreadsPanel.SetTime
		//-----------------------------------------------------------------------------
		// We don't know if the used supports wrap around timestamps in captures, so
		// we will adjust the number appropriately, if we see a timestamp that is less
		// than the current one	
		//=============================================
		private void SetTime( uint time)
		{
			// Extends a 32-bit timestamp to 64 bits using the high half of _CurrentTime; a value
			// below the current low half is taken as a wrap. E.g. current 0x00000002FFFFFF00 and
			// time 0x100 give 0x0000000300000100. An equal value is no wrap.
			if( time < ( _CurrentTime & 0xFFFFFFFF ) )
			{
				_CurrentTime &= 0xFFFFFFFF00000000;
				_CurrentTime += 0x100000000UL + time;
			}
			else
			{
				_CurrentTime &= 0xFFFFFFFF00000000;
				_CurrentTime += time;
			}
		}

		//=============================================
		//	ThreadsPanel.MatchOpcodes
		//=============================================
		private bool MatchOpcodes( PixFileOpcode op1, PixFileOpcode op2 )
		{
			// Pairs normally match on identical opcodes; any lock opcode also closes any other,
			// e.g. LockVertex ended by LockTexture.
			if( op1 == op2 )
				return true;

			//special logic for Lockable resources,
			if( (op1 == PixFileOpcode.LockVertex ||
				op1 == PixFileOpcode.LockIndex ||
				op1 == PixFileOpcode.LockTexture ||
				op1 == PixFileOpcode.LockSurface )
				
				&& ( op2 == PixFileOpcode.LockVertex ||
				op2 == PixFileOpcode.LockIndex ||
				op2 == PixFileOpcode.LockTexture || 
				op2 == PixFileOpcode.LockSurface ) )
				return true;
			return false;				
		}
		
		//=============================================
		//	ThreadsPanel._Timeline_MouseDown
		//=============================================	
		private void _Timeline_MouseDown( object sender,  System.Windows.Forms.MouseEventArgs e )
		{
			// Left click moves the cursor to the time under the pointer and focuses that timeline;
			// right click opens its context menu at the pointer.
			ThreadTimeline timeline = (ThreadTimeline)sender;
			if( e.Button == System.Windows.Forms.MouseButtons.Left )
			{
				timeline.MoveCursor( _Ruler.GetTime( e.X ), true );
				GiveMeFocus( timeline );
				timeline.RedrawTimelineCursor( null );
			}
			else if( e.Button == System.Windows.Forms.MouseButtons.Right )
				timeline.TimelineContext.Show( (System.Windows.Forms.Control)(sender), new System.Drawing.Point( e.X, e.Y ) );
		}

		//=============================================
		//	ThreadsPanel.ResetTimeline
		//-----------------------------------------------------------------------------
		// Reset the timeline to the full screen.
		//=============================================
		private void ResetTimeline( object sender, System.EventArgs e )
		{
			AdjustSize( TimelineAdjustSize.TimelineReset );
		}
		
		//=============================================
		//	ThreadsPanel.ZoomInTimeline
		//-----------------------------------------------------------------------------
		// Zoom in the timeline
		//=============================================
		private void ZoomInTimeline( object sender, System.EventArgs e )
		{
			AdjustSize( TimelineAdjustSize.TimelineIn2X );
		}
		
		//=============================================
		//	ThreadsPanel.ZoomOutTimeline
		//-----------------------------------------------------------------------------
		// Zoom out the timeline
		//=============================================
		private void ZoomOutTimeline( object sender, System.EventArgs e )
		{
			AdjustSize( TimelineAdjustSize.TimelineOut2X );
		}
		
		//=============================================
		//	ThreadsPanel.ProcessCmdKey
		//-----------------------------------------------------------------------------
		// If a timeline "loses" the focus becuase the user is zooming in or out
		// it will no longer receive key commands. By catching the arrow keys 
		// before they hit the controls, we create the illusion that the user is
		// still in the same control.
		//=============================================
		protected override bool ProcessCmdKey( ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData )	
		{
			// Arrow keys are taken here, before WinForms uses them for focus navigation, and
			// reported as handled; sender is null because ThreadTimeline_KeyDown does not read it.
			switch( keyData )
			{
			case System.Windows.Forms.Keys.Up:
			case System.Windows.Forms.Keys.Left:
			case System.Windows.Forms.Keys.Right:
			case System.Windows.Forms.Keys.Down:
				ThreadTimeline_KeyDown( null, new System.Windows.Forms.KeyEventArgs( keyData ) );
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		
		//=============================================
		//	ThreadsPanel.ThreadTimeline_KeyDown
		//-----------------------------------------------------------------------------
		// Callback for function keys for the ThreadTimelines (although they should
		// all go through this routine).
		//=============================================		
		private void ThreadTimeline_KeyDown(object sender, System.Windows.Forms.KeyEventArgs kea)
		{
			// All timelines share this handler; it acts on the focused timeline rather than on
			// sender.
			switch( kea.KeyCode )
			{
				case System.Windows.Forms.Keys.Escape:
				case System.Windows.Forms.Keys.Space:
					AdjustSize( TimelineAdjustSize.TimelineReset );
					break;
				case System.Windows.Forms.Keys.Add:
				case System.Windows.Forms.Keys.Oemplus:
					AdjustSize( TimelineAdjustSize.TimelineIn2X );
					break;
				case System.Windows.Forms.Keys.Subtract:
				case System.Windows.Forms.Keys.OemMinus:
					AdjustSize( TimelineAdjustSize.TimelineOut2X );
					break;
				// Cursor steps are in screen pixels, so each step covers less time the further the
				// view is zoomed in; Next and Prior are Page Down and Page Up.
				case System.Windows.Forms.Keys.Right:
					AdjustCursor( 5 );
					break;
				case System.Windows.Forms.Keys.Left:
					AdjustCursor( -5 );
					break;
				case System.Windows.Forms.Keys.Next:
					AdjustCursor( 50 );
					break;
				case System.Windows.Forms.Keys.Prior:
					AdjustCursor( -50 );
					break;
				case System.Windows.Forms.Keys.Home:
					SetCursor( 0 );
					break;
				// RightTime is in seconds and cursor times in nanoseconds.
				case System.Windows.Forms.Keys.End:
					SetCursor( _Ruler.RightTime * 1e9f );
					break;
				// Up and Down cycle through _Timelines with wrap-around: Up from Thread0 (index 0)
				// goes to the GPU timeline at index 6, and Down from GPU returns to Thread0. If
				// the focus is not found, k starts at the array length.
				case System.Windows.Forms.Keys.Up:
					{
						int k = 0;
						for( k=0; k<_Timelines.Length; ++k )
							if( FocusTimeline == _Timelines[k] )
								break;
						--k;
						if( k < 0 ) k = _Timelines.Length-1;
						if( k >= _Timelines.Length ) k = 0;
						GiveMeFocus( _Timelines[k] );
					}
					break;
				case System.Windows.Forms.Keys.Down:
					{
						int k = 0;
						for( k=0; k<_Timelines.Length; ++k )
							if( FocusTimeline == _Timelines[k] )
								break;
						++k;
						if( k < 0 ) k = _Timelines.Length-1;
						if( k >= _Timelines.Length ) k = 0;
						GiveMeFocus( _Timelines[k] );
					}
					break;
				case System.Windows.Forms.Keys.IMEConvert:
				case System.Windows.Forms.Keys.IMENonconvert:
				case System.Windows.Forms.Keys.IMEAccept:
				case System.Windows.Forms.Keys.IMEModeChange:
				case System.Windows.Forms.Keys.Separator:
				case System.Windows.Forms.Keys.Oemcomma:
					break;
			}
		}
		
		//=============================================
		//	ThreadsPanel.AdjustCursor
		//-----------------------------------------------------------------------------
		// Move the cursor the right number of pixels
		//=============================================
		private void AdjustCursor( int pixels )
		{
			if( FocusTimeline == null )
				return;
				
			
			// The cursor's screen x is shifted by pixels and mapped back to time, then clamped to
			// 0 through the capture end in nanoseconds.
			int pos = _Ruler.GetPos( FocusTimeline.TimelineCursor ) + pixels;
			FocusTimeline.MoveCursor( System.Math.Max( System.Math.Min( _Ruler.GetTime( (int)pos ), _Ruler.RightTime * 1e9f), 0.0f ), true );
			// Scrolls the view when the cursor has left it.
			MakeVisible();
			FocusTimeline.RedrawTimelineCursor( null );
		}
		
		//=============================================
		//	ThreadsPanel.SetCursor
		//-----------------------------------------------------------------------------
		// Move the cursor to the prescribed location
		//=============================================
		private void SetCursor( float time )
		{
			// A NaN time is ignored; any other time is clamped to the capture range.
			if( FocusTimeline == null || float.IsNaN( time ) )
				return;
			FocusTimeline.MoveCursor( System.Math.Max( System.Math.Min( time, _Ruler.RightTime * 1e9f), 0.0f ), true );
			MakeVisible();
			FocusTimeline.RedrawTimelineCursor( null );
		}
		
		//=============================================
		//	ThreadsPanel.MakeVisible
		//-----------------------------------------------------------------------------
		// Make sure the user knows what is going on
		//=============================================
		private void MakeVisible()
		{
			if( FocusTimeline == null )
				return;
		
			// halfWidth is the focused timeline's full client width; a cursor off the left lands
			// at a quarter of it, one off the right at three quarters. E.g. width 800 and pos -50
			// scroll by -250, putting the cursor at x 200.
			int pos = _Ruler.GetPos( FocusTimeline.TimelineCursor );
			int halfWidth = FocusTimeline.ClientRectangle.Width;
			
			if( pos < 0 )
			{
				// Both directions are clamped to the bar's range, so near either end the cursor
				// may land elsewhere than those fractions.
				_HBar.Value = System.Math.Max( _HBar.Minimum, _HBar.Value + pos - halfWidth/4 );
				_Ruler.SetScale( FocusTimeline.Width, -_HBar.Value );
				InvalidateTimelines();
			}
			else if( pos > Width )
			{
				_HBar.Value = System.Math.Min( _HBar.Maximum, _HBar.Value + pos - 3*halfWidth/4 );
				_Ruler.SetScale( FocusTimeline.Width, -_HBar.Value );
				InvalidateTimelines();
			}
		}
		
		//=============================================
		//	ThreadsPanel.SetDefaultRowValues
		//-----------------------------------------------------------------------------
		// Really special setting of containers
		//=============================================
		private void SetDefaultRowValues( TreeGridRow row )
		{
			// Every numeric column starts as NaN, meaning no value, so later float casts in
			// FindMaxTime, GetCPUStart and the selection handlers read a float instead of null.
			row.SetValue( 1, float.NaN );
			row.SetValue( 2, float.NaN );
			row.SetValue( 3, float.NaN );
			row.SetValue( 5, float.NaN );
			row.SetValue( 6, float.NaN );
			row.SetValue( 7, float.NaN );
			row.SetValue( 8, float.NaN );
			row.SetValue( 9, float.NaN );
			row.SetValue( 4, float.NaN );
		}		
		
		//=============================================
		//	ThreadsPanel.Grid_SelectionChanged
		//=============================================
		private void Grid_SelectionChanged( object sender,  System.EventArgs e )
		{
			// Guards against re-entry while this handler moves the cursor and focus.
			if( _InSelectionChanged )
				return;
			EventTreeGrid grid = (EventTreeGrid)sender;
			TreeGridRow       row  = grid.SelectedItem;

			// Only selections made in a focused grid move the cursor, so selections set from code
			// do not bounce back to the timelines.
			if( !grid.Focused )
				return;

			_InSelectionChanged = true;
			if( row != null )
			{
				// A NaN CPU begin marks a bracket copy; its cursor goes to the GPU begin in column
				// 5 on the GPU timeline.
				if( float.IsNaN( (float)row.GetValue( 1 ) ) )
				{
					ThreadTimeline gpuTimeline = _Timelines[6];
					gpuTimeline.MoveCursor( (float)(row.GetValue( 5 )), false );
					GiveMeFocus( gpuTimeline );
					gpuTimeline.RedrawTimelineCursor( null );
				}
				else
				{
					// Column 8 gives the hardware thread, which is also the timeline index.
					int i = (int) (float)row.GetValue( 8 );
					GiveMeFocus( _Timelines[i] );
					float CPUStart = GetCPUStart( row );
					SetCursor( CPUStart );
				} 
			}
			_InSelectionChanged = false;
		}
		
		//=============================================
		//	ThreadsPanel._HWGrid_SelectionChanged
		//=============================================
		private void _HWGrid_SelectionChanged( object sender,  System.EventArgs e )
		{
			ThreadTreeGrid grid = (ThreadTreeGrid)sender;

			if( !grid.Focused )
				return;

			TreeGridRow       row  = grid.SelectedItem;
			if( row != null )
			{
				// The grid's ThreadID indexes _Timelines, and the row's begin in column 1 is where
				// that OS thread took over the hardware thread.
				GiveMeFocus( _Timelines[grid.ThreadID] );
				float CPUStart = GetCPUStart( row );
				SetCursor( CPUStart );
			} 
		}
		
		//=============================================
		//	ThreadsPanel.GetCPUStart
		//=============================================
		public float GetCPUStart( Pix.TreeGridRow row )
		{
			// CPU begin from column 1; bracket copies fall back to the original row linked in
			// column 10; otherwise 0.
			object o;
			o = row.GetValue( 1 );
			if( o != null && float.IsNaN( (float) o ) == false )
				return (float)o;
			
			o = row.GetValue( 10 );
			if( o != null )
			{
				TreeGridRow newRow = (TreeGridRow)o;
				o = newRow.GetValue( 1 );
				if( o != null && float.IsNaN( (float) o ) == false )
					return (float)o;
			}
			return 0.0f;
		}
		#endregion
		
		#region Properties
		public System.Windows.Forms.HScrollBar HBar
		{
			get{ return _HBar; }
		}
		
		public System.Drawing.StringFormat TimeLineLabelFormat
		{
			get{ return _TimeLineLabelFormat; }
		}
		
		public System.Collections.ArrayList GridList
		{
			get{ return _GridList; }
		}
		
		public TreeGrid []HWGridList
		{
			get{ return _HWGridList; }
		}
		
		/// <summary>
		/// Logical width in pixels of the whole capture at the current zoom; wider than the panel
		/// means the horizontal bar is shown.
		/// </summary>
		public int TimelineWidth
		{
			get{ return _TimelineWidth; }
			set{ _TimelineWidth = value; }
		}
		
		/// <summary>
		/// Set by AdjustSize on each reset; nothing in this class clears it.
		/// </summary>
		public bool WasReset
		{
			get{ return _WasReset; }
			set{ _WasReset = value; }
		}
				
		public RulerPanel Ruler
		{
			get{ return _Ruler; }
		}
		
		public System.Collections.Hashtable Grids
		{
			get{ return _Grids; }
		}
		
		public System.Collections.Hashtable ThreadColors
		{
			get { return _ThreadColors; }
		}
		
		public System.Collections.Hashtable ThreadNames
		{
			get { return _ThreadNames; }
		}
		
		public ThreadTimeline FocusTimeline
		{
			get { return _FocusTimeline; }
		}
		
		/// <summary>
		/// Cursor of the focused timeline, in nanoseconds after _BeginTime.
		/// </summary>
		public float CursorTime
		{
			get { return _FocusTimeline.TimelineCursor; }
		}
		
		public System.Collections.ArrayList WritebackRecords
		{
			get { return _WritebackRecords; }
		}
		
		public ThreadTimeline []Timelines
		{
			get { return _Timelines; }
		}
		#endregion
		
		#region Private Members
		private RulerPanel                     _Ruler;
		private ThreadTimeline                 _GPU;
		private ThreadTimeline                 _Thread0;
		private ThreadTimeline                 _Thread1;
		private ThreadTimeline                 _Thread2;
		private ThreadTimeline                 _Thread3;
		private ThreadTimeline                 _Thread4;
		private ThreadTimeline                 _Thread5;
		/// <summary>
		/// Seven timelines: hardware threads 0 to 5 at indices 0 to 5 and the GPU at 6.
		/// </summary>
		private ThreadTimeline[]               _Timelines;
		private System.Windows.Forms.HScrollBar _HBar;
		private System.Windows.Forms.VScrollBar _VBar;
		private System.Drawing.StringFormat    _TimeLineLabelFormat;
		/// <summary>
		/// Widest label margin among the timelines, shared by all of them.
		/// </summary>
		private int                            _LeftMargin;
		private ThreadDoc                      _Document;
		private System.Collections.Hashtable   _Grids;
		private System.Collections.Hashtable   _ThreadColors;
		/// <summary>
		/// 64-bit CPU tick count at the end of the first Synchronize pair.
		/// </summary>
		private ulong                          _CPUSync;
		/// <summary>
		/// Unwrapped GPU tick of the last writeback, set in BuildGPU.
		/// </summary>
		private ulong                          _GPUSync;
		/// <summary>
		/// GPU tick that maps to _BeginTime; GetWritebackTime measures from it.
		/// </summary>
		private ulong                          _GPUBase;
		/// <summary>
		/// GPU payload words from FindGPUSync, boxed uint until BuildGPU replaces referenced
		/// entries with unwrapped ulong values.
		/// </summary>
		private System.Collections.ArrayList   _Writebacks;
		/// <summary>
		/// Next writeback index to hand out; restarted at 0 for each thread's pass.
		/// </summary>
		private int                            _WritebackIndex;
		/// <summary>
		/// GPU end of the previous event in nanoseconds, -1 before any.
		/// </summary>
		private double                         _PreviousEnd;
		/// <summary>
		/// Row the next Kickoff opcode attaches to, or null.
		/// </summary>
		private TreeGridRow                    _KickoffTarget;
		/// <summary>
		/// Event grid being filled by the current BuildTiming pass.
		/// </summary>
		private EventTreeGrid                  _TreeGrid;
		/// <summary>
		/// Next item number for column 4; restarted per thread in ProcessCapture.
		/// </summary>
		private int                            _RowCounter;
		/// <summary>
		/// Tick count of GPUBegin, the zero of every displayed time.
		/// </summary>
		private ulong                          _BeginTime;
		/// <summary>
		/// Latest end time of any row, in nanoseconds.
		/// </summary>
		private double                         _EndTime;
		/// <summary>
		/// Nanoseconds per CPU tick.
		/// </summary>
		private double                         _Period;
		private System.Collections.ArrayList   _GridList;
		private ThreadTreeGrid[]               _HWGridList;
		private uint[]                         _InitialThreads;
		/// <summary>
		/// OS thread running on the current page during BuildTiming; compared with the thread being
		/// built.
		/// </summary>
		private uint                           _CurrentThread;
		private uint                           _CurrentHWThread;
		private ThreadView                     _ParentView;
		private int                            _TimelineWidth;
		/// <summary>
		/// 64-bit tick time; the high half comes from ThreadPage opcodes, the low half from
		/// SetTime.
		/// </summary>
		private ulong                          _CurrentTime;
		private ThreadTimeline                 _FocusTimeline;
		private System.Drawing.Brush[]         _ThreadBrushes;
		private System.Collections.ArrayList   _WritebackRecords;
		private System.Windows.Forms.Label     _HelpLabel;
		private System.Collections.Hashtable   _ThreadNames;
		private System.Collections.ArrayList   _TilingBracketRows;
		private System.Collections.ArrayList   _ZPassBracketRows;
		private System.Collections.ArrayList   _BracketRows;

		private bool                 _HasGPUData = false;
		/// <summary>
		/// Starts false, which suppresses the extra-end prompt and the missing-end error unless set
		/// to true.
		/// </summary>
		private bool                 _ShowErrors = false;
		private bool                 _WasReset   = false;
		/// <summary>
		/// Lets the first event grid shown use its native width.
		/// </summary>
		private bool                 _HaveSetEventGridWidth = false;
		
		private bool                 _InTilingBracket = false;
		private bool                 _InZPassBracket  = false;
		/// <summary>
		/// Next negative placeholder id for bracket clones, decremented for each one.
		/// </summary>
		private int                  _RowID = -1;
		/// <summary>
		/// Number of tile copies made when a tiling bracket closes.
		/// </summary>
		private int                  _TileCount = 1;
		/// <summary>
		/// True after OnePassTileCount, so only the first tile keeps its ZPass copy.
		/// </summary>
		private bool                 _OnePass   = false;
		
		/// <summary>
		/// Re-entry guard for Grid_SelectionChanged.
		/// </summary>
		private bool                 _InSelectionChanged = false;
		#endregion
	}
	#endregion
}
