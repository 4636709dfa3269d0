using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;

namespace Pix
{
    // The EmulatorView represents what you see after clicking on the emulator button.  It consists of
    // TreeGrid, including a containing EmulatorView referring to the outer EmulatorView, a Timeline,
    // and then a regular pixVersion
    public class EmulatorView : View
    {
        private System.Windows.Forms.Splitter _Splitter1;
        private System.Windows.Forms.Splitter _Splitter2;
        private ImageCursorPanel            _ImagePanel;
        private TextureCursorPanel          _TexturePanel;
        private D3DStateListView            _D3DStateList;
        private GPUStateListView            _GPUStateList;
        private CommandListView             _CommandList;
        private D3DConstantListView         _D3DConstantList;
        private GPUConstantListView         _GPUConstantList;
        private ShaderTextView              _ShaderText;
        private MeshViewer                  _MeshViewer;
        private Debugger                    _Debugger;
        private DetachableTabControl        _Tabs;
        private System.Windows.Forms.TabPage _FrameBufferPage;
        private System.Windows.Forms.TabPage _D3DStatePage;
        private System.Windows.Forms.TabPage _GPUStatePage;
        private System.Windows.Forms.TabPage _CommandPage;
        private System.Windows.Forms.TabPage _D3DConstantPage;
        private System.Windows.Forms.TabPage _GPUConstantPage;
        private System.Windows.Forms.TabPage _ShaderTextPage;
        private System.Windows.Forms.TabPage _TexturesPage;
        private System.Windows.Forms.TabPage _MeshPage;
        private System.Windows.Forms.TabPage _DebuggerPage;
        // Emulator Stuff
        private System.Windows.Forms.Panel  _EmulatorPanel;
        private System.Windows.Forms.Button _EmulatorButton;
        private System.Windows.Forms.Button _EmulatorAbortButton;
        private System.Windows.Forms.Label  _EmulatorAbortMessage;
        private EmulatorStatus              _EmulatorStatusForm;
        private int                         _EmulatorRenderCount = 0;
        private Thread                      _EmulatorStatusThread;
        private TreeGridRow                 _CurrentTreeGridRow;
        private float                       _CurrentCursorValue;

        // This is basically the main event grid.  It allows the user to see the structure
        // of the frames being rendered, and gives access to the inner pixViews at leaf nodes
        private EmulatorTreeGrid            _TreeGridPanel;

        // An outer SnapTree window needs access to relevant outer data
        [CLSCompliant(false)]
        public EmulatorDoc                  _ParentDoc;

        // Variables tracking the emulator status
        private bool                        _IsEmulatorRendering = false;
        private bool                        _IsEmulatorAborting = false;
        private Thread                      _EmulatorThread;
        private bool                        _InBroadcastEvent = false;
        private Bitmap                      _CurrentBitmap;
        private MainWindow                  _ParentWindow;
        private TimelinePanel               _TimelinePanel;
        private Label                       _TimelineStatus;
        private Panel                       _UpperPanel;

        private System.ComponentModel.IContainer components = null;

        public bool IsEmulatorRendering
        {
            get { return _IsEmulatorRendering; }
            set { _IsEmulatorRendering = value; }
        }

        public bool IsEmulatorAborting
        {
            get { return _IsEmulatorAborting; }
            set { _IsEmulatorAborting = value; }
        }

        public Thread EmulatorThread
        {
            get { return _EmulatorThread; }
            set { _EmulatorThread = value; }
        }

        public EmulatorTreeGrid TreeGridPanel
        {
            get { return _TreeGridPanel; }
        }

        public Debugger DebuggerTab
        {
            get { return _Debugger; }
        }
        public DetachableTabControl Tabs
        {
            get { return _Tabs; }
        }

        int _PreviousWidth = -1;
        int _PreviousHeight = -1;

