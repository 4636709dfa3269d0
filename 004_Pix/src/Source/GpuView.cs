/*
 * Builds a document view that shows captured GPU events in a tree grid filling the left side, with
 * a timeline strip and status label above it and a tab control on the right that holds inspector
 * panels such as framebuffer, textures, mesh, debugger, state, constants, shaders, warnings and
 * overview. A change of selection, from the tree grid or from the timeline cursor, goes through
 * BroadcastEvent, which records the row and cursor value and forwards a BCEvent to the panels.
 * Switching tabs replays that recorded row and value as a cursor change. PrepareToShow must run
 * after construction to hook tree grid selection and select the first row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Pix;

namespace PixGpu
{
  public class GpuView : Pix.View
  {
    private System.Windows.Forms.Splitter _Splitter1;
    private System.Windows.Forms.Splitter _Splitter2;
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
    private System.Windows.Forms.TabPage _FrameBufferPage;
    private System.Windows.Forms.TabPage _D3DStatePage;
    private System.Windows.Forms.TabPage _GPUStatePage;
    private System.Windows.Forms.TabPage _CommandPage;
    private System.Windows.Forms.TabPage _D3DConstantPage;
    private System.Windows.Forms.TabPage _GPUConstantPage;
    private System.Windows.Forms.TabPage _ShaderTextPage;
    private System.Windows.Forms.TabPage _TexturesPage;
    private System.Windows.Forms.TabPage _WarningsPage;
    private System.Windows.Forms.TabPage _OverviewPage;
    private System.Windows.Forms.TabPage _MeshPage;
    private System.Windows.Forms.TabPage _DebuggerPage;
    /// <summary>
    /// Last row passed to BroadcastEvent, kept so Tabs_SelectedIndexChanged can replay it when the
    /// user switches tabs.
    /// </summary>
    private TreeGridRow _CurrentTreeGridRow;
    /// <summary>
    /// Last cursor value broadcast: -1 when the tree grid started it, the timeline cursor time when
    /// the timeline did.
    /// </summary>
    private float _CurrentCursorValue;
    private GpuTreeGrid _TreeGridPanel;
    [CLSCompliant(false)] public GpuDoc _ParentDoc;
    private MainWindow _ParentWindow;
    private TimelinePanel    _TimelinePanel;
    private System.Windows.Forms.Label       _TimelineStatus;
    private System.Windows.Forms.Panel _UpperPanel;

    public GpuTreeGrid TreeGridPanel { get { return _TreeGridPanel; } }
    public Debugger DebuggerTab { get { return _Debugger; } }
    public DetachableTabControl Tabs { get { return _Tabs; } }

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Re-entrancy guard: while a broadcast is running, any nested BroadcastEvent raised by a
    /// receiving panel returns without doing anything.
    /// </summary>
    private bool _InBroadcastEvent = false;
    /// <summary>
    /// Set on the first activation so the child size from the main window is applied only once.
    /// </summary>
    private bool _FirstTimeMaximized = false;

    //constructors
    public GpuView(PixDoc document, MainWindow parent):base(document, parent)
    {
      // The cast throws if the document is not a GpuDoc. Both fields must be set before
      // InitializeComponent, because several panels receive _ParentDoc and _ParentWindow in their
      // constructors.
      _ParentDoc = (GpuDoc)document;
      _ParentWindow = parent;

      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();


      // Created after InitializeComponent because it needs the _TreeGridPanel instance built
      // there.
      _TimelinePanel = new TimelinePanel(
          _TreeGridPanel,
          10,
          11,
          new string[] {"GPU" },
          -1,
          -1 );
      _TimelinePanel.BackColor = System.Drawing.SystemColors.Window;
      _TimelinePanel.Dock = DockStyle.Top;
      _TimelinePanel.Location = new System.Drawing.Point(0, 0);
      _TimelinePanel.CursorTime = 0;
      _TimelinePanel.CursorLabel = "                "; //16 spaces
      _TimelinePanel.TimeChanged +=new TimelinePanel.TimeChangedHandler(_TimelinePanel_TimeChanged);
      _TimelinePanel.AdjustSize(TimelineAdjustSize.TimelineReset);

      _UpperPanel.Controls.Add(_TimelinePanel);
      // The upper panel is sized to hold both the timeline and the status label, which are docked
      // to its top.
      _UpperPanel.Height = _TimelinePanel.Height + _TimelineStatus.Height;

      //format TreeGridPanel
      _TreeGridPanel.ParentDoc = document;

      //format ShaderText
      _ShaderText.SetHeight(parent.ClientRectangle.Height);

      //final initialization
      ViewName = Loc.Get("GPUView");
      SetWindowText();
      IsAnchorView = true;
      // The framebuffer tab is the one shown first.
      _Tabs.SelectedTab = _FrameBufferPage;

      _Tabs.Resize += new System.EventHandler(_Tabs_Resize);
      // Keeps the tab control at half the view's client width.
      this.Resize += new System.EventHandler(this.GpuView_Resize);
      this.Activated += new System.EventHandler(this.GpuView_Activated);
    }

    /// <summary>
    /// Only which == 0 does anything. It sends RedrawAll with the tree grid as sender, so every
    /// panel except the tree grid itself receives it.
    /// </summary>
    public void Redraw(int which)
    {
      switch(which)
      {
      case 0:
        BroadcastEvent(_TreeGridPanel, BCEvent.RedrawAll, _TreeGridPanel.SelectedItem, -1f);
        break;
      default:
        break;
      }
    }

    public void SetPixieWarning( string warning, int eventID, int priority )
    {
      _Warnings.SetPixieWarning( warning, eventID, priority );
    }

    public void SetPixieOverview( string warning )
    {
      _Overview.SetPixieOverview( warning );
    }

    public void UpdateTimeline()
    {
      // The status shows ms*1e-6 and its reciprocal after scaling by 1e-9. For example, 20,000,000
      // gives 20 and 50. The ms > 0 test avoids dividing by zero, and nothing is shown until a
      // scene has rendered.
      float ms = _TimelinePanel.CalculateTimeScale();
      if (_ParentDoc.HasSceneBeenRendered && ms > 0.0f)
        _TimelineStatus.Text = String.Format( Loc.Get("RoughEstimate"), ms*1.0e-6f, 1.0f/(ms*1.0e-9f) );
      else
        _TimelineStatus.Text = String.Empty;
      // Resizes the label so its current text fits, with 6 pixels of padding.
      Graphics g = _TimelineStatus.CreateGraphics();
      SizeF textSize = g.MeasureString( _TimelineStatus.Text, _TimelineStatus.Font );
      _TimelineStatus.Height = (int)textSize.Height + 6;
    }

    public void PrepareToShow()
    {
      UpdateTimeline();
      // Hooked here instead of in the constructor. Selecting row 0 on the next line raises this
      // event, so the first cursor change reaches every panel.
      _TreeGridPanel.SelectionChanged += new Pix.TreeGrid.SelectionChangedHandler(_TreeGridPanel_SelectionChanged);
      _TreeGridPanel.SelectedItem = _TreeGridPanel.GetRow(0);
    }

    public void AfterShow()
    {
      _TreeGridPanel.ResizeAndRedraw();
    }

    /// <summary>
    /// Shifts the type by one to form the statistic index, so type 0 is stored as 1. The result is
    /// always true.
    /// </summary>
    [CLSCompliant(false)]
    public bool GpuSetStatistic(int eventId, uint type, float value)
    {
      ((GpuDoc)ViewDocument).SetStat((int)type + 1, eventId, value);
      return true;
    }
    

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
          components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// The sender is compared by reference and skipped only for the tree grid, image, texture,
    /// timeline and mesh panels. The list, text, warnings, overview and debugger panels always
    /// receive the event.
    /// </summary>
    public void BroadcastEvent( object obj, BCEvent thisEvent, TreeGridRow row, float cursorValue )
    {
      if (_InBroadcastEvent)
        return; //prevent callback loops
      _InBroadcastEvent = true;
      _CurrentTreeGridRow = row;
      _CurrentCursorValue = cursorValue;

      if (obj != _TreeGridPanel)
        _TreeGridPanel.ReceiveEvent(thisEvent, row, cursorValue);
      if (obj != _ImagePanel)
        _ImagePanel.ReceiveEvent(thisEvent, row, cursorValue);
      if (obj != _TexturePanel)
        _TexturePanel.ReceiveEvent(thisEvent, row, cursorValue);
      if (obj != _TimelinePanel)
        _TimelinePanel.ReceiveEvent(thisEvent, row, cursorValue);
      if (obj != _MeshViewer)
        _MeshViewer.ReceiveEvent(thisEvent, row, cursorValue);
      _D3DStateList.ReceiveEvent(thisEvent, row, cursorValue);
      _GPUStateList.ReceiveEvent(thisEvent, row, cursorValue);
      _CommandList.ReceiveEvent(thisEvent, row, cursorValue);
      _D3DConstantList.ReceiveEvent(thisEvent, row, cursorValue);
      _GPUConstantList.ReceiveEvent(thisEvent, row, cursorValue);
      _ShaderText.ReceiveEvent(thisEvent, row, cursorValue);
      _Warnings.ReceiveEvent(thisEvent, row, cursorValue);
      _Overview.ReceiveEvent(thisEvent, row, cursorValue);
      _Debugger.ReceiveEvent(thisEvent, row, cursorValue);

      _InBroadcastEvent = false;
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      _Splitter1 = new System.Windows.Forms.Splitter();
      _Splitter2 = new System.Windows.Forms.Splitter();
      _ImagePanel = new ImageCursorPanel(_ParentDoc, _ParentWindow, this);
      _TexturePanel = new TextureCursorPanel(_ParentDoc, this);
      _D3DStateList = new D3DStateListView(this);
      _GPUStateList = new GPUStateListView(this);
      _CommandList = new CommandListView(this);
      _D3DConstantList = new D3DConstantListView(this);
      _GPUConstantList = new GPUConstantListView(this);
      _ShaderText = new ShaderTextView(this);
      _Warnings = new WarningsView();
      _Overview = new OverviewView();
      _Tabs = new DetachableTabControl(this);
      _TreeGridPanel = new GpuTreeGrid();
      _TimelineStatus = new System.Windows.Forms.Label();
      _UpperPanel = new System.Windows.Forms.Panel();
      _MeshViewer = new MeshViewer(this, _ParentDoc, MainWindow);
      _Debugger = new Debugger(this, _ParentDoc, MainWindow);
      _MeshPage = new System.Windows.Forms.TabPage(Loc.Get("Mesh"));
      _MeshPage.Controls.Add(_MeshViewer);
      _DebuggerPage = new System.Windows.Forms.TabPage(Loc.Get("Debugger"));
      _DebuggerPage.Controls.Add(_Debugger);
      _FrameBufferPage = new System.Windows.Forms.TabPage(Loc.Get("Framebuffer"));
      _FrameBufferPage.Controls.Add(_ImagePanel);
      _FrameBufferPage.Resize += new System.EventHandler(FrameBufferPage_Resize);
      _D3DStatePage = new System.Windows.Forms.TabPage(Loc.Get("D3DState"));
      _D3DStatePage.Controls.Add(_D3DStateList);
      _GPUStatePage = new System.Windows.Forms.TabPage(Loc.Get("GPUState"));
      _GPUStatePage.Controls.Add(_GPUStateList);
      _CommandPage = new System.Windows.Forms.TabPage(Loc.Get("CommandDisassembly"));
      _CommandPage.Controls.Add(_CommandList);
      _ShaderTextPage = new System.Windows.Forms.TabPage(Loc.Get("Shaders"));
      _ShaderTextPage.Controls.Add(_ShaderText);
      _D3DConstantPage = new System.Windows.Forms.TabPage(Loc.Get("D3DConstants"));
      _D3DConstantPage.Controls.Add(_D3DConstantList);
      _GPUConstantPage = new System.Windows.Forms.TabPage(Loc.Get("GPUConstants"));
      _GPUConstantPage.Controls.Add(_GPUConstantList);
      _TexturesPage = new System.Windows.Forms.TabPage(Loc.Get("Textures"));
      _TexturesPage.Controls.Add(_TexturePanel);
      _TexturesPage.Resize += new System.EventHandler(_TexturesPage_Resize);
      _WarningsPage = new System.Windows.Forms.TabPage(Loc.Get("Warnings"));
      _WarningsPage.Controls.Add(_Warnings);
      _WarningsPage.Resize += new System.EventHandler(_WarningsPage_Resize);
      _OverviewPage = new System.Windows.Forms.TabPage(Loc.Get("Overview"));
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
      _Tabs.SelectedIndexChanged += new System.EventHandler(this.Tabs_SelectedIndexChanged);
      _Tabs.Width = MainWindow.ClientRectangle.Width/2;
      _Tabs.Multiline = true;
      _Splitter1.BackColor = System.Drawing.SystemColors.Control;
      _Splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      _Splitter1.Dock = DockStyle.Right;
      _Splitter1.TabStop = false;
      _Splitter1.Width = 6;
      _Splitter2.BackColor = System.Drawing.SystemColors.Control;
      _Splitter2.BorderStyle = BorderStyle.Fixed3D;
      _Splitter2.Dock = DockStyle.Top;
      _Splitter2.TabStop = false;
      _Splitter2.Height = 6;
      _TreeGridPanel.Dock = DockStyle.Fill;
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
      _TimelineStatus.Dock = DockStyle.Top;
      _TimelineStatus.Name = "_TimelineStatus";
      _TimelineStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      _UpperPanel.Dock = DockStyle.Top;
      _UpperPanel.Name = "_UpperPanel";
      _UpperPanel.Controls.Add(_TimelineStatus);
      _UpperPanel.AutoScroll = true;

      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(1024, 768);
      this.Controls.Add(this._TreeGridPanel);
      this.Controls.Add(this._Splitter1);
      this.Controls.Add(this._Tabs);
      this.Controls.Add(this._Splitter2);
      this.Controls.Add(_UpperPanel);
      this.Name = "GpuView";
      this.ShowInTaskbar = false;
    }
    #endregion

    /// <summary>
    /// The image panel is docked right and is not filled, so it is sized by hand to match its page.
    /// </summary>
    private void FrameBufferPage_Resize(object sender, EventArgs e)
    {
      this._ImagePanel.Size = _FrameBufferPage.Size;
    }

    /// <summary>
    /// Replays the cached row and cursor to the panels as CursorChange. It calls them directly,
    /// without going through BroadcastEvent and its guard. The tree grid and debugger are not
    /// included.
    /// </summary>
    private void Tabs_SelectedIndexChanged(object sender, System.EventArgs e)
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
      _Warnings.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
      _Overview.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
      _MeshViewer.ReceiveEvent(BCEvent.CursorChange, _CurrentTreeGridRow, _CurrentCursorValue);
    }

    /// <summary>
    /// Out-of-range numbers are clamped to the last row. With 50 rows, both -1 and 72 become 49.
    /// </summary>
    public override void GotoEvent( int eventNumber )
    {
      if (eventNumber < 0 || eventNumber >= _TreeGridPanel.RowCount)
        eventNumber = _TreeGridPanel.RowCount-1;
      _TreeGridPanel.SelectedItem = _TreeGridPanel.GetRow( eventNumber );
    }

    private void _TreeGridPanel_SelectionChanged(object sender, System.EventArgs e)
    {
      // Tree grid selections carry no cursor time, so -1 is sent.
      BroadcastEvent(_TreeGridPanel, BCEvent.CursorChange, _TreeGridPanel.SelectedItem, -1f);
    }

    private void _TexturesPage_Resize(object sender, System.EventArgs e)
    {
      _TexturePanel.Size = _TexturesPage.Size;
    }

    private void _WarningsPage_Resize(object sender, System.EventArgs e)
    {
      _Warnings.Size = _WarningsPage.Size;
    }


    /// <summary>
    /// For example, a client width of 1000 gives tabs 500 pixels wide.
    /// </summary>
    private void GpuView_Resize(object sender, System.EventArgs e)
    {
      _Tabs.Width = this.ClientRectangle.Width/2;
    }

    private void _TimelinePanel_TimeChanged(object sender, System.EventArgs e)
    {
      // Passing the timeline as sender stops the broadcast from being echoed back to it.
      this.BroadcastEvent( sender, BCEvent.CursorChange, _TimelinePanel.Row, _TimelinePanel.CursorTime ); 
    }

    /// <summary>
    /// Later activations return early, leaving any size the user has chosen unchanged.
    /// </summary>
    private void GpuView_Activated(object sender, System.EventArgs e)
    {
      if( _FirstTimeMaximized )
        return;
      _FirstTimeMaximized = true;
      Size = _ParentWindow.GetChildSize();
    }

    private void _Tabs_Resize(object sender, System.EventArgs e)
    {
      //working around a redraw bug in the TabControl class here
      _Tabs.Resize -= new System.EventHandler(this._Tabs_Resize);
      _Tabs.Multiline = false;
      _Tabs.Multiline = true;
      _Tabs.Resize += new System.EventHandler(this._Tabs_Resize);
    }

  }
}
