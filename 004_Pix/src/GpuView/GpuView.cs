/*
 * Hosts a GPU frame capture as a tree grid of events filling the window, with a timeline strip on
 * top and a detachable set of tabbed panels on the right. A selection change in the tree grid or a
 * cursor move on the timeline goes through BroadcastEvent, which drops nested broadcasts and moves
 * the call onto the UI thread. BroadcastToReceivers then records the row and cursor value and
 * pushes the event to every panel. When the user switches tabs, the recorded values are sent again
 * as a cursor change. The expected call order is the constructor, then PrepareToShow, then
 * AfterShow.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace Pix
{
    /// <summary>
    /// Provides theGPU-specific view.
    /// </summary>
    public class GpuView : View
    {
        /// <summary>
        /// The two splitters let the user resize the tab area against the tree grid, and the upper
        /// panel against the area below it.
        /// </summary>
        private Splitter _Splitter1;
        private Splitter _Splitter2;
        private ImageCursorPanel _ImagePanel;
        private TextureCursorPanel _TexturePanel;
        private D3DStateListView _D3DStateList;
        private GPUStateListView _GPUStateList;
        private CommandListView _CommandList;
        private D3DConstantListView _D3DConstantList;
        private GPUConstantListView _GPUConstantList;
        private ShaderTextView _ShaderText;
        private WarningsView _Warnings;
        private OverviewView _Overview;
        private MeshViewer _MeshViewer;
        private Debugger _Debugger;
        private DetachableTabControl _Tabs;
        /// <summary>
        /// Each tab page hosts exactly one panel, and the page's resize handler copies its size
        /// onto that panel where one is hooked.
        /// </summary>
        private TabPage _FrameBufferPage;
        private TabPage _D3DStatePage;
        private TabPage _GPUStatePage;
        private TabPage _CommandPage;
        private TabPage _D3DConstantPage;
        private TabPage _GPUConstantPage;
        private TabPage _ShaderTextPage;
        private TabPage _TexturesPage;
        private TabPage _WarningsPage;
        private TabPage _OverviewPage;
        private TabPage _MeshPage;
        private TabPage _DebuggerPage;

        /// <summary>
        /// These hold the last broadcast row and cursor value, so that a tab switch can send them
        /// again. They stay null and 0 until the first broadcast.
        /// </summary>
        private TreeGridRow _CurrentTreeGridRow;
        private float _CurrentCursorValue;
        private GpuTreeGrid _TreeGridPanel;
         
        public GpuTreeGrid TreeGridPanel { get { return _TreeGridPanel; } }
        public Debugger DebuggerTab { get { return _Debugger; } }
        public DetachableTabControl Tabs { get { return _Tabs; } }
        [CLSCompliant(false)] public GpuDoc _ParentDoc;
        private MainWindow _ParentWindow;
        /// <summary>
        /// Set for the whole of a dispatch. Invoke is synchronous, so the flag covers marshalled
        /// calls too.
        /// </summary>
        private bool _InBroadcastEvent = false;
        private TimelinePanel _TimelinePanel;
        private System.Windows.Forms.Label _TimelineStatus;
        private System.Windows.Forms.Panel _UpperPanel;

        public GpuView(PixDoc document, MainWindow parent) : base(document, parent)
        {
            // The cast throws if the document is not a GpuDoc. It is assigned before
            // InitializeComponent because the panels built there take _ParentDoc and
            // _ParentWindow.
            _ParentDoc = (GpuDoc)document;
            _ParentWindow = parent;
            
            InitializeComponent();

            // Built after InitializeComponent because it needs the tree grid that method creates.
            _TimelinePanel = new TimelinePanel(_TreeGridPanel, 13, 12, new string[] { "GPU" }, -1, -1);
            _TimelinePanel.BackColor = System.Drawing.SystemColors.Window;
            _TimelinePanel.Dock = System.Windows.Forms.DockStyle.Top;
            _TimelinePanel.Location = new System.Drawing.Point(0, 0);
            _TimelinePanel.CursorTime = 0f;
            _TimelinePanel.CursorLabel = "                ";
            // It stays hidden until UpdateTimeline finds a positive time scale.
            _TimelinePanel.Visible = false;
            _TimelinePanel.TimeChanged += new TimelinePanel.TimeChangedHandler(_TimelinePanel_TimeChanged);
            _TimelinePanel.AdjustSize(TimelineAdjustSize.TimelineReset);
           _UpperPanel.Controls.Add(_TimelinePanel);
            _UpperPanel.Height = _TimelinePanel.Height + _TimelineStatus.Height;
            _TreeGridPanel.ParentDoc = document;
            
            /// ensure shader text in-line buttons are the correct height
            _ShaderText.SetHeight(parent.ClientRectangle.Height);

            /// Prepare view for display
            ViewName = Loc.Get("GPUView");
            SetWindowText();

            // Marks this view as the anchor view for the base View class.
            IsAnchorView = true;

            _Tabs.SelectedTab = _FrameBufferPage;

            _Tabs.Resize += new EventHandler(_Tabs_Resize);
            this.Resize += new EventHandler(GpuView_Resize);

            Activated += new EventHandler(GpuView_Activated);

        }

        /// <summary>
        /// Only the value 0 is handled. Any other value does nothing.
        /// </summary>
        public void Redraw(Int32 which)
        {
            switch (which)
            {
                case 0:
                    // Passing the tree grid as the sender makes BroadcastToReceivers skip it, so
                    // the other panels redraw against its current selection.
                    BroadcastEvent(_TreeGridPanel, BCEvent.RedrawAll, _TreeGridPanel.SelectedItem, -1f);
                    break;
            }
        }

        public void SetPixieWarning(string warning, int eventID, int priority)
        {
            _Warnings.SetPixieWarning(warning, eventID, priority);
        }

        public void UpdateWarningCallbacks(bool bUpdate)
        {
            _Warnings.WarningsNeedUpdate = bUpdate;
        }

        public void SetPixieOverview(string warning)
        {
            _Overview.SetPixieOverview(warning);
        }

        /// <summary>
        /// Shows the timeline and a two-number estimate only when CalculateTimeScale is positive.
        /// For example, a scale of 2000 formats 0.002 and 500000. In every case, the label is then
        /// resized to its measured text height plus 6 pixels.
        /// </summary>
        public void UpdateTimeline()
        {
            float timeScale = _TimelinePanel.CalculateTimeScale();
            if (timeScale > 0f)
            {
                _TimelinePanel.Visible = true;
                _TimelinePanel.Parent = null;   // Mono leaves a window made before its parent had one, and hidden then, off the view until it joins the parent again
                _TimelinePanel.Parent = _UpperPanel;
                _TimelineStatus.Text = String.Format(Loc.Get("RoughEstimate"), timeScale * 0.000001f, 1f / (timeScale * 0.000000001f));
                _TimelinePanel.AdjustSize(TimelineAdjustSize.TimelineReset);
            }
            else
            {
                _TimelinePanel.Visible = false;
                _TimelineStatus.Text = String.Empty;
            }
            System.Drawing.Graphics g = _TimelineStatus.CreateGraphics();
            System.Drawing.SizeF size = g.MeasureString(_TimelineStatus.Text, _TimelineStatus.Font);
            _TimelineStatus.Height = (int)size.Height + 6;
        }

        /// <summary>
        /// The handlers are hooked here rather than in the constructor, so tree grid events raised
        /// during setup do not broadcast. Calling this twice subscribes each handler twice.
        /// </summary>
        public void PrepareToShow()
        {
            UpdateTimeline();

            _TreeGridPanel.SelectionChanged += new TreeGrid.SelectionChangedHandler(_TreeGridPanel_SelectionChanged);
            _TreeGridPanel.HierarchyChanged += new TreeGrid.HierarchyChangedHandler(_TreeGridPanel_HierarchyChanged);
            _TreeGridPanel.SelectedItem = _TreeGridPanel.GetRow(0);
        }

        public void AfterShow()
        {
            // we should really put this in PrepareToShow, but that will make PIX seem "slower"... sadly,
            // by putting it here, it doesn't get rid of the odd draw artifacts that only show up first-time
            _TreeGridPanel.ResizeAndRedraw();
        }

        /// <summary>
        /// The statistic slot is the type plus one, so type 0 writes slot 1. The method returns
        /// true whatever SetStat does.
        /// </summary>
        [CLSCompliant(false)]
        public bool GpuSetStatistic(Int32 eventId, UInt32 type, float value)
        {
            ((GpuDoc)ViewDocument).SetStat((Int32)type+1, eventId, value);
            return true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        #region Component Designer generated code
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// An event ID that FindItem cannot resolve is ignored. A found row is broadcast as a
        /// cursor change with cursor value -1.
        /// </summary>
        public void SwitchToEvent(object sender, Int32 eventID)
        {
            TreeGridRow item = _ParentDoc.FindItem(eventID);
            if(item != null)
                BroadcastEvent(sender, BCEvent.CursorChange, item, -1.0f);
        }

        /// <summary>
        /// Only these five panels can originate a broadcast, so each one is skipped when it is the
        /// sender. This keeps a panel from reacting to its own change.
        /// </summary>
        private void BroadcastToReceivers(object obj, BCEvent thisEvent, TreeGridRow row, float cursorValue)
        {
            _CurrentTreeGridRow = row;
            _CurrentCursorValue = cursorValue;

            if (obj != _TreeGridPanel) _TreeGridPanel.ReceiveEvent(thisEvent, row, cursorValue);

            if (obj != _ImagePanel) _ImagePanel.ReceiveEvent(thisEvent, row, cursorValue);
            if (obj != _TexturePanel) _TexturePanel.ReceiveEvent(thisEvent, row, cursorValue);
            if (obj != _TimelinePanel) _TimelinePanel.ReceiveEvent(thisEvent, row, cursorValue);
            if (obj != _MeshViewer) _MeshViewer.ReceiveEvent(thisEvent, row, cursorValue);
 
            // These panels always receive the event, whoever sent it.
            _D3DStateList.ReceiveEvent(thisEvent, row, cursorValue);
            _GPUStateList.ReceiveEvent(thisEvent, row, cursorValue);
            _CommandList.ReceiveEvent(thisEvent, row, cursorValue);
            _D3DConstantList.ReceiveEvent(thisEvent, row, cursorValue);
            _GPUConstantList.ReceiveEvent(thisEvent, row, cursorValue);
            _ShaderText.ReceiveEvent(thisEvent, row, cursorValue);
            _Warnings.ReceiveEvent(thisEvent, row, cursorValue);
            _Overview.ReceiveEvent(thisEvent, row, cursorValue);
            _Debugger.ReceiveEvent(thisEvent, row, cursorValue);
        }

        private delegate void BroadcastDelegate(object obj, BCEvent thisEvent, TreeGridRow row, float cursorValue);

        /// <summary>
        /// A broadcast started while another is in progress returns at once. For example, a
        /// receiver that changes the tree grid selection does not trigger a second round.
        /// </summary>
        public void BroadcastEvent(object obj, BCEvent thisEvent, TreeGridRow row, float cursorValue)
        {
            if (_InBroadcastEvent)
            {
                return;
            }

            try
            {
                _InBroadcastEvent = true;
                if (this.InvokeRequired)
                {
                    /// Only needed to avoid thread mode exceptions.
                    this.Invoke(new BroadcastDelegate(BroadcastToReceivers), new object[] { obj, thisEvent, row, cursorValue });
                } 
                else
                {
                    BroadcastToReceivers(obj, thisEvent, row, cursorValue);
                }



            }
            finally
            {
                _InBroadcastEvent = false;
            }
        }

        /// <summary>
        /// Negative IDs pass through unchanged, and an ID with no row returns -2. Otherwise the
        /// row's column 6 must hold a boxed float: it is unboxed, then truncated, so 12.7f becomes
        /// 12.
        /// </summary>
        public Int32 ItemFromEventID(Int32 eventID)
        {
            if (eventID < 0) return eventID;

            TreeGridRow item = (TreeGridRow)_ParentDoc.GpuIDToEvent[eventID];
            if (item == null)
            {
                return -2;
            }
     
            return (Int32)(float)item.GetValue(6);   
        }

        /// <summary>
        /// Builds the panels and one tab page for each, then adds the docked controls in reverse
        /// layout order. Windows Forms docks the last-added control first, so the upper panel takes
        /// the top, splitter 2 sits under it, the tabs take the right half of the main window,
        /// splitter 1 sits beside the tabs and the tree grid fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            _Splitter1 = new System.Windows.Forms.Splitter();
            _Splitter2 = new System.Windows.Forms.Splitter();

            _ImagePanel = new ImageCursorPanel(_ParentDoc,_ParentWindow,this);
            _TexturePanel = new TextureCursorPanel(_ParentDoc, this);
            _D3DStateList = new D3DStateListView(this);
            _GPUStateList = new GPUStateListView(this);
            _CommandList = new CommandListView(this);
            _D3DConstantList = new D3DConstantListView(this);
            _GPUConstantList = new GPUConstantListView(this);
            _ShaderText = new ShaderTextView(this);
            _Warnings = new WarningsView(this);
            _Overview = new OverviewView();
            _Tabs = new DetachableTabControl(this);
            _TreeGridPanel = new GpuTreeGrid();
            _TimelineStatus = new System.Windows.Forms.Label();
            _UpperPanel = new System.Windows.Forms.Panel();

            _MeshViewer = new MeshViewer(this, _ParentDoc, this.MainWindow);
            _Debugger = new Debugger(this, _ParentDoc, this.MainWindow);
            _MeshPage = new TabPage(Loc.Get("Mesh"));
            _MeshPage.Controls.Add(_MeshViewer);

            _DebuggerPage = new TabPage(Loc.Get("Debugger"));
            _DebuggerPage.Controls.Add(_Debugger);

            _FrameBufferPage = new TabPage(Loc.Get("Framebuffer"));
            _FrameBufferPage.Controls.Add(_ImagePanel);
            _FrameBufferPage.Resize += new EventHandler(FrameBufferPage_Resize);
 
            _D3DStatePage = new TabPage(Loc.Get("D3DState"));
            _D3DStatePage.Controls.Add(_D3DStateList);

            _GPUStatePage = new TabPage(Loc.Get("GPUState"));
            _GPUStatePage.Controls.Add(_GPUStateList);

            _CommandPage = new TabPage(Loc.Get("CommandDisassembly"));
            _CommandPage.Controls.Add(_CommandList);

            _ShaderTextPage = new TabPage(Loc.Get("Shaders"));
            _ShaderTextPage.Controls.Add(_ShaderText);

            _D3DConstantPage = new TabPage(Loc.Get("D3DConstants"));
            _D3DConstantPage.Controls.Add(_D3DConstantList);

            _GPUConstantPage = new TabPage(Loc.Get("GPUConstants"));
            _GPUConstantPage.Controls.Add(_GPUConstantList);

            _TexturesPage = new TabPage(Loc.Get("Textures"));
            _TexturesPage.Controls.Add(_TexturePanel);
            _TexturesPage.Resize += new EventHandler(_TexturesPage_Resize);

            _WarningsPage = new TabPage(Loc.Get("Warnings"));
            _WarningsPage.Controls.Add(_Warnings);
            _WarningsPage.Resize += new EventHandler(_WarningsPage_Resize);

            _OverviewPage = new TabPage(Loc.Get("Overview"));
            _OverviewPage.Controls.Add(_Overview);

            _Tabs.Controls.Add(_FrameBufferPage);
            _Tabs.Controls.Add(_TexturesPage);
            _Tabs.Controls.Add(_MeshPage);
            _Tabs.Controls.Add(_DebuggerPage);
            _Tabs.Controls.Add(_WarningsPage);
            _Tabs.Controls.Add(_D3DStatePage);
            _Tabs.Controls.Add(_GPUStatePage);
            _Tabs.Controls.Add(_CommandPage);
            _Tabs.Controls.Add(_ShaderTextPage);
            _Tabs.Controls.Add(_D3DConstantPage);
            _Tabs.Controls.Add(_GPUConstantPage);
            _Tabs.Controls.Add(_OverviewPage);

            _Tabs.Dock = System.Windows.Forms.DockStyle.Right;
            _Tabs.TabStop = false;
            _Tabs.SelectedIndexChanged += new EventHandler(Tabs_SelectedIndexChanged);
            _Tabs.Width = this.MainWindow.ClientRectangle.Width / 2;
            _Tabs.Multiline = true;

            _Splitter1.BackColor = System.Drawing.SystemColors.Control;
            _Splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            _Splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            _Splitter1.TabStop = false;
            _Splitter1.Width = 6;

            _Splitter2.BackColor = System.Drawing.SystemColors.Control;
            _Splitter2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            _Splitter2.Dock = System.Windows.Forms.DockStyle.Top;
            _Splitter2.TabStop = false;
            _Splitter2.Height = 6;

            _TreeGridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            _TreeGridPanel.Location = new System.Drawing.Point(0, 0);
            _TreeGridPanel.Name = "_TreeGridPanel";
            _TreeGridPanel.TabIndex = 2;

            _ImagePanel.AutoScroll = true;
            _ImagePanel.Dock = System.Windows.Forms.DockStyle.Right;
            _ImagePanel.Location = new System.Drawing.Point(632, 0);
            _ImagePanel.Name = "_ImagePanel";
            _ImagePanel.Size = new System.Drawing.Size(200, 638);
            _ImagePanel.TabIndex = 0;

            _TimelineStatus.BackColor = System.Drawing.SystemColors.Window;
            _TimelineStatus.Dock = System.Windows.Forms.DockStyle.Top;
            _TimelineStatus.Name = "_TimelineStatus";
            _TimelineStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            _UpperPanel.Dock = System.Windows.Forms.DockStyle.Top;
            _UpperPanel.Name = "_UpperPanel";
            _UpperPanel.Controls.Add(_TimelineStatus);

            _UpperPanel.AutoScroll = true;

            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(1024, 768);
            this.Controls.Add(_TreeGridPanel);
            this.Controls.Add(_Splitter1);
            this.Controls.Add(_Tabs);
            this.Controls.Add(_Splitter2);
            this.Controls.Add(_UpperPanel);
            this.Name = "GpuView";
            this.ShowInTaskbar = false;
        }

        private void FrameBufferPage_Resize(object sender, EventArgs e)
        {
            _ImagePanel.Size = _FrameBufferPage.Size;
        }

        /// <summary>
        /// Sends the stored row and cursor to every panel except the tree grid and the debugger,
        /// whatever the sender of the last broadcast was.
        /// </summary>
        private void Tabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // if a page is shown when it hasn't been broadcasted to it, then it must have changed.

            _TimelinePanel.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _ImagePanel.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _TexturePanel.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);

            _D3DStateList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _GPUStateList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _CommandList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _D3DConstantList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _GPUConstantList.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _ShaderText.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _Warnings.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _Overview.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
            _MeshViewer.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);            
        }

        /// <summary>
        /// Any out-of-range number selects the last row. With 10 rows, both 25 and -3 become 9.
        /// </summary>
        public override void GotoEvent(Int32 eventNumber)
        {
            if (eventNumber < 0 || eventNumber >= _TreeGridPanel.RowCount)
            {
                eventNumber = _TreeGridPanel.RowCount - 1;
            }
            _TreeGridPanel.SelectedItem = _TreeGridPanel.GetRow(eventNumber);
        }

        /// <summary>
        /// Cursor value -1 marks the change as a row selection rather than a timeline time.
        /// </summary>
        private void _TreeGridPanel_SelectionChanged(object sender, EventArgs e)
        {
            BroadcastEvent(_TreeGridPanel, BCEvent.CursorChange, _TreeGridPanel.SelectedItem, -1.0f);
        }

        private void _TexturesPage_Resize(object sender, EventArgs e)
        {
            _TexturePanel.Size = _TexturesPage.Size;
        }

        private void _WarningsPage_Resize(object sender, EventArgs e)
        {
            _Warnings.Size = _WarningsPage.Size;
        }

        /// <summary>
        /// Keeps the tabs at half the client width. For example, a width of 1024 gives 512.
        /// </summary>
        private void GpuView_Resize(object sender, EventArgs e)
        {
            _Tabs.Width = this.ClientRectangle.Width / 2;
        }

        /// <summary>
        /// The timeline passes itself as the sender, so it is skipped, and it sends its cursor time
        /// instead of -1.
        /// </summary>
        private void _TimelinePanel_TimeChanged(object sender, EventArgs e)
        {
            BroadcastEvent(sender, BCEvent.CursorChange, _TimelinePanel.Row, _TimelinePanel.CursorTime);
        }

        private bool _FirstTimeMaximized = false;

        /// <summary>
        /// Only the first activation resizes the view to the main window's child size. Later
        /// activations keep any size the user chose.
        /// </summary>
        private void GpuView_Activated(object sender, EventArgs e)
        {
            if (_FirstTimeMaximized) return;
            _FirstTimeMaximized = true;
            Size = _ParentWindow.GetChildSize();
        }
        
	    /// Ick, need to do this to have shader view update its page size after tabs update.
        private void _Tabs_Resize(object sender, EventArgs e)
        {
            // The handler is detached while Multiline is toggled so that any resize this causes
            // does not re-enter it. It is attached again afterwards.
            _Tabs.Resize -= new EventHandler(_Tabs_Resize);
            _Tabs.Multiline = false;
            _Tabs.Multiline = true;
            _Tabs.Resize += new EventHandler(_Tabs_Resize);
        }

        /// <summary>
        /// Sent as a HierarchyChange with the current selection, and skipped by the tree grid
        /// itself.
        /// </summary>
        private void _TreeGridPanel_HierarchyChanged(object sender, EventArgs e)
        {
            BroadcastEvent(_TreeGridPanel, BCEvent.HierarchyChange, _TreeGridPanel.SelectedItem, -1.0f);
        }
    } 
    #endregion
}