        public EmulatorView(PixDoc document, MainWindow parent)
            : base(document, parent)
        {
            // InitializeComponent passes _ParentDoc and _ParentWindow to the child panels, so both
            // must be set before it runs.
            _ParentDoc = (EmulatorDoc)document;
            _ParentWindow = parent;
            InitializeComponent();

            // Adding a timeline requires a panel for it to live in
            _TimelinePanel = new TimelinePanel(_TreeGridPanel, 10, 11, new string[] { "GPU" },
                                               -1, -1);
            _TimelinePanel.BackColor = SystemColors.Window;
            _TimelinePanel.Dock = DockStyle.Top;
            _TimelinePanel.Location = new Point(0, 0);
            _TimelinePanel.CursorTime = 0;
            _TimelinePanel.CursorLabel = "                ";
            _TimelinePanel.TimeChanged += new TimelinePanel.TimeChangedHandler(_TimelinePanel_TimeChanged);
            _TimelinePanel.AdjustSize(TimelineAdjustSize.TimelineReset);
            _UpperPanel.Controls.Add(_TimelinePanel);
            // Enough height for the timeline plus the status label. UpdateTimeline may later
            // change the label height.
            _UpperPanel.Height = _TimelinePanel.Height + _TimelineStatus.Height;
            
            _TreeGridPanel.ParentDoc = document;
            _ShaderText.SetHeight(parent.ClientRectangle.Height);
            ViewName = Loc.Get("C-ModelView");
            SetWindowText();
            IsAnchorView = true;

            _Tabs.SelectedTab = _FrameBufferPage;
            _Tabs.Resize += new EventHandler(_Tabs_Resize);

            _EmulatorRenderCount = 0; // Renders are counted to see if a late render neds to update
            // _EmulatorStatusForm is still null here, so only the buttons, the timeline label and
            // a cursor broadcast are affected.
            FinishEmulatorRender(); // This just sets up the Emulator Buttons properly

            // This code handles the initial maximized state of the EmulatorView.  It works by
            // allowing the client window to grow as mush as it wants the first time its screen
            // is redrawn.  If no width is established, I just use the width of the MainWindow.
            Resize += new EventHandler(EmulatorView_Resize);
            Activated += new EventHandler(EmulatorView_Activated);
        }

        /*
         * The entire emulator scene must render before we can know about the durations of any of
         * its events.  Then we can know the total rendering time for the scene.
         */
        private void UpdateTimeline()
        {
            float totalTime = _TimelinePanel.CalculateTimeScale();

            // Need to update the rendering estimate label as well
            if (_ParentDoc.HasSceneBeenRendered() == true && totalTime > 0)
                _TimelineStatus.Text = String.Format(Loc.Get("RoughEstimate"),
                                                     totalTime*0.000001f, 1.0f / (totalTime * 0.000000001f));
            else
                _TimelineStatus.Text = Loc.Get("SubmitFrame");

            // Now we have to make sure the _TimelineStatus label is tall enough to hold its text
            Graphics g = _TimelineStatus.CreateGraphics();
            SizeF size = g.MeasureString(_TimelineStatus.Text, _TimelineStatus.Font);
            _TimelineStatus.Height = ((int)size.Height) + 6; // I don't know why 6 is needed instead of 4
        }

        public void PrepareToShow()
        {
            // Recalculating the timescale is surprisingly fast
            UpdateTimeline();
            _TreeGridPanel.SelectionChanged += new TreeGrid.SelectionChangedHandler(this._TreeGridPanel_SelectionChanged);
            // Selecting row 0 raises SelectionChanged, which now broadcasts the first event to
            // every view.
            _TreeGridPanel.SelectedItem = _TreeGridPanel.GetRow(0);
        }

        public void AfterShow()
        {
            _TreeGridPanel.ResizeAndRedraw();
        }

        // This is a callback for EmulatorInterface.cxx that lets us set a statistic
        [CLSCompliant(false)]
        public bool EmulatorSetStatistic(int eventId, uint type, float value)
        {            
            ((EmulatorDoc)ViewDocument).SetStat((int)type + 1, /* type == 0 is base data, skipped */
                                           eventId, value);
            // Returning false tells the native render loop to stop, so a cancel takes effect at
            // the next statistic.
            return !_IsEmulatorAborting;
        }

