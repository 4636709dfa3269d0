/*
 * Monitors performance counters through the parent window's XDKConnection and graphs them. An
 * active document polls once a second on a timer thread, stores one averaged sample per selected
 * counter in a 100-slot ring and draws that ring as a scrolling line graph above a grid of
 * minimum, maximum, average and current values. Pausing sends a command over the connection, saves
 * the last capture block into the SysMonDoc and switches to a frame-indexed view that can be
 * zoomed, scrolled and probed with a cursor; an inactive document opens straight into that view,
 * configured from an opcode block. Counter choice, graph range and colours are loaded from and
 * saved to a registry key. The timer thread and the UI thread share _CurrentCounters, the grid and
 * the offscreen bitmap, guarded by a synchronized list, locks, a Monitor on _Graph and the _InTick
 * flag.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Pix
{
	/// <summary>
	/// Derives from View; the constructor passes the document and parent window to the base and
	/// marks the view as an anchor view.
	/// </summary>
	public class SysMonView : View
	{
		#region unused locals
			public Counter[] Counters;
		#endregion
		#region Private Members
			CmdTreeGrid _Counters;
			Panel _TextBoxPanel;
			Panel _LowerPanel;
			Splitter _Splitter1;
			Panel _UpperPanel;
			Panel _Scale;
			Panel _GraphPad;
			NoBackGroundPanel _Graph;
			ContextMenu _SysMonContext;
			ContextMenu _PausedContext;
			MenuItem _MenuItemAdd;
			MenuItem _MenuItemProperties;
			MenuItem _MenuItemAdd2;
			MenuItem _MenuItemProperties2;
			MenuItem _MenuItemBar;
			MenuItem _MenuItemReset;
			MenuItem _MenuItemZoomIn;
			MenuItem _MenuItemZoomOut;
			MenuItem _MenuItemCSV;
			/// <summary>
			/// Selected counters in display order. The constructor replaces it with a synchronized
			/// wrapper. Grid row Event numbers index into it, so every add or remove must be
			/// followed by UpdateCounterList.
			/// </summary>
			ArrayList _CurrentCounters;
			/// <summary>
			/// Index (0-99) of the ring slot the next live sample is written to; the newest sample
			/// is at _NextDataSlot-1, wrapping to 99.
			/// </summary>
			int _NextDataSlot;
			Random _RandomNumber;
			System.Threading.Timer _Timer;
			Image _OffscreenImage;
			float _GraphMax;
			float _GraphMin;
			/// <summary>
			/// Always _GraphMax - _GraphMin as set by UpdateScale, which keeps it at least 0.001 so
			/// divisions by it stay finite.
			/// </summary>
			float _GraphScale;
			Color _GraphBackColor;
			Color _GraphGridColor;
			bool _GraphGridEnable;
			Brush _GraphBackBrush;
			Pen _GraphGridPen;
			CmdButton _PauseButton;
			Label _CursorText;
			MainMenu mainMenu1;
			MenuItem menuItem9;
			MenuItem menuItem10;
			MenuItem menuItem11;
			MenuItem menuItem12;
			MenuItem menuItem13;
			MenuItem menuItem14;
			MenuItem menuItem15;
			MenuItem menuItem16;
			/// <summary>
			/// Scaled extremes seen during the last graph draw; Single.MaxValue/MinValue means
			/// nothing was seen, which AdjustGraphScale detects as min &gt; max.
			/// </summary>
			float _DataMin;
			float _DataMax;
			/// <summary>
			/// True for the duration of TickUpdate; TimerTick skips overlapping callbacks on it,
			/// and PauseDevkit and ResumeDevkit wait for it to clear.
			/// </summary>
			bool _InTick;

			RegistryKey _SysMonKey;
			SysMonDoc _SysMonDoc;
			MainWindow _ParentWindow;
			/// <summary>
			/// Asks the next tick to send the start command; set after fetch failures or when no
			/// counter returned data, and cleared only when StartCounters succeeds.
			/// </summary>
			bool _StartCounters;
			/// <summary>
			/// Asks the next tick to resend the enable command for every selected counter.
			/// </summary>
			bool _CountersDirty;
			/// <summary>
			/// Makes the next paint rebuild the offscreen bitmap before it is shown.
			/// </summary>
			bool _NeedsUpdateGraph;
			int _NextUserCounterID;
			bool _IsPaused;
			bool _PixieActive;
			HScrollBar _HBar;
			/// <summary>
			/// Maps a user-defined counter label to its ID boxed as a uint, so lookups cast through
			/// uint back to int.
			/// </summary>
			Hashtable _UserCounterHash;
			/// <summary>
			/// Frame under the red cursor in the paused view; the mouse handler clamps it to 0
			/// through the document's frame count minus one.
			/// </summary>
			int _CursorFrame;
			/// <summary>
			/// Per ring slot, the value ParseCaptureBlock returned for that sample; -1 marks a slot
			/// never filled, which the first paused redraw skips.
			/// </summary>
			int[] _FrameCount;
			Counter[] _CounterEntries;
			/// <summary>
			/// Top y pixel of each scale label, filled by _Scale_Paint and reused by both graph
			/// drawers for horizontal grid lines.
			/// </summary>
			ArrayList _LabelPositions;
			/// <summary>
			/// Running frame-rate totals taken from the Frames per Second row on each live tick and
			/// shown by the Cumulative Frames per Second row; ApplyCounters resets them when that
			/// counter is newly added.
			/// </summary>
			double _CumulativeSum;
			float _CumulativeMax;
			float _CumulativeMin=Single.MaxValue;
			/// <summary>
			/// Makes the next paused draw choose _FramesPerPixel, put the cursor on the last frame
			/// and set up the scroll bar.
			/// </summary>
			bool _FirstPauseRedraw;
			/// <summary>
			/// Makes the next paused draw ask the document to rebuild its summary for the current
			/// counters.
			/// </summary>
			bool _NeedsGraphSummaryUpdate;

			/// <summary>
			/// Compared with CounterEntry.ID to pick out counters needing special handling; samples
			/// of the frame-rate counter are inverted (1/x, or count/value) wherever they are
			/// shown, graphed or exported.
			/// </summary>
			private const int FramesPerSecondID = 131073;
			private const int Thread0IdleID = 65545;
			private const int CumulativeFramesPerSecondID = 131090;
		#endregion
		// for report averaging
		private int _CumulativeCount = 0;
		/// <summary>
		/// Horizontal zoom of the paused view: above 1, several frames are averaged into one pixel
		/// column; below 1, one frame spans several pixels. The zoom keys keep it roughly between
		/// 0.004 and 250 by halving or doubling.
		/// </summary>
		private float _FramesPerPixel = 1;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Builds the catalogue of selectable counters: source, number, category, display name,
		/// scale, .NET numeric format string, and a trailing flag that only the Cumulative Frames
		/// per Second entry sets. The same source and number appear under several categories, so ID
		/// lookups stop at the first match. User-defined counters are appended later by
		/// SetUserCounterID and GetUserCounterID.
		/// </summary>
		private void InitCounterEntries()
		{
			_CounterEntries = new Counter[]
			{
				new Counter(Counter.Sct.XBDM,  32, "All",				"Title Free Pages",             1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  32, "Common",			"Title Free Pages",             1.0f, "n0", false),
				new Counter(Counter.Sct.D3D,    7, "Common",			"%Frame GPU Idle",              1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,   9, "Common",			"%Thread0 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  10, "Common",			"%Thread1 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  15, "Common",			"%Thread2 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  16, "Common",			"%Thread3 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  17, "Common",			"%Thread4 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  18, "Common",			"%Thread5 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,    1, "Common",			"Frames per Second",            1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,    3, "Common",			"%Frame D3D Blocked",           1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,   11, "Common",			"System Bandwidth (GB/s)",      1.0f, "n3", false),

				new Counter(Counter.Sct.XBDM,  32, "Title Memory",		"Title Free Pages",             1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  33, "Title Memory",		"Title Reserved VM Bytes",      1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  34, "Title Memory",		"Title Physical Pages",         1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  35, "Title Memory",		"Title Pool Pages",             1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  36, "Title Memory",		"Title Stack Pages",            1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  37, "Title Memory",		"Title Image Pages",            1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  38, "Title Memory",		"Title Heap Pages",             1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  39, "Title Memory",		"Title Virtual Pages",          1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  40, "Title Memory",		"Title Page Table Pages",       1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  41, "Title Memory",		"Title File Cache Pages",       1.0f, "n0", false),

				new Counter(Counter.Sct.XBDM,  42, "System Memory",		"System Free Pages",            1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  43, "System Memory",		"System Reserved VM Bytes",     1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  44, "System Memory",		"System Physical Pages",        1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  45, "System Memory",		"System Pool Pages",            1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  46, "System Memory",		"System Stack Pages",           1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  47, "System Memory",		"System Image Pages",           1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  48, "System Memory",		"System Heap Pages",            1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  49, "System Memory",		"System Virtual Pages",         1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  50, "System Memory",		"System Page Table Pages",      1.0f, "n0", false),
				new Counter(Counter.Sct.XBDM,  51, "System Memory",		"System File Cache Pages",      1.0f, "n0", false),

				new Counter(Counter.Sct.XBDM,   9, "CPU",				"%Thread0 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  10, "CPU",				"%Thread1 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  15, "CPU",				"%Thread2 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  16, "CPU",				"%Thread3 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  17, "CPU",				"%Thread4 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  18, "CPU",				"%Thread5 Idle",                1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  13, "CPU",				"%Thread0 ISR",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  14, "CPU",				"%Thread1 ISR",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  23, "CPU",				"%Thread2 ISR",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  24, "CPU",				"%Thread3 ISR",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  25, "CPU",				"%Thread4 ISR",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  26, "CPU",				"%Thread5 ISR",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  11, "CPU",				"%Thread0 DPC",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  12, "CPU",				"%Thread1 DPC",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  19, "CPU",				"%Thread2 DPC",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  20, "CPU",				"%Thread3 DPC",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  21, "CPU",				"%Thread4 DPC",                 1.0f, "f2", false),
				new Counter(Counter.Sct.XBDM,  22, "CPU",				"%Thread5 DPC",                 1.0f, "f2", false),

				new Counter(Counter.Sct.D3D,    0, "D3D",				"Frame Time (ms)",              1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,    1, "D3D",				"Frames per Second",            1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,    2, "D3D",				"Frame Count",                  1.0f, "n0", false),
				new Counter(Counter.Sct.D3D,    3, "D3D",				"%Frame D3D Blocked",           1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,    4, "D3D",				"%Frame D3D Throttled",         1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,    5, "D3D",				"%Frame D3D Not Blocked",       1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,    7, "D3D",				"%Frame GPU Idle",              1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,    8, "D3D",				"%Primitives Culled",           1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,    9, "D3D",				"%Primitives Clipped",          1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,   10, "D3D",				"%Primitives Fully Visible",    1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,   11, "D3D",				"System Bandwidth (GB/s)",      1.0f, "n3", false),
				new Counter(Counter.Sct.D3D,   12, "D3D",				"Indices Bandwidth (GB/s)",     1.0f, "n3", false),
				new Counter(Counter.Sct.D3D,   13, "D3D",				"Texture Bandwidth (GB/s)",     1.0f, "n3", false),
				new Counter(Counter.Sct.D3D,   14, "D3D",				"Vertex Bandwidth (GB/s)",      1.0f, "n3", false),
				new Counter(Counter.Sct.D3D,   15, "D3D",				"Resolve Bandwidth (GB/s)",     1.0f, "n3", false),
                new Counter(Counter.Sct.D3D,   16, "D3D",               "Mem-Export Bandwidth (GB/s)",  1.0f, "n3", false),
				new Counter(Counter.Sct.D3D,   18, "D3D",				"Cumulative Frames per Second", 1.0f, "f2", true),

				new Counter(Counter.Sct.D3D,    6, "XAM",				"%GPU in XAM",                  1.0f, "f2", false),
				new Counter(Counter.Sct.D3D,   17, "XAM",               "XAM Command Buffer Size",      1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,    0, "XAM",				"XAM Always Running Apps Pages", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,    2, "XAM",				"XLivebase App Pages",          1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,    3, "XAM",				"UVBase App Pages",             1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,    4, "XAM",				"XGI App Pages",                1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,    5, "XAM",				"XMP App Pages",                1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,    6, "XAM",				"XAM App Pages",                1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,    7, "XAM",				"XAM Title Heap Pages",         1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,    8, "XAM",				"XAM Permanent Heap Pages",     1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,    9, "XAM",				"XAM UI Heap Pages",            1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   10, "XAM",				"XAM UI Runtime Heap Pages",    1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   11, "XAM",				"XAM XMP Heap Pages",           1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   12, "XAM",				"XAM Title Heap Max Pages",     1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   13, "XAM",				"XAM Permanent Heap Max Pages", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   14, "XAM",				"XAM UI Heap Max Pages",        1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   15, "XAM",				"XAM UI Runtime Heap Max Pages", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   16, "XAM",				"XAM XMP Heap Max Pages",       1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   17, "XAM",				"XAM Title Heap Alloc Count",   1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   18, "XAM",				"XAM Permanent Heap Alloc Count", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   19, "XAM",				"XAM UI Heap Alloc Count",      1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   20, "XAM",				"XAM UI Runtime Heap Alloc Count", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   21, "XAM",				"XAM XMP Heap Alloc Count",     1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   22, "XAM",				"XAM Title Heap Max Alloc Count", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   23, "XAM",				"XAM Permanent Heap Max Alloc Count", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   24, "XAM",				"XAM UI Heap Max Alloc Count",  1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   25, "XAM",				"XAM UI Runtime Heap Max Alloc Count", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAM,   26, "XAM",				"XAM XMP Heap Max Alloc Count", 1.0f, "n0", false),

				new Counter(Counter.Sct.XAUD,   0, "XAudio",			"Active XAudio Voices (total)", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAUD,   1, "XAudio",			"Active Submix Voices",         1.0f, "n0", false),
				new Counter(Counter.Sct.XAUD,   2, "XAudio",			"Active Source Voices (total)", 1.0f, "n0", false),
				new Counter(Counter.Sct.XAUD,   3, "XAudio",			"Active XMA Source Voices",     1.0f, "n0", false),
				new Counter(Counter.Sct.XAUD,   4, "XAudio",			"XMA Samples Available",        0.01f, "n0", false),
				new Counter(Counter.Sct.XAUD,   5, "XAudio",			"XMA Samples Used",             0.01f, "n0", false),
				new Counter(Counter.Sct.XAUD,   6, "XAudio",			"Active PCM Source Voices",     1.0f, "n0", false),
			};
		}

		#region Public Members
			/// <summary>
			/// Read-only accessors for other classes; CurrentCounters hands out the same
			/// synchronized list that the timer thread writes samples into.
			/// </summary>
			public float GraphMin
			{
				get { return _GraphMin; }
			}
			public float GraphMax
			{
				get { return _GraphMax; }
			}
			public Color GraphBackColor
			{
				get { return _GraphBackColor; }
			}
			public Color GraphGridColor
			{
				get { return _GraphGridColor; }
			}
			public bool GraphGridEnable
			{
				get { return _GraphGridEnable; }
			}
			public ArrayList CurrentCounters
			{
				get { return _CurrentCounters; }
			}
			public bool IsPaused
			{
				get { return _IsPaused; }
			}
			public Counter[] CounterEntries
			{
				get { return _CounterEntries; }
			}
			public MainWindow ParentWindow
			{
				get { return _ParentWindow; }
			}
		#endregion
		#region Public Funcitons
			/// <summary>
			/// Builds only the controls; the document, parent window, timer, catalogue and counter
			/// list stay unset.
			/// </summary>
			public SysMonView()
			{
				InitializeComponent();
			}
			/// <summary>
			/// Connects and sends "pixcmd b". Failure to connect or any reply other than the exact
			/// OK text throws.
			/// </summary>
			private bool StartCounters()
			{
				if(!_ParentWindow.XDKConnection.Connect())
				{
					throw(new Exception());
				}

				string Response;

				// Because _StartCounters is cleared only after this check passes, a rejected reply
				// leaves it true and TickUpdate tries again on the next tick.
				_ParentWindow.XDKConnection.SendGenericTextCommand("pixcmd b",out Response);
				if(Response!="200- OK")
					throw(new Exception());
				_StartCounters=false;

				return true;
			}
			/// <summary>
			/// Sends "pixcmd e" under the same rules as StartCounters; SysMonView_Closed calls it
			/// and ignores any exception.
			/// </summary>
			private bool StopCounters()
			{
				if(!_ParentWindow.XDKConnection.Connect())
				{
					throw(new Exception());
				}

				string Response;

				_ParentWindow.XDKConnection.SendGenericTextCommand("pixcmd e",out Response);
				if(Response!="200- OK")
					throw(new Exception());

				return true;
			}
			
			/// <summary>
			/// Runs on a thread-pool thread every 1000 ms, the first time after 500 ms.
			/// System.Threading.Timer can start a callback while the previous one is still running,
			/// so _InTick drops overlapping ticks. Paused, Pixie-active or disposed views skip the
			/// tick entirely.
			/// </summary>
			public void TimerTick(Object state)
			{
				if(_InTick || _IsPaused || _PixieActive || this.IsDisposed)
					return;

				TickUpdate();
			}

			/// <summary>
			/// One polling cycle. It sends the start and enable commands when flagged, fetches a
			/// capture block into the ring, then refreshes the statistics and the live bitmap and
			/// requests a repaint.
			/// </summary>
			private void TickUpdate()
			{
				try
				{
					// Cleared in finally, so PauseDevkit and ResumeDevkit, which wait on it, are
					// released even when a step throws.
					_InTick=true;

					//If we are connected to a Pixie, disable pause functionality
					if(_ParentWindow.Pixie.IsConnected)
					{
						// Polling is skipped for the whole tick, not only the Pause button.
						_PauseButton.Enabled=false;
						return;
					}
					_PauseButton.Enabled=true;

					// The start and enable commands must reach the connection before
					// GetNextDataSlot asks for a capture block; each helper throws on a bad reply,
					// which ends the tick.
					if(_StartCounters)
						StartCounters();
					if(_CountersDirty)
						EnableCounters();
					GetNextDataSlot();

					// Checked again after the fetch; when paused, the statistics and the live
					// graph are left untouched.
					if(_IsPaused)
						return;

					UpdateStats();
					UpdateGraph();

					_Graph.Invalidate();
				}
				catch(Exception)
				{
					// Any failure ends the tick quietly; the flags the failing step left set
					// (_StartCounters, _CountersDirty) make the next tick retry.
					return;
				}
				finally
				{
					_InTick=false;
				}
			}

			/// <summary>
			/// Reinterprets the 32 bits of data as an IEEE single. Bytes are laid out low byte
			/// first, which is the order BitConverter reads on a little-endian host, so 0x3F800000
			/// becomes 1.0f. Used for scales and graph limits stored as raw bits in the init block.
			/// </summary>
			[CLSCompliant(false)]
			public float FloatFromUint(uint data)
			{
				byte[] bits=new byte[4];

				bits[3]=(byte)((data>>24) & 0xFF);
				bits[2]=(byte)((data>>16) & 0xFF);
				bits[1]=(byte)((data>>8) & 0xFF);
				bits[0]=(byte)((data>>0) & 0xFF);

				return BitConverter.ToSingle(bits,0);
			}

			/// <summary>
			/// Links the view to its document and parent, builds the catalogue and controls, then
			/// branches on SysMonDoc.IsActive. An active document loads settings from the registry,
			/// starts unpaused and creates the polling timer. Otherwise the view starts paused and
			/// is configured from initBlock, a uint[] whose first word is skipped.
			/// </summary>
			public SysMonView(PixDoc document,MainWindow parent,object initBlock) : base(document,parent)
			{
				_SysMonDoc=(SysMonDoc)document;
				_ParentWindow=parent;
				
				// define the list of all counters
				InitCounterEntries();

				InitializeComponent();

				_UserCounterHash=new Hashtable();

				// The cast accepts only a uint[] or null. Only the inactive branch reads the
				// array, and there it must not be null.
				uint[] initBlockData=(uint[])initBlock;

				_LabelPositions=new ArrayList();

				menuItem11.Popup+=new EventHandler(menuItem11_Popup);

				_Counters.MouseDown+=new MouseEventHandler(this._Counters_MouseDown);
				_Counters.KeyDown+=new KeyEventHandler(this._Counters_KeyDown);
				_PauseButton.KeyDown+=new KeyEventHandler(this._Counters_KeyDown);

				_HBar.Scroll+=new ScrollEventHandler(_HBar_Scroll);

				_CurrentCounters = new ArrayList();
				// Wrapped with ArrayList.Synchronized because the timer thread writes samples into
				// these entries while the UI thread edits the list. Walks over several items still
				// take lock(_CurrentCounters) on the wrapper.
				_CurrentCounters=ArrayList.Synchronized(_CurrentCounters);
				_NextDataSlot = 0;
				_RandomNumber = new Random(537);
				_OffscreenImage = null;
				_Graph.Paint += new PaintEventHandler(_Graph_Paint);
				// Starting with min above max means "no data yet" to AdjustGraphScale.
				_DataMin = Single.MaxValue;
				_DataMax = Single.MinValue;
				IsAnchorView = true;

				// The registry key is opened, and created if absent, for active documents, and
				// below for an inactive one whose block holds no layout; SetSysMonRegistry runs on
				// close only for active documents.
				if(_SysMonDoc.IsActive)
				{
					_SysMonKey=Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\SysMon");

					GetSysMonRegistry();
					UpdateCounterList();

					// Only an active view gets a working Pause button; an inactive one stays in
					// the paused view.
					_PauseButton.MouseDown+=new MouseEventHandler(_PauseButton_MouseDown);
					_PauseButton.Visible=true;
					_IsPaused=false;
				}
				else
				{
					_PauseButton.Visible=false;
					_IsPaused=true;
					SetWindowText();
					// Both flags make the first paint choose a zoom and rebuild the document
					// summary.
					_FirstPauseRedraw=true;
					_NeedsGraphSummaryUpdate=true;
				}

				_PixieActive = false;

				Closed+=new EventHandler(SysMonView_Closed);
				VisibleChanged+=new EventHandler(SysMonView_VisibleChanged);

				_NextUserCounterID = 1;
				// -1 in every slot lets the first paused redraw ignore slots that no sample has
				// filled.
				_FrameCount=new int[100];
				for(int i=0;i<100;i++)
					_FrameCount[i]=-1;
				if(_SysMonDoc.IsActive)
				{
					_StartCounters=true;
					_CountersDirty=true;
					_NeedsUpdateGraph=false;
					_InTick = false;
					// The timer is disposed in Dispose; TimerTick also checks IsDisposed.
					_Timer = new System.Threading.Timer(new TimerCallback(TimerTick), null, 500,1000);
				}
				else
				{
					// A block of one word carries no layout, so the registry settings are used as
					// for a live view.
					if(initBlockData.Length==1)
					{
						_SysMonKey=Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\SysMon");

						GetSysMonRegistry();
						UpdateCounterList();
					}
					else
					{
						// Each opcode is followed by its operands, and i is advanced past them:
						// Counter takes 3 words (ID, scale bits, ARGB), UserCounter 4 plus one
						// word per character, GraphSize 2 float-bit words, and the colour and grid
						// opcodes 1 word each. An unknown opcode advances by one word.
						for(int i=1;i<initBlockData.Length;)
						{
							switch((SysMonDoc.InitOpcodes) initBlockData[i])
							{
								case SysMonDoc.InitOpcodes.Counter:
									foreach(Counter tmpCounter in _CounterEntries)
									{
										if(tmpCounter.ID!=(int) initBlockData[i+1])
											continue;
										// Only IDs found in the catalogue are restored, taking its
										// name and format; an unknown ID is dropped, but its four
										// words are still skipped.
										_CurrentCounters.Add(new CounterEntryClass((int) initBlockData[i+1],FloatFromUint(initBlockData[i+2]),Color.FromArgb((int) initBlockData[i+3]),false,tmpCounter.Name,tmpCounter.Format));
										break;
									}
									i+=4;
									break;
								// The label is stored one character per word, with its length in
								// the fifth word; e.g. a 3-character label occupies words i+5 to
								// i+7 and i advances by 8.
								case SysMonDoc.InitOpcodes.UserCounter:
								{
									StringBuilder stringBuilder=new StringBuilder();
									for(int x=0;x<initBlockData[i+4];x++)
										stringBuilder.Append((char) initBlockData[i+5+x]);
									_CurrentCounters.Add(new CounterEntryClass((int) initBlockData[i+1],FloatFromUint(initBlockData[i+2]),Color.FromArgb((int) initBlockData[i+3]),false,stringBuilder.ToString(),"G"));

									// Keeps _NextUserCounterID above every restored ID, so IDs
									// later handed out by GetUserCounterID are larger than all of
									// them.
									_NextUserCounterID=Math.Max(_NextUserCounterID,(int) initBlockData[i+1]+1);

									// Hashtable.Add throws on a repeated label, so the block must
									// not list the same user label twice.
									_UserCounterHash.Add(stringBuilder.ToString(),initBlockData[i+1]);
									i+=5+(int) initBlockData[i+4];
									break;
								}
								case SysMonDoc.InitOpcodes.GraphSize:
									UpdateScale(FloatFromUint(initBlockData[i+1]),FloatFromUint(initBlockData[i+2]));
									i+=3;
									break;
								case SysMonDoc.InitOpcodes.GraphColor:
									UpdateBackColor(Color.FromArgb((int) initBlockData[i+1]));
									i+=2;
									break;
								case SysMonDoc.InitOpcodes.GridColor:
									UpdateGridColor(Color.FromArgb((int) initBlockData[i+1]));
									i+=2;
									break;
								case SysMonDoc.InitOpcodes.GridEnable:
									UpdateGridEnable((int) initBlockData[i+1]);
									i+=2;
									break;
								default:
									i++;
									break;
							}
							// The grid is rebuilt after every opcode, not once at the end.
							UpdateCounterList();
						}
					}
					_NeedsUpdateGraph=true;
				}
			}
			/// <summary>
			/// While a Pixie is active, TimerTick skips every tick and the Pause button stays
			/// disabled.
			/// </summary>
			public void SetPixieActive(bool isActive)
			{
				if(isActive)
					_PauseButton.Enabled=false;
				else
					_PauseButton.Enabled=true;
				_PixieActive=isActive;
			}
			/// <summary>
			/// Registers a user-defined label under a known ID and appends a matching User-Defined
			/// entry to the catalogue by copying it into an array one element longer. Hashtable.Add
			/// throws if the label is already registered, and in that case nothing else changes.
			/// </summary>
			public void SetUserCounterID(string label,int counterID)
			{
				_UserCounterHash.Add(label,(uint)counterID);
				_NextUserCounterID=Math.Max(_NextUserCounterID,counterID+1);

				Counter[] NewCounters;

				NewCounters=new Counter[_CounterEntries.Length+1];
				int i;
				for(i=0;i<_CounterEntries.Length;i++)
					NewCounters[i]=_CounterEntries[i];
				NewCounters[i]=new Counter(Counter.Sct.User,counterID,"User-Defined",label,1.0f,"G",false);
				_CounterEntries=NewCounters;
			}
			/// <summary>
			/// Returns the ID for a user-defined label. On first sight of a label it takes
			/// _NextUserCounterID and appends a catalogue entry, e.g. with _NextUserCounterID at 5
			/// a new label gets 5 and the next new one 6. At exactly 200 labels it warns and still
			/// continues; once more than 200 exist, -1 is returned even for labels already known.
			/// </summary>
			public int GetUserCounterID(string label)
			{
				if(_UserCounterHash.Count==200)
				{
					PixMessageBox.Warning(Loc.Get("TooManyCounters"),"");
				}
				else if(_UserCounterHash.Count>200)
					return(-1);

				object ID=_UserCounterHash[label];
				if(ID!=null)
					return ((int)(uint)ID);
				else
				{
					Counter[] NewCounters;

					_UserCounterHash.Add(label, (uint) _NextUserCounterID);

					NewCounters=new Counter[_CounterEntries.Length+1];
					int i;
					for(i=0;i<_CounterEntries.Length;i++)
						NewCounters[i]=_CounterEntries[i];
					NewCounters[i]=new Counter(Counter.Sct.User,_NextUserCounterID,"User-Defined",label,1.0f,"G",false);
					_CounterEntries=NewCounters;

					return(_NextUserCounterID++);
				}
			}

		#endregion
		#region Private Functions

			/// <summary>
			/// Loads graph limits, colours, grid flag and counter list from _SysMonKey. A stored
			/// colour of 0 counts as "not set" and is replaced by a fixed default, and a missing
			/// CounterCount selects the frame-rate and Thread0 idle counters. A negative stored ID
			/// marks a user-defined counter, whose label and ID are registered again before the
			/// entry is added.
			/// </summary>
			private void GetSysMonRegistry()
			{
				float min = float.Parse((string) _SysMonKey.GetValue("GraphMin","0"));
				float max = float.Parse((string) _SysMonKey.GetValue("GraphMax","100"));
				int color = (int) _SysMonKey.GetValue("GraphColor", 0);
				// UpdateScale swaps or widens the stored limits when needed.
				UpdateScale(min,max);
				if(color==0)
					UpdateBackColor(Color.FromArgb(222,222,220));
				else
					UpdateBackColor(Color.FromArgb(color));

				color=(int) _SysMonKey.GetValue("GridColor",0);
				if(color==0)
					UpdateGridColor(Color.FromArgb(190,190,172));
				else
					UpdateGridColor(Color.FromArgb(color));

				UpdateGridEnable(int.Parse((string) _SysMonKey.GetValue("GridEnable","1")));

				int Count = (int) _SysMonKey.GetValue("CounterCount",-1);
				if(Count < 0)
				{
					SetCounter(FramesPerSecondID, 1.0f);
					SetCounter(Thread0IdleID, 1.0f);
				}
				else
				{
					// Held for the whole loop so the timer thread never sees a half-restored list.
					lock(_CurrentCounters)
					{
						for(int i = 0; i < Count; i++)
						{
							int ID = (int) _SysMonKey.GetValue("CounterID"+i,0);
	
							// An ID already in the list is skipped, so repeated registry entries
							// add only one counter.
							bool DupeCheck=true;
							foreach(CounterEntryClass CounterEntry in _CurrentCounters)
							{
								if(CounterEntry.ID==ID)
								{
									DupeCheck=false;
									break;
								}
							}

							if(DupeCheck)
							{
								if(ID<0)
								{
									ID = -ID;
									float scale = float.Parse((string) _SysMonKey.GetValue("CounterScale"+i,"1"));
									int color2 = (int) _SysMonKey.GetValue("CounterColor"+i,0);
									string tempname = (string) _SysMonKey.GetValue("CounterName"+i,"NoName");
									SetUserCounterID(tempname,ID);

									_CurrentCounters.Add(new CounterEntryClass(ID,scale,Color.FromArgb(color2),false,tempname,"G"));
								}
								else
								{
									foreach(Counter counter in _CounterEntries)
									{
										if(counter.ID!=ID)
											continue;
										// Scale and colour are read under the same index as the
										// ID.
										float scale = float.Parse((string) _SysMonKey.GetValue("CounterScale"+i,"1"));
										int color2 = (int) _SysMonKey.GetValue("CounterColor"+i,0);
										_CurrentCounters.Add(new CounterEntryClass(ID,scale,Color.FromArgb(color2),false,counter.Name,counter.Format));
										break;
									}
								}
							}
						}
					}
				}
			}
			/// <summary>
			/// Writes the graph settings and one indexed set of values per current counter, so
			/// CounterCount matches the number of CounterID entries written. Counters whose ID has
			/// zero in its upper 16 bits are saved as user-defined: the ID is written negated
			/// together with the label, which GetSysMonRegistry uses to tell them apart. E.g. user
			/// ID 3 is stored as -3, while any ID of 65536 or more is stored unchanged.
			/// </summary>
			private void SetSysMonRegistry()
			{
				_SysMonKey.SetValue("GraphMin",_GraphMin.ToString());
				_SysMonKey.SetValue("GraphMax",_GraphMax.ToString());
				_SysMonKey.SetValue("GraphColor",_GraphBackColor.ToArgb());
				_SysMonKey.SetValue("GridColor",_GraphGridColor.ToArgb());
				_SysMonKey.SetValue("GridEnable",(uint)(_GraphGridEnable?1:0));
				_SysMonKey.SetValue("CounterCount", _CurrentCounters.Count);
				int CounterIndex=0;
				foreach(CounterEntryClass CounterEntry in _CurrentCounters)
				{
					if((CounterEntry.ID >> 16) == 0)
					{
						_SysMonKey.SetValue("CounterID"+CounterIndex,-CounterEntry.ID);
						_SysMonKey.SetValue("CounterScale"+CounterIndex,CounterEntry.Scale.ToString());
						_SysMonKey.SetValue("CounterColor"+CounterIndex,CounterEntry.LineColor.ToArgb());
						_SysMonKey.SetValue("CounterName"+CounterIndex,CounterEntry.Name);
						CounterIndex++;
					}
					else
					{
						_SysMonKey.SetValue("CounterID"+CounterIndex,CounterEntry.ID);
						_SysMonKey.SetValue("CounterScale"+CounterIndex,CounterEntry.Scale.ToString());
						_SysMonKey.SetValue("CounterColor"+CounterIndex,CounterEntry.LineColor.ToArgb());
						CounterIndex++;
					}
				}
			}

			/// <summary>
			/// Disposing the timer stops further callbacks; a callback already queued is stopped by
			/// the IsDisposed check in TimerTick.
			/// </summary>
			protected override void Dispose( bool disposing )
			{
				if( disposing )
				{
					if(components != null)
					{
						components.Dispose();
					}
					if(_Timer != null)
					{
						_Timer.Dispose();
					}
				}
				base.Dispose( disposing );
			}

			#region Windows Form Designer generated code
		/// <summary>
		/// Lays out the graph pad and scale on top, a splitter, and the counter grid with the pause
		/// panel below. It also builds two context menus, a main menu and the grid columns.
		/// _PausedContext, with zoom, reset and CSV export, is shown on the graph only while
		/// paused.
		/// </summary>
		private void InitializeComponent()
		{
			this._Counters = new CmdTreeGrid();
			this._TextBoxPanel = new System.Windows.Forms.Panel();
			this._LowerPanel = new System.Windows.Forms.Panel();
			this._Splitter1 = new System.Windows.Forms.Splitter();
			this._UpperPanel = new System.Windows.Forms.Panel();
			this._Graph = new NoBackGroundPanel();
			this._GraphPad = new System.Windows.Forms.Panel();
			this._Scale = new System.Windows.Forms.Panel();
			this._SysMonContext = new System.Windows.Forms.ContextMenu();
			this._PausedContext = new System.Windows.Forms.ContextMenu();
			this._MenuItemAdd = new System.Windows.Forms.MenuItem();
			this._MenuItemProperties = new System.Windows.Forms.MenuItem();
			this._MenuItemAdd2 = new System.Windows.Forms.MenuItem();
			this._MenuItemProperties2 = new System.Windows.Forms.MenuItem();
			this._MenuItemBar = new System.Windows.Forms.MenuItem();
			this._MenuItemReset = new System.Windows.Forms.MenuItem();
			this._MenuItemZoomIn = new System.Windows.Forms.MenuItem();
			this._MenuItemZoomOut = new System.Windows.Forms.MenuItem();
			this._MenuItemCSV = new System.Windows.Forms.MenuItem();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this._PauseButton = new Pix.CmdButton();
			this._CursorText = new System.Windows.Forms.Label();
			this._HBar = new System.Windows.Forms.HScrollBar();
			this._TextBoxPanel.SuspendLayout();
			this._UpperPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _Counters
			// 
			this._Counters.AddColumn( 0, "Color", TreeGridColumnType.Color, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null );
			this._Counters.AddColumn( 1, "Counter", TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null );
			this._Counters.AddColumn( 2, "Scale", TreeGridColumnType.Float, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleRight, null );
			this._Counters.AddColumn( 3, "Minimum", TreeGridColumnType.RightString, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleRight, null );
			this._Counters.AddColumn( 4, "Maximum", TreeGridColumnType.RightString, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleRight, null );
			this._Counters.AddColumn( 5, "Average", TreeGridColumnType.RightString, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleRight, null );
			this._Counters.AddColumn( 6, "Current", TreeGridColumnType.RightString, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleRight, null );
			foreach( TreeGridColumn colstats in this._Counters.VisibleColumns ) {
				if( colstats.Identifier >= 3 && colstats.Identifier <= 6 ) {
					colstats.FixedWidth = 80;
				}
			}
			this._Counters.SetHeaderFont(new Font("Microsoft Sans Serif", 9F, FontStyle.Bold));
			this._Counters.Dock = System.Windows.Forms.DockStyle.Fill;
			this._Counters.Location = new System.Drawing.Point(0, 478);
			this._Counters.Name = "_Counters";
			this._Counters.Size = new System.Drawing.Size(768, 112);
			this._Counters.TabIndex = 0;
			this._Counters.SelectionChanged += new Pix.TreeGrid.SelectionChangedHandler(this._Counters_SelectionChanged);
			// 
			// _TextBoxPanel
			// 
			this._TextBoxPanel.BackColor = System.Drawing.SystemColors.Control;
			this._TextBoxPanel.Controls.Add(this._PauseButton);
			this._TextBoxPanel.Controls.Add(this._CursorText);
			this._TextBoxPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this._TextBoxPanel.Name = "_TextBoxPanel";
			this._TextBoxPanel.Size = new System.Drawing.Size(90, 30);
			this._TextBoxPanel.TabIndex = 1;
			this._TextBoxPanel.MouseDown+=new MouseEventHandler(_TextBoxPanel_MouseDown);
			this._TextBoxPanel.DockPadding.Top=5;
			this._TextBoxPanel.DockPadding.Bottom=5;
			// 
			// _LowerPanel
			// 
			this._LowerPanel.BackColor = System.Drawing.SystemColors.Window;
			this._LowerPanel.Controls.Add(this._Counters);
			this._LowerPanel.Controls.Add(this._TextBoxPanel);
			this._LowerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._LowerPanel.Name = "_LowerPanel";
			this._LowerPanel.TabIndex = 1;
			// 
			// _Splitter1
			// 
			this._Splitter1.BackColor = System.Drawing.SystemColors.Control;
			this._Splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._Splitter1.Location = new System.Drawing.Point(0, 448);
			this._Splitter1.Name = "_Splitter1";
			this._Splitter1.Size = new System.Drawing.Size(768, 8);
			this._Splitter1.TabIndex = 2;
			this._Splitter1.TabStop = false;
			this._Splitter1.BorderStyle = BorderStyle.Fixed3D;
			// 
			// _UpperPanel
			// 
			this._GraphPad.Controls.Add(this._HBar);
			this._GraphPad.Controls.Add(this._Graph);
			this._UpperPanel.Controls.Add(this._GraphPad);
			this._UpperPanel.Controls.Add(this._Scale);
			this._UpperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._UpperPanel.Location = new System.Drawing.Point(0, 0);
			this._UpperPanel.Name = "_UpperPanel";
			this._UpperPanel.Size = new System.Drawing.Size(768, 448);
			this._UpperPanel.TabIndex = 3;
			//
			// _HBar
			//
			this._HBar.Dock=System.Windows.Forms.DockStyle.Bottom;
			this._HBar.Name="_HBar";
			this._HBar.Visible=false;

			// 
			// _Graph
			// 
			this._Graph.Location = new System.Drawing.Point(32, 0);
			this._Graph.Name = "_Graph";
			this._Graph.Size = new System.Drawing.Size(736, 440);
			this._Graph.TabIndex = 2;
			this._Graph.MouseDown+=new MouseEventHandler(_Graph_MouseDown);
			this._Graph.MouseMove+=new MouseEventHandler(_Graph_MouseDown);
			this._Graph.BorderStyle = BorderStyle.Fixed3D;
			// 
			// _GraphPad
			// 
			this._GraphPad.BackColor = System.Drawing.SystemColors.Control;
			this._GraphPad.Dock = System.Windows.Forms.DockStyle.Fill;
			this._GraphPad.Location = new System.Drawing.Point(32, 440);
			this._GraphPad.Name = "_GraphPad";
			this._GraphPad.Resize += new EventHandler(_GraphPad_Resize);
			this._GraphPad.Size = new System.Drawing.Size(736, 8);
			this._GraphPad.TabIndex = 1;
			this._GraphPad.MouseDown += new MouseEventHandler(this._GraphPad_MouseDown);
			// 
			// _Scale
			// 
			this._Scale.BackColor = System.Drawing.SystemColors.Control;
			this._Scale.Dock = System.Windows.Forms.DockStyle.Left;
			this._Scale.Location = new System.Drawing.Point(0, 0);
			this._Scale.Name = "_Scale";
			this._Scale.Size = new System.Drawing.Size(32, 448);
			this._Scale.TabIndex = 0;
			this._Scale.MouseDown += new MouseEventHandler(this._Scale_MouseDown);
			this._Scale.Paint+=new PaintEventHandler(_Scale_Paint);
			this._Scale.Resize+=new EventHandler(_Scale_Resize);
			// 
			// _PauseButton
			// 
			this._PauseButton.BackColor=SystemColors.Control;
			this._PauseButton.Location=new System.Drawing.Point(10,10);
			this._PauseButton.Name = "_PauseButton";
			this._PauseButton.Size = new System.Drawing.Size(70, 25);
			this._PauseButton.TabIndex = 1;
			this._PauseButton.Text = "Pause";
			this._PauseButton.TabStop=false;
			// 
			// _CursorText
			// 
			this._CursorText.BackColor = System.Drawing.SystemColors.Control;
			this._CursorText.Location = new System.Drawing.Point(0,30);
			this._CursorText.Name = "_CursorText";
			this._CursorText.Size = new System.Drawing.Size(40, 40);
			this._CursorText.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._CursorText.TabIndex = 1;
			this._CursorText.Text = "";
			this._CursorText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this._CursorText.TabStop=false;

			this._PausedContext.MenuItems.AddRange(
				new MenuItem[] {_MenuItemAdd2,
								   _MenuItemProperties2,
								   _MenuItemBar,
								   _MenuItemReset,
								   _MenuItemZoomIn,
								   _MenuItemZoomOut,
								   _MenuItemCSV});
			this._MenuItemAdd2.Index=0;
			this._MenuItemAdd2.Text="Counters ...";
			this._MenuItemAdd2.Click+=new EventHandler(_MenuItemAdd_Click);
			this._MenuItemProperties2.Index=1;
			this._MenuItemProperties2.Text="Properties ...";
			this._MenuItemProperties2.Click+=new EventHandler(_MenuItemProperties_Click);
			_MenuItemBar.Index=2;
			_MenuItemBar.Text="-";
			_MenuItemReset.Index=3;
			_MenuItemReset.Text="Reset (ESC)";
			_MenuItemReset.Click+=new EventHandler(_MenuItemReset_Click);
			_MenuItemZoomIn.Index=4;
			_MenuItemZoomIn.Text="Zoom In (+)";
			_MenuItemZoomIn.Click+=new EventHandler(_MenuItemZoomIn_Click);
			_MenuItemZoomOut.Index=5;
			_MenuItemZoomOut.Text="Zoom Out (-)";
			_MenuItemZoomOut.Click+=new EventHandler(_MenuItemZoomOut_Click);
			_MenuItemCSV.Index=6;
			_MenuItemCSV.Text="Export Data to CSV...";
			_MenuItemCSV.Click+=new EventHandler(WriteToCSV);
			this._SysMonContext.MenuItems.AddRange(
				new MenuItem[] {_MenuItemAdd,
								   _MenuItemProperties });
			this._MenuItemAdd.Index=0;
			this._MenuItemAdd.Text="Counters ...";
			this._MenuItemAdd.Click+=new EventHandler(this._MenuItemAdd_Click);
			this._MenuItemProperties.Index=1;
			this._MenuItemProperties.Text="Properties ...";
			this._MenuItemProperties.Click+=new EventHandler(this._MenuItemProperties_Click);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem9});
			this.menuItem9.Index = 0;
			this.menuItem9.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem10,
																					  this.menuItem11});
			this.menuItem9.Text = "SystemMonitor";
			this.menuItem10.Index = 0;
			this.menuItem10.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem12,
																					   this.menuItem13});
			this.menuItem10.Text = "Graph";
			this.menuItem11.Index = 1;
			this.menuItem11.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem14,
																					   this.menuItem15,
																					   this.menuItem16});
			this.menuItem11.Text = "Counters";
			this.menuItem12.Index = 0;
			this.menuItem12.Text = "Scale To Data";
			this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
			this.menuItem13.Index = 1;
			this.menuItem13.Text = "Properties ...";
			this.menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
			this.menuItem14.Index = 0;
			this.menuItem14.Text = "Counters ...";
			this.menuItem14.Click += new System.EventHandler(this.menuItem14_Click);
			this.menuItem15.Index = 1;
			this.menuItem15.Text = "Remove Selected";
			this.menuItem15.Click+=new System.EventHandler(this.menuItem15_Click);
			this.menuItem16.Index = 2;
			this.menuItem16.Text = "Remove All";
			this.menuItem16.Click+=new System.EventHandler(this.menuItem16_Click);
			// 
			// SysMonView
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(768, 590);
			Controls.Add(this._UpperPanel);
			Controls.Add(this._Splitter1);
			Controls.Add(this._LowerPanel);
			this.Menu = this.mainMenu1;
			Name = "SysMonView";
			Text = "System Monitor";
			this._TextBoxPanel.ResumeLayout(false);
			this._UpperPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Sets the vertical range. Reversed limits are swapped, and a range under 0.001 is widened
		/// evenly to exactly 0.001; e.g. min = max = 5 becomes 4.9995 to 5.0005. Invalidating the
		/// scale panel repaints the labels and refreshes _LabelPositions.
		/// </summary>
		private void UpdateScale(float min,float max)
			{
				// make sure min/max are not reversed
				if( max < min )
				{
					float swap = max;
					max = min;
					min = swap;
				}

				// if the range is too small, stretch it out to keep from dividing by zero
				if( (max - min) < 0.001 )
				{
					float delta = (0.001f - (max - min))/2;
					min -= delta;
					max += delta;
				}

				_GraphMin = min;
				_GraphMax = max;
				_GraphScale = max - min;
				_Scale.Invalidate();
			}
			/// <summary>
			/// A new brush is made on each call; both graph drawers fill the bitmap with it.
			/// </summary>
			private void UpdateBackColor(Color backColor)
			{
				_GraphBackColor = backColor;
				_GraphBackBrush = new SolidBrush(backColor);
			}
			private void UpdateGridColor(Color gridColor)
			{
				_GraphGridColor = gridColor;
				_GraphGridPen = new Pen(gridColor);
			}
			/// <summary>
			/// Only the value 1 turns the grid on; any other value turns it off.
			/// </summary>
			private void UpdateGridEnable(int enable)
			{
				_GraphGridEnable = (enable==1);
			}
			/// <summary>
			/// Fetches one capture block and lets the document sum it into a value and count per
			/// current counter. It then stores value/count into each counter's Data at
			/// _NextDataSlot, or NaN where the counter had no samples. Any counter without samples
			/// sets _CountersDirty so the next tick re-enables all counters, and if none had
			/// samples the next tick also resends the start command. Finally the slot advances,
			/// wrapping 99 to 0.
			/// </summary>
			private void GetNextDataSlot()
			{
				int ActiveCounters=0;

				lock(_CurrentCounters)
				{
					float[] Value = new float[_CurrentCounters.Count];
					int[] Count = new int[_CurrentCounters.Count];
					for(int i=0;i<_CurrentCounters.Count;i++)
					{
						Value[i]=0;
						Count[i]=0;
					}
					uint[] Data=GetCaptureBlock();
					// The return value is kept per slot and used later to choose the paused zoom.
					_FrameCount[_NextDataSlot]=_SysMonDoc.ParseCaptureBlock(Data,Value,Count,this,_CurrentCounters);
					for(int i = 0; i < _CurrentCounters.Count; i++)
					{
						if(Count[i]==0)
						{
							_CountersDirty=true;
							((CounterEntryClass) _CurrentCounters[i]).Data[_NextDataSlot] = Single.NaN;
						}
						else
						{
							((CounterEntryClass) _CurrentCounters[i]).Data[_NextDataSlot] = Value[i]/Count[i];
							ActiveCounters++;
						}
					}
				}

				// Also true when no counters are selected, so an empty list resends the start
				// command on every tick.
				if(ActiveCounters==0)
					_StartCounters=true;

				_NextDataSlot++;
				if(_NextDataSlot >= 100)
					_NextDataSlot = 0;
			}
			/// <summary>
			/// Sends "pixcmd r", reads the byte count that follows the "203- OK" reply prefix,
			/// receives that many bytes and packs them into little-endian uint words. Any failure
			/// disconnects, sets _StartCounters and returns null.
			/// </summary>
			private uint[] GetCaptureBlock()
			{
				byte[]		Data=new byte[65536];
				uint		Size;
				string		Response;
				uint		PacketSize;

				try
				{
					if(!_ParentWindow.XDKConnection.Connect())
					{
						throw(new Exception());
					}

					_ParentWindow.XDKConnection.SendGenericTextCommand("pixcmd r",out Response);

					if(!Response.StartsWith("203- OK"))
						throw(new Exception());

					// Substring(8) skips the seven-character prefix and the separator after it;
					// e.g. "203- OK 512" yields 512.
					PacketSize=uint.Parse(Response.Substring(8));

					_ParentWindow.XDKConnection.ReceiveGenericBinary(Data,PacketSize,out Size);

				}
				catch(Exception)
				{
					_ParentWindow.XDKConnection.Disconnect();
					_StartCounters=true;
					return(null);
				}

				// Size>>2 drops a trailing partial word: 10 bytes give 2 words.
				uint[] SampleData=new uint[Size>>2];

				for(int i=0,j=0;j<SampleData.Length;j++)
				{
					// Byte i is the low byte; e.g. bytes 01 02 00 00 give 0x00000201 = 513.
					SampleData[j]=((uint) Data[i+0])+
						(((uint) Data[i+1])<<8)+
						(((uint) Data[i+2])<<16)+
						(((uint) Data[i+3])<<24);
					i+=4;
				}

				return SampleData;
			}

			/// <summary>
			/// Adds a catalogue counter by ID unless it is already selected, and ignores an unknown
			/// ID. It uses the CounterEntryClass overload that receives the current list rather
			/// than an explicit colour.
			/// </summary>
			public void SetCounter(int counterID, float counterScale)
			{
				foreach(CounterEntryClass CounterEntry in CurrentCounters)
					if(CounterEntry.ID==counterID)
						return;

				lock(_CurrentCounters)
				{
					foreach(Counter tmpCounter in _CounterEntries)
					{
						if(tmpCounter.ID!=counterID)
							continue;
						_CurrentCounters.Add(new CounterEntryClass(counterID,counterScale,(ArrayList) _CurrentCounters,true,tmpCounter.Name,tmpCounter.Format));
						break;
					}
				}
			}
			/// <summary>
			/// Rebuilds the grid from _CurrentCounters, one row per entry, with the entry's index
			/// stored in row.Event. Selection, removal and statistics all rely on that index, so
			/// this must run after every change to the list. Statistic cells start empty until
			/// UpdateStats fills them. It also flags a re-enable on the next tick, a summary
			/// rebuild and a graph redraw.
			/// </summary>
			private void UpdateCounterList()
			{
				// Locked on the grid because UpdateStats writes its cells from the timer thread
				// under the same lock.
				lock(_Counters)
				{
				_Counters.ClearRows();

				int i = 0;
				TreeGridRow aRow;
				foreach( CounterEntryClass CounterEntry in _CurrentCounters )
				{
					aRow = new TreeGridRow( -1, this._Counters );
					aRow.Event = i++;
					aRow.Cell[0] = new SolidBrush(CounterEntry.LineColor);
					aRow.Cell[1] = CounterEntry.Name;
					aRow.Cell[2] = CounterEntry.Scale;
					aRow.Cell[3] = string.Empty;
					aRow.Cell[4] = string.Empty;
					aRow.Cell[5] = string.Empty;
					aRow.Cell[6] = string.Empty;
					this._Counters.AddRow( aRow );
				}
				// Clears the selection when the list is empty, since the row it pointed at is
				// gone.
				if(i==0)
					_Counters.SelectedItem=null;

				_Counters.ResizeAndRedraw();
				}

				_CountersDirty=true;
				_NeedsGraphSummaryUpdate=true;
				_NeedsUpdateGraph = true;
				_Graph.Invalidate();
			}
			/// <summary>
			/// Backs "Scale To Data": fits the range to the scaled extremes found by the last draw,
			/// widened by 5% of their span at each end; e.g. data from 10 to 30 gives 9 to 31.
			/// </summary>
			private void AdjustGraphScale()
			{

				// don't adjust the scale unless there is valid data
				if(_DataMin>_DataMax)
					return;

				// add 5% breathing room on each end
				float delta = 0.05f * (_DataMax - _DataMin);

				UpdateScale( _DataMin - delta, _DataMax + delta );
				_NeedsUpdateGraph = true;
				_Graph.Invalidate();
		}

			/// <summary>
			/// Shows the counters dialog on the shared list and applies its result only on OK.
			/// </summary>
			private void _MenuItemAdd_Click(object sender, EventArgs e )
			{
				CountersDialog dlg = new CountersDialog(_CurrentCounters,this);
				if(dlg.ShowDialog(this) == DialogResult.OK)
					ApplyCounters(dlg);
			}

			private void _MenuItemProperties_Click(object sender, EventArgs e)
			{
				GraphProperties dlg = new GraphProperties(this,_GraphMin,_GraphMax,_CurrentCounters,true);
				if(dlg.ShowDialog(this) == DialogResult.OK)
					ApplyProperties(dlg);
			}

			/// <summary>
			/// A right-click on the grid shows the short context menu at the click point.
			/// </summary>
			private void _Counters_MouseDown(object sender, MouseEventArgs mea)
			{
				if(System.Windows.Forms.MouseButtons.Right==mea.Button)
				{
					_SysMonContext.Show( (Control) sender, new Point(mea.X, mea.Y) );
				}
			}

			/// <summary>
			/// Draws a frame-number label centred half a font height below the top of the bitmap
			/// and a short tick under it. When the grid is on, a full-height vertical grid line is
			/// drawn at X as well.
			/// </summary>
			private void DrawLabel(Graphics grfx, int X, int Frame, StringFormat LabelFormat)
			{
				if(_GraphGridEnable)
					grfx.DrawLine(_GraphGridPen,X,0,X,_OffscreenImage.Height-1);
				grfx.DrawString(Frame.ToString(),_Graph.Font,Brushes.Black,X,_Graph.Font.Height/2,LabelFormat);
				grfx.DrawLine(Pens.Black,X,_Graph.Font.Height+1,X,_Graph.Font.Height+4);
			}
			/// <summary>
			/// Maps a frame to an x pixel in the paused view. With the scroll bar shown, its Value
			/// is the frame at pixel 0; otherwise the last frame sits at the right edge. E.g. with
			/// no scroll bar, width 500, 1000 frames and _FramesPerPixel 2, frame 999 is at 499 and
			/// frame 991 at 495.
			/// </summary>
			private int FrameToPixel(int Frame)
			{
				if(_HBar.Visible)
					return((int)((Frame-_HBar.Value)/_FramesPerPixel));
				else
					return((int) (_Graph.Width-1-(_SysMonDoc.FrameCount-1-Frame)/_FramesPerPixel));
			}
			/// <summary>
			/// Inverse of FrameToPixel, truncated to int; e.g. with the scroll bar at 100 and
			/// _FramesPerPixel 2, pixel 50 is frame 200.
			/// </summary>
			private int PixelToFrame(int Pixel)
			{
				if(_HBar.Visible)
					return((int)(((float)Pixel)*_FramesPerPixel+((float)_HBar.Value)));
				else
					return((int)(_FramesPerPixel*(Pixel-_Graph.Width+1)+(_SysMonDoc.FrameCount-1)));
			}

			/// <summary>
			/// Exports one row per entry of the document summary: the entry's ID, then each current
			/// counter averaged over that single frame. Line breaks in names become spaces so each
			/// header stays on one line. NaN or infinite values, as from a zero count, leave the
			/// cell empty, and the frame-rate counter is inverted as count/value.
			/// </summary>
			private void WriteToCSV(object sender, EventArgs e)
			{
				SaveFileDialog saveDialog=new SaveFileDialog();

				saveDialog.Title=Loc.Get("ExportCSV");
				saveDialog.Filter=Loc.Get("CSVFiles");
				saveDialog.FileName="System Monitor Counters";
				saveDialog.DefaultExt=".csv";
				saveDialog.CheckPathExists=true;

				DialogResult Response=saveDialog.ShowDialog(this);

				if(Response==DialogResult.OK)
				{
					try
					{
						StreamWriter warsawWriter=new StreamWriter(saveDialog.FileName);

						warsawWriter.Write("Frame");
						foreach(object o in _CurrentCounters)
						{
							CounterEntryClass CounterEntry=(CounterEntryClass) o;
							warsawWriter.Write(","+CounterEntry.Name.Replace("\r\n"," ").Replace("\n"," "));
						}

						warsawWriter.WriteLine("");

						for(int i=0;i<_SysMonDoc.Summary.Length;i++)
						{
							warsawWriter.Write(_SysMonDoc.Summary[i].ID.ToString());
							_SysMonDoc.AverageCounters(i,i+1,_CurrentCounters);
							foreach(object o in _CurrentCounters)
							{
								CounterEntryClass CounterEntry=(CounterEntryClass) o;

								float Value;

								if(CounterEntry.ID==FramesPerSecondID)
									Value=CounterEntry.Count1/CounterEntry.Value1;
								else
									Value=CounterEntry.Value1/CounterEntry.Count1;

								if(Single.IsNaN(Value) || Single.IsInfinity(Value))
									warsawWriter.Write(",");
								else
									warsawWriter.Write(","+Value.ToString());
							}
							warsawWriter.WriteLine("");
						}

						warsawWriter.Close();
					}
					catch(Exception)
					{
						// Any exception while opening or writing the file ends the export with an
						// error naming the file.
						PixMessageBox.Error(String.Format(Loc.Get("CantWriteFile"),saveDialog.FileName),"");
					}
				}
			}

			/// <summary>
			/// Draws the paused, frame-indexed view into _OffscreenImage from the document's saved
			/// capture. It works right to left: each step averages Frame frames and draws a segment
			/// Width pixels wide for every counter, placing frame labels along the way. It records
			/// data extremes for AdjustGraphScale and draws the selected counter last with its
			/// HighlightPen. It must run on the UI thread, which UpdateGraph ensures through
			/// Invoke.
			/// </summary>
			private void DrawPassiveGraph()
			{
				if(_NeedsGraphSummaryUpdate)
				{
					_NeedsGraphSummaryUpdate=false;
					
					// Rebuilding the summary can take a while, hence the wait cursor.
					TopLevelControl.Cursor=Cursors.WaitCursor;
					_SysMonDoc.UpdateGraphSummary(_CurrentCounters);
					TopLevelControl.Cursor=Cursors.Default;
				}
				Graphics grfx = Graphics.FromImage(_OffscreenImage);
				grfx.FillRectangle(_GraphBackBrush, 0, 0, _OffscreenImage.Width, _OffscreenImage.Height);
				// Pixels per value unit; e.g. a 401-pixel-high bitmap and range 0 to 100 give 4.
				float yScale = (_OffscreenImage.Height - 1)/_GraphScale;

				if(_GraphGridEnable)
				{
					// do horizontal grid, based on scale box
					foreach(int pos in _LabelPositions )
						grfx.DrawLine(_GraphGridPen, 0, pos, _OffscreenImage.Width-1, pos);
				}


				// On the first paused draw the zoom is set to the density the live graph showed,
				// then rounded to a power of two.
				if(_FirstPauseRedraw)
				{
					// Each live slot filled width/100 pixels. Summing those pixels and the frames
					// each filled slot covered gives frames per pixel; with no filled slots the
					// zoom falls back to 8.
					float Pixels=((float) _OffscreenImage.Width)/100f;

					// this is non-deterministic, but so what
					float Frames=0;
					float Divisor=0;
					foreach(int frames in _FrameCount)
					{
						if(frames<0)
							continue;
						Frames+=Pixels;
						Divisor+=frames;
					}
					if(Frames<=0 || Divisor<=0)
						_FramesPerPixel=8;
					else
					{
						_FramesPerPixel=Divisor/Frames;
						// scale starts as a power of two and is only ever halved or doubled, so it
						// stays one; the loop stops once _FramesPerPixel*scale lies between 0.5
						// and 1.
						float scale=0.00006103515625f;

						while((_FramesPerPixel*scale)>1 || (_FramesPerPixel*scale)<0.5)
							scale=((_FramesPerPixel*scale)>1) ? scale/2 : scale*2;

						// Rounds to a neighbouring power of two using a 0.75 threshold: 3.0
						// settles at scale 0.25 with product 0.75 and rounds down to 2, while 3.2
						// gives 0.8 and rounds up to 4.
						if(_FramesPerPixel*scale>0.75)
							_FramesPerPixel=1/scale;
						else
							_FramesPerPixel=1/(scale*2);
					}
				}

				int TotalFrames=_SysMonDoc.FrameCount;
				int VisibleFrames=(int)(_OffscreenImage.Width*_FramesPerPixel);

				if(_FirstPauseRedraw)
				{
					// The cursor starts on the newest frame, and InitScrollBar scrolls to the end.
					_CursorFrame=TotalFrames-1;
					_FirstPauseRedraw=false;

					InitScrollBar(TotalFrames,VisibleFrames);
				}

				int X;
				int Width;
				int Frame;

				// Step size: zoomed out, one pixel per Frame frames; zoomed in, one frame per
				// Width pixels, e.g. _FramesPerPixel 0.25 gives Width 4.
				if(_FramesPerPixel>=1.0f)
				{
					Width=1;
					Frame=(int) _FramesPerPixel;
				}
				else
				{
					Width=(int) (1.0f/_FramesPerPixel);
					Frame=1;
				}

				// The walk starts one frame right of the frame under the last pixel, so the first
				// segment reaches the right edge.
				X=_OffscreenImage.Width-1;

				int EndFrame=PixelToFrame(X);

				X=FrameToPixel(EndFrame+1);
				EndFrame++;
			
				// AverageCounters is called once here and once per step, each time over the Frame
				// frames starting at EndFrame. The loop then reads Value0/Count0 as a segment's
				// right end at PrevX and Value1/Count1 as its left end at X.
				_SysMonDoc.AverageCounters(EndFrame-Frame,EndFrame,_CurrentCounters);
				EndFrame-=(int) Frame;

				StringFormat LabelFormat = new StringFormat();
				LabelFormat.Alignment=StringAlignment.Center;
				LabelFormat.LineAlignment=StringAlignment.Center;

				// Label spacing grows through 1, 2, 5, 10, 20, 50 ... frames until at most one
				// label per 40 pixels fits. E.g. width 800 allows 20, so 1000 visible frames
				// settle on every 50th frame.
				int MaxLabels=_OffscreenImage.Width/40;
				int FrameRate=1;
				int numLabels=1;
				int FrameCount=1;
				while(((float) VisibleFrames/(float) FrameCount)>MaxLabels)
				{
					switch(FrameRate)
					{
						case 1:
							FrameRate=2;
							break;
						case 2:
							FrameRate=5;
							break;
						case 5:
							FrameRate=1;
							numLabels*=10;
							break;
					}
					FrameCount=FrameRate*numLabels;
				}
		
				Pen previewPen=null;
				ArrayList PreviewPoints=new ArrayList();
		
				// Stops once a step has passed the left edge or gone before frame 0.
				while(X>=-Width && EndFrame>=-Frame)
				{
					// At one frame per step, a label goes on every FrameCount-th frame.
					if(Frame<=1 && (EndFrame%FrameCount)==0)
					{
						DrawLabel(grfx,X,_SysMonDoc.GetFrame(EndFrame)+1,LabelFormat);
					}
					else if(Frame>1)
					{
						// A bucket gets a label when a multiple of FrameCount falls inside it,
						// detected by the modulo wrapping. E.g. FrameCount 10, EndFrame 18, Frame
						// 4: 17 % 10 = 7 is greater than 21 % 10 = 1, so LabelFrame = 10 - 8 + 18
						// + 1 = 21.
						if(((EndFrame-1)%FrameCount)>((EndFrame+Frame-1)%FrameCount))
						{
							int mod=EndFrame%FrameCount;
							int LabelFrame;
							if(mod>0)
								LabelFrame=FrameCount-EndFrame%FrameCount+EndFrame+1;
							else
								LabelFrame=EndFrame;
							DrawLabel(grfx,X,_SysMonDoc.GetFrame(LabelFrame)+1,LabelFormat);
						}
						else if(EndFrame<0)
						{
							// Once the steps reach below frame 0, the label uses GetFrame(1).
							DrawLabel(grfx,X,_SysMonDoc.GetFrame(1),LabelFormat);
						}
					}

					int PrevX=X;
					X-=Width;

					_SysMonDoc.AverageCounters(EndFrame,EndFrame+Frame,_CurrentCounters);				
					EndFrame-=(int) Frame;

					int SelectedEntry=-1;

					if(_Counters.SelectedItem != null)
					{
						SelectedEntry = _Counters.SelectedItem.Event;
					}

					int Entry=0;
					foreach(CounterEntryClass CounterEntry in _CurrentCounters)
					{
						bool Highlight=(SelectedEntry==Entry++);
						// Steps without samples at either end draw nothing; for the selected
						// counter a far-left sentinel point splits its highlighted polyline there.
						if(CounterEntry.Count0==0 || CounterEntry.Count1==0 || Single.IsNaN(CounterEntry.Value0) || Single.IsNaN(CounterEntry.Value1))
						{
							if(Highlight)
							{
								PreviewPoints.Add(new Point(-1000,0));
							}
							continue;
						}

						float v1,v2;

						// The frame-rate counter is inverted; e.g. count 2 and value 0.06 give
						// 33.3.
						if(CounterEntry.ID==FramesPerSecondID)
						{
							v1=CounterEntry.Count0/CounterEntry.Value0;
							v2=CounterEntry.Count1/CounterEntry.Value1;
						}
						else
						{
							v1=CounterEntry.Value0/CounterEntry.Count0;
							v2=CounterEntry.Value1/CounterEntry.Count1;
						}

						// Infinite values draw nothing but, unlike missing samples, do not split
						// the highlighted line.
						if(float.IsInfinity(v1) || float.IsInfinity(v2))
						{
							continue;
						}

						// Extremes use the left value of each segment, scaled, for
						// AdjustGraphScale.
						if(!float.IsNaN(v1))
						{
							if(CounterEntry.Scale*v1>_DataMax)
								_DataMax=CounterEntry.Scale*v1;
							if(CounterEntry.Scale*v1<_DataMin)
								_DataMin=CounterEntry.Scale*v1;
						}

						// Coordinates far outside the bitmap can make GDI+ throw
						// OverflowException; that segment is then skipped.
						try
						{
							// The selected counter's points are collected and drawn after the loop
							// so its line sits above the others; the first point added is the
							// right end of its first segment.
							if(Highlight)
							{
								previewPen =CounterEntry.HighlightPen;
								if(PreviewPoints.Count==0)
									PreviewPoints.Add(new Point(PrevX,(int) (_OffscreenImage.Height - 1 - (CounterEntry.Scale*v1-_GraphMin)*yScale)));
								PreviewPoints.Add(new Point(X,(int) (_OffscreenImage.Height - 1 - (CounterEntry.Scale*v2-_GraphMin)*yScale)));
							}
							else
							{
								grfx.DrawLine(CounterEntry.CounterPen, (float) PrevX, _OffscreenImage.Height - 1 - (CounterEntry.Scale*v1-_GraphMin)*yScale,(float) X, _OffscreenImage.Height - 1 - (CounterEntry.Scale*v2-_GraphMin)*yScale);
							}
						}
						catch(OverflowException)
						{
							;
						}
					}
				}

				// Splits PreviewPoints into runs at each sentinel (X below -100) and draws each
				// run as one polyline.
				if(previewPen !=null)
				{
					int i=0,lastI;
					while(i<PreviewPoints.Count)
					{
						Point Point=(Point) PreviewPoints[i];
						if(Point.X < -100)
						{
							i++;
							continue;
						}

						lastI=i+1;
	
						while(lastI<PreviewPoints.Count)
						{
							Point=(Point) PreviewPoints[lastI];
							if(Point.X < -100)
							{
								break;
							}
							lastI++;
						}
						Point[] P=new Point[lastI-i];

						for(int j=0;j<(lastI-i);j++)
							P[j]=(Point) PreviewPoints[j+i];
		
						grfx.DrawLines(previewPen,P);
						i=lastI;
					}
				}
			}
			/// <summary>
			/// Redraws _OffscreenImage, reallocating it when the graph control's size has changed
			/// and returning while the control has no area. Paused, it hands off to
			/// DrawPassiveGraph; live, it draws the 100-slot ring newest-first from the right edge,
			/// each slot width/100 pixels wide, in two passes so the selected counter lands on top.
			/// _Graph_Paint takes the same Monitor and calls this method while holding it, which
			/// does not block because Monitor is re-entrant.
			/// </summary>
			private void UpdateGraph()
			{
				Monitor.Enter(_Graph);
				try
				{
					// Reset so this draw gathers fresh extremes for AdjustGraphScale.
					_DataMin=Single.MaxValue;
					_DataMax=Single.MinValue;

					if(_IsPaused)
					{
						// reallocate bitmap if needed
						if( _OffscreenImage == null || _OffscreenImage.Size != _Graph.Size )
						{
							if( _Graph.Width <=0 || _Graph.Height <=0 )
								return;
							_OffscreenImage = new Bitmap( _Graph.Width, _Graph.Height );
						}

						// Invoke marshals the draw to the UI thread, and runs it directly when
						// already there.
						Invoke(new MethodInvoker(DrawPassiveGraph));
						return;
					}
					
					// An InvalidOperationException from this block, as when another thread changes
					// the list during the foreach, abandons this draw.
					try
					{

						// reallocate bitmap if needed
						if( _OffscreenImage == null || _OffscreenImage.Size != _Graph.Size )
						{
							if( _Graph.Width <=0 || _Graph.Height <=0 )
								return;
							_OffscreenImage = new Bitmap( _Graph.Width, _Graph.Height );
						}

						Graphics grfx = Graphics.FromImage(_OffscreenImage);
						grfx.FillRectangle(_GraphBackBrush, 0, 0, _OffscreenImage.Width, _OffscreenImage.Height);

						float xWidth = _OffscreenImage.Width/100.0f;
						if(_GraphGridEnable)
						{
							// do horizontal grid, based on scale box
							foreach(int pos in _LabelPositions)
								grfx.DrawLine(_GraphGridPen, 0, pos, _OffscreenImage.Width-1, pos);

							for(int i = _NextDataSlot & 3; i <= 99; i+=4)
							{
								int pos = (int)(_OffscreenImage.Width - 1 - i*xWidth);
								grfx.DrawLine(_GraphGridPen, pos, 0, pos, _OffscreenImage.Height-1);
							}
						}

						if(_CurrentCounters==null)
						{
							return;
						}
	
						// find the selected entry in the counter list
						int selectedEntry = -1;

						if(_Counters.SelectedItem != null)
						  selectedEntry = _Counters.SelectedItem.Event;

						// draw the data - first draw all unselected lines, then draw the selected line last.  i is used
						// to draw two passes.  the first pass draws the unselected lines, the second pass draws the 
						// selected line
						for(int i = 0; i < 2; i++)
						{
							int Entry=0;
							foreach(CounterEntryClass CounterEntry in _CurrentCounters)
							{
								// Starts at the newest sample, one before _NextDataSlot, and steps
								// back one slot per segment, wrapping -1 to 99.
								int intervalNumber = _NextDataSlot-1;

								float yScale = (_OffscreenImage.Height - 1)/(_GraphMax-_GraphMin);

								bool Highlight=(selectedEntry==Entry++);
								if( (Highlight && i == 0) || (!Highlight && i != 0) )
									continue;

								// 99 segments join 100 samples; segment j runs from the sample
								// j*xWidth from the right edge to the next older sample one slot
								// further left.
								for(int j = 0; j < 99; j++)
								{
									if(intervalNumber < 0)
										intervalNumber = 99;
									int intervalNumber0 = intervalNumber;
									if(intervalNumber0 == 0)
										intervalNumber0 = 99;
									else
										intervalNumber0--;

									float value1,value2;
									if(CounterEntry.ID==FramesPerSecondID)
									{
										// Live frame-rate samples are inverted, and a zero sample
										// becomes NaN instead of infinity.
										if(CounterEntry.Data[intervalNumber]==0)
											value1=Single.NaN;
										else
											value1=1/CounterEntry.Data[intervalNumber];
										if(CounterEntry.Data[intervalNumber0]==0)
											value2=Single.NaN;
										else
											value2=1/CounterEntry.Data[intervalNumber0];
									}
									else
									{
										value1=CounterEntry.Data[intervalNumber];
										value2=CounterEntry.Data[intervalNumber0];
									}


									if(!Single.IsNaN(value1))
									{
										if(CounterEntry.Scale*value1>_DataMax)
											_DataMax=CounterEntry.Scale*value1;
										if(CounterEntry.Scale*value1<_DataMin)
											_DataMin=CounterEntry.Scale*value1;
									}


									// A missing sample at either end leaves a gap in the line.
									if(Single.IsNaN(value1) || Single.IsNaN(value2))
									{
										intervalNumber--;
										continue;
									}

									// As in the paused view, a segment whose coordinates overflow
									// GDI+ is skipped.
									try
									{
										if(Highlight)
										{
											grfx.DrawLine(CounterEntry.HighlightPen,_OffscreenImage.Width - 1 - j*xWidth,_OffscreenImage.Height - 1 - (CounterEntry.Scale*value1-_GraphMin) * yScale,_OffscreenImage.Width - 1 - (j + 1)*xWidth,_OffscreenImage.Height - 1 - (CounterEntry.Scale*value2-_GraphMin) * yScale);
										}
										else
										{
											grfx.DrawLine(CounterEntry.CounterPen, _OffscreenImage.Width - 1 - j*xWidth,_OffscreenImage.Height - 1 - (CounterEntry.Scale*value1-_GraphMin) * yScale,_OffscreenImage.Width - 1 - (j + 1)*xWidth,_OffscreenImage.Height - 1 - (CounterEntry.Scale*value2-_GraphMin) * yScale);
										}
									}
									catch(OverflowException)
									{
										;
									}

									intervalNumber--;
								}
							}
						}
					}
					catch(InvalidOperationException)
					{
						;
					}
				}
				finally
				{
					Monitor.Exit(_Graph);
				}
			}

			/// <summary>
			/// Applies the dialog's limits, colours and grid flag and forces a redraw; UpdateScale
			/// normalises the limits.
			/// </summary>
			public void ApplyProperties(GraphProperties graphProperties)
			{
				UpdateScale(graphProperties.GraphMin, graphProperties.GraphMax);
				UpdateBackColor(graphProperties.GraphBackColor);
				UpdateGridColor(graphProperties.GraphGridColor);
				UpdateGridEnable(graphProperties.GridEnable);
				_NeedsUpdateGraph = true;
				_Graph.Invalidate();
			}
			/// <summary>
			/// Rebuilds _CurrentCounters from the dialog's ordered active names, with colours and
			/// scales matched by index. An existing entry with the same name is reused with new
			/// colour, pens and scale, so it keeps its sample history. A new name is looked up in
			/// the catalogue, and names not found there are dropped. UpdateCounterList then
			/// renumbers the grid rows.
			/// </summary>
			public void ApplyCounters(CountersDialog countersDialog)
			{
				CounterEntryClass[] OldCounters=new CounterEntryClass[_CurrentCounters.Count];
				int i=0;
				foreach(object o in _CurrentCounters)
				{
					CounterEntryClass CounterEntry=(CounterEntryClass) o;

					OldCounters[i++]=CounterEntry;
				}
				_CurrentCounters.Clear();

				CounterEntryClass newEntry;

				newEntry=null;
			
				for(i=0;i<countersDialog.ActiveCounters.Items.Count;i++)
				{
					string val=(string) countersDialog.ActiveCounters.Items[i];
					newEntry=null;
					foreach(CounterEntryClass OldCounter in OldCounters)
					{
						CounterEntryClass CounterEntry=OldCounter;
						if(CounterEntry.Name==val)
						{
							newEntry=CounterEntry;
							break;
						}
					}
					if(newEntry != null)
					{
						newEntry.LineColor = (Color) countersDialog.ActiveColors[i];
						newEntry.CounterPen = new Pen( newEntry.LineColor );
						newEntry.HighlightPen = new Pen( newEntry.LineColor, 3 );
						newEntry.Scale = (float) countersDialog.ActiveScales[i];
					}
					else
					{
						int counterID=-1;
						string counterFormat=string.Empty;

						foreach(Counter tmpCounter in _CounterEntries)
						{
							if(tmpCounter.Name==val)
							{
								if(tmpCounter.ID==CumulativeFramesPerSecondID)
								{
									// make sure the counter is reset unless the counter has already been selected
									_CumulativeSum=0;
									_CumulativeCount=0;
									_CumulativeMax=Single.MinValue;
									_CumulativeMin=Single.MaxValue;
								}
								counterID=tmpCounter.ID;
								counterFormat=tmpCounter.Format;
								break;
							}
						}
						if(counterID >= 0)
							newEntry=new CounterEntryClass(counterID,(float) countersDialog.ActiveScales[i],(Color) countersDialog.ActiveColors[i],false,val,counterFormat);
					}
					if(newEntry != null)
					{
						lock(_CurrentCounters)
						{
							_CurrentCounters.Add(newEntry);
						}
					}
				}

				UpdateCounterList();
			}

			/// <summary>
			/// Fills the Minimum, Maximum, Average and Current cells of every row. Cells are
			/// indexed by Counter.Function values, which must line up with grid columns 3 to 6 from
			/// InitializeComponent. Paused, the document computes each statistic at the cursor;
			/// live, they come from the 100-slot ring, ignoring NaN slots.
			/// </summary>
			private void UpdateStats()
			{
				lock(_Counters)
				{
					if(_IsPaused)
					{
						// One pass per statistic: after each document call, the row loop reads
						// Value1/Count1 of every entry as that statistic.
						for(int s=(int) Counter.Function.Minimum;s<(int) Counter.Function.LastDisplay;s++)
						{
							switch(s)
							{
								case (int) Counter.Function.Minimum:
								case (int) Counter.Function.Maximum:
								case (int) Counter.Function.Average:
									_SysMonDoc.CounterStats(s,_CursorFrame,_CurrentCounters);
									break;
								case (int) Counter.Function.Current:
									// Current averages the frames covered by one pixel column at
									// the cursor, e.g. 4 frames at _FramesPerPixel 4.
									if(_FramesPerPixel>1)
										_SysMonDoc.AverageCounters(_CursorFrame,_CursorFrame+(int) _FramesPerPixel,_CurrentCounters);
									else
										_SysMonDoc.AverageCounters(_CursorFrame,_CursorFrame+1,_CurrentCounters);
									break;
							}
						
							for(TreeGridRow aRow=_Counters.FirstItem;aRow!=null;aRow=aRow.NextItem)
							{
								if(aRow.Event>=_CurrentCounters.Count)
									continue;

								CounterEntryClass CounterEntry=(CounterEntryClass) _CurrentCounters[aRow.Event];

								float Value;
								string Text;

								if(CounterEntry.ID==FramesPerSecondID)
								{
									Value=CounterEntry.Count1/CounterEntry.Value1;
									Text=Value.ToString(CounterEntry.Format);

									// Inverting reverses order, so the frame-rate counter's lowest
									// stored value is its highest rate and goes in the Maximum
									// cell, and the other way round.
									if(s==(int) Counter.Function.Minimum)
										aRow.Cell[(int) Counter.Function.Maximum] = Text;
									else if(s==(int) Counter.Function.Maximum)
										aRow.Cell[(int) Counter.Function.Minimum] = Text;
									else
										aRow.Cell[s] = Text;
								}
								else
								{
									Value=CounterEntry.Value1/CounterEntry.Count1;
									Text=Value.ToString(CounterEntry.Format);
									aRow.Cell[s] = Text;
								}
							}
						}
					}
					else
					{
						for(TreeGridRow aRow=_Counters.FirstItem;aRow!=null;aRow=aRow.NextItem)
						{
							float value=0,count=0;
							float min=Single.MaxValue,max=Single.MinValue;
							if(aRow.Event>=_CurrentCounters.Count)
								continue;

							CounterEntryClass CounterEntry=(CounterEntryClass) _CurrentCounters[aRow.Event];

							for(int i=0;i<100;i++)
							{
								if(!Single.IsNaN(CounterEntry.Data[i]))
								{
									value+=CounterEntry.Data[i];
									count++;
									if(CounterEntry.Data[i]<min)
										min=CounterEntry.Data[i];
									if(CounterEntry.Data[i]>max)
										max=CounterEntry.Data[i];
								}
							}

							// Current is the newest slot, one before _NextDataSlot.
							int slotNumber=_NextDataSlot-1;
							if(slotNumber < 0) 
								slotNumber=99;

							// The cumulative row shows the running totals and leaves Current
							// empty.
							if(CounterEntry.ID==CumulativeFramesPerSecondID)
							{
								aRow.Cell[(int) Counter.Function.Current]=string.Empty;
								aRow.Cell[(int) Counter.Function.Average]=(_CumulativeSum/_CumulativeCount).ToString(CounterEntry.Format);
								aRow.Cell[(int) Counter.Function.Maximum]=_CumulativeMax.ToString(CounterEntry.Format);
								aRow.Cell[(int) Counter.Function.Minimum]=_CumulativeMin.ToString(CounterEntry.Format);
							}
							else if(CounterEntry.ID==FramesPerSecondID)
							{
								// Each tick with a new frame-rate sample adds its rate to the
								// running sum and widens the cumulative minimum and maximum using
								// the ring's inverted extremes.
								if(!Single.IsNaN(CounterEntry.Data[slotNumber]))
								{
									_CumulativeCount++;
									_CumulativeSum+=(1.0/CounterEntry.Data[slotNumber]);
									_CumulativeMin=Math.Min(_CumulativeMin,(float) (1.0/max));
									_CumulativeMax=Math.Max(_CumulativeMax,(float) (1.0/min));
								}

								if(Single.IsNaN(CounterEntry.Data[slotNumber]))
									aRow.Cell[(int) Counter.Function.Current]=string.Empty;
								else
									aRow.Cell[(int) Counter.Function.Current]=(1/CounterEntry.Data[slotNumber]).ToString(CounterEntry.Format);

								// count/value is the inverse of the mean stored value, not the
								// mean of the rates: samples 0.02 and 0.04 give 2/0.06 = 33.3, not
								// (50 + 25)/2 = 37.5.
								if(count>0)
									aRow.Cell[(int) Counter.Function.Average]=(count/value).ToString(CounterEntry.Format);
								else
									aRow.Cell[(int) Counter.Function.Average]=aRow.Cell[(int) Counter.Function.Current];

								if(min==Single.MaxValue)
									aRow.Cell[(int) Counter.Function.Maximum]=string.Empty;
								else
									aRow.Cell[(int) Counter.Function.Maximum]=((1/min)).ToString(CounterEntry.Format);

								if(max==Single.MinValue)
									aRow.Cell[(int) Counter.Function.Minimum]=string.Empty;
								else
									aRow.Cell[(int) Counter.Function.Minimum]=((1/max)).ToString(CounterEntry.Format);
							}
							else
							{
								if(Single.IsNaN(CounterEntry.Data[slotNumber]))
									aRow.Cell[(int) Counter.Function.Current]=string.Empty;
								else
									aRow.Cell[(int) Counter.Function.Current]=(CounterEntry.Data[slotNumber]).ToString(CounterEntry.Format);
						
								if(count>0)
									aRow.Cell[(int) Counter.Function.Average]=(value/count).ToString(CounterEntry.Format);
								else
									aRow.Cell[(int) Counter.Function.Average]=aRow.Cell[(int) Counter.Function.Current];

								if(min==Single.MaxValue)
									aRow.Cell[(int) Counter.Function.Minimum]=string.Empty;
								else
									aRow.Cell[(int) Counter.Function.Minimum]=min.ToString(CounterEntry.Format);

								if(max==Single.MinValue)
									aRow.Cell[(int) Counter.Function.Maximum]=string.Empty;
								else
									aRow.Cell[(int) Counter.Function.Maximum]=max.ToString(CounterEntry.Format);
							}
						}
					}
					// Only the four statistic columns are repainted.
					_Counters.InvalidateColumn(3);
					_Counters.InvalidateColumn(4);
					_Counters.InvalidateColumn(5);
					_Counters.InvalidateColumn(6);
				}
			}

			/// <summary>
			/// The selection decides which counter is drawn last and highlighted, so the bitmap is
			/// rebuilt.
			/// </summary>
			private void _Counters_SelectionChanged( object sender, EventArgs e )
			{
				UpdateGraph();
				_Graph.Invalidate();
			}


			/// <summary>
			/// When the bitmap is stale or the wrong size, it is rebuilt and another paint is
			/// requested instead of drawing now. Otherwise the bitmap is copied as it is and the
			/// cursor is drawn over it.
			/// </summary>
			private void _Graph_Paint(object sender, PaintEventArgs e)
			{
				Monitor.Enter(_Graph);
				try
				{

					// This is under a monitor, because it is accessed from
					// Tick's thread. Since both functions lock it right away,
					// I don't think it will cause any problems.
					if(_NeedsUpdateGraph || _OffscreenImage==null || _OffscreenImage.Size != _Graph.Size)
					{
	            
						UpdateGraph();
						_Graph.Invalidate();
						_NeedsUpdateGraph = false;
						return;
					}

					if(_OffscreenImage!=null)
						e.Graphics.DrawImageUnscaled( _OffscreenImage, 0, 0 );

					DrawCursor(e.Graphics);
				}
				finally
				{
					Monitor.Exit(_Graph);
				}
			}
			/// <summary>
			/// Paused only: draws the red cursor line, refreshes the grid statistics for the cursor
			/// and labels it. Above one frame per pixel the label gives the range covered, e.g.
			/// cursor 100 at _FramesPerPixel 4 shows GetFrame(100) to GetFrame(103).
			/// </summary>
			private void DrawCursor(Graphics grfx)
			{
				if(_IsPaused==false)
					return;
				int i=FrameToPixel(_CursorFrame);
				grfx.DrawLine(Pens.Red,i,0,i,_Graph.Height-1);
				UpdateStats();
				if(_FramesPerPixel>1)
					_CursorText.Text="Frames "+_SysMonDoc.GetFrame(_CursorFrame).ToString()+" - "+_SysMonDoc.GetFrame(_CursorFrame+(int) _FramesPerPixel-1).ToString();
				else
					_CursorText.Text="Frame "+_SysMonDoc.GetFrame(_CursorFrame).ToString();
			}
			/// <summary>
			/// Erases the cursor by copying the whole bitmap back over the control.
			/// </summary>
			private void UndrawCursor(Graphics grfx)
			{
				if(_IsPaused==false || _OffscreenImage==null)
					return;
				int i=FrameToPixel(_CursorFrame);
				grfx.DrawImageUnscaled(_OffscreenImage,0,0);
			}
			/// <summary>
			/// Also wired to MouseMove, so dragging with the left button held moves the paused
			/// cursor continuously. A right-click shows the menu for the current mode, and the
			/// cursor frame is clamped to the document's frames.
			/// </summary>
			private void _Graph_MouseDown(object sender, MouseEventArgs mea)
			{
				if(mea.Button==MouseButtons.Right)
				{
					if(_IsPaused)
						_PausedContext.Show((Control) sender, new Point(mea.X, mea.Y));
					else
						_SysMonContext.Show((Control) sender, new Point(mea.X, mea.Y));
				}
				else if(mea.Button==MouseButtons.Left && _IsPaused)
				{
					Graphics grfx=_Graph.CreateGraphics();
					UndrawCursor(grfx);
					
					_CursorFrame=PixelToFrame(mea.X);
					if(_CursorFrame>=_SysMonDoc.FrameCount)
						_CursorFrame=_SysMonDoc.FrameCount-1;
					if(_CursorFrame<0)
						_CursorFrame=0;
					DrawCursor(grfx);
				}
			}
			private void _Scale_MouseDown(object sender, MouseEventArgs mea)
			{
				if(mea.Button==MouseButtons.Right)
				{
					_SysMonContext.Show( (Control) sender, new Point(mea.X, mea.Y) );
				}
			}
			private void _GraphPad_MouseDown(object sender, MouseEventArgs mea)
			{
				if(mea.Button==MouseButtons.Right)
				{
					_SysMonContext.Show( (Control) sender, new Point(mea.X, mea.Y) );
				}
			}
			private void _TextBoxPanel_MouseDown(object sender, MouseEventArgs mea)
			{
				if(mea.Button==MouseButtons.Right)
				{
					_SysMonContext.Show( (Control) sender, new Point(mea.X, mea.Y) );
				}
			}
			
			/// <summary>
			/// Handler for the Graph &gt; Scale To Data menu item.
			/// </summary>
			private void menuItem12_Click(object sender, System.EventArgs e)
			{
				AdjustGraphScale();
			}

			private void menuItem13_Click(object sender, System.EventArgs e)
			{
				GraphProperties dlg = new GraphProperties(this,_GraphMin,_GraphMax,_CurrentCounters,true);
				if(dlg.ShowDialog(this) == DialogResult.OK)
					ApplyProperties(dlg);
			}

			private void menuItem14_Click(object sender, System.EventArgs e)
			{
				CountersDialog dlg = new CountersDialog(_CurrentCounters,this);
				if(dlg.ShowDialog(this) == DialogResult.OK)
					ApplyCounters(dlg);
			}

			/// <summary>
			/// The selected row's Event is its index into _CurrentCounters.
			/// </summary>
			private void menuItem15_Click(object sender, System.EventArgs e)
			{
				if(_Counters.SelectedItem != null)
				{
					int Event=_Counters.SelectedItem.Event;
					lock(_CurrentCounters)
					{
						_CurrentCounters.RemoveAt(Event);
					}
					UpdateCounterList();
				}
			}

			private void menuItem16_Click(object sender, System.EventArgs e)
			{
				TopLevelControl.Cursor=Cursors.WaitCursor;

				lock(_CurrentCounters)
				{
					_CurrentCounters.Clear();
				}
				UpdateCounterList();
				TopLevelControl.Cursor=Cursors.Default;
			}

		
		/// <summary>
		/// Remove Selected is enabled whenever the Counters menu opens; its click handler checks
		/// for a selection itself.
		/// </summary>
		private void menuItem11_Popup(object sender, System.EventArgs e)
		{
			menuItem15.Enabled=true;
		}

			/// <summary>
			/// Active views only: saves settings, resumes a paused target and, when the start
			/// command last succeeded (_StartCounters false), sends the stop command, ignoring
			/// failures. The main window is notified last.
			/// </summary>
			private void SysMonView_Closed(object sender,EventArgs e)
			{
				if(_SysMonDoc.IsActive)
				{
					SetSysMonRegistry();
					if(_IsPaused)
						ResumeDevkit();
					if(_StartCounters==false)
					{
						try
						{
							StopCounters();
						}
						catch(Exception)
						{
							;
						}
					}
					this.MainWindow.SysMonClosed();
				}
			}

			/// <summary>
			/// Leaves half a font height free above and to the right of the graph, and room below
			/// for the scroll bar.
			/// </summary>
			private void _GraphPad_Resize(object sender, EventArgs e)
			{
				_Graph.Width=_GraphPad.Width-_GraphPad.Font.Height/2;
				_Graph.Height=_GraphPad.Height-_HBar.Height-_GraphPad.Font.Height/2;
				_Graph.Location=new Point(0,_GraphPad.Font.Height/2);
			}

			/// <summary>
			/// Draws the value labels for the vertical range and records their positions. The
			/// division count follows the panel's height, the decimals follow the range, and the
			/// panel's width is set to fit the widest label.
			/// </summary>
			private void _Scale_Paint(object sender, PaintEventArgs e)
			{
				Graphics grfx=_Scale.CreateGraphics();
				float incv,inch;
				int gpheight=_HBar.Height-_Scale.Font.Height/2;
				int scheight=_Scale.Height-gpheight;
				// Labels fall every two font heights; e.g. a usable height of 400 with a 13-pixel
				// font gives 15 divisions.
				int divs=(int) (((float) scheight/(float) _Scale.Font.Height)/2f);
				if((divs==0))
					return;
				float deltaY = (scheight - _Scale.Font.Height)/(float) divs;
				float maxWidth = 0;

				incv=0;

				string Prev=null;
				string Format=null;
				bool Done=false;
				int DP=-1;
			
				// Picks the fewest decimals (f0, f1, ...) at which no two neighbouring labels
				// print the same. E.g. range 0 to 1 in 4 divisions prints "1" for both 1 and 0.75
				// at f0, so f1 is tried next.
				while(!Done)
				{
					DP++;
					Format="f"+DP;
					Done=true;
					for(int i=0;i<=divs;i++,incv=i*deltaY)
					{
					
						inch=(((float) (divs-i))/(float) divs)*_GraphMax + (((float) i)/(float) divs)*_GraphMin;
						string val=inch.ToString(Format);
						if(val==Prev)
						{
							Done=false;
							break;
						}
						else
							Prev=val;
					}
				}

				incv=0;

				for(int i = 0; i <= divs; i++, incv = i*deltaY)
				{
					inch=(((float) (divs-i))/(float) divs)*_GraphMax + (((float) i)/(float) divs)*_GraphMin;
					float scaleWidth = grfx.MeasureString( inch.ToString(Format), _Scale.Font ).Width;
					if(scaleWidth > maxWidth)
						maxWidth = scaleWidth;
				}

				// Resizes to the widest label plus 3 pixels; since the panel is docked left, this
				// moves the graph pad.
				_Scale.Width = (int) (maxWidth + 3);

				StringFormat LabelFormat = new StringFormat();
				LabelFormat.Alignment=StringAlignment.Far;
				LabelFormat.LineAlignment=StringAlignment.Center;

				incv=0;
				_LabelPositions.Clear();
				for(int i = 0; i <= divs; i++, incv = i*deltaY)
				{
					inch=(((float) (divs-i))/(float) divs)*_GraphMax + (((float) i)/(float) divs)*_GraphMin;
					grfx.DrawString( inch.ToString(Format), _Scale.Font, Brushes.Black, new RectangleF(0, incv, maxWidth, Font.Height), LabelFormat);
					// Each label's top y is stored for the graph's horizontal grid lines.
					_LabelPositions.Add((int) incv);
				}
		}

		private void _Scale_Resize(object sender, EventArgs e)
		{
			_Scale.Invalidate();
		}

			/// <summary>
			/// Scrolls the paused view when the cursor has left it, by the distance past the edge
			/// plus 20 pixels, converted to frames (at least one) and clamped to the scroll range.
			/// E.g. a cursor at Width+3 with _FramesPerPixel 1 scrolls right 23 frames. The scroll
			/// handler is called directly, because setting Value in code raises no Scroll event;
			/// the return value says whether it scrolled.
			/// </summary>
			private bool MakeCursorVisible(object sender)
			{
				int Pixel = FrameToPixel(_CursorFrame);

				if(Pixel<0)
				{
					int Value = _HBar.Value - Math.Max(1,(int) ((20+Pixel)*_FramesPerPixel));

					Value=Math.Max(Value,_HBar.Minimum);
					Value=Math.Min(Value,_HBar.Maximum-_HBar.LargeChange);

					ScrollEventArgs args=new ScrollEventArgs(ScrollEventType.ThumbTrack,Value);
					_HBar_Scroll(sender,args);
					_HBar.Value=Value;

					UpdateGraph();
					_Graph.Invalidate();
					return(true);
				}
				else if(Pixel>=_Graph.Width)
				{
					int Value=_HBar.Value + Math.Max(1,(int) ((20+Pixel-_Graph.Width)*_FramesPerPixel));

					Value=Math.Max(Value,_HBar.Minimum);
					Value=Math.Min(Value,_HBar.Maximum-_HBar.LargeChange);
					ScrollEventArgs args=new ScrollEventArgs(ScrollEventType.ThumbTrack,Value);
					_HBar_Scroll(sender,args);
					_HBar.Value=Value;

					UpdateGraph();
					_Graph.Invalidate();
					return(true);
				}
				else
					return(false);

			}

			/// <summary>
			/// Handles keys from the grid and the Pause button. Delete removes the selected counter
			/// in either mode. While paused, the arrows move the cursor and scroll to keep it
			/// visible, and the zoom keys change _FramesPerPixel; Up, Down, PageUp and PageDown do
			/// nothing.
			/// </summary>
			private void _Counters_KeyDown(object sender, KeyEventArgs e)
			{
				if (e.KeyData == Keys.Delete && _Counters.SelectedItem != null)
					{
					e.Handled = true;
					lock(_CurrentCounters)
					{
						_CurrentCounters.RemoveAt(_Counters.SelectedItem.Event);
					}
					UpdateCounterList();
				}

				if(_IsPaused)
				{
					Graphics grfx;
					switch(e.KeyCode)
					{
						case Keys.Left:
							grfx=_Graph.CreateGraphics();
							UndrawCursor(grfx);
							// Steps by one pixel column's worth of frames, at least one, and never
							// below frame 1.
							_CursorFrame-=(int)Math.Max(1,_FramesPerPixel);
							if(_CursorFrame<1)
								_CursorFrame=1;
							MakeCursorVisible(sender);
							DrawCursor(grfx);
							break;
						case Keys.Right:
							grfx=_Graph.CreateGraphics();
							UndrawCursor(grfx);
							_CursorFrame+=(int)Math.Max(_FramesPerPixel,1);
							if(_CursorFrame>=_SysMonDoc.FrameCount)
								_CursorFrame=_SysMonDoc.FrameCount-1;
							MakeCursorVisible(sender);
							DrawCursor(grfx);
							break;
						case Keys.Up:
							break;
						case Keys.Down:
							break;
						case Keys.PageUp:
							break;
						case Keys.PageDown:
							break;
						case Keys.Add:
						case Keys.Oemplus:
							// Zoom in halves frames per pixel while above 0.004, zoom out doubles
							// while below 250, and Space or Escape return to one frame per pixel.
							if(_FramesPerPixel > 0.004)
								ChangeFrameScale(_FramesPerPixel/2);
							break;
						case Keys.OemMinus:
						case Keys.Subtract:
							if(_FramesPerPixel < 250)
								ChangeFrameScale(_FramesPerPixel*2);
							break;
						case Keys.Space:
						case Keys.Escape:
							ChangeFrameScale(1);
							break;
					}
				}
			}

			/// <summary>
			/// Shows the bar only when there are more frames than fit. Value total-visible puts the
			/// newest frame at the right edge, which with Maximum total-1 and LargeChange visible
			/// is the bar's last position. E.g. 1000 frames with 400 visible give Value 600 and
			/// SmallChange 12.
			/// </summary>
			void InitScrollBar(int total,int visible)
			{
				if(total>visible)
				{
					_HBar.Visible=true;
					_HBar.Maximum=total-1;
					_HBar.Minimum=0;
					_HBar.LargeChange=visible;
					_HBar.SmallChange=Math.Max(1,_HBar.LargeChange/32);
					_HBar.Value=total-visible;
				}
				else
				{
					_HBar.Visible=false;
					_HBar.Value=0;
				}
			}
			/// <summary>
			/// Changes the zoom while keeping the cursor at the same pixel. It compares the frame
			/// now under the cursor's old pixel with the cursor frame, shifts the scroll position
			/// by the difference and clamps it; the bar is hidden when everything fits. The bitmap
			/// width is read, so the bitmap must have been drawn once.
			/// </summary>
			void ChangeFrameScale(float newScale)
			{
				int oldCursorPixel=FrameToPixel(_CursorFrame);
				_FramesPerPixel=newScale;
				int visibleFrames=(int) (_OffscreenImage.Width*_FramesPerPixel);
				if(visibleFrames>=_SysMonDoc.FrameCount)
				{
					_HBar.Value=0;
					_HBar.Visible=false;
					UpdateGraph();
					_Graph.Invalidate();
				}
				else
				{
					_HBar.Visible=true;
					_HBar.Maximum=_SysMonDoc.FrameCount-1;
					_HBar.Minimum=0;
					_HBar.LargeChange=visibleFrames;
					_HBar.SmallChange=Math.Max(1,_HBar.LargeChange/32);
				
					// E.g. Value 100, zoom from 2 to 1, cursor frame 300 at pixel 100: pixel 100
					// is now frame 200, so Value becomes 100 - (200 - 300) = 200 and frame 300 is
					// again at pixel 100.
					int cursorFrame=PixelToFrame(oldCursorPixel);
					int newValue=_HBar.Value-(cursorFrame-_CursorFrame);
					_HBar.Value=Math.Max(0,Math.Min(_HBar.Maximum-_HBar.LargeChange,newValue));

					UpdateGraph();
					_Graph.Invalidate();
				}
			}
			// This should be under a lock of some kind if it is ever performed by
			// multiple threads if it ever needs to enable/disable more counters
			// in a single call.
			private bool EnableCounters()
			{
				if(!_ParentWindow.XDKConnection.Connect())
				{
					throw(new Exception());
				}

				string		Response;

				// Sends one "pixcmd y" per selected counter, with its ID as eight lowercase hex
				// digits (255 becomes 000000ff). Any reply other than the exact OK text throws and
				// leaves _CountersDirty set, so the next tick resends the whole list.
				String		CommandStringTemplate="pixcmd y {0}";

				foreach(CounterEntryClass CounterEntry in _CurrentCounters)
				{
					_ParentWindow.XDKConnection.SendGenericTextCommand(String.Format(CommandStringTemplate,CounterEntry.ID.ToString("x8")),out Response);
					if(Response!="200- OK")
						throw(new Exception());
				}

				_CountersDirty=false;

				return true;
			}

			/// <summary>
			/// Waits for any running tick, then sends "pixcmd s" and saves a final capture block
			/// into the document for the paused view. Capture is disabled in the parent window only
			/// on success; any failure returns false.
			/// </summary>
			private bool PauseDevkit()
			{
				// Sleeps 1 ms up to 1000 times while a tick runs, and gives up if one is still
				// running.
				for(int i=0;i<1000;i++)
				{
					if(_InTick==false)
						break;
					Thread.Sleep(1);
				}
				if(_InTick)
					return(false);

				try
				{
					// The connection object is locked around the command and the fetch, so other
					// code locking it cannot interleave its own commands.
					lock(_ParentWindow.XDKConnection)
					{
						if(!_ParentWindow.XDKConnection.Connect())
						{
							throw(new Exception());
						}
						string Response;
					
						_ParentWindow.XDKConnection.SendGenericTextCommand("pixcmd s",out Response);
						if(Response!="200- OK")
							throw(new Exception());

						// The paused view and the summary are drawn from this saved block.
						uint[] SampleBlock=GetCaptureBlock();
						_SysMonDoc.SaveCaptureBlock(SampleBlock);
					}
				}
				catch(Exception)
				{
					return(false);
				}

				_ParentWindow.SetCaptureEnable(false);
				return(true);
			}
			/// <summary>
			/// Waits for any running tick, clears the cursor label and sends "pixcmd g". Capture is
			/// enabled again in the parent window only if the reply is the exact OK text.
			/// </summary>
			private bool ResumeDevkit()
			{
				// Sleep(0) yields the rest of the time slice; unlike PauseDevkit, this wait has no
				// time limit.
				while(_InTick)
					Thread.Sleep(0);

				_CursorText.Text="";

				try
				{
					lock(_ParentWindow.XDKConnection)
					{
						if(!_ParentWindow.XDKConnection.Connect())
						{
							throw(new Exception());
						}

						string Response;

						_ParentWindow.XDKConnection.SendGenericTextCommand("pixcmd g",out Response);
						if(Response!="200- OK")
							throw(new Exception());
					}
				}
				catch(Exception)
				{
					return(false);
				}

				_ParentWindow.SetCaptureEnable(true);
				return(true);
			}

			/// <summary>
			/// Toggles between live and paused. On success it switches the button text and flags;
			/// on failure it reports an error and the mode stays unchanged.
			/// </summary>
			private void _PauseButton_MouseDown(object sender, MouseEventArgs e)
			{
				// Disabled while the command runs so a second click cannot start another;
				// re-enabled in finally.
				_PauseButton.Enabled=false;
				try
				{
					if(_IsPaused==false)
					{
						if(PauseDevkit())
						{
							_PauseButton.Text="Resume";
							_IsPaused=true;
							_FirstPauseRedraw=true;
							_NeedsGraphSummaryUpdate=true;
							_NeedsUpdateGraph = true;
							_Graph.Invalidate();
						}
						else
							PixMessageBox.Error("Unable to pause the running title.","");
					}
					else
					{
						if(ResumeDevkit())
						{
							_PauseButton.Text="Pause";
							_IsPaused=false;
							// The live ring graph has no scroll bar; the next tick redraws it.
							_HBar.Visible=false;
						}
						else
							PixMessageBox.Error("Unable to resume the running title.","");
					}
				}
				finally
				{
					_PauseButton.Enabled=true;
				}
			}

			/// <summary>
			/// Scrolling changes which frames FrameToPixel maps onto the bitmap, so the paused view
			/// is redrawn.
			/// </summary>
			private void _HBar_Scroll(object sender, ScrollEventArgs e)
			{
				UpdateGraph();
				_Graph.Invalidate();
			}

			/// <summary>
			/// Lays out the grid again whenever the view becomes visible.
			/// </summary>
			private void SysMonView_VisibleChanged(object sender, EventArgs e)
			{
				if(Visible)
					 _Counters.ResizeAndRedraw();
			}

		/// <summary>
		/// Menu equivalents of the Escape, + and - keys, with the same limits.
		/// </summary>
		private void _MenuItemReset_Click(object sender, EventArgs e)
		{
			ChangeFrameScale(1);
		}

		private void _MenuItemZoomIn_Click(object sender, EventArgs e)
		{
			if(_FramesPerPixel > 0.004)
				ChangeFrameScale(_FramesPerPixel/2);
		}

		private void _MenuItemZoomOut_Click(object sender, EventArgs e)
		{
			if(_FramesPerPixel < 250)
				ChangeFrameScale(_FramesPerPixel*2);
		}
		#endregion
	}
}
