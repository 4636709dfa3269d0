/*
 * Builds a frame timing view from a capture's raw opcode stream: a tree grid of nested CPU events
 * with begin, end and duration columns, plus GPU columns derived from GPU timestamps, and a
 * timeline panel kept in step with the grid. The constructor first runs FindGPUSync to collect the
 * CPU sync value and the GPU timestamp list. It then runs BuildTiming, which walks the stream
 * recursively and reads that GPU state, so the order of the two calls matters. Grid selection and
 * timeline cursor changes both go through BroadcastEvent, which forwards each change to the other
 * panel.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Compression;
using System.Xml.XPath;

namespace Pix
{
	/// <summary>
	/// Summary description for FrameView.
	/// </summary>
	public class FrameView : View
	{
		/// <summary>
		/// Document whose raw data array holds the opcode stream parsed here.
		/// </summary>
		private PixDoc _ParentDoc;
		/// <summary>
		/// CPU timestamp from the first Synchronize end opcode, used with _GPUSync to line up the
		/// CPU and GPU clocks.
		/// </summary>
		private uint _CPUSync;
		/// <summary>
		/// Running 64-bit GPU timestamp; the upper half counts wraps of the 32-bit values stored in
		/// the stream.
		/// </summary>
		private ulong _GPUSync;
		/// <summary>
		/// GPU tick that maps to the frame's relative time zero, set when BuildTiming fixes
		/// beginTime.
		/// </summary>
		private ulong _GPUBase;
		/// <summary>
		/// Boxed ulong GPU timestamps in stream order, consumed one per GPU-bearing end opcode
		/// through _WritebackIndex.
		/// </summary>
		private ArrayList _Writebacks;
		private int _WritebackIndex;
		/// <summary>
		/// First row with GPU work since the last Kickoff opcode; a later Kickoff may push its GPU
		/// begin forward.
		/// </summary>
		private TreeGridRow _KickoffTarget;
		/// <summary>
		/// GPU end time of the previous GPU-bearing row, used as the next one's GPU begin; starts
		/// at -1.
		/// </summary>
		private double _PreviousEnd;
		/// <summary>
		/// Cleared when the user answers No to the extra-end-event prompt, which silences later
		/// error dialogs.
		/// </summary>
		private bool _ShowErrors;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null; 
		/// <summary>
		/// Guards BroadcastEvent against re-entry when a receiving panel raises its own change
		/// event.
		/// </summary>
		private bool _InBroadcastEvent = false;
		/// <summary>
		/// Latest CPU end time in nanoseconds across all rows; sets the timeline scale.
		/// </summary>
		private float _MaxTime = -1.0f;
		/// <summary>
		/// Sequential number written into the Item column of each row in build order.
		/// </summary>
		private int _RowCounter = 0;
		/// <summary>
		/// True only once FindGPUSync has read at least one Gpu opcode; without it GPU columns stay
		/// NaN or 0.
		/// </summary>
		private bool _HasGPUData = false;

		/// <summary>
		/// Column setup, GPU sync discovery, tree building and timeline setup must run in this
		/// order, because each step reads what the previous one produced.
		/// </summary>
		public FrameView(PixDoc doc, MainWindow parent) : base(doc, parent)
		{
			_ParentDoc = doc;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.ShowInTaskbar = false;

			TreeGridPanel.ParentDoc = doc;
			// Setup the TreeGridPanel
			_TreeGridPanel.AddColumn(0, Loc.Get("Event "  ), TreeGridColumnType.Tree, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
			_TreeGridPanel.AddColumn(1, Loc.Get("CPUBegin"), TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
			_TreeGridPanel.AddColumn(2, Loc.Get("CPUEnd"  ), TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
			_TreeGridPanel.AddColumn(3, Loc.Get("CPUDuration"), TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
			_TreeGridPanel.AddColumn(4, Loc.Get("Item"    ), TreeGridColumnType.Float0, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null);
			// GPU columns get calc types Min and Max, and column 7 takes the duration of columns 5
			// and 6, which CalculateColumn later applies.
			_TreeGridPanel.AddColumn(5, Loc.Get("GPUBegin"), TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Min     , (object)0, 0);
			_TreeGridPanel.AddColumn(6, Loc.Get("GPUEnd"  ), TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Max     , (object)0, 0);
			_TreeGridPanel.AddColumn(7, Loc.Get("GPUDuration"), TreeGridColumnType.Units, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleCenter, null, TreeGridCalcType.Duration, (object)5, 6);
			// Puts Item right after the event name while keeping the column indices unchanged.
			_TreeGridPanel.SetColumnOrder(new int[]{0,4,1,2,3,5,6,7});

			// Build the timing tree
			int first = 2;
			// Index 2 is where parsing starts; both the sync scan and the tree build begin there.
			int last = _ParentDoc.GetRawData().GetLength(0);
			FindGPUSync(first);
			_WritebackIndex = 0;
			_PreviousEnd = -1;
			_ShowErrors = true;
			BuildTiming(first, last, null, -1, -1, 0);

			// Run after the tree exists so the column calculations see every row.
			_TreeGridPanel.CalculateColumn(5);
			_TreeGridPanel.CalculateColumn(6);
			_TreeGridPanel.CalculateColumn(7);

			// Figure out the total frame length, set up the timebar
			_CPU0Panel.SetTimeScale(_MaxTime * 1e-9f);
			_CPU0Panel.CursorTime = 0.0f;

			// Labels the cursor with the name of the event under time zero, or blanks if none.
			TreeGridRow node = _CPU0Panel.GetCurrentNode(_CPU0Panel.CursorTime);
			if (node == null)
				_CPU0Panel.CursorLabel = "                ";
			else
				_CPU0Panel.CursorLabel = (String)node.GetValue(0);
			_CPU0Panel.TimeChanged += new TimelinePanel.TimeChangedHandler(_CPU0Panel_TimeChanged);

			// Set the view title
			ViewName = Loc.Get("FrameView");
			SetWindowText();
			IsAnchorView = true;

			_CPU0Panel.AdjustSize(TimelineAdjustSize.TimelineReset);

			_TreeGridPanel.SelectionChanged  += new TreeGrid.SelectionChangedHandler (_TreeGridPanel_SelectionChanged);
			_TreeGridPanel.HierarchyChanged += new TreeGrid.HierarchyChangedHandler(_TreeGridPanel_HierarchyChanged);
			_TreeGridPanel.ResizeAndRedraw();
		}

		private void _TreeGridPanel_SelectionChanged(object sender, EventArgs e)
		{
			TreeGridRow row = _TreeGridPanel.SelectedItem;
			
			if (row != null)
			{
				// Sends the midpoint of the row's CPU begin and end, e.g. begin 100 and end 300
				// send 200.
				BroadcastEvent(_TreeGridPanel, BCEvent.CursorChange, _TreeGridPanel.SelectedItem, (((float)row.GetValue(2) + (float)row.GetValue(1)) / 2));
			}
		}

		/// <summary>
		/// Makes two passes over the stream. The first stops at the first Synchronize end opcode
		/// and stores its first payload word as _CPUSync. The second collects every Gpu opcode's
		/// timestamps into _Writebacks. Reaching Last during the first pass returns with no GPU
		/// data.
		/// </summary>
		void FindGPUSync(int loc)
		{
			_Writebacks = new ArrayList();
			OpcodeInfo opinfo = new OpcodeInfo();
			while (true)
			{
				opinfo.GetOpcodeInfo(loc, _ParentDoc);
				if (opinfo.Opcode == PixFileOpcode.Last)
					return;
				loc += opinfo.NextOpcodeOffset;
				if (opinfo.Opcode == PixFileOpcode.Synchronize)
				{
					// Only the end form of Synchronize carries the CPU sync time.
					if (!opinfo.IsEndOpcode)
						continue;
					_CPUSync = opinfo[0];
					break;
				}
			}

			while (true)
			{
				opinfo.GetOpcodeInfo(loc, _ParentDoc);
				if (opinfo.Opcode == PixFileOpcode.Last)
					return;
				loc += opinfo.NextOpcodeOffset;
				if (opinfo.Opcode == PixFileOpcode.Gpu)
				{
					// The first payload word is a full base timestamp, and each following word is
					// the low 32 bits of a later timestamp.
					_GPUSync = _ParentDoc.GetRawData()[opinfo.ThisOpcodeOffset + opinfo.PayloadOffset];
					// Save the time, so we know how much time there was to write back the pixels from the GPU
					_Writebacks.Add(_GPUSync);

					// Iterate over all the register writes
					for (int i = opinfo.ThisOpcodeOffset + opinfo.PayloadOffset + 1;
						i < opinfo.ThisOpcodeOffset + opinfo.NextOpcodeOffset;
						i++)
					{
						uint addr = _ParentDoc.GetRawData()[i];
						// if addr til lower 32 bits of _GPUSync then roll over an extra bit ( bit 32 )
						if ((_GPUSync & 0xffffffff) > addr)
							_GPUSync = (_GPUSync & 0xffffffff00000000) + 0x100000000 + addr;
						else
							_GPUSync = (_GPUSync & 0xffffffff00000000) + addr;
						_Writebacks.Add(_GPUSync);
					}
					_HasGPUData = true;
					_KickoffTarget = null;
				}
			}
		}

		/// <summary>
		/// Converts a GPU timestamp to frame-relative nanoseconds at 2 ns per tick (500 MHz), e.g.
		/// 1,000 ticks past _GPUBase give 2,000 ns.
		/// </summary>
		double GetWritebackTime(int index)
		{
			if (!_HasGPUData)
				return 0;
			return ((ulong)_Writebacks[index] - _GPUBase) * 1e+9 / 500000000;
		}

		// Build the timing tree recursively
		int BuildTiming(int first, int last, TreeGridRow parentRow, double beginTime, double period, int level)
		{
			char[] nameArray = new char[1024];
			OpcodeInfo opinfoBegin = new OpcodeInfo();
			OpcodeInfo opinfoEnd = new OpcodeInfo();
			OpcodeInfo opinfoNext = new OpcodeInfo();
			TreeGridRow row;
			TreeGridRow userrow;

			while (first < last)
			{
				opinfoBegin.GetOpcodeInfo(first, _ParentDoc);
				switch (opinfoBegin.Opcode)
				{
					case PixFileOpcode.Frequency:
						// Period is nanoseconds per CPU tick, taken from the sum of the two
						// byte-swapped payload words; a sum of 1,000,000 gives 1,000 ns per tick.
						period = 1000000000.0 / (OpcodeInfo.EndianSwap(_ParentDoc.GetRawData()[first + opinfoBegin.PayloadOffset]) +
							OpcodeInfo.EndianSwap(_ParentDoc.GetRawData()[first + opinfoBegin.PayloadOffset + 1]));
						first += opinfoBegin.NextOpcodeOffset;
						break;
					case PixFileOpcode.Last:
						first = last;
						break;
					case PixFileOpcode.Kickoff:
						if (_HasGPUData)
						{
							if (_KickoffTarget != null)
							{
								// A Kickoff time later than the target's GPU begin means the GPU
								// could not have started earlier, so GPU begin moves forward and
								// the GPU duration is recomputed.
								float begin = (float)(OpcodeInfo.EndianSwap(_ParentDoc.GetRawData()[first + opinfoBegin.PayloadOffset]) * period - beginTime);
								if (begin > (float)_KickoffTarget.GetValue(5))
								{
									_KickoffTarget.SetValue(5, begin);
									_KickoffTarget.SetValue(7, (float)(((float)_KickoffTarget.GetValue(6)) - begin));
								}
							}
						}
						_KickoffTarget = null;
						first += opinfoBegin.NextOpcodeOffset;
						break;
					default:
						// At level 0 no begin is open, so the end is reported and skipped. Deeper
						// down it is returned for the caller to match against its begin opcode.
						if (opinfoBegin.IsEndOpcode)
						{
							if (level == 0 && _ShowErrors)
								if (PixMessageBox.YesNo(Loc.Get("ExtraEndEvent"), DialogResult.Yes) == DialogResult.No)
									_ShowErrors = false;
							if (level == 0)
							{
								first += opinfoBegin.NextOpcodeOffset;
								break;
							}
							return first;
						}

						// Opcodes that have no END are emitted as markers.
						if (!opinfoBegin.IsBeginOpcode)
						{
							if (opinfoBegin.Opcode == PixFileOpcode.UserMarker)
							{
								userrow = new TreeGridRow(-1, _TreeGridPanel);
								userrow.SetValue(4, (float)_RowCounter++);
								int index;
								opinfoNext.GetOpcodeInfo(first + opinfoBegin.NextOpcodeOffset, _ParentDoc);
								// Looks at up to six following opcodes for the UserString that
								// holds the marker's name, stopping early at Last.
								for (index = 0; index < 6; index++)
								{
									if (opinfoNext.Opcode == PixFileOpcode.UserString || opinfoNext.Opcode == PixFileOpcode.Last)
										break;
									opinfoNext.GetOpcodeInfo(opinfoNext.ThisOpcodeOffset + opinfoNext.NextOpcodeOffset, _ParentDoc);
								}
								int firstLoc = opinfoNext.ThisOpcodeOffset;
								int lastLoc = firstLoc + opinfoNext.NextOpcodeOffset;
								int len = 0;
								// Each 32-bit word packs four characters, low byte first, e.g.
								// 0x00636261 gives "abc" followed by the zero that ends the name.
								for (int i = firstLoc + 1; i < lastLoc; i++)
								{
									nameArray[len++] = (char)(_ParentDoc.GetRawData()[i] & 0xff);
									nameArray[len++] = (char)((_ParentDoc.GetRawData()[i] >> 8) & 0xff);
									nameArray[len++] = (char)((_ParentDoc.GetRawData()[i] >> 16) & 0xff);
									nameArray[len++] = (char)((_ParentDoc.GetRawData()[i] >> 24) & 0xff);
								}
								int nameLen;
								for (nameLen = 0; nameLen < 1024; nameLen++)
									if (nameArray[nameLen] == 0)
										break;
								if (nameLen == 0)
									userrow.SetValue(0, "");
								else
									userrow.SetValue(0, new String(nameArray, 0, nameLen));

								// Add the row to the display list
								if (parentRow == null)
									_TreeGridPanel.AddRow(userrow);
								else
									parentRow.AddChild(userrow);
								// The first timestamped opcode fixes time zero. _GPUBase is then
								// set to _GPUSync minus the CPU sync offset from time zero, halved
								// to convert nanoseconds to 500 MHz ticks.
								if (beginTime < 0)
								{
									beginTime = OpcodeInfo.EndianSwap(_ParentDoc.GetRawData()[first + opinfoBegin.PayloadOffset]) * period;
									if (_HasGPUData)
										_GPUBase = _GPUSync - (ulong)(((_CPUSync * period - beginTime) * 500000000 / 1000000000));
								}

								// A marker is a point in time: begin equals end, duration is 0,
								// and it has no GPU times.
								userrow.SetValue(1, (float)(OpcodeInfo.EndianSwap(_ParentDoc.GetRawData()[first + opinfoBegin.PayloadOffset]) * period - beginTime));
								userrow.SetValue(2, (float)userrow.GetValue(1));
								userrow.SetValue(3, 0.0f);
								userrow.SetValue(5, Single.NaN);
								userrow.SetValue(6, Single.NaN);
								userrow.SetValue(7, Single.NaN);
								first += opinfoBegin.NextOpcodeOffset;
							}
							else
							{
								first += opinfoBegin.NextOpcodeOffset;
							}
							break;
						}


						// Find the end event.
						int end = first + opinfoBegin.NextOpcodeOffset;
						// Stops at the next begin or end opcode; finding neither before last means
						// the event is never closed.
						for (; end < last; end += opinfoEnd.NextOpcodeOffset)
						{
							opinfoEnd.GetOpcodeInfo(end, _ParentDoc);
							if (opinfoEnd.IsBeginOpcode || opinfoEnd.IsEndOpcode)
								break;
						}
						if (end == last)
							return -1;

						row = new TreeGridRow(-1, _TreeGridPanel);
						row.SetValue(4, (float)_RowCounter++);

						// Get the name of the row
						if (opinfoBegin.Opcode == PixFileOpcode.UserEvent)
						{
							opinfoNext.GetOpcodeInfo(first + opinfoBegin.NextOpcodeOffset, _ParentDoc);
							int index;
							for (index = 0; index < 6; index++)
							{
								if (opinfoNext.Opcode == PixFileOpcode.UserString || opinfoNext.Opcode == PixFileOpcode.Last)
									break;
								opinfoNext.GetOpcodeInfo(opinfoNext.ThisOpcodeOffset + opinfoNext.NextOpcodeOffset, _ParentDoc);
							}
							int firstLoc = opinfoNext.ThisOpcodeOffset;
							int lastLoc = firstLoc + opinfoNext.NextOpcodeOffset;
							int len = 0;
							for (int i = firstLoc + 1; i < lastLoc; i++)
							{
								nameArray[len++] = (char)(_ParentDoc.GetRawData()[i] & 0xff);
								nameArray[len++] = (char)((_ParentDoc.GetRawData()[i] >> 8) & 0xff);
								nameArray[len++] = (char)((_ParentDoc.GetRawData()[i] >> 16) & 0xff);
								nameArray[len++] = (char)((_ParentDoc.GetRawData()[i] >> 24) & 0xff);
							}
							int nameLen;
							for (nameLen = 0; nameLen < 1024; nameLen++)
								if (nameArray[nameLen] == 0)
									break;
							if (nameLen == 0)
								row.SetValue(0, "");
							else
								row.SetValue(0, new String(nameArray, 0, nameLen));
						}
						else
							row.SetValue(0, opinfoBegin.Opcode.ToString());

						// Add the row to the display list
						if (parentRow == null)
							_TreeGridPanel.AddRow(row);
						else
							parentRow.AddChild(row);
						if (beginTime < 0)
						{
							beginTime = OpcodeInfo.EndianSwap(_ParentDoc.GetRawData()[first + opinfoBegin.PayloadOffset]) * period;
							if (_HasGPUData)
								_GPUBase = _GPUSync - (ulong)(((_CPUSync * period - beginTime) * 500000000 / 1000000000));
						}
						row.SetValue(1, (float)(OpcodeInfo.EndianSwap(_ParentDoc.GetRawData()[first + opinfoBegin.PayloadOffset]) * period - beginTime));

						// An immediately following end of the same opcode means the event has no
						// children and needs no recursion.
						if (!opinfoEnd.IsBeginOpcode && opinfoBegin.Opcode == opinfoEnd.Opcode)
						{
							// No children opcodes -- child opcode length is 0
						}
						else
						{
							// Recurse and build the child opcodes
							int firstChild = first + opinfoBegin.NextOpcodeOffset;
							// The child level returns the offset of the end opcode that closed it,
							// which is then checked against this begin.
							end = BuildTiming(firstChild, last, row, beginTime, period, level + 1);
							if (end < 0)
							{
								row.SetValue(2, row.GetValue(1));
								row.SetValue(3, 0.0f);
								return -1;
							}
							// Get the ending opcode and make sure it all matches up.
							opinfoEnd.GetOpcodeInfo(end, _ParentDoc);
							// Lock begin and end opcodes pair across the four lock kinds; any
							// other mismatch gives zero duration and NaN GPU times, and fails the
							// whole build.
							if (!MatchOpcodes(opinfoBegin.Opcode, opinfoEnd.Opcode))
							{
								if (_ShowErrors)
									PixMessageBox.Error(Loc.Get("NoEndEvent") + row.GetValue(0), "");
								row.SetValue(2, row.GetValue(1));
								row.SetValue(3, 0.0f);
								row.SetValue(5, Single.NaN);
								row.SetValue(6, Single.NaN);
								row.SetValue(7, Single.NaN);
								return -1;
							}
						}
						row.SetValue(2, (float)(OpcodeInfo.EndianSwap(_ParentDoc.GetRawData()[end + opinfoEnd.PayloadOffset]) * period - beginTime));
						_MaxTime = Math.Max(_MaxTime, (float)row.GetValue(2));
						row.SetValue(3, ((float)row.GetValue(2) - (float)row.GetValue(1)));

						// GPU times assume each GPU-bearing end consumes the next _Writebacks
						// entry in order, starting where the previous one ended.
						if (opinfoEnd.HasGPU)
						{
							if (_KickoffTarget == null)
								_KickoffTarget = row;
							row.SetValue(5, (float)_PreviousEnd);
							double writebackTime = GetWritebackTime(_WritebackIndex++);
							row.SetValue(6, (float)writebackTime);
							row.SetValue(7, (float)(writebackTime - ((float)row.GetValue(5))));
							_PreviousEnd = writebackTime;
						}
						else
						{
							row.SetValue(5, Single.NaN);
							row.SetValue(6, Single.NaN);
							row.SetValue(7, Single.NaN);
						}

						// Delete any Synchronize and GPUBegin rows.
						string opname = (String)row.GetValue(0);
						// These rows are built so that nesting and timing stay consistent, then
						// removed from the display.
						if (opname == "Synchronize" || opname == "GPUBegin")
							_TreeGridPanel.DeleteRow(row);

						// Continue after the end opcode so the children already handled are not
						// parsed again.
						first = end + opinfoEnd.NextOpcodeOffset;
						break;
				}
			}

			return 0;
		}


		
		/// <summary>
		/// True for identical opcodes, and also when both are among the four lock opcodes, which
		/// may close one another.
		/// </summary>
		bool MatchOpcodes(PixFileOpcode op1, PixFileOpcode op2)
		{
			if (op1 == op2)
				return true;
			switch(op1)
			{
				case PixFileOpcode.LockVertex:
				case PixFileOpcode.LockIndex:
				case PixFileOpcode.LockTexture:
				case PixFileOpcode.LockSurface:
					break;
				default:
					return false;
			}
			switch(op2)
			{
				case PixFileOpcode.LockVertex:
				case PixFileOpcode.LockIndex:
				case PixFileOpcode.LockTexture:
				case PixFileOpcode.LockSurface:
					break;
				default:
					return false;
			}

			return true;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Sends the event to every panel except the sender; the flag makes a nested broadcast from
		/// a receiving panel return at once.
		/// </summary>
		public void BroadcastEvent(object obj, BCEvent thisEvent, TreeGridRow row, float value)
		{
			if (_InBroadcastEvent)
				return;
			_InBroadcastEvent = true;
			if (obj != _CPU0Panel)
				_CPU0Panel.ReceiveEvent(thisEvent, row, value);
			if (obj != _TreeGridPanel)
				_TreeGridPanel.ReceiveEvent(thisEvent, row, value);
			_InBroadcastEvent = false;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._Splitter1 = new System.Windows.Forms.Splitter();
			this._Splitter2 = new System.Windows.Forms.Splitter();
			this._Tabs = new System.Windows.Forms.TabControl();
			this._TabPage2 = new System.Windows.Forms.TabPage();
			this._TabPage1 = new System.Windows.Forms.TabPage();
			this._TreeGridPanel = new Pix.FrameTreeGrid();
			this._CPU0Panel = new Pix.TimelinePanel(this._TreeGridPanel, 1, 3, new string[] {
																								"CPU 0",
																								"GPU"}, 5, 7);
			this._Tabs.SuspendLayout();
			this.SuspendLayout();
			// 
			// _Splitter1
			// 
			this._Splitter1.BackColor = System.Drawing.SystemColors.Control;
			this._Splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._Splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this._Splitter1.Location = new System.Drawing.Point(819, 5);
			this._Splitter1.Name = "_Splitter1";
			this._Splitter1.Size = new System.Drawing.Size(6, 763);
			this._Splitter1.TabIndex = 0;
			this._Splitter1.TabStop = false;
			// 
			// _Splitter2
			// 
			this._Splitter2.BackColor = System.Drawing.SystemColors.Control;
			this._Splitter2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._Splitter2.Dock = System.Windows.Forms.DockStyle.Top;
			this._Splitter2.Location = new System.Drawing.Point(0, 0);
			this._Splitter2.Name = "_Splitter2";
			this._Splitter2.Size = new System.Drawing.Size(1024, 6);
			this._Splitter2.TabIndex = 2;
			this._Splitter2.TabStop = false;
			// 
			// _Tabs
			// 
			this._Tabs.Controls.Add(this._TabPage2);
			this._Tabs.Controls.Add(this._TabPage1);
			this._Tabs.Dock = System.Windows.Forms.DockStyle.Right;
			this._Tabs.Location = new System.Drawing.Point(824, 5);
			this._Tabs.Name = "_Tabs";
			this._Tabs.SelectedIndex = 0;
			this._Tabs.Width = MainWindow.ClientRectangle.Width / 2;
			this._Tabs.TabIndex = 1;
			// 
			// _TabPage2
			// 
			this._TabPage2.Location = new System.Drawing.Point(4, 22);
			this._TabPage2.Name = "_TabPage2";
			this._TabPage2.Size = new System.Drawing.Size(192, 737);
			this._TabPage2.TabIndex = 0;
			this._TabPage2.Text = Loc.Get("XDKInfo");
			this._TabPage2.Visible = false;
			// 
			// _TabPage1
			// 
			this._TabPage1.Location = new System.Drawing.Point(4, 22);
			this._TabPage1.Name = "_TabPage1";
			this._TabPage1.Size = new System.Drawing.Size(192, 737);
			this._TabPage1.TabIndex = 0;
			this._TabPage1.Text = Loc.Get("StackTraces");
			this._TabPage1.Visible = false;
			// 
			// _TreeGridPanel
			// 
			this._TreeGridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._TreeGridPanel.Location = new System.Drawing.Point(0, 0);
			this._TreeGridPanel.Name = "_TreeGridPanel";
			this._TreeGridPanel.TabIndex = 2;
			// 
			// _CPU0Panel
			// 
			this._CPU0Panel.BackColor = System.Drawing.SystemColors.Window;
			this._CPU0Panel.Dock = System.Windows.Forms.DockStyle.Top;
			this._CPU0Panel.Location = new System.Drawing.Point(0, 0);
			// 
			// FrameView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(1024, 768);
			this.Controls.Add(this._TreeGridPanel);
			this.Controls.Add(this._Splitter2);
			this.Controls.Add(this._CPU0Panel);
			this.Name = "FrameView";
			this._Tabs.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Misc Properties and Methods
		public FrameTreeGrid TreeGridPanel
		{
			get{return _TreeGridPanel;}
			set{_TreeGridPanel = value;}
		}
		
		/// <summary>
		/// Any out-of-range number selects the last row.
		/// </summary>
		public override void GotoEvent(int eventNumber)
		{
			if (eventNumber < 0 || eventNumber >= (int)_TreeGridPanel.RowCount)
				eventNumber = _TreeGridPanel.RowCount - 1;
			_TreeGridPanel.SelectedItem = _TreeGridPanel.GetRow(eventNumber);
		}
		#endregion

		private void _TreeGridPanel_HierarchyChanged(object sender, EventArgs e)
		{
			TreeGridRow row = _TreeGridPanel.SelectedItem;
			if (row != null)
			{
				// Same midpoint value as a selection change, so the timeline stays on the selected
				// row after the tree expands or collapses.
				BroadcastEvent(_TreeGridPanel, BCEvent.HierarchyChange, _TreeGridPanel.SelectedItem, (((float)row.GetValue(2) + (float)row.GetValue(1)) / 2));
			}
		}

		void _CPU0Panel_TimeChanged(object sender, EventArgs e)
		{
			// The timeline sends its own cursor time and row, and BroadcastEvent skips sending it
			// back to the timeline.
			BroadcastEvent(sender, BCEvent.CursorChange, _CPU0Panel.Row, _CPU0Panel.CursorTime);
		}

		#region Controls
		private System.Windows.Forms.Splitter _Splitter1;
		private System.Windows.Forms.Splitter _Splitter2;
		private System.Windows.Forms.TabControl _Tabs;
		private Pix.TimelinePanel _CPU0Panel;
		private Pix.FrameTreeGrid _TreeGridPanel;
		private System.Windows.Forms.TabPage _TabPage1;
		private System.Windows.Forms.TabPage _TabPage2;
		#endregion

		/// <summary>
		/// Redraws the grid once the window is shown, when its real size is known.
		/// </summary>
		public void AfterShow()
		{
			_TreeGridPanel.ResizeAndRedraw();
		}
	}
}