        // This is a callback for EmulatorInterface.cxx that lets us know an event is done
        // We use it to step forward in the Emulator Status dialog
        public bool EmulatorEventDone(int eventId)
        {
            // Called on the emulator thread, so UI work is queued to the UI thread. The status
            // form may already be closed when the delegate runs.
            BeginInvoke((MethodInvoker)delegate
            {
                _TreeGridPanel.ResizeAndRedraw();
                if (!_EmulatorStatusForm.IsDisposed)
                    _EmulatorStatusForm.EmulatorProgress.PerformStep();
            });
            return !_IsEmulatorAborting;
        }

        private void EmulatorRenderFrames()
        {
            // This naming convention is getting silly
            EmulatorInterface.StatCallback SetStat =
                new EmulatorInterface.StatCallback(this.EmulatorSetStatistic);
            EmulatorInterface.DoneCallback EventDone =
                new EmulatorInterface.DoneCallback(this.EmulatorEventDone);
            EmulatorInterface.ImageCallback ImageDone =
                new EmulatorInterface.ImageCallback(this._ParentDoc.EmulatorSetImage);
            EmulatorInterface.RenderDoneCallback RenderDone =
                new EmulatorInterface.RenderDoneCallback(this._ParentDoc.EmulatorRenderDone);

            EmulatorInterface.RenderEvents(ImageDone, SetStat, EventDone, RenderDone);

            // This method runs on the worker thread. Control updates must go through BeginInvoke,
            // and this also runs after an aborted render.
            BeginInvoke(new MethodInvoker(FinishEmulatorRender));
        }

        public void AbortEmulatorRender()
        {
            if (_IsEmulatorAborting || this.IsDisposed)
                return;
            // The flag is set before the status form closes, because Close raises
            // _EmulatorStatusForm_Closed, which calls back into this method and must return at the
            // guard above.
            _IsEmulatorAborting = true;
            Graphics g = _EmulatorAbortMessage.CreateGraphics();
            SizeF size = g.MeasureString(_EmulatorAbortMessage.Text, _EmulatorAbortMessage.Font);
            _EmulatorAbortMessage.Height = ((int)size.Height) + 4; // Make sure our text fits nicely
            _EmulatorAbortMessage.Width = (int)size.Width + 10;
            _EmulatorAbortMessage.Visible = true;
            _EmulatorAbortButton.Visible = false;
            _EmulatorStatusForm.Close();
            Activate();
        }

        // Set the form running the emulator according to the current state and start rendering
        public void StartEmulatorRender()
        {
            if (_IsEmulatorRendering)
                return;

            // This is used to track the thread so a late update can reset the appropriate button afterwards
            _EmulatorRenderCount++;

            _EmulatorAbortButton.Visible = true;
            _EmulatorAbortMessage.Visible = false;
            _EmulatorButton.Visible = false;
            _IsEmulatorRendering = true;
            _IsEmulatorAborting = false;

            // The Emulator is rendering so reflect this with the button visuals, and fire it up
            _EmulatorPanel.BackColor = Color.AliceBlue;
            _EmulatorAbortButton.BackColor = SystemColors.Control;
            
            // This form tracks emulator rendering progress and has a cancel button to kill an unwanted render
            _EmulatorStatusForm = ViewDocument.CreateEmulatorStatusView(this, ViewDocument, MainWindow);
            _EmulatorStatusForm.EmulatorProgress.Value = 0;
            _EmulatorStatusForm.EmulatorProgress.Minimum = 0;
            _EmulatorStatusForm.EmulatorProgress.Maximum = 1000; // This is for per mille
            
            // I express the step in per mille, and then just always do a discreet number of steps
            _EmulatorStatusForm.EmulatorProgress.Step = 1000 / _TreeGridPanel.RowCount;
            _EmulatorStatusForm.Closed += new System.EventHandler(this._EmulatorStatusForm_Closed);

            try
            {
                // Trying to move this loop into C# just caused horrible headaches.
                // Now we start a thread allowing a closure of pixyview tab to occur, and allowing
                // for the Emulator Status Form Updates thread to run
                _EmulatorThread = new Thread(this.EmulatorRenderFrames);
                // Background threads do not keep the process alive after the window closes.
                // Below-normal priority leaves the UI responsive during a long render.
                _EmulatorThread.Priority = ThreadPriority.BelowNormal;
                _EmulatorThread.IsBackground = true;
                _EmulatorThread.Start();
            }
            catch ( System.Exception excpt )
            {
                PixMessageBox.Error(Loc.Get("UnableC-ModelRendering"), excpt.ToString());
                FinishEmulatorRender();
                // Only plain Exception and SystemException are rethrown. Any more specific failure
                // is reported and the view is reset.
                if (excpt.GetType() == typeof(System.Exception) ||
                    excpt.GetType() == typeof(System.SystemException))
                {
                    throw excpt;
                }
                return;
            }

            // The _EmulatorStatusForm can cause the dialog to show its rendered status.
            // The important thing is that we spend very little cycles(well less than 1% largely idle) while doing these state updates
            _EmulatorStatusThread = new Thread(this.EmulatorStatusUpdate);
            // Above-normal priority keeps the one-second heartbeat on time while the render thread
            // is busy.
            _EmulatorStatusThread.Priority = ThreadPriority.AboveNormal;
            _EmulatorStatusThread.IsBackground = true;
            _EmulatorStatusThread.Start();
        }

        [CLSCompliant(false)]
        public unsafe bool SetCurrentImage(int eventId, uint type, uint format,
                                           int width, int height, int bufferSize,
                                           [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6 /* buffer data size */)] UInt32[] buffer)
        {
            // Give up if our form is no longer there
            if (_EmulatorStatusForm.IsDisposed)
                return true;

            // A new bitmap is made only when it is missing or the size differs. Otherwise the same
            // bitmap is overwritten in place.
            if (width != _PreviousWidth || height != _PreviousHeight || _CurrentBitmap == null)
                _CurrentBitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            BitmapData bmpData = _CurrentBitmap.LockBits(new Rectangle(0, 0, width, height),
                                                         ImageLockMode.WriteOnly,
                                                         PixelFormat.Format32bppArgb);
            uint* bufferArrayPtr = (uint*)bmpData.Scan0;
            // Exactly width * height pixels are copied with no bounds check, so the native buffer
            // must hold at least that many. For 32-bit pixels a GDI+ row stride is width * 4
            // bytes, so rows stay contiguous.
            fixed (uint* pBuffer = &buffer[0])
            {
                uint* pixelInOut = pBuffer;
                int i = width * height; // Size of Source data;
                while (i-- > 0)
                    *bufferArrayPtr++ = *pixelInOut++;
            }
            
            _CurrentBitmap.UnlockBits(bmpData);

            // _CurrentBitmap lasts until the Emulator status dialog is closed
            EmulatorStatus statusForm = _EmulatorStatusForm;
            BeginInvoke((MethodInvoker)delegate
            {
                if (!statusForm.IsDisposed)
                {
                    statusForm.CurrentRender.Image = _CurrentBitmap;
                    statusForm.CurrentRender.Width = width;
                    statusForm.CurrentRender.Height = height;
                }
            });

            // A preview image never stops the render. Only the statistic and event callbacks can.
            return true; // Always continue to render until told otherwise
        }

        // This function is run on a thread that does very little(a couple heartbeats every second or two)
        private void EmulatorStatusUpdate()
        {
            DateTime startTime = DateTime.Now;       // Remember when so we cn track ElapsedTime
            DateTime lastUpdate = startTime;
            TimeSpan elapsed;

            EmulatorInterface.ImageCallback SetImage =
                new EmulatorInterface.ImageCallback(this.SetCurrentImage);

            // A later StartEmulatorRender increments the count, so a status thread left over from
            // an earlier render leaves this loop even if the new render has already set the flags
            // back.
            int thisRenderCount = _EmulatorRenderCount;
            while(_IsEmulatorRendering && !_IsEmulatorAborting &&
                  thisRenderCount == _EmulatorRenderCount && !_EmulatorStatusForm.IsDisposed)
            {
                // Sleep just under a second(this forces the SetTime heartbeat
                Thread.Sleep(950);
                elapsed = DateTime.Now - startTime;
                string elapsedText = Loc.Get("ElapsedTime") +
                                     elapsed.Hours.ToString("d2") + ":" +
                                     elapsed.Minutes.ToString("d2") + ":" +
                                     elapsed.Seconds.ToString("d2");
                // The form is copied to a local so the queued delegate touches the form that was
                // current when it was queued, not one made by a newer render.
                EmulatorStatus statusForm = _EmulatorStatusForm;
                BeginInvoke((MethodInvoker)delegate
                {
                    if (!statusForm.IsDisposed)
                        statusForm.ElapsedTime.Text = elapsedText;
                });
                // Try to refresh the Current Rendering area every other second while
                // acknowledging short renders may have already flopped into position
                elapsed = DateTime.Now - lastUpdate;
                // With a 950 ms sleep this is true on every second pass (1900 ms > 1800 ms), so
                // the preview image is fetched about every two seconds.
                if (elapsed.TotalMilliseconds > 1800)
                {
                    EmulatorInterface.GetImage(SetImage, 0 /* Pass no flags */ );
                    lastUpdate = DateTime.Now;
                }
            }
        }

        /*
         * This function sets up the emulator buttons properly.
         * It also causes a redraw
         */
        private void FinishEmulatorRender()
        {
            // Always visible
            _EmulatorAbortButton.Visible = false;

            // Depending on state
            _EmulatorAbortMessage.Visible = false;
            _EmulatorButton.Visible = true;

            _EmulatorPanel.BackColor = SystemColors.Control;
            // Rendering is cleared before the status form is closed, so the Closed handler sees
            // the render as finished and does not start an abort.
            _IsEmulatorRendering = false;
            _IsEmulatorAborting = false;
            
            if (_EmulatorStatusForm != null)
                _EmulatorStatusForm.Close();

            // Additional state
            UpdateTimeline();

            // Now force a redraw 
            Activate();
            BroadcastEvent(null, BCEvent.CursorChange, _TreeGridPanel.SelectedItem, 0);
        }


        protected override void  Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        // This event is called whenever one of the pixViews or TreeGrid want to communicate.
        // When this is combined with ReceiveEvent() within pixViews, it allows the pixViews to
        // communicate with the SnapTree view and vice-versa,
        public void BroadcastEvent(Object obj, BCEvent thisEvent, TreeGridRow row, float cursorValue)
        {
            // Receivers may broadcast again while handling an event. This flag drops those nested
            // calls, so each event reaches each view once.
            if (_InBroadcastEvent == true)
                return;

            _InBroadcastEvent = true;

            // Remember the TreeGridRow and its associated row so we can move from tab-to-tab
            // seamlessly without need to BroadcastEvent().
            _CurrentTreeGridRow = row;
            _CurrentCursorValue = cursorValue;
            // The view that raised the event is not sent its own event back. The list views below
            // are always notified.
            if (obj != _TreeGridPanel) _TreeGridPanel.ReceiveEvent(thisEvent, row, cursorValue);
            if (obj != _ImagePanel) _ImagePanel.ReceiveEvent(thisEvent, row, cursorValue);
            if (obj != _TexturePanel) _TexturePanel.ReceiveEvent(thisEvent, row, cursorValue);
            if (obj != _TimelinePanel) _TimelinePanel.ReceiveEvent(thisEvent, row, cursorValue);
            if (obj != _MeshViewer) _MeshViewer.ReceiveEvent(thisEvent, row, cursorValue);

            _D3DStateList.ReceiveEvent(thisEvent, row, cursorValue);
            _GPUStateList.ReceiveEvent(thisEvent, row, cursorValue);
            _CommandList.ReceiveEvent(thisEvent, row, cursorValue);
            _D3DConstantList.ReceiveEvent(thisEvent, row, cursorValue);
            _GPUConstantList.ReceiveEvent(thisEvent, row, cursorValue);
            _ShaderText.ReceiveEvent(thisEvent, row, cursorValue);
            _InBroadcastEvent = false;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            /*
             * Initialize the controls with a center panel and an event panel
             */
            this._Splitter1 = new System.Windows.Forms.Splitter();
            this._Splitter2 = new System.Windows.Forms.Splitter();
            this._ImagePanel = new ImageCursorPanel(_ParentDoc, _ParentWindow, this);
            this._TexturePanel = new TextureCursorPanel(_ParentDoc, this);
            this._D3DStateList = new D3DStateListView(this);
            this._GPUStateList = new GPUStateListView(this);
            this._CommandList = new CommandListView(this);
            this._D3DConstantList = new D3DConstantListView(this);
            this._GPUConstantList = new GPUConstantListView(this);
            this._ShaderText = new ShaderTextView(this);
            this._Tabs = new DetachableTabControl(this);
            this._TreeGridPanel = new EmulatorTreeGrid();

            this._EmulatorPanel = new System.Windows.Forms.Panel();
            this._EmulatorButton = new System.Windows.Forms.Button();
            this._EmulatorAbortButton = new System.Windows.Forms.Button();
            this._EmulatorAbortMessage = new System.Windows.Forms.Label();

            this._TimelineStatus = new System.Windows.Forms.Label();
            this._UpperPanel = new System.Windows.Forms.Panel();

            this._MeshViewer = new MeshViewer(this);
            this._Debugger = new Debugger(this);

            // Create the TabPage controls, interlink them into a DetachableTabControl control, and make the interlinks
            this._MeshPage = new System.Windows.Forms.TabPage(Loc.Get("Mesh"));
            this._MeshPage.Controls.Add(this._MeshViewer);
            this._DebuggerPage = new System.Windows.Forms.TabPage(Loc.Get("Debugger"));
            this._DebuggerPage.Controls.Add(this._Debugger);
            this._FrameBufferPage = new System.Windows.Forms.TabPage(Loc.Get("Framebuffer"));
            this._FrameBufferPage.Controls.Add(this._ImagePanel);
            this._FrameBufferPage.Resize += new EventHandler(this.FrameBufferPage_Resize);
            this._D3DStatePage = new System.Windows.Forms.TabPage(Loc.Get("D3DState"));
            this._D3DStatePage.Controls.Add(this._D3DStateList);
            this._GPUStatePage = new System.Windows.Forms.TabPage(Loc.Get("GPUState"));
            this._GPUStatePage.Controls.Add(this._GPUStateList);
            this._CommandPage = new System.Windows.Forms.TabPage(Loc.Get("CommandDisassembly"));
            this._CommandPage.Controls.Add(this._CommandList);
            this._ShaderTextPage = new System.Windows.Forms.TabPage(Loc.Get("Shaders"));
            this._ShaderTextPage.Controls.Add(this._ShaderText);
            this._D3DConstantPage = new System.Windows.Forms.TabPage(Loc.Get("D3DConstants"));
            this._D3DConstantPage.Controls.Add(this._D3DConstantList);
            this._GPUConstantPage = new System.Windows.Forms.TabPage(Loc.Get("GPUConstants"));
            this._GPUConstantPage.Controls.Add(this._GPUConstantList);
            this._TexturesPage = new System.Windows.Forms.TabPage(Loc.Get("Textures"));
            this._TexturesPage.Controls.Add(this._TexturePanel);
            this._TexturesPage.Resize += new EventHandler(this._TexturesPage_Resize);
            this._Tabs.Controls.Add(this._FrameBufferPage);
            this._Tabs.Controls.Add(this._TexturesPage);
            this._Tabs.Controls.Add(this._MeshPage);
            this._Tabs.Controls.Add(this._DebuggerPage);
            this._Tabs.Controls.Add(this._D3DStatePage);
            this._Tabs.Controls.Add(this._GPUStatePage);
            this._Tabs.Controls.Add(this._CommandPage);
            this._Tabs.Controls.Add(this._ShaderTextPage);
            this._Tabs.Controls.Add(this._D3DConstantPage);
            this._Tabs.Controls.Add(this._GPUConstantPage);
            this._Tabs.Dock = System.Windows.Forms.DockStyle.Right;
            this._Tabs.TabStop = false;
            this._Tabs.SelectedIndexChanged += new System.EventHandler(this.Tabs_SelectedIndexChanged);
            this._Tabs.Width = (this.MainWindow.ClientRectangle.Width / 2);
            this._Tabs.Multiline = true;
            
            // Emulator Panel and its associated buttons
            this._EmulatorPanel.Controls.Add(this._EmulatorButton);
            this._EmulatorPanel.Controls.Add(this._EmulatorAbortButton);
            this._EmulatorPanel.Controls.Add(this._EmulatorAbortMessage);
            this._EmulatorPanel.Location = new System.Drawing.Point(88, 120);
            this._EmulatorPanel.Name = "_EmulatorPanel";
            this._EmulatorPanel.Size = new System.Drawing.Size(432, 64);
            this._EmulatorPanel.TabIndex = 3;
            this._EmulatorPanel.Dock = DockStyle.Top;
            this._EmulatorPanel.BackColor = System.Drawing.SystemColors.Control;
            this._EmulatorPanel.BorderStyle = BorderStyle.Fixed3D;
            
            this._EmulatorButton.Location = new System.Drawing.Point(16, 16);
            this._EmulatorButton.Name = "_EmulatorButton";
            this._EmulatorButton.Size = new System.Drawing.Size(120, 32);
            this._EmulatorButton.TabIndex = 0;
            this._EmulatorButton.Text = Loc.Get("&Submit");
            this._EmulatorButton.Click += new System.EventHandler(this.EmulatorButtonClick);
            this._EmulatorButton.FlatStyle = FlatStyle.System;

            this._EmulatorAbortMessage.Location = new System.Drawing.Point(16, 16);
            this._EmulatorAbortMessage.Name = "_EmulatorAbortMessage";
            this._EmulatorAbortMessage.TabIndex = 0;
            this._EmulatorAbortMessage.Text = Loc.Get("C-ModelIsCanceling");

            this._EmulatorAbortButton.Location = new System.Drawing.Point(16, 16);
            this._EmulatorAbortButton.Name = "_EmulatorButton";
            this._EmulatorAbortButton.Size = this._EmulatorButton.Size;
            this._EmulatorAbortButton.TabIndex = 0;
            this._EmulatorAbortButton.Text = Loc.Get("CancelRendering");
            this._EmulatorAbortButton.Click += new System.EventHandler(this.EmulatorAbortButtonClick);
            this._EmulatorAbortButton.FlatStyle = FlatStyle.System;

            // A splitter for both docked windows
            this._Splitter1.BackColor = System.Drawing.SystemColors.Control;
            this._Splitter1.BorderStyle = BorderStyle.Fixed3D;
            this._Splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this._Splitter1.TabStop = false;
            this._Splitter1.Width = 6;
            
            this._Splitter2.BackColor = System.Drawing.SystemColors.Control;
            this._Splitter2.BorderStyle = BorderStyle.Fixed3D;
            this._Splitter2.Dock = System.Windows.Forms.DockStyle.Top;
            this._Splitter2.TabStop = false;
            this._Splitter2.Height = 6;
            
            // The center panel
            this._TreeGridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._TreeGridPanel.Location = new System.Drawing.Point(0, 0);
            this._TreeGridPanel.Name = "_TreeGridPanel";
            this._TreeGridPanel.TabIndex = 2;

            // Scrolling Images
            this._ImagePanel.AutoScroll = true;
            this._ImagePanel.Dock = System.Windows.Forms.DockStyle.Right;
            this._ImagePanel.Location = new System.Drawing.Point(632, 0);
            this._ImagePanel.Name = "_ImagePanel";
            this._ImagePanel.Size = new System.Drawing.Size(200, 638);
            this._ImagePanel.TabIndex = 0;

            // Labels
            this._TimelineStatus.BackColor = SystemColors.Window;
            this._TimelineStatus.Dock = DockStyle.Top;
            this._TimelineStatus.Name = "_TimelineStatus";
            this._TimelineStatus.TextAlign = ContentAlignment.MiddleLeft;

            // The Upper Panel in its entirety
            this._UpperPanel.Dock = DockStyle.Top;
            this._UpperPanel.Name = "_UpperPanel";
            this._UpperPanel.Controls.Add(this._TimelineStatus);
            this._UpperPanel.AutoScroll = true;

            // EmulatorView
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(1024, 768);
            this.Controls.Add(this._TreeGridPanel);
            // This panel moves around depending on rendering needs
            this.Controls.Add(this._EmulatorPanel);
            this.Controls.Add(this._Splitter1);
            this.Controls.Add(this._Tabs);
            this.Controls.Add(this._Splitter2);
            this.Controls.Add(this._UpperPanel);
            this.Name = "EmulatorView";
            this.ShowInTaskbar = false;
        }
        #endregion

        private void FrameBufferPage_Resize(object sender, System.EventArgs e)
        {
            _ImagePanel.Size = _FrameBufferPage.Size;
        }

        private void EmulatorButtonClick(System.Object sender, System.EventArgs e)
        {
            StartEmulatorRender();
        }

        private void EmulatorAbortButtonClick(System.Object sender, System.EventArgs e)
        {
            AbortEmulatorRender();
        }

        private void Tabs_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            _TimelinePanel.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _ImagePanel.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _TexturePanel.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _D3DStateList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _GPUStateList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _CommandList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _D3DConstantList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _GPUConstantList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _ShaderText.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _MeshViewer.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
        }

        // Causes the DAGTreeGrid to select the desired tree.  If the visual state of the tree is
        // still sane, the tree grid will adjust itself to show the new tree.
        public override void GotoEvent(int eventNumber)
        {
            // Any out-of-range event number selects the last row instead.
            if (eventNumber < 0 || eventNumber >= _TreeGridPanel.RowCount )
                eventNumber = _TreeGridPanel.RowCount-1;
            _TreeGridPanel.SelectedItem = _TreeGridPanel.GetRow(eventNumber);
        }

        private void _TreeGridPanel_SelectionChanged(System.Object sender, System.EventArgs e)
        {
            // Passing the tree grid as sender keeps it from receiving its own selection change.
            BroadcastEvent(_TreeGridPanel, BCEvent.CursorChange, _TreeGridPanel.SelectedItem, -1);
        }

        private void _TexturesPage_Resize(object sender, System.EventArgs e)
        {
            _TexturePanel.Size = _TexturesPage.Size;
        }

        private void EmulatorView_Resize(object sender, System.EventArgs e)
        {
            // The tab area always takes half the client width after a resize.
            _Tabs.Width = base.ClientRectangle.Width / 2;
        }

        // Called when a left-click occurs on the timeline
        private void _TimelinePanel_TimeChanged(object sender, EventArgs e)
        {
            // We need to send a whole TreeGridRow because it identifies a point in time
            BroadcastEvent(sender, BCEvent.CursorChange, _TimelinePanel.Row, _TimelinePanel.CursorTime);
        }

        bool _FirstTimeMaximized = false;
        private void EmulatorView_Activated(object sender, EventArgs e)
        {
            // Runs only on the first activation, so later activations keep the size the user
            // chose.
            if (_FirstTimeMaximized)
                return;
            
            _FirstTimeMaximized = true;

            Size = _ParentWindow.GetChildSize();
        }

        // This forces toggle behavior so labels are clickable on Vista
        private void _Tabs_Resize(object sender, EventArgs e)
        {
            // Toggling Multiline can resize the control again. The handler is detached first so it
            // does not call itself.
            _Tabs.Resize -= _Tabs_Resize;
            _Tabs.Multiline = false;
            _Tabs.Multiline = true;
            _Tabs.Resize += _Tabs_Resize;
        }

        private void _EmulatorStatusForm_Closed(object sender, EventArgs e)
        {
            // Closing the form by hand during a render counts as a cancel. Closes made by Abort or
            // Finish are ignored by the flag checks.
            if (_IsEmulatorRendering == true)
                AbortEmulatorRender();
        }
    }
}
