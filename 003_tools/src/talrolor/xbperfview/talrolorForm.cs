/*
 * Main window of a profiling viewer: it reads the command line, loads a capture or a saved
 * document into a talrolorDoc, and shows it in virtual list views that ask for each cell's text
 * only when they need it. The function list, the called-by pane (pane 1) and the calls pane (pane
 * 2) all read from the FunctionSummary of the CPU picked in the combo box. Clicking a function
 * makes that summary rebuild both side panes, and clicking a side row moves the main selection.
 * Toolbar buttons forward to the menu item stored in their Tag, and UpdateUIStates sets enabled
 * and visible states just before any menu opens. Opening, importing and closing replace the
 * document object, keep GlobalData.CurrentDocument pointing at the same object, then call
 * UpdateViews to refill every list and size its columns.
 */
namespace talrolor
{
    using System;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Reflection;
    using System.Resources;

    /// <summary>
    /// Summary description for talrolorForm.
    /// </summary>
    public class talrolorForm : System.Windows.Forms.Form
    {
        // internal
        private const int _maxRecentFiles = 10;

        // List of the strings for the column headers
        static string[] _columnHeaderNames = new string[]
                                              {
                                                "Function Name",
                                                "Module",
                                                "Calls",
                                                "Inclusive",
                                                "Exclusive",
                                                "% Inclusive",
                                                "% Exclusive",
                                                "In/Call",
                                                "Ex/Call",
                                                "Comment",
                                                "Variable0",
                                                "Variable1",
                                                "Variable2",
                                                "Variable3",
                                                "Variable4",
                                                "Variable5",
                                                "Variable6",
                                                "Variable7",
                                                "Variable8",
                                                "Variable9"
                                              };
        

        /// <summary>
        /// Column positions shared by the three function lists; each value is also the index into
        /// _columnHeaderNames and into the header arrays, and a clicked column index is cast
        /// straight to FunctionSummary.SortKey. TotalColumns is 20, matching the 20 names and the
        /// 20 headers the constructor builds.
        /// </summary>
        private enum Column
        {
            Function,
            Module,
            Calls,
            Inclusive,
            Exclusive,
            PercentInclusive,
            PercentExclusive,
            InclPerCall,
            ExclPerCall,
            Comment,
            Variable0,
            Variable1,
            Variable2,
            Variable3,
            Variable4,
            Variable5,
            Variable6,
            Variable7,
            Variable8,
            Variable9,
            TotalColumns
        };



        // windows messages (WM_APP + n: Mono uses WM_USER + 1 for its mouse enter message)
        public const int WMX_IMPORT_CAP_FILE = 0x8001;
        public const int WMX_FIND_STRING = 0x8002;


        // menu items
        CustomDrawMenuItem menuItem1;
        CustomDrawMenuItem menuItem5;
        CustomDrawMenuItem menuItem7;
        CustomDrawMenuItem menuItem17;
        CustomDrawMenuItem menuItem27;
        CustomDrawMenuItem menuItem40;
        CustomDrawMenuItem menuItem42;
        CustomDrawMenuItem menuFileExit;
        CustomDrawMenuItem menuHelpAbout;
        CustomDrawMenuItem menuViewToolbar;
        CustomDrawMenuItem menuViewStatusBar;
        CustomDrawMenuItem menuViewPercentages;
        CustomDrawMenuItem menuItem16;
        CustomDrawMenuItem menuToolsSingleFrameRecord;
        CustomDrawMenuItem menuToolsContinuousRecord;
        CustomDrawMenuItem menuToolsSetCurrentXbox;
        CustomDrawMenuItem menuFileOpen;
        CustomDrawMenuItem menuFileSave;
        CustomDrawMenuItem menuEditCopy;
        CustomDrawMenuItem menuEditFind;

        // misc stuff from the designer
        System.Windows.Forms.MainMenu mainMenu;
        System.Windows.Forms.ImageList imageList;
        System.Windows.Forms.ToolBarButton toolBarButton3;
        System.Windows.Forms.ToolBarButton toolBarButton5;
        System.Windows.Forms.ToolBarButton toolBarButtonOpen;
        System.Windows.Forms.ToolBarButton toolBarButtonSave;
        System.Windows.Forms.ToolBarButton toolBarButtonCopy;
        System.Windows.Forms.ToolBarButton toolBarButtonFind;
        System.Windows.Forms.StatusBar statusBar;
        CustomDrawToolbar toolBar;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.StatusBarPanel statusBarPanelMain;
        private System.Windows.Forms.StatusBarPanel statusBarPanelXboxName;
        private System.Windows.Forms.TabControl _tabControl;
        private System.Windows.Forms.TabPage _tabPageFunction;
        private System.Windows.Forms.TabPage _tabPageFileInfo;
        private VirtualListView _listFunction;
        private System.Windows.Forms.ToolBarButton toolBarButton1;
        private System.Windows.Forms.Label label1;

        // document object associated with window
        private talrolorDoc _talrolorDoc;

        // store well known information, may or may not be in sync with talrolorDoc object
        private System.Windows.Forms.ComboBox _comboBoxCpuId;

        // stuff added by designer
        private CustomDrawMenuItem menuFileSaveAs;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.OpenFileDialog openFileDialog;


        // storage for combo boxes
        private int _cpuId;


        // recently used files
        CustomDrawMenuItem menuRecentFiles;
        CustomDrawMenuItem menuRecentFile0;
        CustomDrawMenuItem menuRecentFile1;
        CustomDrawMenuItem menuRecentFile2;
        CustomDrawMenuItem menuRecentFile3;
        CustomDrawMenuItem menuRecentFile4;
        CustomDrawMenuItem menuRecentFile5;
        CustomDrawMenuItem menuRecentFile6;
        CustomDrawMenuItem menuRecentFile7;
        CustomDrawMenuItem menuRecentFile8;
        CustomDrawMenuItem menuRecentFile9;

        
        private VirtualListView _listFileInfo;

        #region Function Hooks
        // Hooks to the various functions in our application
        private FunctionSummary.SortKey _sortKey = FunctionSummary.SortKey.Exclusive;
        /// <summary>
        /// Each of the three panes keeps its own sort key and order, so re-sorting one pane leaves
        /// the other two as they were. All start on Exclusive, descending, and UpdateFunctionList
        /// applies all three after any reload.
        /// </summary>
        private FunctionSummary.SortKey _sortKeyCalls = FunctionSummary.SortKey.Exclusive;
        private FunctionSummary.SortKey _sortKeyCalledBy = FunctionSummary.SortKey.Exclusive;
        private System.Windows.Forms.SortOrder _sortOrder = SortOrder.Descending;
        private System.Windows.Forms.SortOrder _sortOrderCalls = SortOrder.Descending;
        private System.Windows.Forms.SortOrder _sortOrderCalledBy = SortOrder.Descending;
        #endregion

        /// <summary>
        /// Settings are created before anything else because the Load handler and the closing code
        /// read and write them through GlobalData.Settings. The file passed from Main is only
        /// stored here; it is opened in the Load handler once the window and its saved layout
        /// exist.
        /// </summary>
        public talrolorForm(string initialFile)
        {
            GlobalData.Settings = new SettingsStore();

            InitializeComponent();
            // Mono never raises MenuStart, and shows a context menu before the right button's MouseUp: update as a menu opens
            foreach (MenuItem menu in mainMenu.MenuItems) menu.Popup += new EventHandler(talrolorForm_MenuStart);
            contextMenu.Popup += new EventHandler(talrolorForm_MenuStart);

            // Every list gets its own 20 ColumnHeader objects: a WinForms header can belong to
            // only one ListView, so the three lists cannot share one array even though the texts
            // are the same.
            _listFunctionsHeaders = new ColumnHeader[20];
            _listCallsHeaders = new ColumnHeader[20];
            _listCalledByHeaders = new ColumnHeader[20];

            for(int i = 0; i < 20; i ++)
            {
                _listFunctionsHeaders[i] = new ColumnHeader();
                _listCallsHeaders[i] = new ColumnHeader();
                _listCalledByHeaders[i] = new ColumnHeader();

                _listFunctionsHeaders[i].Text = _columnHeaderNames[i];
                _listCallsHeaders[i].Text = _columnHeaderNames[i];
                _listCalledByHeaders[i].Text = _columnHeaderNames[i];

            }

            _listFunction.Columns.AddRange(_listFunctionsHeaders);
            _listCalls.Columns.AddRange(_listCallsHeaders);
            _listCalledBy.Columns.AddRange(_listCalledByHeaders);

            // copy items from the EDIT menu to context menu
            contextMenuIndexEditCopy = menuEdit.MenuItems.IndexOf(menuEditCopy)+contextMenu.MenuItems.Count;
            // The Edit items are cloned onto the end of the context menu, after its six designer
            // items. contextMenuIndexEditCopy is therefore the Copy item's Edit position plus that
            // starting count (0 + 6 = 6), which lets UpdateUIStates reach the cloned Copy item
            // directly.
            for (int i = 0; i < menuEdit.MenuItems.Count; ++i)
            {
                contextMenu.MenuItems.Add(menuEdit.MenuItems[i].CloneMenu());
            }

            // Starts with an empty document so every handler can read _talrolorDoc without a null
            // check before a file is opened.
            _talrolorDoc = new talrolorDoc();

            GlobalData.CurrentDocument = _talrolorDoc;

            // when Main() was passed a file name to open, load it now

            _initialFile = initialFile;

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            
            base.Dispose( disposing );
        }

        /// <summary>
        /// User handlers for Windows messages
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // A WMX_IMPORT_CAP_FILE message carries a pointer to a file name in LParam; the file
            // is imported with deleteFile true, so the user is asked about unsaved changes and the
            // file is removed after import. Every message, the custom ones included, still goes on
            // to base.WndProc.
            if (m.Msg == WMX_IMPORT_CAP_FILE)
            {
                string fileName = Marshal.PtrToStringAuto(m.LParam);
                ImportRawCapData(fileName, true);
            }
            else if (m.Msg == WMX_FIND_STRING)
            {
                FindStringInListView();
            }

            base.WndProc(ref m);
        }

        #region Busy Property
        bool _busy;

        public bool Busy
        {
            get {return _busy;}
            set {_busy = value;}
        }
        #endregion


        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-built layout: almost every property is read from the form's resources, and the
        /// lists, menus and toolbar get their event handlers here. Toolbar buttons carry the menu
        /// item they stand for in Tag, and the View page items carry their TabPage in Tag;
        /// toolBar_ButtonClick and menuViewSelectPage_Click depend on those links.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(talrolorForm));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new talrolor.CustomDrawMenuItem();
            this.menuFileOpen = new talrolor.CustomDrawMenuItem();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.menuFileSave = new talrolor.CustomDrawMenuItem();
            this.menuFileSaveAs = new talrolor.CustomDrawMenuItem();
            this.menuItem5 = new talrolor.CustomDrawMenuItem();
            this.menuFileExport = new talrolor.CustomDrawMenuItem();
            this.menuItem7 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFiles = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile0 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile1 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile2 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile3 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile4 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile5 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile6 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile7 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile8 = new talrolor.CustomDrawMenuItem();
            this.menuRecentFile9 = new talrolor.CustomDrawMenuItem();
            this.menuItem17 = new talrolor.CustomDrawMenuItem();
            this.menuFileExit = new talrolor.CustomDrawMenuItem();
            this.menuEdit = new talrolor.CustomDrawMenuItem();
            this.menuEditCopy = new talrolor.CustomDrawMenuItem();
            this.menuEditSep1 = new talrolor.CustomDrawMenuItem();
            this.menuEditSelectAll = new talrolor.CustomDrawMenuItem();
            this.menuEditSep2 = new talrolor.CustomDrawMenuItem();
            this.menuEditFind = new talrolor.CustomDrawMenuItem();
            this.menuEditFindNext = new talrolor.CustomDrawMenuItem();
            this.menuItem27 = new talrolor.CustomDrawMenuItem();
            this.menuViewToolbar = new talrolor.CustomDrawMenuItem();
            this.menuViewStatusBar = new talrolor.CustomDrawMenuItem();
            this.menuViewPercentages = new talrolor.CustomDrawMenuItem();
            this.menuViewSep1 = new talrolor.CustomDrawMenuItem();
            this.menuViewFunctionList = new talrolor.CustomDrawMenuItem();
            this._tabPageFunction = new System.Windows.Forms.TabPage();
            this._listFunction = new talrolor.VirtualListView();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.menuReloadSymbol = new talrolor.CustomDrawMenuItem();
            this.menuReloadSymbolSep = new talrolor.CustomDrawMenuItem();
            this.menuOpenInVS = new talrolor.CustomDrawMenuItem();
            this.menuOpenInVSSep = new talrolor.CustomDrawMenuItem();
            this.menuRecordTrace = new talrolor.CustomDrawMenuItem();
            this.menuRecordTraceSep = new talrolor.CustomDrawMenuItem();
            this.menuViewModule = new talrolor.CustomDrawMenuItem();
            this._tabPageModule = new System.Windows.Forms.TabPage();
            this._listModule = new talrolor.VirtualListView();
            this.columnHeaderModuleName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderBaseAddress = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSize = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderTimeStamp = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSymPath = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderLoaded = new System.Windows.Forms.ColumnHeader();
            this.menuViewFileInfo = new talrolor.CustomDrawMenuItem();
            this._tabPageFileInfo = new System.Windows.Forms.TabPage();
            this._listFileInfo = new talrolor.VirtualListView();
            this.columnProperty = new System.Windows.Forms.ColumnHeader();
            this.columnValue = new System.Windows.Forms.ColumnHeader();
            this.menuItem16 = new talrolor.CustomDrawMenuItem();
            this.menuToolsSingleFrameRecord = new talrolor.CustomDrawMenuItem();
            this.menuToolsContinuousRecord = new talrolor.CustomDrawMenuItem();
            this.menuToolAdvanceCapture = new talrolor.CustomDrawMenuItem();
            this.menuToolsSep1 = new talrolor.CustomDrawMenuItem();
            this.menuToolsSetCurrentXbox = new talrolor.CustomDrawMenuItem();
            this.menuToolsSep2 = new talrolor.CustomDrawMenuItem();
            this.menuToolsOptions = new talrolor.CustomDrawMenuItem();
            this.menuItem40 = new talrolor.CustomDrawMenuItem();
            this.menuHelpContent = new talrolor.CustomDrawMenuItem();
            this.menuItem42 = new talrolor.CustomDrawMenuItem();
            this.menuHelpAbout = new talrolor.CustomDrawMenuItem();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.statusBarPanelMain = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanelXboxName = new System.Windows.Forms.StatusBarPanel();
            this.toolBar = new talrolor.CustomDrawToolbar();
            this.toolBarButtonOpen = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonSave = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonFind = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonCopy = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonCapture = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
            this._tabControl = new System.Windows.Forms.TabControl();
            this._comboBoxCpuId = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this._tabControlCalls = new System.Windows.Forms.TabControl();
            this._tabCalls = new System.Windows.Forms.TabPage();
            this._listCalls = new talrolor.VirtualListView();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this._tabControlCalledBy = new System.Windows.Forms.TabControl();
            this._tabCalledBy = new System.Windows.Forms.TabPage();
            this._listCalledBy = new talrolor.VirtualListView();
            this._functionNameText = new System.Windows.Forms.TextBox();
            this._tabPageFunction.SuspendLayout();
            this._tabPageModule.SuspendLayout();
            this._tabPageFileInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelXboxName)).BeginInit();
            this._tabControl.SuspendLayout();
            this._tabControlCalls.SuspendLayout();
            this._tabCalls.SuspendLayout();
            this._tabControlCalledBy.SuspendLayout();
            this._tabCalledBy.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuEdit,
            this.menuItem27,
            this.menuItem16,
            this.menuItem40});
            this.mainMenu.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mainMenu.RightToLeft")));
            // 
            // menuItem1
            // 
            this.menuItem1.Enabled = ((bool)(resources.GetObject("menuItem1.Enabled")));
            this.menuItem1.Glyph = null;
            this.menuItem1.ImageIndex = 0;
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFileOpen,
            this.menuFileSave,
            this.menuFileSaveAs,
            this.menuItem5,
            this.menuFileExport,
            this.menuItem7,
            this.menuRecentFiles,
            this.menuItem17,
            this.menuFileExit});
            this.menuItem1.OwnerDraw = true;
            this.menuItem1.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem1.Shortcut")));
            this.menuItem1.ShowShortcut = ((bool)(resources.GetObject("menuItem1.ShowShortcut")));
            this.menuItem1.Tag = null;
            this.menuItem1.Text = resources.GetString("menuItem1.Text");
            this.menuItem1.Visible = ((bool)(resources.GetObject("menuItem1.Visible")));
            // 
            // menuFileOpen
            // 
            this.menuFileOpen.Enabled = ((bool)(resources.GetObject("menuFileOpen.Enabled")));
            this.menuFileOpen.Glyph = this.imageList;
            this.menuFileOpen.ImageIndex = 0;
            this.menuFileOpen.Index = 0;
            this.menuFileOpen.OwnerDraw = true;
            this.menuFileOpen.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuFileOpen.Shortcut")));
            this.menuFileOpen.ShowShortcut = ((bool)(resources.GetObject("menuFileOpen.ShowShortcut")));
            this.menuFileOpen.Tag = null;
            this.menuFileOpen.Text = resources.GetString("menuFileOpen.Text");
            this.menuFileOpen.Visible = ((bool)(resources.GetObject("menuFileOpen.Visible")));
            this.menuFileOpen.Click += new System.EventHandler(this.menuFileOpen_Click);
            // 
            // imageList
            // 
            this.imageList.ImageSize = ((System.Drawing.Size)(resources.GetObject("imageList.ImageSize")));
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Empty;
            // 
            // menuFileSave
            // 
            this.menuFileSave.Enabled = ((bool)(resources.GetObject("menuFileSave.Enabled")));
            this.menuFileSave.Glyph = this.imageList;
            this.menuFileSave.ImageIndex = 1;
            this.menuFileSave.Index = 1;
            this.menuFileSave.OwnerDraw = true;
            this.menuFileSave.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuFileSave.Shortcut")));
            this.menuFileSave.ShowShortcut = ((bool)(resources.GetObject("menuFileSave.ShowShortcut")));
            this.menuFileSave.Tag = null;
            this.menuFileSave.Text = resources.GetString("menuFileSave.Text");
            this.menuFileSave.Visible = ((bool)(resources.GetObject("menuFileSave.Visible")));
            this.menuFileSave.Click += new System.EventHandler(this.menuFileSave_Click);
            // 
            // menuFileSaveAs
            // 
            this.menuFileSaveAs.Enabled = ((bool)(resources.GetObject("menuFileSaveAs.Enabled")));
            this.menuFileSaveAs.Glyph = null;
            this.menuFileSaveAs.ImageIndex = 0;
            this.menuFileSaveAs.Index = 2;
            this.menuFileSaveAs.OwnerDraw = true;
            this.menuFileSaveAs.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuFileSaveAs.Shortcut")));
            this.menuFileSaveAs.ShowShortcut = ((bool)(resources.GetObject("menuFileSaveAs.ShowShortcut")));
            this.menuFileSaveAs.Tag = null;
            this.menuFileSaveAs.Text = resources.GetString("menuFileSaveAs.Text");
            this.menuFileSaveAs.Visible = ((bool)(resources.GetObject("menuFileSaveAs.Visible")));
            this.menuFileSaveAs.Click += new System.EventHandler(this.menuFileSaveAs_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Enabled = ((bool)(resources.GetObject("menuItem5.Enabled")));
            this.menuItem5.Glyph = null;
            this.menuItem5.ImageIndex = 0;
            this.menuItem5.Index = 3;
            this.menuItem5.OwnerDraw = true;
            this.menuItem5.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem5.Shortcut")));
            this.menuItem5.ShowShortcut = ((bool)(resources.GetObject("menuItem5.ShowShortcut")));
            this.menuItem5.Tag = null;
            this.menuItem5.Text = resources.GetString("menuItem5.Text");
            this.menuItem5.Visible = ((bool)(resources.GetObject("menuItem5.Visible")));
            // 
            // menuFileExport
            // 
            this.menuFileExport.Enabled = ((bool)(resources.GetObject("menuFileExport.Enabled")));
            this.menuFileExport.Glyph = null;
            this.menuFileExport.ImageIndex = 0;
            this.menuFileExport.Index = 4;
            this.menuFileExport.OwnerDraw = true;
            this.menuFileExport.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuFileExport.Shortcut")));
            this.menuFileExport.ShowShortcut = ((bool)(resources.GetObject("menuFileExport.ShowShortcut")));
            this.menuFileExport.Tag = null;
            this.menuFileExport.Text = resources.GetString("menuFileExport.Text");
            this.menuFileExport.Visible = ((bool)(resources.GetObject("menuFileExport.Visible")));
            this.menuFileExport.Click += new System.EventHandler(this.menuFileExport_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Enabled = ((bool)(resources.GetObject("menuItem7.Enabled")));
            this.menuItem7.Glyph = null;
            this.menuItem7.ImageIndex = 0;
            this.menuItem7.Index = 5;
            this.menuItem7.OwnerDraw = true;
            this.menuItem7.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem7.Shortcut")));
            this.menuItem7.ShowShortcut = ((bool)(resources.GetObject("menuItem7.ShowShortcut")));
            this.menuItem7.Tag = null;
            this.menuItem7.Text = resources.GetString("menuItem7.Text");
            this.menuItem7.Visible = ((bool)(resources.GetObject("menuItem7.Visible")));
            // 
            // menuRecentFiles
            // 
            this.menuRecentFiles.Enabled = ((bool)(resources.GetObject("menuRecentFiles.Enabled")));
            this.menuRecentFiles.Glyph = null;
            this.menuRecentFiles.ImageIndex = 0;
            this.menuRecentFiles.Index = 6;
            this.menuRecentFiles.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuRecentFile0,
            this.menuRecentFile1,
            this.menuRecentFile2,
            this.menuRecentFile3,
            this.menuRecentFile4,
            this.menuRecentFile5,
            this.menuRecentFile6,
            this.menuRecentFile7,
            this.menuRecentFile8,
            this.menuRecentFile9});
            this.menuRecentFiles.OwnerDraw = true;
            this.menuRecentFiles.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFiles.Shortcut")));
            this.menuRecentFiles.ShowShortcut = ((bool)(resources.GetObject("menuRecentFiles.ShowShortcut")));
            this.menuRecentFiles.Tag = null;
            this.menuRecentFiles.Text = resources.GetString("menuRecentFiles.Text");
            this.menuRecentFiles.Visible = ((bool)(resources.GetObject("menuRecentFiles.Visible")));
            // 
            // menuRecentFile0
            // 
            this.menuRecentFile0.Enabled = ((bool)(resources.GetObject("menuRecentFile0.Enabled")));
            this.menuRecentFile0.Glyph = null;
            this.menuRecentFile0.ImageIndex = 0;
            this.menuRecentFile0.Index = 0;
            this.menuRecentFile0.OwnerDraw = true;
            this.menuRecentFile0.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile0.Shortcut")));
            this.menuRecentFile0.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile0.ShowShortcut")));
            this.menuRecentFile0.Tag = null;
            this.menuRecentFile0.Text = resources.GetString("menuRecentFile0.Text");
            this.menuRecentFile0.Visible = ((bool)(resources.GetObject("menuRecentFile0.Visible")));
            this.menuRecentFile0.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuRecentFile1
            // 
            this.menuRecentFile1.Enabled = ((bool)(resources.GetObject("menuRecentFile1.Enabled")));
            this.menuRecentFile1.Glyph = null;
            this.menuRecentFile1.ImageIndex = 0;
            this.menuRecentFile1.Index = 1;
            this.menuRecentFile1.OwnerDraw = true;
            this.menuRecentFile1.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile1.Shortcut")));
            this.menuRecentFile1.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile1.ShowShortcut")));
            this.menuRecentFile1.Tag = null;
            this.menuRecentFile1.Text = resources.GetString("menuRecentFile1.Text");
            this.menuRecentFile1.Visible = ((bool)(resources.GetObject("menuRecentFile1.Visible")));
            this.menuRecentFile1.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuRecentFile2
            // 
            this.menuRecentFile2.Enabled = ((bool)(resources.GetObject("menuRecentFile2.Enabled")));
            this.menuRecentFile2.Glyph = null;
            this.menuRecentFile2.ImageIndex = 0;
            this.menuRecentFile2.Index = 2;
            this.menuRecentFile2.OwnerDraw = true;
            this.menuRecentFile2.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile2.Shortcut")));
            this.menuRecentFile2.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile2.ShowShortcut")));
            this.menuRecentFile2.Tag = null;
            this.menuRecentFile2.Text = resources.GetString("menuRecentFile2.Text");
            this.menuRecentFile2.Visible = ((bool)(resources.GetObject("menuRecentFile2.Visible")));
            this.menuRecentFile2.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuRecentFile3
            // 
            this.menuRecentFile3.Enabled = ((bool)(resources.GetObject("menuRecentFile3.Enabled")));
            this.menuRecentFile3.Glyph = null;
            this.menuRecentFile3.ImageIndex = 0;
            this.menuRecentFile3.Index = 3;
            this.menuRecentFile3.OwnerDraw = true;
            this.menuRecentFile3.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile3.Shortcut")));
            this.menuRecentFile3.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile3.ShowShortcut")));
            this.menuRecentFile3.Tag = null;
            this.menuRecentFile3.Text = resources.GetString("menuRecentFile3.Text");
            this.menuRecentFile3.Visible = ((bool)(resources.GetObject("menuRecentFile3.Visible")));
            this.menuRecentFile3.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuRecentFile4
            // 
            this.menuRecentFile4.Enabled = ((bool)(resources.GetObject("menuRecentFile4.Enabled")));
            this.menuRecentFile4.Glyph = null;
            this.menuRecentFile4.ImageIndex = 0;
            this.menuRecentFile4.Index = 4;
            this.menuRecentFile4.OwnerDraw = true;
            this.menuRecentFile4.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile4.Shortcut")));
            this.menuRecentFile4.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile4.ShowShortcut")));
            this.menuRecentFile4.Tag = null;
            this.menuRecentFile4.Text = resources.GetString("menuRecentFile4.Text");
            this.menuRecentFile4.Visible = ((bool)(resources.GetObject("menuRecentFile4.Visible")));
            this.menuRecentFile4.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuRecentFile5
            // 
            this.menuRecentFile5.Enabled = ((bool)(resources.GetObject("menuRecentFile5.Enabled")));
            this.menuRecentFile5.Glyph = null;
            this.menuRecentFile5.ImageIndex = 0;
            this.menuRecentFile5.Index = 5;
            this.menuRecentFile5.OwnerDraw = true;
            this.menuRecentFile5.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile5.Shortcut")));
            this.menuRecentFile5.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile5.ShowShortcut")));
            this.menuRecentFile5.Tag = null;
            this.menuRecentFile5.Text = resources.GetString("menuRecentFile5.Text");
            this.menuRecentFile5.Visible = ((bool)(resources.GetObject("menuRecentFile5.Visible")));
            this.menuRecentFile5.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuRecentFile6
            // 
            this.menuRecentFile6.Enabled = ((bool)(resources.GetObject("menuRecentFile6.Enabled")));
            this.menuRecentFile6.Glyph = null;
            this.menuRecentFile6.ImageIndex = 0;
            this.menuRecentFile6.Index = 6;
            this.menuRecentFile6.OwnerDraw = true;
            this.menuRecentFile6.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile6.Shortcut")));
            this.menuRecentFile6.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile6.ShowShortcut")));
            this.menuRecentFile6.Tag = null;
            this.menuRecentFile6.Text = resources.GetString("menuRecentFile6.Text");
            this.menuRecentFile6.Visible = ((bool)(resources.GetObject("menuRecentFile6.Visible")));
            this.menuRecentFile6.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuRecentFile7
            // 
            this.menuRecentFile7.Enabled = ((bool)(resources.GetObject("menuRecentFile7.Enabled")));
            this.menuRecentFile7.Glyph = null;
            this.menuRecentFile7.ImageIndex = 0;
            this.menuRecentFile7.Index = 7;
            this.menuRecentFile7.OwnerDraw = true;
            this.menuRecentFile7.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile7.Shortcut")));
            this.menuRecentFile7.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile7.ShowShortcut")));
            this.menuRecentFile7.Tag = null;
            this.menuRecentFile7.Text = resources.GetString("menuRecentFile7.Text");
            this.menuRecentFile7.Visible = ((bool)(resources.GetObject("menuRecentFile7.Visible")));
            this.menuRecentFile7.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuRecentFile8
            // 
            this.menuRecentFile8.Enabled = ((bool)(resources.GetObject("menuRecentFile8.Enabled")));
            this.menuRecentFile8.Glyph = null;
            this.menuRecentFile8.ImageIndex = 0;
            this.menuRecentFile8.Index = 8;
            this.menuRecentFile8.OwnerDraw = true;
            this.menuRecentFile8.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile8.Shortcut")));
            this.menuRecentFile8.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile8.ShowShortcut")));
            this.menuRecentFile8.Tag = null;
            this.menuRecentFile8.Text = resources.GetString("menuRecentFile8.Text");
            this.menuRecentFile8.Visible = ((bool)(resources.GetObject("menuRecentFile8.Visible")));
            this.menuRecentFile8.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuRecentFile9
            // 
            this.menuRecentFile9.Enabled = ((bool)(resources.GetObject("menuRecentFile9.Enabled")));
            this.menuRecentFile9.Glyph = null;
            this.menuRecentFile9.ImageIndex = 0;
            this.menuRecentFile9.Index = 9;
            this.menuRecentFile9.OwnerDraw = true;
            this.menuRecentFile9.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecentFile9.Shortcut")));
            this.menuRecentFile9.ShowShortcut = ((bool)(resources.GetObject("menuRecentFile9.ShowShortcut")));
            this.menuRecentFile9.Tag = null;
            this.menuRecentFile9.Text = resources.GetString("menuRecentFile9.Text");
            this.menuRecentFile9.Visible = ((bool)(resources.GetObject("menuRecentFile9.Visible")));
            this.menuRecentFile9.Click += new System.EventHandler(this.OnMenuRecentFile_Click);
            // 
            // menuItem17
            // 
            this.menuItem17.Enabled = ((bool)(resources.GetObject("menuItem17.Enabled")));
            this.menuItem17.Glyph = null;
            this.menuItem17.ImageIndex = 0;
            this.menuItem17.Index = 7;
            this.menuItem17.OwnerDraw = true;
            this.menuItem17.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem17.Shortcut")));
            this.menuItem17.ShowShortcut = ((bool)(resources.GetObject("menuItem17.ShowShortcut")));
            this.menuItem17.Tag = null;
            this.menuItem17.Text = resources.GetString("menuItem17.Text");
            this.menuItem17.Visible = ((bool)(resources.GetObject("menuItem17.Visible")));
            // 
            // menuFileExit
            // 
            this.menuFileExit.Enabled = ((bool)(resources.GetObject("menuFileExit.Enabled")));
            this.menuFileExit.Glyph = null;
            this.menuFileExit.ImageIndex = 0;
            this.menuFileExit.Index = 8;
            this.menuFileExit.OwnerDraw = true;
            this.menuFileExit.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuFileExit.Shortcut")));
            this.menuFileExit.ShowShortcut = ((bool)(resources.GetObject("menuFileExit.ShowShortcut")));
            this.menuFileExit.Tag = null;
            this.menuFileExit.Text = resources.GetString("menuFileExit.Text");
            this.menuFileExit.Visible = ((bool)(resources.GetObject("menuFileExit.Visible")));
            this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
            // 
            // menuEdit
            // 
            this.menuEdit.Enabled = ((bool)(resources.GetObject("menuEdit.Enabled")));
            this.menuEdit.Glyph = null;
            this.menuEdit.ImageIndex = 0;
            this.menuEdit.Index = 1;
            this.menuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuEditCopy,
            this.menuEditSep1,
            this.menuEditSelectAll,
            this.menuEditSep2,
            this.menuEditFind,
            this.menuEditFindNext});
            this.menuEdit.OwnerDraw = true;
            this.menuEdit.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuEdit.Shortcut")));
            this.menuEdit.ShowShortcut = ((bool)(resources.GetObject("menuEdit.ShowShortcut")));
            this.menuEdit.Tag = null;
            this.menuEdit.Text = resources.GetString("menuEdit.Text");
            this.menuEdit.Visible = ((bool)(resources.GetObject("menuEdit.Visible")));
            // 
            // menuEditCopy
            // 
            this.menuEditCopy.Enabled = ((bool)(resources.GetObject("menuEditCopy.Enabled")));
            this.menuEditCopy.Glyph = this.imageList;
            this.menuEditCopy.ImageIndex = 4;
            this.menuEditCopy.Index = 0;
            this.menuEditCopy.OwnerDraw = true;
            this.menuEditCopy.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuEditCopy.Shortcut")));
            this.menuEditCopy.ShowShortcut = ((bool)(resources.GetObject("menuEditCopy.ShowShortcut")));
            this.menuEditCopy.Tag = null;
            this.menuEditCopy.Text = resources.GetString("menuEditCopy.Text");
            this.menuEditCopy.Visible = ((bool)(resources.GetObject("menuEditCopy.Visible")));
            this.menuEditCopy.Click += new System.EventHandler(this.menuEditCopy_Click);
            // 
            // menuEditSep1
            // 
            this.menuEditSep1.Enabled = ((bool)(resources.GetObject("menuEditSep1.Enabled")));
            this.menuEditSep1.Glyph = null;
            this.menuEditSep1.ImageIndex = 0;
            this.menuEditSep1.Index = 1;
            this.menuEditSep1.OwnerDraw = true;
            this.menuEditSep1.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuEditSep1.Shortcut")));
            this.menuEditSep1.ShowShortcut = ((bool)(resources.GetObject("menuEditSep1.ShowShortcut")));
            this.menuEditSep1.Tag = null;
            this.menuEditSep1.Text = resources.GetString("menuEditSep1.Text");
            this.menuEditSep1.Visible = ((bool)(resources.GetObject("menuEditSep1.Visible")));
            // 
            // menuEditSelectAll
            // 
            this.menuEditSelectAll.Enabled = ((bool)(resources.GetObject("menuEditSelectAll.Enabled")));
            this.menuEditSelectAll.Glyph = null;
            this.menuEditSelectAll.ImageIndex = 0;
            this.menuEditSelectAll.Index = 2;
            this.menuEditSelectAll.OwnerDraw = true;
            this.menuEditSelectAll.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuEditSelectAll.Shortcut")));
            this.menuEditSelectAll.ShowShortcut = ((bool)(resources.GetObject("menuEditSelectAll.ShowShortcut")));
            this.menuEditSelectAll.Tag = null;
            this.menuEditSelectAll.Text = resources.GetString("menuEditSelectAll.Text");
            this.menuEditSelectAll.Visible = ((bool)(resources.GetObject("menuEditSelectAll.Visible")));
            this.menuEditSelectAll.Click += new System.EventHandler(this.menuEditSelectAll_Click);
            // 
            // menuEditSep2
            // 
            this.menuEditSep2.Enabled = ((bool)(resources.GetObject("menuEditSep2.Enabled")));
            this.menuEditSep2.Glyph = null;
            this.menuEditSep2.ImageIndex = 0;
            this.menuEditSep2.Index = 3;
            this.menuEditSep2.OwnerDraw = true;
            this.menuEditSep2.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuEditSep2.Shortcut")));
            this.menuEditSep2.ShowShortcut = ((bool)(resources.GetObject("menuEditSep2.ShowShortcut")));
            this.menuEditSep2.Tag = null;
            this.menuEditSep2.Text = resources.GetString("menuEditSep2.Text");
            this.menuEditSep2.Visible = ((bool)(resources.GetObject("menuEditSep2.Visible")));
            // 
            // menuEditFind
            // 
            this.menuEditFind.Enabled = ((bool)(resources.GetObject("menuEditFind.Enabled")));
            this.menuEditFind.Glyph = this.imageList;
            this.menuEditFind.ImageIndex = 6;
            this.menuEditFind.Index = 4;
            this.menuEditFind.OwnerDraw = true;
            this.menuEditFind.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuEditFind.Shortcut")));
            this.menuEditFind.ShowShortcut = ((bool)(resources.GetObject("menuEditFind.ShowShortcut")));
            this.menuEditFind.Tag = null;
            this.menuEditFind.Text = resources.GetString("menuEditFind.Text");
            this.menuEditFind.Visible = ((bool)(resources.GetObject("menuEditFind.Visible")));
            this.menuEditFind.Click += new System.EventHandler(this.menuEditFind_Click);
            // 
            // menuEditFindNext
            // 
            this.menuEditFindNext.Enabled = ((bool)(resources.GetObject("menuEditFindNext.Enabled")));
            this.menuEditFindNext.Glyph = null;
            this.menuEditFindNext.ImageIndex = 0;
            this.menuEditFindNext.Index = 5;
            this.menuEditFindNext.OwnerDraw = true;
            this.menuEditFindNext.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuEditFindNext.Shortcut")));
            this.menuEditFindNext.ShowShortcut = ((bool)(resources.GetObject("menuEditFindNext.ShowShortcut")));
            this.menuEditFindNext.Tag = null;
            this.menuEditFindNext.Text = resources.GetString("menuEditFindNext.Text");
            this.menuEditFindNext.Visible = ((bool)(resources.GetObject("menuEditFindNext.Visible")));
            this.menuEditFindNext.Click += new System.EventHandler(this.menuEditFindNext_Click);
            // 
            // menuItem27
            // 
            this.menuItem27.Enabled = ((bool)(resources.GetObject("menuItem27.Enabled")));
            this.menuItem27.Glyph = null;
            this.menuItem27.ImageIndex = 0;
            this.menuItem27.Index = 2;
            this.menuItem27.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuViewToolbar,
            this.menuViewStatusBar,
            this.menuViewPercentages,
            this.menuViewSep1,
            this.menuViewFunctionList,
            this.menuViewModule,
            this.menuViewFileInfo});
            this.menuItem27.OwnerDraw = true;
            this.menuItem27.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem27.Shortcut")));
            this.menuItem27.ShowShortcut = ((bool)(resources.GetObject("menuItem27.ShowShortcut")));
            this.menuItem27.Tag = null;
            this.menuItem27.Text = resources.GetString("menuItem27.Text");
            this.menuItem27.Visible = ((bool)(resources.GetObject("menuItem27.Visible")));
            // 
            // menuViewToolbar
            // 
            this.menuViewToolbar.Enabled = ((bool)(resources.GetObject("menuViewToolbar.Enabled")));
            this.menuViewToolbar.Glyph = null;
            this.menuViewToolbar.ImageIndex = 0;
            this.menuViewToolbar.Index = 0;
            this.menuViewToolbar.OwnerDraw = true;
            this.menuViewToolbar.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuViewToolbar.Shortcut")));
            this.menuViewToolbar.ShowShortcut = ((bool)(resources.GetObject("menuViewToolbar.ShowShortcut")));
            this.menuViewToolbar.Tag = null;
            this.menuViewToolbar.Text = resources.GetString("menuViewToolbar.Text");
            this.menuViewToolbar.Visible = ((bool)(resources.GetObject("menuViewToolbar.Visible")));
            this.menuViewToolbar.Click += new System.EventHandler(this.menuViewToolbar_Click);
            // 
            // menuViewStatusBar
            // 
            this.menuViewStatusBar.Enabled = ((bool)(resources.GetObject("menuViewStatusBar.Enabled")));
            this.menuViewStatusBar.Glyph = null;
            this.menuViewStatusBar.ImageIndex = 0;
            this.menuViewStatusBar.Index = 1;
            this.menuViewStatusBar.OwnerDraw = true;
            this.menuViewStatusBar.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuViewStatusBar.Shortcut")));
            this.menuViewStatusBar.ShowShortcut = ((bool)(resources.GetObject("menuViewStatusBar.ShowShortcut")));
            this.menuViewStatusBar.Tag = null;
            this.menuViewStatusBar.Text = resources.GetString("menuViewStatusBar.Text");
            this.menuViewStatusBar.Visible = ((bool)(resources.GetObject("menuViewStatusBar.Visible")));
            this.menuViewStatusBar.Click += new System.EventHandler(this.menuViewStatusBar_Click);
            // 
            // menuViewPercentages
            // 
            this.menuViewPercentages.Enabled = ((bool)(resources.GetObject("menuViewPercentages.Enabled")));
            this.menuViewPercentages.Glyph = null;
            this.menuViewPercentages.ImageIndex = 0;
            this.menuViewPercentages.Index = 2;
            this.menuViewPercentages.OwnerDraw = true;
            this.menuViewPercentages.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuViewPercentages.Shortcut")));
            this.menuViewPercentages.ShowShortcut = ((bool)(resources.GetObject("menuViewPercentages.ShowShortcut")));
            this.menuViewPercentages.Tag = null;
            this.menuViewPercentages.Text = resources.GetString("menuViewPercentages.Text");
            this.menuViewPercentages.Visible = ((bool)(resources.GetObject("menuViewPercentages.Visible")));
            this.menuViewPercentages.Click += new System.EventHandler(this.menuViewPercentages_Click);
            // 
            // menuViewSep1
            // 
            this.menuViewSep1.Enabled = ((bool)(resources.GetObject("menuViewSep1.Enabled")));
            this.menuViewSep1.Glyph = null;
            this.menuViewSep1.ImageIndex = 0;
            this.menuViewSep1.Index = 3;
            this.menuViewSep1.OwnerDraw = true;
            this.menuViewSep1.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuViewSep1.Shortcut")));
            this.menuViewSep1.ShowShortcut = ((bool)(resources.GetObject("menuViewSep1.ShowShortcut")));
            this.menuViewSep1.Tag = null;
            this.menuViewSep1.Text = resources.GetString("menuViewSep1.Text");
            this.menuViewSep1.Visible = ((bool)(resources.GetObject("menuViewSep1.Visible")));
            // 
            // menuViewFunctionList
            // 
            this.menuViewFunctionList.Enabled = ((bool)(resources.GetObject("menuViewFunctionList.Enabled")));
            this.menuViewFunctionList.Glyph = null;
            this.menuViewFunctionList.ImageIndex = 0;
            this.menuViewFunctionList.Index = 4;
            this.menuViewFunctionList.OwnerDraw = true;
            this.menuViewFunctionList.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuViewFunctionList.Shortcut")));
            this.menuViewFunctionList.ShowShortcut = ((bool)(resources.GetObject("menuViewFunctionList.ShowShortcut")));
            this.menuViewFunctionList.Tag = this._tabPageFunction;
            this.menuViewFunctionList.Text = resources.GetString("menuViewFunctionList.Text");
            this.menuViewFunctionList.Visible = ((bool)(resources.GetObject("menuViewFunctionList.Visible")));
            this.menuViewFunctionList.Click += new System.EventHandler(this.menuViewSelectPage_Click);
            // 
            // _tabPageFunction
            // 
            this._tabPageFunction.AccessibleDescription = resources.GetString("_tabPageFunction.AccessibleDescription");
            this._tabPageFunction.AccessibleName = resources.GetString("_tabPageFunction.AccessibleName");
            this._tabPageFunction.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_tabPageFunction.Anchor")));
            this._tabPageFunction.AutoScroll = ((bool)(resources.GetObject("_tabPageFunction.AutoScroll")));
            this._tabPageFunction.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_tabPageFunction.AutoScrollMargin")));
            this._tabPageFunction.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_tabPageFunction.AutoScrollMinSize")));
            this._tabPageFunction.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_tabPageFunction.BackgroundImage")));
            this._tabPageFunction.Controls.Add(this._listFunction);
            this._tabPageFunction.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_tabPageFunction.Dock")));
            this._tabPageFunction.Enabled = ((bool)(resources.GetObject("_tabPageFunction.Enabled")));
            this._tabPageFunction.Font = ((System.Drawing.Font)(resources.GetObject("_tabPageFunction.Font")));
            this._tabPageFunction.ImageIndex = ((int)(resources.GetObject("_tabPageFunction.ImageIndex")));
            this._tabPageFunction.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_tabPageFunction.ImeMode")));
            this._tabPageFunction.Location = ((System.Drawing.Point)(resources.GetObject("_tabPageFunction.Location")));
            this._tabPageFunction.Name = "_tabPageFunction";
            this._tabPageFunction.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_tabPageFunction.RightToLeft")));
            this._tabPageFunction.Size = ((System.Drawing.Size)(resources.GetObject("_tabPageFunction.Size")));
            this._tabPageFunction.TabIndex = ((int)(resources.GetObject("_tabPageFunction.TabIndex")));
            this._tabPageFunction.Text = resources.GetString("_tabPageFunction.Text");
            this._tabPageFunction.ToolTipText = resources.GetString("_tabPageFunction.ToolTipText");
            this._tabPageFunction.Visible = ((bool)(resources.GetObject("_tabPageFunction.Visible")));
            // 
            // _listFunction
            // 
            this._listFunction.AccessibleDescription = resources.GetString("_listFunction.AccessibleDescription");
            this._listFunction.AccessibleName = resources.GetString("_listFunction.AccessibleName");
            this._listFunction.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this._listFunction.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("_listFunction.Alignment")));
            this._listFunction.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_listFunction.Anchor")));
            this._listFunction.AutoArrange = false;
            this._listFunction.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_listFunction.BackgroundImage")));
            this._listFunction.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._listFunction.ContextMenu = this.contextMenu;
            this._listFunction.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_listFunction.Dock")));
            this._listFunction.Enabled = ((bool)(resources.GetObject("_listFunction.Enabled")));
            this._listFunction.Font = ((System.Drawing.Font)(resources.GetObject("_listFunction.Font")));
            this._listFunction.FullRowSelect = true;
            this._listFunction.GridLines = true;
            this._listFunction.HideSelection = false;
            this._listFunction.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_listFunction.ImeMode")));
            this._listFunction.ItemCount = 0;
            this._listFunction.LabelWrap = ((bool)(resources.GetObject("_listFunction.LabelWrap")));
            this._listFunction.Location = ((System.Drawing.Point)(resources.GetObject("_listFunction.Location")));
            this._listFunction.Name = "_listFunction";
            this._listFunction.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_listFunction.RightToLeft")));
            this._listFunction.Size = ((System.Drawing.Size)(resources.GetObject("_listFunction.Size")));
            this._listFunction.TabIndex = ((int)(resources.GetObject("_listFunction.TabIndex")));
            this._listFunction.Text = resources.GetString("_listFunction.Text");
            this._listFunction.View = System.Windows.Forms.View.Details;
            this._listFunction.Visible = ((bool)(resources.GetObject("_listFunction.Visible")));
            this._listFunction.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this._listFunction_ColumnClick);
            this._listFunction.DoubleClick += new System.EventHandler(this._listFunction_DoubleClick);
            this._listFunction.QueryItemText += new talrolor.VirtualListView.QueryItemTextHandler(this._listFunction_QueryItemText);
            this._listFunction.SelectedIndexChanged += new System.EventHandler(this._listFunction_Clicked);
            this._listFunction.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuReloadSymbol,
            this.menuReloadSymbolSep,
            this.menuOpenInVS,
            this.menuOpenInVSSep,
            this.menuRecordTrace,
            this.menuRecordTraceSep});
            this.contextMenu.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("contextMenu.RightToLeft")));
            // 
            // menuReloadSymbol
            // 
            this.menuReloadSymbol.Enabled = ((bool)(resources.GetObject("menuReloadSymbol.Enabled")));
            this.menuReloadSymbol.Glyph = null;
            this.menuReloadSymbol.ImageIndex = 0;
            this.menuReloadSymbol.Index = 0;
            this.menuReloadSymbol.OwnerDraw = true;
            this.menuReloadSymbol.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuReloadSymbol.Shortcut")));
            this.menuReloadSymbol.ShowShortcut = ((bool)(resources.GetObject("menuReloadSymbol.ShowShortcut")));
            this.menuReloadSymbol.Tag = null;
            this.menuReloadSymbol.Text = resources.GetString("menuReloadSymbol.Text");
            this.menuReloadSymbol.Visible = ((bool)(resources.GetObject("menuReloadSymbol.Visible")));
            this.menuReloadSymbol.Click += new System.EventHandler(this.menuReloadSymbol_Click);
            // 
            // menuReloadSymbolSep
            // 
            this.menuReloadSymbolSep.Enabled = ((bool)(resources.GetObject("menuReloadSymbolSep.Enabled")));
            this.menuReloadSymbolSep.Glyph = null;
            this.menuReloadSymbolSep.ImageIndex = 0;
            this.menuReloadSymbolSep.Index = 1;
            this.menuReloadSymbolSep.OwnerDraw = true;
            this.menuReloadSymbolSep.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuReloadSymbolSep.Shortcut")));
            this.menuReloadSymbolSep.ShowShortcut = ((bool)(resources.GetObject("menuReloadSymbolSep.ShowShortcut")));
            this.menuReloadSymbolSep.Tag = null;
            this.menuReloadSymbolSep.Text = resources.GetString("menuReloadSymbolSep.Text");
            this.menuReloadSymbolSep.Visible = ((bool)(resources.GetObject("menuReloadSymbolSep.Visible")));
            // 
            // menuOpenInVS
            // 
            this.menuOpenInVS.Enabled = ((bool)(resources.GetObject("menuOpenInVS.Enabled")));
            this.menuOpenInVS.Glyph = this.imageList;
            this.menuOpenInVS.ImageIndex = 12;
            this.menuOpenInVS.Index = 2;
            this.menuOpenInVS.OwnerDraw = true;
            this.menuOpenInVS.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuOpenInVS.Shortcut")));
            this.menuOpenInVS.ShowShortcut = ((bool)(resources.GetObject("menuOpenInVS.ShowShortcut")));
            this.menuOpenInVS.Tag = null;
            this.menuOpenInVS.Text = resources.GetString("menuOpenInVS.Text");
            this.menuOpenInVS.Visible = ((bool)(resources.GetObject("menuOpenInVS.Visible")));
            this.menuOpenInVS.Click += new System.EventHandler(this._selectOpenVS);
            // 
            // menuOpenInVSSep
            // 
            this.menuOpenInVSSep.Enabled = ((bool)(resources.GetObject("menuOpenInVSSep.Enabled")));
            this.menuOpenInVSSep.Glyph = null;
            this.menuOpenInVSSep.ImageIndex = 0;
            this.menuOpenInVSSep.Index = 3;
            this.menuOpenInVSSep.OwnerDraw = true;
            this.menuOpenInVSSep.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuOpenInVSSep.Shortcut")));
            this.menuOpenInVSSep.ShowShortcut = ((bool)(resources.GetObject("menuOpenInVSSep.ShowShortcut")));
            this.menuOpenInVSSep.Tag = null;
            this.menuOpenInVSSep.Text = resources.GetString("menuOpenInVSSep.Text");
            this.menuOpenInVSSep.Visible = ((bool)(resources.GetObject("menuOpenInVSSep.Visible")));
            // 
            // menuRecordTrace
            // 
            this.menuRecordTrace.Enabled = ((bool)(resources.GetObject("menuRecordTrace.Enabled")));
            this.menuRecordTrace.Glyph = null;
            this.menuRecordTrace.ImageIndex = 0;
            this.menuRecordTrace.Index = 4;
            this.menuRecordTrace.OwnerDraw = true;
            this.menuRecordTrace.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecordTrace.Shortcut")));
            this.menuRecordTrace.ShowShortcut = ((bool)(resources.GetObject("menuRecordTrace.ShowShortcut")));
            this.menuRecordTrace.Tag = null;
            this.menuRecordTrace.Text = resources.GetString("menuRecordTrace.Text");
            this.menuRecordTrace.Visible = ((bool)(resources.GetObject("menuRecordTrace.Visible")));
            // 
            // menuRecordTraceSep
            // 
            this.menuRecordTraceSep.Enabled = ((bool)(resources.GetObject("menuRecordTraceSep.Enabled")));
            this.menuRecordTraceSep.Glyph = null;
            this.menuRecordTraceSep.ImageIndex = 0;
            this.menuRecordTraceSep.Index = 5;
            this.menuRecordTraceSep.OwnerDraw = true;
            this.menuRecordTraceSep.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuRecordTraceSep.Shortcut")));
            this.menuRecordTraceSep.ShowShortcut = ((bool)(resources.GetObject("menuRecordTraceSep.ShowShortcut")));
            this.menuRecordTraceSep.Tag = null;
            this.menuRecordTraceSep.Text = resources.GetString("menuRecordTraceSep.Text");
            this.menuRecordTraceSep.Visible = ((bool)(resources.GetObject("menuRecordTraceSep.Visible")));
            // 
            // menuViewModule
            // 
            this.menuViewModule.Enabled = ((bool)(resources.GetObject("menuViewModule.Enabled")));
            this.menuViewModule.Glyph = this.imageList;
            this.menuViewModule.ImageIndex = 10;
            this.menuViewModule.Index = 5;
            this.menuViewModule.OwnerDraw = true;
            this.menuViewModule.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuViewModule.Shortcut")));
            this.menuViewModule.ShowShortcut = ((bool)(resources.GetObject("menuViewModule.ShowShortcut")));
            this.menuViewModule.Tag = this._tabPageModule;
            this.menuViewModule.Text = resources.GetString("menuViewModule.Text");
            this.menuViewModule.Visible = ((bool)(resources.GetObject("menuViewModule.Visible")));
            this.menuViewModule.Click += new System.EventHandler(this.menuViewSelectPage_Click);
            // 
            // _tabPageModule
            // 
            this._tabPageModule.AccessibleDescription = resources.GetString("_tabPageModule.AccessibleDescription");
            this._tabPageModule.AccessibleName = resources.GetString("_tabPageModule.AccessibleName");
            this._tabPageModule.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_tabPageModule.Anchor")));
            this._tabPageModule.AutoScroll = ((bool)(resources.GetObject("_tabPageModule.AutoScroll")));
            this._tabPageModule.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_tabPageModule.AutoScrollMargin")));
            this._tabPageModule.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_tabPageModule.AutoScrollMinSize")));
            this._tabPageModule.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_tabPageModule.BackgroundImage")));
            this._tabPageModule.Controls.Add(this._listModule);
            this._tabPageModule.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_tabPageModule.Dock")));
            this._tabPageModule.Enabled = ((bool)(resources.GetObject("_tabPageModule.Enabled")));
            this._tabPageModule.Font = ((System.Drawing.Font)(resources.GetObject("_tabPageModule.Font")));
            this._tabPageModule.ImageIndex = ((int)(resources.GetObject("_tabPageModule.ImageIndex")));
            this._tabPageModule.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_tabPageModule.ImeMode")));
            this._tabPageModule.Location = ((System.Drawing.Point)(resources.GetObject("_tabPageModule.Location")));
            this._tabPageModule.Name = "_tabPageModule";
            this._tabPageModule.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_tabPageModule.RightToLeft")));
            this._tabPageModule.Size = ((System.Drawing.Size)(resources.GetObject("_tabPageModule.Size")));
            this._tabPageModule.TabIndex = ((int)(resources.GetObject("_tabPageModule.TabIndex")));
            this._tabPageModule.Text = resources.GetString("_tabPageModule.Text");
            this._tabPageModule.ToolTipText = resources.GetString("_tabPageModule.ToolTipText");
            this._tabPageModule.Visible = ((bool)(resources.GetObject("_tabPageModule.Visible")));
            // 
            // _listModule
            // 
            this._listModule.AccessibleDescription = resources.GetString("_listModule.AccessibleDescription");
            this._listModule.AccessibleName = resources.GetString("_listModule.AccessibleName");
            this._listModule.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("_listModule.Alignment")));
            this._listModule.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_listModule.Anchor")));
            this._listModule.AutoArrange = false;
            this._listModule.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_listModule.BackgroundImage")));
            this._listModule.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._listModule.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderModuleName,
            this.columnHeaderBaseAddress,
            this.columnHeaderSize,
            this.columnHeaderTimeStamp,
            this.columnHeaderSymPath,
            this.columnHeaderLoaded});
            this._listModule.ContextMenu = this.contextMenu;
            this._listModule.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_listModule.Dock")));
            this._listModule.Enabled = ((bool)(resources.GetObject("_listModule.Enabled")));
            this._listModule.Font = ((System.Drawing.Font)(resources.GetObject("_listModule.Font")));
            this._listModule.FullRowSelect = true;
            this._listModule.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._listModule.HideSelection = false;
            this._listModule.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_listModule.ImeMode")));
            this._listModule.ItemCount = 0;
            this._listModule.LabelWrap = ((bool)(resources.GetObject("_listModule.LabelWrap")));
            this._listModule.Location = ((System.Drawing.Point)(resources.GetObject("_listModule.Location")));
            this._listModule.Name = "_listModule";
            this._listModule.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_listModule.RightToLeft")));
            this._listModule.Size = ((System.Drawing.Size)(resources.GetObject("_listModule.Size")));
            this._listModule.TabIndex = ((int)(resources.GetObject("_listModule.TabIndex")));
            this._listModule.Text = resources.GetString("_listModule.Text");
            this._listModule.View = System.Windows.Forms.View.Details;
            this._listModule.Visible = ((bool)(resources.GetObject("_listModule.Visible")));
            this._listModule.QueryItemText += new talrolor.VirtualListView.QueryItemTextHandler(this._listModule_QueryItemText);
            this._listModule.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
            // 
            // columnHeaderModuleName
            // 
            this.columnHeaderModuleName.Text = resources.GetString("columnHeaderModuleName.Text");
            this.columnHeaderModuleName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeaderModuleName.TextAlign")));
            this.columnHeaderModuleName.Width = ((int)(resources.GetObject("columnHeaderModuleName.Width")));
            // 
            // columnHeaderBaseAddress
            // 
            this.columnHeaderBaseAddress.Text = resources.GetString("columnHeaderBaseAddress.Text");
            this.columnHeaderBaseAddress.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeaderBaseAddress.TextAlign")));
            this.columnHeaderBaseAddress.Width = ((int)(resources.GetObject("columnHeaderBaseAddress.Width")));
            // 
            // columnHeaderSize
            // 
            this.columnHeaderSize.Text = resources.GetString("columnHeaderSize.Text");
            this.columnHeaderSize.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeaderSize.TextAlign")));
            this.columnHeaderSize.Width = ((int)(resources.GetObject("columnHeaderSize.Width")));
            // 
            // columnHeaderTimeStamp
            // 
            this.columnHeaderTimeStamp.Text = resources.GetString("columnHeaderTimeStamp.Text");
            this.columnHeaderTimeStamp.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeaderTimeStamp.TextAlign")));
            this.columnHeaderTimeStamp.Width = ((int)(resources.GetObject("columnHeaderTimeStamp.Width")));
            // 
            // columnHeaderSymPath
            // 
            this.columnHeaderSymPath.Text = resources.GetString("columnHeaderSymPath.Text");
            this.columnHeaderSymPath.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeaderSymPath.TextAlign")));
            this.columnHeaderSymPath.Width = ((int)(resources.GetObject("columnHeaderSymPath.Width")));
            // 
            // columnHeaderLoaded
            // 
            this.columnHeaderLoaded.Text = resources.GetString("columnHeaderLoaded.Text");
            this.columnHeaderLoaded.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeaderLoaded.TextAlign")));
            this.columnHeaderLoaded.Width = ((int)(resources.GetObject("columnHeaderLoaded.Width")));
            // 
            // menuViewFileInfo
            // 
            this.menuViewFileInfo.Enabled = ((bool)(resources.GetObject("menuViewFileInfo.Enabled")));
            this.menuViewFileInfo.Glyph = null;
            this.menuViewFileInfo.ImageIndex = 0;
            this.menuViewFileInfo.Index = 6;
            this.menuViewFileInfo.OwnerDraw = true;
            this.menuViewFileInfo.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuViewFileInfo.Shortcut")));
            this.menuViewFileInfo.ShowShortcut = ((bool)(resources.GetObject("menuViewFileInfo.ShowShortcut")));
            this.menuViewFileInfo.Tag = this._tabPageFileInfo;
            this.menuViewFileInfo.Text = resources.GetString("menuViewFileInfo.Text");
            this.menuViewFileInfo.Visible = ((bool)(resources.GetObject("menuViewFileInfo.Visible")));
            this.menuViewFileInfo.Click += new System.EventHandler(this.menuViewSelectPage_Click);
            // 
            // _tabPageFileInfo
            // 
            this._tabPageFileInfo.AccessibleDescription = resources.GetString("_tabPageFileInfo.AccessibleDescription");
            this._tabPageFileInfo.AccessibleName = resources.GetString("_tabPageFileInfo.AccessibleName");
            this._tabPageFileInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_tabPageFileInfo.Anchor")));
            this._tabPageFileInfo.AutoScroll = ((bool)(resources.GetObject("_tabPageFileInfo.AutoScroll")));
            this._tabPageFileInfo.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_tabPageFileInfo.AutoScrollMargin")));
            this._tabPageFileInfo.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_tabPageFileInfo.AutoScrollMinSize")));
            this._tabPageFileInfo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_tabPageFileInfo.BackgroundImage")));
            this._tabPageFileInfo.Controls.Add(this._listFileInfo);
            this._tabPageFileInfo.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_tabPageFileInfo.Dock")));
            this._tabPageFileInfo.Enabled = ((bool)(resources.GetObject("_tabPageFileInfo.Enabled")));
            this._tabPageFileInfo.Font = ((System.Drawing.Font)(resources.GetObject("_tabPageFileInfo.Font")));
            this._tabPageFileInfo.ImageIndex = ((int)(resources.GetObject("_tabPageFileInfo.ImageIndex")));
            this._tabPageFileInfo.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_tabPageFileInfo.ImeMode")));
            this._tabPageFileInfo.Location = ((System.Drawing.Point)(resources.GetObject("_tabPageFileInfo.Location")));
            this._tabPageFileInfo.Name = "_tabPageFileInfo";
            this._tabPageFileInfo.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_tabPageFileInfo.RightToLeft")));
            this._tabPageFileInfo.Size = ((System.Drawing.Size)(resources.GetObject("_tabPageFileInfo.Size")));
            this._tabPageFileInfo.TabIndex = ((int)(resources.GetObject("_tabPageFileInfo.TabIndex")));
            this._tabPageFileInfo.Text = resources.GetString("_tabPageFileInfo.Text");
            this._tabPageFileInfo.ToolTipText = resources.GetString("_tabPageFileInfo.ToolTipText");
            this._tabPageFileInfo.Visible = ((bool)(resources.GetObject("_tabPageFileInfo.Visible")));
            // 
            // _listFileInfo
            // 
            this._listFileInfo.AccessibleDescription = resources.GetString("_listFileInfo.AccessibleDescription");
            this._listFileInfo.AccessibleName = resources.GetString("_listFileInfo.AccessibleName");
            this._listFileInfo.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("_listFileInfo.Alignment")));
            this._listFileInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_listFileInfo.Anchor")));
            this._listFileInfo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_listFileInfo.BackgroundImage")));
            this._listFileInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._listFileInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnProperty,
            this.columnValue});
            this._listFileInfo.ContextMenu = this.contextMenu;
            this._listFileInfo.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_listFileInfo.Dock")));
            this._listFileInfo.Enabled = ((bool)(resources.GetObject("_listFileInfo.Enabled")));
            this._listFileInfo.Font = ((System.Drawing.Font)(resources.GetObject("_listFileInfo.Font")));
            this._listFileInfo.FullRowSelect = true;
            this._listFileInfo.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._listFileInfo.HideSelection = false;
            this._listFileInfo.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_listFileInfo.ImeMode")));
            this._listFileInfo.ItemCount = 0;
            this._listFileInfo.LabelWrap = ((bool)(resources.GetObject("_listFileInfo.LabelWrap")));
            this._listFileInfo.Location = ((System.Drawing.Point)(resources.GetObject("_listFileInfo.Location")));
            this._listFileInfo.Name = "_listFileInfo";
            this._listFileInfo.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_listFileInfo.RightToLeft")));
            this._listFileInfo.Size = ((System.Drawing.Size)(resources.GetObject("_listFileInfo.Size")));
            this._listFileInfo.TabIndex = ((int)(resources.GetObject("_listFileInfo.TabIndex")));
            this._listFileInfo.Text = resources.GetString("_listFileInfo.Text");
            this._listFileInfo.View = System.Windows.Forms.View.Details;
            this._listFileInfo.Visible = ((bool)(resources.GetObject("_listFileInfo.Visible")));
            this._listFileInfo.QueryItemText += new talrolor.VirtualListView.QueryItemTextHandler(this._listFileInfo_QueryItemText);
            this._listFileInfo.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
            // 
            // columnProperty
            // 
            this.columnProperty.Text = resources.GetString("columnProperty.Text");
            this.columnProperty.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnProperty.TextAlign")));
            this.columnProperty.Width = ((int)(resources.GetObject("columnProperty.Width")));
            // 
            // columnValue
            // 
            this.columnValue.Text = resources.GetString("columnValue.Text");
            this.columnValue.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnValue.TextAlign")));
            this.columnValue.Width = ((int)(resources.GetObject("columnValue.Width")));
            // 
            // menuItem16
            // 
            this.menuItem16.Enabled = ((bool)(resources.GetObject("menuItem16.Enabled")));
            this.menuItem16.Glyph = null;
            this.menuItem16.ImageIndex = 0;
            this.menuItem16.Index = 3;
            this.menuItem16.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuToolsSingleFrameRecord,
            this.menuToolsContinuousRecord,
            this.menuToolAdvanceCapture,
            this.menuToolsSep1,
            this.menuToolsSetCurrentXbox,
            this.menuToolsSep2,
            this.menuToolsOptions});
            this.menuItem16.OwnerDraw = true;
            this.menuItem16.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem16.Shortcut")));
            this.menuItem16.ShowShortcut = ((bool)(resources.GetObject("menuItem16.ShowShortcut")));
            this.menuItem16.Tag = null;
            this.menuItem16.Text = resources.GetString("menuItem16.Text");
            this.menuItem16.Visible = ((bool)(resources.GetObject("menuItem16.Visible")));
            // 
            // menuToolsSingleFrameRecord
            // 
            this.menuToolsSingleFrameRecord.Enabled = ((bool)(resources.GetObject("menuToolsSingleFrameRecord.Enabled")));
            this.menuToolsSingleFrameRecord.Glyph = this.imageList;
            this.menuToolsSingleFrameRecord.ImageIndex = 8;
            this.menuToolsSingleFrameRecord.Index = 0;
            this.menuToolsSingleFrameRecord.OwnerDraw = true;
            this.menuToolsSingleFrameRecord.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuToolsSingleFrameRecord.Shortcut")));
            this.menuToolsSingleFrameRecord.ShowShortcut = ((bool)(resources.GetObject("menuToolsSingleFrameRecord.ShowShortcut")));
            this.menuToolsSingleFrameRecord.Tag = null;
            this.menuToolsSingleFrameRecord.Text = resources.GetString("menuToolsSingleFrameRecord.Text");
            this.menuToolsSingleFrameRecord.Visible = ((bool)(resources.GetObject("menuToolsSingleFrameRecord.Visible")));
            this.menuToolsSingleFrameRecord.Click += new System.EventHandler(this.menuRecordSingleFrame_Click);
            // 
            // menuToolsContinuousRecord
            // 
            this.menuToolsContinuousRecord.Enabled = ((bool)(resources.GetObject("menuToolsContinuousRecord.Enabled")));
            this.menuToolsContinuousRecord.Glyph = null;
            this.menuToolsContinuousRecord.ImageIndex = 0;
            this.menuToolsContinuousRecord.Index = 1;
            this.menuToolsContinuousRecord.OwnerDraw = true;
            this.menuToolsContinuousRecord.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuToolsContinuousRecord.Shortcut")));
            this.menuToolsContinuousRecord.ShowShortcut = ((bool)(resources.GetObject("menuToolsContinuousRecord.ShowShortcut")));
            this.menuToolsContinuousRecord.Tag = null;
            this.menuToolsContinuousRecord.Text = resources.GetString("menuToolsContinuousRecord.Text");
            this.menuToolsContinuousRecord.Visible = ((bool)(resources.GetObject("menuToolsContinuousRecord.Visible")));
            this.menuToolsContinuousRecord.Click += new System.EventHandler(this.menuToolsContinuousRecord_Click);
            // 
            // menuToolAdvanceCapture
            // 
            this.menuToolAdvanceCapture.Enabled = ((bool)(resources.GetObject("menuToolAdvanceCapture.Enabled")));
            this.menuToolAdvanceCapture.Glyph = null;
            this.menuToolAdvanceCapture.ImageIndex = 0;
            this.menuToolAdvanceCapture.Index = 2;
            this.menuToolAdvanceCapture.OwnerDraw = true;
            this.menuToolAdvanceCapture.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuToolAdvanceCapture.Shortcut")));
            this.menuToolAdvanceCapture.ShowShortcut = ((bool)(resources.GetObject("menuToolAdvanceCapture.ShowShortcut")));
            this.menuToolAdvanceCapture.Tag = null;
            this.menuToolAdvanceCapture.Text = resources.GetString("menuToolAdvanceCapture.Text");
            this.menuToolAdvanceCapture.Visible = ((bool)(resources.GetObject("menuToolAdvanceCapture.Visible")));
            this.menuToolAdvanceCapture.Click += new System.EventHandler(this.menuToolAdvanceCapture_Click);
            // 
            // menuToolsSep1
            // 
            this.menuToolsSep1.Enabled = ((bool)(resources.GetObject("menuToolsSep1.Enabled")));
            this.menuToolsSep1.Glyph = null;
            this.menuToolsSep1.ImageIndex = 0;
            this.menuToolsSep1.Index = 3;
            this.menuToolsSep1.OwnerDraw = true;
            this.menuToolsSep1.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuToolsSep1.Shortcut")));
            this.menuToolsSep1.ShowShortcut = ((bool)(resources.GetObject("menuToolsSep1.ShowShortcut")));
            this.menuToolsSep1.Tag = null;
            this.menuToolsSep1.Text = resources.GetString("menuToolsSep1.Text");
            this.menuToolsSep1.Visible = ((bool)(resources.GetObject("menuToolsSep1.Visible")));
            // 
            // menuToolsSetCurrentXbox
            // 
            this.menuToolsSetCurrentXbox.Enabled = ((bool)(resources.GetObject("menuToolsSetCurrentXbox.Enabled")));
            this.menuToolsSetCurrentXbox.Glyph = this.imageList;
            this.menuToolsSetCurrentXbox.ImageIndex = 9;
            this.menuToolsSetCurrentXbox.Index = 4;
            this.menuToolsSetCurrentXbox.OwnerDraw = true;
            this.menuToolsSetCurrentXbox.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuToolsSetCurrentXbox.Shortcut")));
            this.menuToolsSetCurrentXbox.ShowShortcut = ((bool)(resources.GetObject("menuToolsSetCurrentXbox.ShowShortcut")));
            this.menuToolsSetCurrentXbox.Tag = null;
            this.menuToolsSetCurrentXbox.Text = resources.GetString("menuToolsSetCurrentXbox.Text");
            this.menuToolsSetCurrentXbox.Visible = ((bool)(resources.GetObject("menuToolsSetCurrentXbox.Visible")));
            this.menuToolsSetCurrentXbox.Click += new System.EventHandler(this.menuToolsSetCurrentXbox_Click);
            // 
            // menuToolsSep2
            // 
            this.menuToolsSep2.Enabled = ((bool)(resources.GetObject("menuToolsSep2.Enabled")));
            this.menuToolsSep2.Glyph = null;
            this.menuToolsSep2.ImageIndex = 0;
            this.menuToolsSep2.Index = 5;
            this.menuToolsSep2.OwnerDraw = true;
            this.menuToolsSep2.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuToolsSep2.Shortcut")));
            this.menuToolsSep2.ShowShortcut = ((bool)(resources.GetObject("menuToolsSep2.ShowShortcut")));
            this.menuToolsSep2.Tag = null;
            this.menuToolsSep2.Text = resources.GetString("menuToolsSep2.Text");
            this.menuToolsSep2.Visible = ((bool)(resources.GetObject("menuToolsSep2.Visible")));
            // 
            // menuToolsOptions
            // 
            this.menuToolsOptions.Enabled = ((bool)(resources.GetObject("menuToolsOptions.Enabled")));
            this.menuToolsOptions.Glyph = null;
            this.menuToolsOptions.ImageIndex = 0;
            this.menuToolsOptions.Index = 6;
            this.menuToolsOptions.OwnerDraw = true;
            this.menuToolsOptions.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuToolsOptions.Shortcut")));
            this.menuToolsOptions.ShowShortcut = ((bool)(resources.GetObject("menuToolsOptions.ShowShortcut")));
            this.menuToolsOptions.Tag = null;
            this.menuToolsOptions.Text = resources.GetString("menuToolsOptions.Text");
            this.menuToolsOptions.Visible = ((bool)(resources.GetObject("menuToolsOptions.Visible")));
            this.menuToolsOptions.Click += new System.EventHandler(this.menuToolsOptions_Click);
            // 
            // menuItem40
            // 
            this.menuItem40.Enabled = ((bool)(resources.GetObject("menuItem40.Enabled")));
            this.menuItem40.Glyph = null;
            this.menuItem40.ImageIndex = 0;
            this.menuItem40.Index = 4;
            this.menuItem40.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuHelpContent,
            this.menuItem42,
            this.menuHelpAbout});
            this.menuItem40.OwnerDraw = true;
            this.menuItem40.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem40.Shortcut")));
            this.menuItem40.ShowShortcut = ((bool)(resources.GetObject("menuItem40.ShowShortcut")));
            this.menuItem40.Tag = null;
            this.menuItem40.Text = resources.GetString("menuItem40.Text");
            this.menuItem40.Visible = ((bool)(resources.GetObject("menuItem40.Visible")));
            // 
            // menuHelpContent
            // 
            this.menuHelpContent.Enabled = ((bool)(resources.GetObject("menuHelpContent.Enabled")));
            this.menuHelpContent.Glyph = this.imageList;
            this.menuHelpContent.ImageIndex = 7;
            this.menuHelpContent.Index = 0;
            this.menuHelpContent.OwnerDraw = true;
            this.menuHelpContent.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuHelpContent.Shortcut")));
            this.menuHelpContent.ShowShortcut = ((bool)(resources.GetObject("menuHelpContent.ShowShortcut")));
            this.menuHelpContent.Tag = null;
            this.menuHelpContent.Text = resources.GetString("menuHelpContent.Text");
            this.menuHelpContent.Visible = ((bool)(resources.GetObject("menuHelpContent.Visible")));
            this.menuHelpContent.Click += new System.EventHandler(this.menuHelpContent_Click);
            // 
            // menuItem42
            // 
            this.menuItem42.Enabled = ((bool)(resources.GetObject("menuItem42.Enabled")));
            this.menuItem42.Glyph = null;
            this.menuItem42.ImageIndex = 0;
            this.menuItem42.Index = 1;
            this.menuItem42.OwnerDraw = true;
            this.menuItem42.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItem42.Shortcut")));
            this.menuItem42.ShowShortcut = ((bool)(resources.GetObject("menuItem42.ShowShortcut")));
            this.menuItem42.Tag = null;
            this.menuItem42.Text = resources.GetString("menuItem42.Text");
            this.menuItem42.Visible = ((bool)(resources.GetObject("menuItem42.Visible")));
            // 
            // menuHelpAbout
            // 
            this.menuHelpAbout.Enabled = ((bool)(resources.GetObject("menuHelpAbout.Enabled")));
            this.menuHelpAbout.Glyph = this.imageList;
            this.menuHelpAbout.ImageIndex = 11;
            this.menuHelpAbout.Index = 2;
            this.menuHelpAbout.OwnerDraw = true;
            this.menuHelpAbout.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuHelpAbout.Shortcut")));
            this.menuHelpAbout.ShowShortcut = ((bool)(resources.GetObject("menuHelpAbout.ShowShortcut")));
            this.menuHelpAbout.Tag = null;
            this.menuHelpAbout.Text = resources.GetString("menuHelpAbout.Text");
            this.menuHelpAbout.Visible = ((bool)(resources.GetObject("menuHelpAbout.Visible")));
            this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
            // 
            // statusBar
            // 
            this.statusBar.AccessibleDescription = resources.GetString("statusBar.AccessibleDescription");
            this.statusBar.AccessibleName = resources.GetString("statusBar.AccessibleName");
            this.statusBar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("statusBar.Anchor")));
            this.statusBar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("statusBar.BackgroundImage")));
            this.statusBar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("statusBar.Dock")));
            this.statusBar.Enabled = ((bool)(resources.GetObject("statusBar.Enabled")));
            this.statusBar.Font = ((System.Drawing.Font)(resources.GetObject("statusBar.Font")));
            this.statusBar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("statusBar.ImeMode")));
            this.statusBar.Location = ((System.Drawing.Point)(resources.GetObject("statusBar.Location")));
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanelMain,
            this.statusBarPanelXboxName});
            this.statusBar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("statusBar.RightToLeft")));
            this.statusBar.ShowPanels = true;
            this.statusBar.Size = ((System.Drawing.Size)(resources.GetObject("statusBar.Size")));
            this.statusBar.SizingGrip = false;
            this.statusBar.TabIndex = ((int)(resources.GetObject("statusBar.TabIndex")));
            this.statusBar.Text = resources.GetString("statusBar.Text");
            this.statusBar.Visible = ((bool)(resources.GetObject("statusBar.Visible")));
            this.statusBar.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.statusBar_PanelClick);
            // 
            // statusBarPanelMain
            // 
            this.statusBarPanelMain.Alignment = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("statusBarPanelMain.Alignment")));
            this.statusBarPanelMain.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanelMain.Icon = ((System.Drawing.Icon)(resources.GetObject("statusBarPanelMain.Icon")));
            this.statusBarPanelMain.MinWidth = ((int)(resources.GetObject("statusBarPanelMain.MinWidth")));
            this.statusBarPanelMain.Text = resources.GetString("statusBarPanelMain.Text");
            this.statusBarPanelMain.ToolTipText = resources.GetString("statusBarPanelMain.ToolTipText");
            this.statusBarPanelMain.Width = ((int)(resources.GetObject("statusBarPanelMain.Width")));
            // 
            // statusBarPanelXboxName
            // 
            this.statusBarPanelXboxName.Alignment = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("statusBarPanelXboxName.Alignment")));
            this.statusBarPanelXboxName.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.statusBarPanelXboxName.Icon = ((System.Drawing.Icon)(resources.GetObject("statusBarPanelXboxName.Icon")));
            this.statusBarPanelXboxName.MinWidth = ((int)(resources.GetObject("statusBarPanelXboxName.MinWidth")));
            this.statusBarPanelXboxName.Text = resources.GetString("statusBarPanelXboxName.Text");
            this.statusBarPanelXboxName.ToolTipText = resources.GetString("statusBarPanelXboxName.ToolTipText");
            this.statusBarPanelXboxName.Width = ((int)(resources.GetObject("statusBarPanelXboxName.Width")));
            // 
            // toolBar
            // 
            this.toolBar.AccessibleDescription = resources.GetString("toolBar.AccessibleDescription");
            this.toolBar.AccessibleName = resources.GetString("toolBar.AccessibleName");
            this.toolBar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("toolBar.Anchor")));
            this.toolBar.Appearance = ((System.Windows.Forms.ToolBarAppearance)(resources.GetObject("toolBar.Appearance")));
            this.toolBar.AutoSize = ((bool)(resources.GetObject("toolBar.AutoSize")));
            this.toolBar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("toolBar.BackgroundImage")));
            this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonOpen,
            this.toolBarButtonSave,
            this.toolBarButton3,
            this.toolBarButtonFind,
            this.toolBarButton5,
            this.toolBarButtonCopy,
            this.toolBarButton1,
            this.toolBarButtonCapture,
            this.toolBarButton2});
            this.toolBar.ButtonSize = ((System.Drawing.Size)(resources.GetObject("toolBar.ButtonSize")));
            this.toolBar.Divider = false;
            this.toolBar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("toolBar.Dock")));
            this.toolBar.DropDownArrows = ((bool)(resources.GetObject("toolBar.DropDownArrows")));
            this.toolBar.Enabled = ((bool)(resources.GetObject("toolBar.Enabled")));
            this.toolBar.Font = ((System.Drawing.Font)(resources.GetObject("toolBar.Font")));
            this.toolBar.ImageList = this.imageList;
            this.toolBar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("toolBar.ImeMode")));
            this.toolBar.Location = ((System.Drawing.Point)(resources.GetObject("toolBar.Location")));
            this.toolBar.Name = "toolBar";
            this.toolBar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar.RightToLeft")));
            this.toolBar.ShowToolTips = ((bool)(resources.GetObject("toolBar.ShowToolTips")));
            this.toolBar.Size = ((System.Drawing.Size)(resources.GetObject("toolBar.Size")));
            this.toolBar.TabIndex = ((int)(resources.GetObject("toolBar.TabIndex")));
            this.toolBar.TextAlign = ((System.Windows.Forms.ToolBarTextAlign)(resources.GetObject("toolBar.TextAlign")));
            this.toolBar.Visible = ((bool)(resources.GetObject("toolBar.Visible")));
            this.toolBar.Wrappable = ((bool)(resources.GetObject("toolBar.Wrappable")));
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // toolBarButtonOpen
            // 
            this.toolBarButtonOpen.Enabled = ((bool)(resources.GetObject("toolBarButtonOpen.Enabled")));
            this.toolBarButtonOpen.ImageIndex = ((int)(resources.GetObject("toolBarButtonOpen.ImageIndex")));
            this.toolBarButtonOpen.Tag = this.menuFileOpen;
            this.toolBarButtonOpen.Text = resources.GetString("toolBarButtonOpen.Text");
            this.toolBarButtonOpen.ToolTipText = resources.GetString("toolBarButtonOpen.ToolTipText");
            this.toolBarButtonOpen.Visible = ((bool)(resources.GetObject("toolBarButtonOpen.Visible")));
            // 
            // toolBarButtonSave
            // 
            this.toolBarButtonSave.Enabled = ((bool)(resources.GetObject("toolBarButtonSave.Enabled")));
            this.toolBarButtonSave.ImageIndex = ((int)(resources.GetObject("toolBarButtonSave.ImageIndex")));
            this.toolBarButtonSave.Tag = this.menuFileSave;
            this.toolBarButtonSave.Text = resources.GetString("toolBarButtonSave.Text");
            this.toolBarButtonSave.ToolTipText = resources.GetString("toolBarButtonSave.ToolTipText");
            this.toolBarButtonSave.Visible = ((bool)(resources.GetObject("toolBarButtonSave.Visible")));
            // 
            // toolBarButton3
            // 
            this.toolBarButton3.Enabled = ((bool)(resources.GetObject("toolBarButton3.Enabled")));
            this.toolBarButton3.ImageIndex = ((int)(resources.GetObject("toolBarButton3.ImageIndex")));
            this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButton3.Text = resources.GetString("toolBarButton3.Text");
            this.toolBarButton3.ToolTipText = resources.GetString("toolBarButton3.ToolTipText");
            this.toolBarButton3.Visible = ((bool)(resources.GetObject("toolBarButton3.Visible")));
            // 
            // toolBarButtonFind
            // 
            this.toolBarButtonFind.Enabled = ((bool)(resources.GetObject("toolBarButtonFind.Enabled")));
            this.toolBarButtonFind.ImageIndex = ((int)(resources.GetObject("toolBarButtonFind.ImageIndex")));
            this.toolBarButtonFind.Tag = this.menuEditFind;
            this.toolBarButtonFind.Text = resources.GetString("toolBarButtonFind.Text");
            this.toolBarButtonFind.ToolTipText = resources.GetString("toolBarButtonFind.ToolTipText");
            this.toolBarButtonFind.Visible = ((bool)(resources.GetObject("toolBarButtonFind.Visible")));
            // 
            // toolBarButton5
            // 
            this.toolBarButton5.Enabled = ((bool)(resources.GetObject("toolBarButton5.Enabled")));
            this.toolBarButton5.ImageIndex = ((int)(resources.GetObject("toolBarButton5.ImageIndex")));
            this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButton5.Text = resources.GetString("toolBarButton5.Text");
            this.toolBarButton5.ToolTipText = resources.GetString("toolBarButton5.ToolTipText");
            this.toolBarButton5.Visible = ((bool)(resources.GetObject("toolBarButton5.Visible")));
            // 
            // toolBarButtonCopy
            // 
            this.toolBarButtonCopy.Enabled = ((bool)(resources.GetObject("toolBarButtonCopy.Enabled")));
            this.toolBarButtonCopy.ImageIndex = ((int)(resources.GetObject("toolBarButtonCopy.ImageIndex")));
            this.toolBarButtonCopy.Tag = this.menuEditCopy;
            this.toolBarButtonCopy.Text = resources.GetString("toolBarButtonCopy.Text");
            this.toolBarButtonCopy.ToolTipText = resources.GetString("toolBarButtonCopy.ToolTipText");
            this.toolBarButtonCopy.Visible = ((bool)(resources.GetObject("toolBarButtonCopy.Visible")));
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Enabled = ((bool)(resources.GetObject("toolBarButton1.Enabled")));
            this.toolBarButton1.ImageIndex = ((int)(resources.GetObject("toolBarButton1.ImageIndex")));
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButton1.Text = resources.GetString("toolBarButton1.Text");
            this.toolBarButton1.ToolTipText = resources.GetString("toolBarButton1.ToolTipText");
            this.toolBarButton1.Visible = ((bool)(resources.GetObject("toolBarButton1.Visible")));
            // 
            // toolBarButtonCapture
            // 
            this.toolBarButtonCapture.Enabled = ((bool)(resources.GetObject("toolBarButtonCapture.Enabled")));
            this.toolBarButtonCapture.ImageIndex = ((int)(resources.GetObject("toolBarButtonCapture.ImageIndex")));
            this.toolBarButtonCapture.Tag = this.menuToolsSingleFrameRecord;
            this.toolBarButtonCapture.Text = resources.GetString("toolBarButtonCapture.Text");
            this.toolBarButtonCapture.ToolTipText = resources.GetString("toolBarButtonCapture.ToolTipText");
            this.toolBarButtonCapture.Visible = ((bool)(resources.GetObject("toolBarButtonCapture.Visible")));
            // 
            // toolBarButton2
            // 
            this.toolBarButton2.Enabled = ((bool)(resources.GetObject("toolBarButton2.Enabled")));
            this.toolBarButton2.ImageIndex = ((int)(resources.GetObject("toolBarButton2.ImageIndex")));
            this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.toolBarButton2.Text = resources.GetString("toolBarButton2.Text");
            this.toolBarButton2.ToolTipText = resources.GetString("toolBarButton2.ToolTipText");
            this.toolBarButton2.Visible = ((bool)(resources.GetObject("toolBarButton2.Visible")));
            // 
            // _tabControl
            // 
            this._tabControl.AccessibleDescription = resources.GetString("_tabControl.AccessibleDescription");
            this._tabControl.AccessibleName = resources.GetString("_tabControl.AccessibleName");
            this._tabControl.Alignment = ((System.Windows.Forms.TabAlignment)(resources.GetObject("_tabControl.Alignment")));
            this._tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_tabControl.Anchor")));
            this._tabControl.Appearance = ((System.Windows.Forms.TabAppearance)(resources.GetObject("_tabControl.Appearance")));
            this._tabControl.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_tabControl.BackgroundImage")));
            this._tabControl.Controls.Add(this._tabPageFunction);
            this._tabControl.Controls.Add(this._tabPageModule);
            this._tabControl.Controls.Add(this._tabPageFileInfo);
            this._tabControl.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_tabControl.Dock")));
            this._tabControl.Enabled = ((bool)(resources.GetObject("_tabControl.Enabled")));
            this._tabControl.Font = ((System.Drawing.Font)(resources.GetObject("_tabControl.Font")));
            this._tabControl.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_tabControl.ImeMode")));
            this._tabControl.ItemSize = ((System.Drawing.Size)(resources.GetObject("_tabControl.ItemSize")));
            this._tabControl.Location = ((System.Drawing.Point)(resources.GetObject("_tabControl.Location")));
            this._tabControl.Name = "_tabControl";
            this._tabControl.Padding = ((System.Drawing.Point)(resources.GetObject("_tabControl.Padding")));
            this._tabControl.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_tabControl.RightToLeft")));
            this._tabControl.SelectedIndex = 0;
            this._tabControl.ShowToolTips = ((bool)(resources.GetObject("_tabControl.ShowToolTips")));
            this._tabControl.Size = ((System.Drawing.Size)(resources.GetObject("_tabControl.Size")));
            this._tabControl.TabIndex = ((int)(resources.GetObject("_tabControl.TabIndex")));
            this._tabControl.Text = resources.GetString("_tabControl.Text");
            this._tabControl.Visible = ((bool)(resources.GetObject("_tabControl.Visible")));
            this._tabControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
            this._tabControl.SelectedIndexChanged += new System.EventHandler(this._tabControl_SelectedIndexChanged);
            // 
            // _comboBoxCpuId
            // 
            this._comboBoxCpuId.AccessibleDescription = resources.GetString("_comboBoxCpuId.AccessibleDescription");
            this._comboBoxCpuId.AccessibleName = resources.GetString("_comboBoxCpuId.AccessibleName");
            this._comboBoxCpuId.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_comboBoxCpuId.Anchor")));
            this._comboBoxCpuId.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_comboBoxCpuId.BackgroundImage")));
            this._comboBoxCpuId.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_comboBoxCpuId.Dock")));
            this._comboBoxCpuId.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxCpuId.Enabled = ((bool)(resources.GetObject("_comboBoxCpuId.Enabled")));
            this._comboBoxCpuId.Font = ((System.Drawing.Font)(resources.GetObject("_comboBoxCpuId.Font")));
            this._comboBoxCpuId.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_comboBoxCpuId.ImeMode")));
            this._comboBoxCpuId.IntegralHeight = ((bool)(resources.GetObject("_comboBoxCpuId.IntegralHeight")));
            this._comboBoxCpuId.ItemHeight = ((int)(resources.GetObject("_comboBoxCpuId.ItemHeight")));
            this._comboBoxCpuId.Location = ((System.Drawing.Point)(resources.GetObject("_comboBoxCpuId.Location")));
            this._comboBoxCpuId.MaxDropDownItems = ((int)(resources.GetObject("_comboBoxCpuId.MaxDropDownItems")));
            this._comboBoxCpuId.MaxLength = ((int)(resources.GetObject("_comboBoxCpuId.MaxLength")));
            this._comboBoxCpuId.Name = "_comboBoxCpuId";
            this._comboBoxCpuId.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_comboBoxCpuId.RightToLeft")));
            this._comboBoxCpuId.Size = ((System.Drawing.Size)(resources.GetObject("_comboBoxCpuId.Size")));
            this._comboBoxCpuId.TabIndex = ((int)(resources.GetObject("_comboBoxCpuId.TabIndex")));
            this._comboBoxCpuId.Text = resources.GetString("_comboBoxCpuId.Text");
            this._comboBoxCpuId.Visible = ((bool)(resources.GetObject("_comboBoxCpuId.Visible")));
            this._comboBoxCpuId.SelectedIndexChanged += new System.EventHandler(this._comboBoxCpuId_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = resources.GetString("label1.AccessibleDescription");
            this.label1.AccessibleName = resources.GetString("label1.AccessibleName");
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
            this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
            this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
            this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
            this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
            this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
            this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
            this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
            this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
            this.label1.Name = "label1";
            this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
            this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
            this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
            this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "talrolor";
            this.saveFileDialog.Filter = resources.GetString("saveFileDialog.Filter");
            this.saveFileDialog.Title = resources.GetString("saveFileDialog.Title");
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "talrolor";
            this.openFileDialog.Filter = resources.GetString("openFileDialog.Filter");
            this.openFileDialog.Title = resources.GetString("openFileDialog.Title");
            // 
            // splitter1
            // 
            this.splitter1.AccessibleDescription = resources.GetString("splitter1.AccessibleDescription");
            this.splitter1.AccessibleName = resources.GetString("splitter1.AccessibleName");
            this.splitter1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("splitter1.Anchor")));
            this.splitter1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("splitter1.BackgroundImage")));
            this.splitter1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("splitter1.Dock")));
            this.splitter1.Enabled = ((bool)(resources.GetObject("splitter1.Enabled")));
            this.splitter1.Font = ((System.Drawing.Font)(resources.GetObject("splitter1.Font")));
            this.splitter1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("splitter1.ImeMode")));
            this.splitter1.Location = ((System.Drawing.Point)(resources.GetObject("splitter1.Location")));
            this.splitter1.MinExtra = ((int)(resources.GetObject("splitter1.MinExtra")));
            this.splitter1.MinSize = ((int)(resources.GetObject("splitter1.MinSize")));
            this.splitter1.Name = "splitter1";
            this.splitter1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("splitter1.RightToLeft")));
            this.splitter1.Size = ((System.Drawing.Size)(resources.GetObject("splitter1.Size")));
            this.splitter1.TabIndex = ((int)(resources.GetObject("splitter1.TabIndex")));
            this.splitter1.TabStop = false;
            this.splitter1.Visible = ((bool)(resources.GetObject("splitter1.Visible")));
            // 
            // _tabControlCalls
            // 
            this._tabControlCalls.AccessibleDescription = resources.GetString("_tabControlCalls.AccessibleDescription");
            this._tabControlCalls.AccessibleName = resources.GetString("_tabControlCalls.AccessibleName");
            this._tabControlCalls.Alignment = ((System.Windows.Forms.TabAlignment)(resources.GetObject("_tabControlCalls.Alignment")));
            this._tabControlCalls.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_tabControlCalls.Anchor")));
            this._tabControlCalls.Appearance = ((System.Windows.Forms.TabAppearance)(resources.GetObject("_tabControlCalls.Appearance")));
            this._tabControlCalls.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_tabControlCalls.BackgroundImage")));
            this._tabControlCalls.Controls.Add(this._tabCalls);
            this._tabControlCalls.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_tabControlCalls.Dock")));
            this._tabControlCalls.Enabled = ((bool)(resources.GetObject("_tabControlCalls.Enabled")));
            this._tabControlCalls.Font = ((System.Drawing.Font)(resources.GetObject("_tabControlCalls.Font")));
            this._tabControlCalls.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_tabControlCalls.ImeMode")));
            this._tabControlCalls.ItemSize = ((System.Drawing.Size)(resources.GetObject("_tabControlCalls.ItemSize")));
            this._tabControlCalls.Location = ((System.Drawing.Point)(resources.GetObject("_tabControlCalls.Location")));
            this._tabControlCalls.Name = "_tabControlCalls";
            this._tabControlCalls.Padding = ((System.Drawing.Point)(resources.GetObject("_tabControlCalls.Padding")));
            this._tabControlCalls.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_tabControlCalls.RightToLeft")));
            this._tabControlCalls.SelectedIndex = 0;
            this._tabControlCalls.ShowToolTips = ((bool)(resources.GetObject("_tabControlCalls.ShowToolTips")));
            this._tabControlCalls.Size = ((System.Drawing.Size)(resources.GetObject("_tabControlCalls.Size")));
            this._tabControlCalls.TabIndex = ((int)(resources.GetObject("_tabControlCalls.TabIndex")));
            this._tabControlCalls.Text = resources.GetString("_tabControlCalls.Text");
            this._tabControlCalls.Visible = ((bool)(resources.GetObject("_tabControlCalls.Visible")));
            // 
            // _tabCalls
            // 
            this._tabCalls.AccessibleDescription = resources.GetString("_tabCalls.AccessibleDescription");
            this._tabCalls.AccessibleName = resources.GetString("_tabCalls.AccessibleName");
            this._tabCalls.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_tabCalls.Anchor")));
            this._tabCalls.AutoScroll = ((bool)(resources.GetObject("_tabCalls.AutoScroll")));
            this._tabCalls.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_tabCalls.AutoScrollMargin")));
            this._tabCalls.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_tabCalls.AutoScrollMinSize")));
            this._tabCalls.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_tabCalls.BackgroundImage")));
            this._tabCalls.Controls.Add(this._listCalls);
            this._tabCalls.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_tabCalls.Dock")));
            this._tabCalls.Enabled = ((bool)(resources.GetObject("_tabCalls.Enabled")));
            this._tabCalls.Font = ((System.Drawing.Font)(resources.GetObject("_tabCalls.Font")));
            this._tabCalls.ImageIndex = ((int)(resources.GetObject("_tabCalls.ImageIndex")));
            this._tabCalls.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_tabCalls.ImeMode")));
            this._tabCalls.Location = ((System.Drawing.Point)(resources.GetObject("_tabCalls.Location")));
            this._tabCalls.Name = "_tabCalls";
            this._tabCalls.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_tabCalls.RightToLeft")));
            this._tabCalls.Size = ((System.Drawing.Size)(resources.GetObject("_tabCalls.Size")));
            this._tabCalls.TabIndex = ((int)(resources.GetObject("_tabCalls.TabIndex")));
            this._tabCalls.Text = resources.GetString("_tabCalls.Text");
            this._tabCalls.ToolTipText = resources.GetString("_tabCalls.ToolTipText");
            this._tabCalls.Visible = ((bool)(resources.GetObject("_tabCalls.Visible")));
            // 
            // _listCalls
            // 
            this._listCalls.AccessibleDescription = resources.GetString("_listCalls.AccessibleDescription");
            this._listCalls.AccessibleName = resources.GetString("_listCalls.AccessibleName");
            this._listCalls.Activation = System.Windows.Forms.ItemActivation.TwoClick;
            this._listCalls.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("_listCalls.Alignment")));
            this._listCalls.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_listCalls.Anchor")));
            this._listCalls.AutoArrange = false;
            this._listCalls.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_listCalls.BackgroundImage")));
            this._listCalls.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._listCalls.ContextMenu = this.contextMenu;
            this._listCalls.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_listCalls.Dock")));
            this._listCalls.Enabled = ((bool)(resources.GetObject("_listCalls.Enabled")));
            this._listCalls.Font = ((System.Drawing.Font)(resources.GetObject("_listCalls.Font")));
            this._listCalls.FullRowSelect = true;
            this._listCalls.GridLines = true;
            this._listCalls.HideSelection = false;
            this._listCalls.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_listCalls.ImeMode")));
            this._listCalls.ItemCount = 0;
            this._listCalls.LabelWrap = ((bool)(resources.GetObject("_listCalls.LabelWrap")));
            this._listCalls.Location = ((System.Drawing.Point)(resources.GetObject("_listCalls.Location")));
            this._listCalls.Name = "_listCalls";
            this._listCalls.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_listCalls.RightToLeft")));
            this._listCalls.Size = ((System.Drawing.Size)(resources.GetObject("_listCalls.Size")));
            this._listCalls.TabIndex = ((int)(resources.GetObject("_listCalls.TabIndex")));
            this._listCalls.Text = resources.GetString("_listCalls.Text");
            this._listCalls.View = System.Windows.Forms.View.Details;
            this._listCalls.Visible = ((bool)(resources.GetObject("_listCalls.Visible")));
            this._listCalls.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this._listCalls_ColumnClicked);
            this._listCalls.DoubleClick += new System.EventHandler(this._listCalls_Clicked);
            this._listCalls.QueryItemText += new talrolor.VirtualListView.QueryItemTextHandler(this._listCalls_QueryItemText);
            // 
            // splitter2
            // 
            this.splitter2.AccessibleDescription = resources.GetString("splitter2.AccessibleDescription");
            this.splitter2.AccessibleName = resources.GetString("splitter2.AccessibleName");
            this.splitter2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("splitter2.Anchor")));
            this.splitter2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("splitter2.BackgroundImage")));
            this.splitter2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("splitter2.Dock")));
            this.splitter2.Enabled = ((bool)(resources.GetObject("splitter2.Enabled")));
            this.splitter2.Font = ((System.Drawing.Font)(resources.GetObject("splitter2.Font")));
            this.splitter2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("splitter2.ImeMode")));
            this.splitter2.Location = ((System.Drawing.Point)(resources.GetObject("splitter2.Location")));
            this.splitter2.MinExtra = ((int)(resources.GetObject("splitter2.MinExtra")));
            this.splitter2.MinSize = ((int)(resources.GetObject("splitter2.MinSize")));
            this.splitter2.Name = "splitter2";
            this.splitter2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("splitter2.RightToLeft")));
            this.splitter2.Size = ((System.Drawing.Size)(resources.GetObject("splitter2.Size")));
            this.splitter2.TabIndex = ((int)(resources.GetObject("splitter2.TabIndex")));
            this.splitter2.TabStop = false;
            this.splitter2.Visible = ((bool)(resources.GetObject("splitter2.Visible")));
            // 
            // _tabControlCalledBy
            // 
            this._tabControlCalledBy.AccessibleDescription = resources.GetString("_tabControlCalledBy.AccessibleDescription");
            this._tabControlCalledBy.AccessibleName = resources.GetString("_tabControlCalledBy.AccessibleName");
            this._tabControlCalledBy.Alignment = ((System.Windows.Forms.TabAlignment)(resources.GetObject("_tabControlCalledBy.Alignment")));
            this._tabControlCalledBy.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_tabControlCalledBy.Anchor")));
            this._tabControlCalledBy.Appearance = ((System.Windows.Forms.TabAppearance)(resources.GetObject("_tabControlCalledBy.Appearance")));
            this._tabControlCalledBy.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_tabControlCalledBy.BackgroundImage")));
            this._tabControlCalledBy.Controls.Add(this._tabCalledBy);
            this._tabControlCalledBy.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_tabControlCalledBy.Dock")));
            this._tabControlCalledBy.Enabled = ((bool)(resources.GetObject("_tabControlCalledBy.Enabled")));
            this._tabControlCalledBy.Font = ((System.Drawing.Font)(resources.GetObject("_tabControlCalledBy.Font")));
            this._tabControlCalledBy.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_tabControlCalledBy.ImeMode")));
            this._tabControlCalledBy.ItemSize = ((System.Drawing.Size)(resources.GetObject("_tabControlCalledBy.ItemSize")));
            this._tabControlCalledBy.Location = ((System.Drawing.Point)(resources.GetObject("_tabControlCalledBy.Location")));
            this._tabControlCalledBy.Name = "_tabControlCalledBy";
            this._tabControlCalledBy.Padding = ((System.Drawing.Point)(resources.GetObject("_tabControlCalledBy.Padding")));
            this._tabControlCalledBy.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_tabControlCalledBy.RightToLeft")));
            this._tabControlCalledBy.SelectedIndex = 0;
            this._tabControlCalledBy.ShowToolTips = ((bool)(resources.GetObject("_tabControlCalledBy.ShowToolTips")));
            this._tabControlCalledBy.Size = ((System.Drawing.Size)(resources.GetObject("_tabControlCalledBy.Size")));
            this._tabControlCalledBy.TabIndex = ((int)(resources.GetObject("_tabControlCalledBy.TabIndex")));
            this._tabControlCalledBy.Text = resources.GetString("_tabControlCalledBy.Text");
            this._tabControlCalledBy.Visible = ((bool)(resources.GetObject("_tabControlCalledBy.Visible")));
            // 
            // _tabCalledBy
            // 
            this._tabCalledBy.AccessibleDescription = resources.GetString("_tabCalledBy.AccessibleDescription");
            this._tabCalledBy.AccessibleName = resources.GetString("_tabCalledBy.AccessibleName");
            this._tabCalledBy.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_tabCalledBy.Anchor")));
            this._tabCalledBy.AutoScroll = ((bool)(resources.GetObject("_tabCalledBy.AutoScroll")));
            this._tabCalledBy.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("_tabCalledBy.AutoScrollMargin")));
            this._tabCalledBy.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("_tabCalledBy.AutoScrollMinSize")));
            this._tabCalledBy.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_tabCalledBy.BackgroundImage")));
            this._tabCalledBy.Controls.Add(this._listCalledBy);
            this._tabCalledBy.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_tabCalledBy.Dock")));
            this._tabCalledBy.Enabled = ((bool)(resources.GetObject("_tabCalledBy.Enabled")));
            this._tabCalledBy.Font = ((System.Drawing.Font)(resources.GetObject("_tabCalledBy.Font")));
            this._tabCalledBy.ImageIndex = ((int)(resources.GetObject("_tabCalledBy.ImageIndex")));
            this._tabCalledBy.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_tabCalledBy.ImeMode")));
            this._tabCalledBy.Location = ((System.Drawing.Point)(resources.GetObject("_tabCalledBy.Location")));
            this._tabCalledBy.Name = "_tabCalledBy";
            this._tabCalledBy.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_tabCalledBy.RightToLeft")));
            this._tabCalledBy.Size = ((System.Drawing.Size)(resources.GetObject("_tabCalledBy.Size")));
            this._tabCalledBy.TabIndex = ((int)(resources.GetObject("_tabCalledBy.TabIndex")));
            this._tabCalledBy.Text = resources.GetString("_tabCalledBy.Text");
            this._tabCalledBy.ToolTipText = resources.GetString("_tabCalledBy.ToolTipText");
            this._tabCalledBy.Visible = ((bool)(resources.GetObject("_tabCalledBy.Visible")));
            // 
            // _listCalledBy
            // 
            this._listCalledBy.AccessibleDescription = resources.GetString("_listCalledBy.AccessibleDescription");
            this._listCalledBy.AccessibleName = resources.GetString("_listCalledBy.AccessibleName");
            this._listCalledBy.Activation = System.Windows.Forms.ItemActivation.TwoClick;
            this._listCalledBy.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("_listCalledBy.Alignment")));
            this._listCalledBy.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_listCalledBy.Anchor")));
            this._listCalledBy.AutoArrange = false;
            this._listCalledBy.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_listCalledBy.BackgroundImage")));
            this._listCalledBy.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._listCalledBy.ContextMenu = this.contextMenu;
            this._listCalledBy.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_listCalledBy.Dock")));
            this._listCalledBy.Enabled = ((bool)(resources.GetObject("_listCalledBy.Enabled")));
            this._listCalledBy.Font = ((System.Drawing.Font)(resources.GetObject("_listCalledBy.Font")));
            this._listCalledBy.FullRowSelect = true;
            this._listCalledBy.GridLines = true;
            this._listCalledBy.HideSelection = false;
            this._listCalledBy.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_listCalledBy.ImeMode")));
            this._listCalledBy.ItemCount = 0;
            this._listCalledBy.LabelWrap = ((bool)(resources.GetObject("_listCalledBy.LabelWrap")));
            this._listCalledBy.Location = ((System.Drawing.Point)(resources.GetObject("_listCalledBy.Location")));
            this._listCalledBy.Name = "_listCalledBy";
            this._listCalledBy.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_listCalledBy.RightToLeft")));
            this._listCalledBy.Size = ((System.Drawing.Size)(resources.GetObject("_listCalledBy.Size")));
            this._listCalledBy.TabIndex = ((int)(resources.GetObject("_listCalledBy.TabIndex")));
            this._listCalledBy.Text = resources.GetString("_listCalledBy.Text");
            this._listCalledBy.View = System.Windows.Forms.View.Details;
            this._listCalledBy.Visible = ((bool)(resources.GetObject("_listCalledBy.Visible")));
            this._listCalledBy.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this._listCalledBy_ColumnClicked);
            this._listCalledBy.DoubleClick += new System.EventHandler(this._listCalledBy_Clicked);
            this._listCalledBy.QueryItemText += new talrolor.VirtualListView.QueryItemTextHandler(this._listCalledBy_QueryItemText);
            // 
            // _functionNameText
            // 
            this._functionNameText.AccessibleDescription = resources.GetString("_functionNameText.AccessibleDescription");
            this._functionNameText.AccessibleName = resources.GetString("_functionNameText.AccessibleName");
            this._functionNameText.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("_functionNameText.Anchor")));
            this._functionNameText.AutoSize = ((bool)(resources.GetObject("_functionNameText.AutoSize")));
            this._functionNameText.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("_functionNameText.BackgroundImage")));
            this._functionNameText.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("_functionNameText.Dock")));
            this._functionNameText.Enabled = ((bool)(resources.GetObject("_functionNameText.Enabled")));
            this._functionNameText.Font = ((System.Drawing.Font)(resources.GetObject("_functionNameText.Font")));
            this._functionNameText.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("_functionNameText.ImeMode")));
            this._functionNameText.Location = ((System.Drawing.Point)(resources.GetObject("_functionNameText.Location")));
            this._functionNameText.MaxLength = ((int)(resources.GetObject("_functionNameText.MaxLength")));
            this._functionNameText.Multiline = ((bool)(resources.GetObject("_functionNameText.Multiline")));
            this._functionNameText.Name = "_functionNameText";
            this._functionNameText.PasswordChar = ((char)(resources.GetObject("_functionNameText.PasswordChar")));
            this._functionNameText.ReadOnly = true;
            this._functionNameText.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("_functionNameText.RightToLeft")));
            this._functionNameText.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("_functionNameText.ScrollBars")));
            this._functionNameText.Size = ((System.Drawing.Size)(resources.GetObject("_functionNameText.Size")));
            this._functionNameText.TabIndex = ((int)(resources.GetObject("_functionNameText.TabIndex")));
            this._functionNameText.Text = resources.GetString("_functionNameText.Text");
            this._functionNameText.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("_functionNameText.TextAlign")));
            this._functionNameText.Visible = ((bool)(resources.GetObject("_functionNameText.Visible")));
            this._functionNameText.WordWrap = ((bool)(resources.GetObject("_functionNameText.WordWrap")));
            this._functionNameText.DoubleClick += new System.EventHandler(this._functionNameText_DoubleClick);
            // 
            // talrolorForm
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.label1);
            this.Controls.Add(this._comboBoxCpuId);
            this.Controls.Add(this._tabControl);
            this.Controls.Add(this.toolBar);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this._tabControlCalls);
            this.Controls.Add(this._functionNameText);
            this.Controls.Add(this.splitter2);
            this.Controls.Add(this._tabControlCalledBy);
            this.Controls.Add(this.statusBar);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.Menu = this.mainMenu;
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "talrolorForm";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.Closing += new System.ComponentModel.CancelEventHandler(this.talrolorForm_Closing);
            this.Load += new System.EventHandler(this.talrolorForm_Load);
            this.Closed += new System.EventHandler(this.talrolorForm_Closed);
            this.MenuStart += new System.EventHandler(this.talrolorForm_MenuStart);
            this._tabPageFunction.ResumeLayout(false);
            this._tabPageModule.ResumeLayout(false);
            this._tabPageFileInfo.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelXboxName)).EndInit();
            this._tabControl.ResumeLayout(false);
            this._tabControlCalls.ResumeLayout(false);
            this._tabCalls.ResumeLayout(false);
            this._tabControlCalledBy.ResumeLayout(false);
            this._tabCalledBy.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // handle command line arguments
            string initialFile = null;
            // Arguments starting with '-' or '/' are switches matched without regard to case;
            // anything else is a file name. Unknown switches are ignored.
            string exportedCsvFileName = null;
            Application.EnableVisualStyles();
            Application.DoEvents();

            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i][0] == '-' || args[i][0] == '/')
                {
                    if (String.Compare(args[i].Substring(1), "includeoverhead", true) == 0)
                    {
                        GlobalData.IncludeOverhead = true;
                    }
                    else
                    if (String.Compare(args[i].Substring(1), "verbose", true) == 0)
                    {
                        GlobalData.Verbose = true;
                    }
                    else
                    if (String.Compare(args[i].Substring(1), "nocompress", true) == 0)
                    {
                        GlobalData.NoFileCompression = true;
                    }
                    else
                    if (String.Compare(args[i], 1, "export:", 0, 7, true) == 0)
                    {
                        // Substring(8) skips the switch character plus "export:" (1 + 7), so
                        // "-export:out.csv" gives "out.csv"; the dump switch below skips 1 + 5 the
                        // same way.
                        exportedCsvFileName = args[i].Substring(8).Trim();
                    }
                    else
                    if (String.Compare(args[i], 1, "dump:", 0, 5, true) == 0)
                    {
                        GlobalData.DumpFile = args[i].Substring(6).Trim();
                    }
                    else
                    if (String.Compare(args[i].Substring(1), "biu", true) == 0)
                    {
                        GlobalData.IncludeBiuCounters = true;
                    }                  

                }
                else    // filename
                {
                    // Only the first non-switch argument is kept; later file names are ignored.
                    if (initialFile == null)
                    {
                        initialFile = args[i].Trim();
                    }
                }
            }

            // The call only checks that the native DmAPIs library can be loaded. If it cannot be
            // found, the DLL is loaded from bin\win32 under the XEDK environment variable's
            // folder, and the program exits with the loader's message when that also fails.
            try
            {
                // Test to see if the function defined in the DLL is callable (one we actually take a dependency on).
                DmAPIs.GetXboxName();
            }
            catch (DllNotFoundException e)
            {
                uint handle = Win32APIs.LoadLibrary(
                                                System.Environment.GetEnvironmentVariable("XEDK") + "\\bin\\win32\\xbdm.dll"
                                                  );

                if (handle == 0)
                {                
                    MessageBox.Show(e.Message,
                                    null,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    return;
                }
            }


            // Must be in place before the form is built, since GlobalData.GetString lookups used
            // by the form read from this resource set.
            GlobalData.StringResource = new ResourceManager("talrolor.Strings", System.Reflection.Assembly.GetExecutingAssembly());


            // create global UI object
            GlobalData.MainForm = new talrolorForm(initialFile);

            // process -export option which doesn't require the GUI app to start
            if (initialFile != null && exportedCsvFileName != null)
            {
                // Export mode: the form object is created so GlobalData.MainForm exists, but
                // Application.Run is never called. A .cap input is imported with deleteFile false
                // so the source capture is kept, any other file is opened as a saved document, and
                // nothing is written if loading returns null.
                talrolorDoc doc;
                if (IsCapFileExtension(initialFile))
                {
                    doc = talrolorDoc.ImportFromCapFile(initialFile, false);
                }
                else
                {
                    doc = talrolorDoc.OpenDocument(initialFile);
                }

                if (doc != null)
                {
                    doc.ExportAsCSVFile(exportedCsvFileName);
                }

                return;
            }

            Application.Run(GlobalData.MainForm);
        }

        private void menuFileExit_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void menuHelpAbout_Click(object sender, System.EventArgs e)
        {
            About aboutDlg = new About();
            aboutDlg.ShowDialog();
        }

        private string FormatDocumentName()
        {
            // Documents that were never saved or opened have a null Name and show the localized
            // untitled string instead.
            string name = (_talrolorDoc.Name != null) ? _talrolorDoc.Name : GlobalData.GetString("strIdUntitled");
            return name;
        }

        private void UpdateTitleBar()
        {
            // strIdCaption is a format string taking the document name as {0} and the application
            // name as {1}.
            Text = String.Format(GlobalData.GetString("strIdCaption"), FormatDocumentName(), GlobalData.GetString("strIdAppName"));
        }


        /// <summary>
        /// Runs once the window handle exists: registers the xbperf file type with the shell,
        /// restores toolbar, status bar, position, size and window state from settings, then opens
        /// any file named on the command line.
        /// </summary>
        private void talrolorForm_Load(object sender, System.EventArgs e)
        {
            // register extensions
            Win32APIs.RegisterShellFileType("xbperf", GlobalData.GetString("strIdFileDescription"));

            // restore UI from saved settings
            toolBar.Visible = GlobalData.Settings.ToolbarVisible;
            statusBar.Visible = GlobalData.Settings.StatusBarVisible;
            DesktopLocation = new Point(GlobalData.Settings.MainFormLeft, GlobalData.Settings.MainFormTop);
            Width = GlobalData.Settings.MainFormWidth;
            Height = GlobalData.Settings.MainFormHeight;
            WindowState = GlobalData.Settings.MainFormState;
            statusBarPanelXboxName.Text = DmAPIs.GetXboxName();

            // Columns are first sized while the lists are still empty, so only header text counts.
            // Resetting AutoSized on this document afterwards lets the next
            // AutoResizeAllListViewColumns call, from UpdateViews, size them again once data is
            // loaded.
            UpdateTitleBar();
            AutoResizeAllListViewColumns();
            // this helps AutoResizeListViewColumns() get to be called at a latter time
            _talrolorDoc.AutoSized = false;

            // The idle handler keeps the Save button and the CPU combo box in step with the
            // document after each batch of messages.
            Application.Idle += new EventHandler(IdleEventHandler);

            // open initial file
            if (_initialFile != null)
            {
                OpenFile(_initialFile);
            }

            menuToolAdvanceCapture.Visible = false;
        }

        /// <summary>
        /// Called just before any menu or context menu appears. It recomputes check marks, enabled
        /// items and the recent-file entries from the current toolbar, status bar, document and
        /// list selection instead of tracking every change as it happens.
        /// </summary>
        private void UpdateUIStates()
        {
            menuViewToolbar.Checked = toolBar.Visible;
            menuViewStatusBar.Checked = statusBar.Visible;
            menuViewPercentages.Checked = _talrolorDoc.ShowPercentages;

            menuRecentFiles.Enabled = GlobalData.Settings.RecentFiles.Count > 0;
            menuFileSave.Enabled = _talrolorDoc.Dirty;
            menuFileSaveAs.Enabled = !_talrolorDoc.Empty;
            menuFileExport.Enabled = !_talrolorDoc.Empty;

            // The list is the first control on the selected main tab; Copy is enabled only when
            // that list has a selection, and the cloned Copy in the context menu copies the same
            // state.
            VirtualListView list = _tabControl.SelectedTab.Controls[0] as VirtualListView;
            menuEditCopy.Enabled = list != null && list.SelectedIndices.Count > 0;
            contextMenu.MenuItems[contextMenuIndexEditCopy].Enabled = menuEditCopy.Enabled;

            // context menu stuff
            bool listModule = list == _listModule;
            bool listFunction = list == _listFunction;
            bool canLoadSymbol = false;
            // Reload Symbol is offered only for the module list, and enabled only when exactly one
            // module is selected whose symbols are required but not yet stored in the document.
            if (listModule && _listModule.SelectedIndices.Count == 1)
            {
                RecordModule module = _talrolorDoc.ModuleList[_listModule.SelectedIndices[0]];
                canLoadSymbol = !module.SymbolSerialized && module.SymbolRequired;
            }

            // The context menu items are found by IndexOf against the designer fields, so these
            // lines keep working even though the cloned Edit items were appended after them.
            contextMenu.MenuItems[contextMenu.MenuItems.IndexOf(menuReloadSymbol)].Enabled = canLoadSymbol;
            contextMenu.MenuItems[contextMenu.MenuItems.IndexOf(menuReloadSymbol)].Visible = listModule;
            contextMenu.MenuItems[contextMenu.MenuItems.IndexOf(menuReloadSymbolSep)].Visible = listModule;

            // open in vs.net only for the function list; record trace is hidden
            contextMenu.MenuItems[contextMenu.MenuItems.IndexOf(menuOpenInVS)].Enabled = menuEditCopy.Enabled;
            contextMenu.MenuItems[contextMenu.MenuItems.IndexOf(menuOpenInVS)].Visible = listFunction;
            contextMenu.MenuItems[contextMenu.MenuItems.IndexOf(menuOpenInVSSep)].Visible = listFunction;
            contextMenu.MenuItems[contextMenu.MenuItems.IndexOf(menuRecordTrace)].Enabled = menuEditCopy.Enabled;
            contextMenu.MenuItems[contextMenu.MenuItems.IndexOf(menuRecordTrace)].Visible = false;
            contextMenu.MenuItems[contextMenu.MenuItems.IndexOf(menuRecordTraceSep)].Visible = false;

            // recent files list
            MruList mru = GlobalData.Settings.RecentFiles;
            // Each of the fixed recent-file menu items is shown only when the MRU list has an
            // entry at that position. The tenth entry is labelled "1&0" so its mnemonic is the 0;
            // the others use "&1" to "&9". OnMenuRecentFile_Click relies on the single space after
            // this prefix.
            for (int i = 0; i < mru.MaxItems; ++i)
            {
                string recentFile = (i < mru.Count) ? (string)mru[i] : null;
                if (recentFile != null)
                {
                    if (i == 9)
                    {
                        menuRecentFiles.MenuItems[i].Text = String.Format("1&0 {0}", recentFile);
                    }
                    else
                    {
                        menuRecentFiles.MenuItems[i].Text = String.Format("&{0} {1}", i + 1, recentFile);
                    }
                    menuRecentFiles.MenuItems[i].Visible = true;
                }
                else
                {
                    menuRecentFiles.MenuItems[i].Visible = false;
                }
            }
        }

        private void talrolorForm_MenuStart(object sender, System.EventArgs e)
        {
            UpdateUIStates();
        }

        private void menuViewToolbar_Click(object sender, System.EventArgs e)
        {
            toolBar.Visible = !toolBar.Visible;
        }

        private void menuViewStatusBar_Click(object sender, System.EventArgs e)
        {
            statusBar.Visible = !statusBar.Visible;
        }

        private void menuViewPercentages_Click(object sender, System.EventArgs e)
        {
            _talrolorDoc.ShowPercentages = !_talrolorDoc.ShowPercentages;
            UpdateViews();
        }

        /// <summary>
        /// Saves the toolbar and status bar visibility, the window state and the window bounds.
        /// GetNormalFormSize fills four values that are stored as left, top, width and height, and
        /// SaveSettings writes them all at once.
        /// </summary>
        private void talrolorForm_Closed(object sender, System.EventArgs e)
        {
            GlobalData.Settings.ToolbarVisible = toolBar.Visible;
            GlobalData.Settings.StatusBarVisible = statusBar.Visible;

            GlobalData.Settings.MainFormState = WindowState;

            int i = 0, t = 0, w = 0, h = 0;
            Win32APIs.GetNormalFormSize(this, ref t, ref i, ref w, ref h);
            GlobalData.Settings.MainFormLeft = t;
            GlobalData.Settings.MainFormTop = i;
            GlobalData.Settings.MainFormWidth = w;
            GlobalData.Settings.MainFormHeight = h;
            GlobalData.Settings.SaveSettings();
        }


        /// <summary>
        /// Single-frame capture in steps: delete any old remote capture file, set the profiling
        /// options, start profiling into that remote file, copy it into a local temp file, then
        /// import it. Each step runs only while result is still zero or positive; the first
        /// negative result is shown through TranslateError.
        /// </summary>
        private void menuRecordSingleFrame_Click(object sender, System.EventArgs e)
        {
            // this code breaks up the call to get CAP file:
            //
            // 1. StartProfiling capture on Xbox to XE:\xbperfview.cap
            // 2. DmReceiveFile it local

            int result = 0;

            UpdateStatusBarText("strIdProcessing");

            // where to temp store the file
            string tempName = System.IO.Path.GetTempFileName();

            this.Cursor = Cursors.WaitCursor;

            DmAPIs.DmDeleteFile("xe:\\xbperfview.cap", false);
            result = DmAPIs.DmSetProfilingOptions(GlobalData.Settings.ProfilingOptions);
            // One specific return code from DmSetProfilingOptions is replaced by another before
            // the usual negative-result check; the codes are kept exactly as written.
            if (result == unchecked((int)0x82DA0000))
            {
                result = unchecked((int)0x82DA0007);
            }
            if (result >= 0)
            {
                // The buffer size setting is in megabytes and is converted to bytes before being
                // combined with the high bit, e.g. 16 gives 16 * 1024 * 1024 = 16777216 ORed with
                // 0x80000000U.
                result = DmAPIs.StartProfiling("xe:\\xbperfview.cap", 0x80000000U | GlobalData.Settings.ProfilingBufferSize * 1024U * 1024U);
            }

            if (result >= 0)
            {
                // take the capture file and save it locally
                result = DmAPIs.DmReceiveFileA(tempName, "xe:\\xbperfview.cap");
            }

            // On failure nothing is imported and the current document stays open.
            if (result < 0)
            {
                MessageBox.Show(DmAPIs.TranslateError(result),
                                null,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            else
            {
                // deleteFile true: the import asks about unsaved changes and removes the temp file
                // afterwards.
                ImportRawCapData(tempName, true);
            }

            UpdateStatusBarText(null);
            this.Cursor = Cursors.Default;
        }

        private void statusBar_PanelClick(object sender, System.Windows.Forms.StatusBarPanelClickEventArgs e)
        {
            // Only a left double-click on the target-name panel opens the selector; it goes
            // through the menu item's PerformClick so both paths run the same handler.
            if (e.StatusBarPanel == statusBarPanelXboxName && e.Clicks > 1 && e.Button == MouseButtons.Left)
            {
                menuToolsSetCurrentXbox.PerformClick();
            }
        }

        private void menuToolsSetCurrentXbox_Click(object sender, System.EventArgs e)
        {
            XboxSelector dlg = new XboxSelector();
            dlg.ShowDialog();
            // Re-reads the name after the dialog closes, whatever the user chose, so the panel
            // always shows the current target.
            statusBarPanelXboxName.Text = DmAPIs.GetXboxName();
        }


        private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            // Every non-separator button stores its menu item in Tag, so a click simply runs that
            // menu item's Click handler.
            System.Windows.Forms.MenuItem item = e.Button.Tag as System.Windows.Forms.MenuItem;
            item.PerformClick();
        }

        /// <summary>
        /// Returns OK when there is nothing unsaved. For a dirty document it asks Yes/No/Cancel;
        /// Yes runs Save, and if the document is still dirty afterwards (for example the Save As
        /// dialog was cancelled) the result becomes Cancel. No lets the caller go on and drop the
        /// changes.
        /// </summary>
        private System.Windows.Forms.DialogResult OnDocumentClosingPrompt()
        {
            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.OK;
            if (_talrolorDoc.Dirty)
            {
                result = MessageBox.Show(String.Format(GlobalData.GetString("strIdFileChanges"), FormatDocumentName()),
                                         GlobalData.GetString("strIdAppName"),
                                         MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    menuFileSave.PerformClick();
                    if (_talrolorDoc.Dirty)
                    {
                        result = System.Windows.Forms.DialogResult.Cancel;
                    }
                }
            }
            return result;
        }

        private void talrolorForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the prompt keeps the form open.
            if (OnDocumentClosingPrompt() == System.Windows.Forms.DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Refreshes the two side panes after the butterfly function changes: new row counts come
        /// from panes 1 and 2 of the current summary, sort icons are cleared (-1), and a single
        /// leftover selection in a side pane is removed because its rows now describe another
        /// function.
        /// </summary>
        void UpdateButterflyView()
        {
            FunctionSummary summary = _talrolorDoc.GetFunctionSummary(_cpuId);
            _listCalledBy.Items.Clear();
            _listCalls.Items.Clear();

            _listCalledBy.ItemCount = summary.Count(1);
            _listCalls.ItemCount = summary.Count(2);

            _listCalls.ShowSortOrderIcon(-1, SortOrder.Ascending);
            _listCalledBy.ShowSortOrderIcon(-1, SortOrder.Ascending);

            if (_listCalledBy.SelectedIndices.Count == 1)
            {
                _listCalledBy.SelectItem(_listCalledBy.SelectedIndices[0], false);
            }
            if (_listCalls.SelectedIndices.Count == 1)
            {
                _listCalls.SelectItem(_listCalls.SelectedIndices[0], false);
            }
            _listCalledBy.Invalidate();
            _listCalls.Invalidate();
            _listFunction.Invalidate();
        }

        /// <summary>
        /// Re-sorts all three panes with their stored keys and orders, shows the matching header
        /// icons, and resets row counts. Sorting happens before the counts change so the rows the
        /// lists ask for next come out in the new order.
        /// </summary>
        void UpdateFunctionList()
        {
            FunctionSummary summary = _talrolorDoc.GetFunctionSummary(_cpuId);
            summary.Sort(0, _sortKey, _sortOrder);
            summary.Sort(1, _sortKeyCalledBy, _sortOrderCalledBy);
            summary.Sort(2, _sortKeyCalls, _sortOrderCalls);

            _listFunction.ShowSortOrderIcon((int)_sortKey, _sortOrder);
            _listCalls.ShowSortOrderIcon((int)_sortKeyCalls, _sortOrderCalls);
            _listCalledBy.ShowSortOrderIcon((int)_sortKeyCalledBy, _sortOrderCalledBy);

            _listFunction.Items.Clear();
            _listFunction.ItemCount = summary.Count(0);
            _listCalledBy.ItemCount = summary.Count(1);
            _listCalls.ItemCount = summary.Count(2);

            // Relabels the Variable columns in pairs for each counter type after the first:
            // counter i uses columns Variable0 + 2i - 2 and the one after it. For i = 1 that is 10
            // and 11, for i = 2 it is 12 and 13, and with six counter types the last pair is 18
            // and 19. Counter 0 gets no column pair here.
            string[] counterLabels = _talrolorDoc.CounterColumnLabels;
            for (int i = 1; i < _talrolorDoc.CounterTypes.Length; ++i)
            {
                int start = (int)Column.Variable0 + i * 2 - 2;

                string inText = "In " + counterLabels[i];
                string exText = "Ex " + counterLabels[i];

                _listFunctionsHeaders[start].Text = inText;
                _listCallsHeaders[start].Text = inText;
                _listCalledByHeaders[start].Text = inText;

                _listFunctionsHeaders[start + 1].Text = exText;
                _listCallsHeaders[start + 1].Text = exText;
                _listCalledByHeaders[start + 1].Text = exText;
            }

        }

        /// <summary>
        /// The file info list always has nine rows: eight from the string table plus the capture
        /// type row.
        /// </summary>
        private void UpdateFileInfo()
        {
            _listFileInfo.Items.Clear();
            _listFileInfo.ItemCount = 9;
        }

        private void UpdateModule()
        {
            _listModule.Items.Clear();
            _listModule.ItemCount = _talrolorDoc.ModuleList.Count;
        }

        private void _listFileInfo_QueryItemText(int item, int subItem, out string text)
        {
            // Column 0 shows the row's label: rows 0 to 7 use these string IDs and row 8 has fixed
            // text. Column 1 shows values from the document's session info, or null for every row
            // while there is no session.
            string[] names = new string[] {"strIdTitleName", "strIdXboxName", "strIdNumCPUs",
                 "strIdPerfFreq", "strIdBuildNumber", "strIdTimeStarted", "strIdTimeStopped",
                 "strIdSessionTime"};

            if (subItem == 0)
            {
                if (item == 8)
                {
                    text = "Type of Capture";
                }
                else
                {
                    text = GlobalData.GetString(names[item]);
                }
            }
            else
            {
                if (_talrolorDoc.SessionInfo != null)
                {
                    RecordSessionInfo info = _talrolorDoc.SessionInfo;
                    switch (item)
                    {
                        case 0:
                            text = info.TitleName;
                            break;

                        case 1:
                            text = info.XboxName;
                            break;

                        case 2:
                            text = info.NumberOfCPUs.ToString();
                            break;

                        case 3:
                            text = info.PerformanceFrequency.ToString();
                            break;

                        case 4:
                            text = info.KernelBuildNumber.ToString();
                            break;

                        case 5:
                            // The start and stop times are stored as Windows file times and
                            // converted to local DateTime text.
                            text = DateTime.FromFileTime((long)info.TimeStarted).ToString();
                            break;

                        case 6:
                            text = DateTime.FromFileTime((long)info.TimeStopped).ToString();
                            break;

                        case 7:
                            // "N5" prints five decimals with group separators, e.g. 1234.5 becomes
                            // "1,234.50000" in an English culture.
                            text = info.SessionTime.ToString("N5");
                            break;

                        case 8:
                            // The 0x40000000 profile flag bit takes priority and shows "Trace
                            // Recording". Otherwise the text depends on which record kinds the
                            // document holds: both, CallCAP only, FastCAP only, or neither.
                            if ((_talrolorDoc.ProfileFlags & 0x40000000) != 0)
                            {
                                text = "Trace Recording";
                            }
                            else
                            {
                                if (_talrolorDoc.HasCallCapRecords)
                                {
                                    if (_talrolorDoc.HasFastCapRecords)
                                    {
                                        text = "Mixed FastCAP/CallCAP";
                                    }
                                    else
                                    {
                                        text = "CallCAP";
                                    }
                                }
                                else
                                {
                                    if (_talrolorDoc.HasFastCapRecords)
                                    {
                                        text = "FastCAP";
                                    }
                                    else
                                    {
                                        text = "Unknown";
                                    }
                                }
                            }
                            break;

                        default:
                            text = null;
                            break;
                    }
                }
                else
                {
                    text = null;
                }
            }

        }


        /// <summary>
        /// Supplies module list cells straight from the document's module records; the row index is
        /// the module's position in ModuleList.
        /// </summary>
        private void _listModule_QueryItemText(int item, int subItem, out string text)
        {
            RecordModule record = _talrolorDoc.ModuleList[item];
            switch (subItem)
            {
                case 0:
                    text = record.Name;
                    break;

                case 1:
                    // Shows the address range as two eight-digit hex values, start and start plus
                    // size, e.g. base 0x10000 and size 0x2000 give "00010000 - 00012000".
                    text = String.Format("{0} - {1}", record.ModuleBase.ToString("X8"), (record.ModuleBase + record.Size).ToString("X8"));
                    break;

                case 2:
                    text = record.Size.ToString();
                    break;

                case 3:
                    text = Win32APIs.FromTimeT(record.ModuleTimeStamp);
                    break;

                case 4:
                    text = record.SymbolPath;
                    break;

                case 5:
                    // Symbol status mirrors the Reload Symbol rule in UpdateUIStates: loaded when
                    // stored in the document, otherwise required or not needed.
                    if (record.SymbolSerialized)
                    {
                        text = GlobalData.GetString("strIdSymLoaded");
                    }
                    else
                    {
                        if (record.SymbolRequired)
                        {
                            text = GlobalData.GetString("strIdSymRequired");
                        }
                        else
                        {
                            text = GlobalData.GetString("strIdNoSymLoaded");
                        }
                    }
                    break;

                default:
                    text = null;
                    break;
            }
        }


        /// <summary>
        /// Sizes the function, module and file info lists once per document. The AutoSized flag on
        /// the document stops later UpdateViews calls from changing widths the user may have set.
        /// </summary>
        public void AutoResizeAllListViewColumns()
        {
            if (!_talrolorDoc.AutoSized)
            {
                _talrolorDoc.AutoSized = true;
                AutoResizeListViewColumns(_listFunction, false);
                AutoResizeListViewColumns(_listModule, false);
                AutoResizeListViewColumns(_listFileInfo, false);
            }
        }

        /// <summary>
        /// Measures text with a Graphics made from the list's window, giving each column the width
        /// of its header or its longest cell plus 16 pixels of padding. For VirtualListView it
        /// reads cells through GetItemText for all ItemCount rows, so counts must be set before
        /// this runs. When fixFirstColumn is true, column 0 keeps its current width.
        /// </summary>
        public void AutoResizeListViewColumns(System.Windows.Forms.ListView list, bool fixFirstColumn)
        {
            Font font = list.Font;
            Graphics gr = Graphics.FromHwnd(list.Handle);

            int numItems = list.Items.Count;
            VirtualListView vlist = list as VirtualListView;
            if (vlist != null)
            {
                numItems = vlist.ItemCount;
            }

            int sum = 0;
            int[] widths = new int[list.Columns.Count];

            // calc +/- for sort icon and spacing
            int sortIconWidth = 13;
            // Lists whose headers cannot be clicked never show a sort icon, so they get no extra
            // 13 pixels for one.
            if (vlist.HeaderStyle == ColumnHeaderStyle.Nonclickable)
            {
                sortIconWidth = 0;
            }

            // Columns past 7 + 2 × counter types are hidden with width 0, with at least every
            // column up to Comment kept. One counter type gives 9, so columns 0 to 9 stay visible;
            // three give 13, showing 0 to 13.
            uint[] counterTypes = _talrolorDoc.CounterTypes;
            uint numCounterTypes = (uint)counterTypes.Length;
            int numColumnsToDisplay = 7 + counterTypes.Length * 2;
            if (numColumnsToDisplay < (int)Column.Comment)
            {
                numColumnsToDisplay = (int)Column.Comment;
            }

            // get widest column headings
            for (int c = 0; c < list.Columns.Count; c++)
            {
                SizeF sz = gr.MeasureString(list.Columns[c].Text, font);
                // A column whose index equals any of the three panes' sort keys gets room for the
                // sort icon.
                widths[c] = (int)sz.Width + 16 + ((c == Convert.ToInt32(_sortKey)) || (c == Convert.ToInt32(_sortKeyCalls)) || (c == Convert.ToInt32(_sortKeyCalledBy)) ? sortIconWidth : 0);

                // A cell is measured only when it has more characters than the longest seen so far
                // in the column, so each column measures only a few strings instead of every row.
                int wide = list.Columns[c].Text.Length;

                // only display relevant columns (hide by 0 width)
                if (c > numColumnsToDisplay)
                {
                    widths[c] = 0;
                }
                else
                {
                    for (int i = 0; i < numItems; i++)
                    {
                        string s;
                        if (vlist != null)
                        {
                            s = vlist.GetItemText(i, c);
                        }
                        else
                        {
                            s = list.Items[i].SubItems[c].Text;
                        }

                        if (s != null && s.Length > wide)
                        {
                            wide = Math.Max(s.Length, wide);
                            widths[c] = (int)Math.Max(gr.MeasureString(s, font).Width + 16, (float)widths[c]);
                        }
                    }
                }

                sum += widths[c];
            }

            // prevent module name and src path column from becoming too big
            if (sum >= Width - 35)
            {
                // When all columns together fill the form width minus 35 pixels, the first column
                // takes whatever width the others leave, clamped to 240..440. With Width 1000, sum
                // 1200 and a first column of 500: 965 - 700 = 265.
                int newWidth = Width - 35 - (sum - widths[(int)Column.Function]);
                widths[(int)Column.Function] = Math.Max(240, newWidth);
                widths[(int)Column.Function] = Math.Min(440, widths[(int)Column.Function]);
            }

            // assign final widths
            if (list == _listFunction)
            {
                // When doing tabbed lists, the width changes are really slow.
                // Need this hack to make all 3 tabs repaint at the same rate at the same time.
                _listFunction.SuspendLayout();
                _listCalls.SuspendLayout();
                _listCalledBy.SuspendLayout();

                // Widths measured on the function list are also applied to the calls and called-by
                // lists, so all three panes keep the same column layout.
                for (int i = fixFirstColumn ? 1 : 0; i < list.Columns.Count; i++)
                {
                    _listFunction.Columns[i].Width = widths[i];
                    _listCalls.Columns[i].Width = widths[i];
                    _listCalledBy.Columns[i].Width = widths[i];
                }

                _listFunction.ResumeLayout();
                _listCalls.ResumeLayout();
                _listCalledBy.ResumeLayout();
            }
            else
            {
                list.SuspendLayout();
                for (int i = fixFirstColumn ? 1 : 0; i < list.Columns.Count; i++)
                {
                    list.Columns[i].Width = widths[i];
                }
                list.ResumeLayout(false);
            }

            gr.Dispose();

        }

        /// <summary>
        /// Adds one entry for each CPU slot 0 to 5 whose CPU time is non-zero. The real CPU number
        /// is stored as the combo item's data, because skipped CPUs mean the position in the list
        /// can differ from the CPU number, e.g. CPUs 0 and 2 become positions 0 and 1 with data 0
        /// and 2.
        /// </summary>
        void UpdateComboBoxCpuId()
        {
            _comboBoxCpuId.Items.Clear();
            for (int i = 0; i < 6; ++i)
            {
                if (_talrolorDoc.CpuTime(i) != 0)
                {
                    int index = _comboBoxCpuId.Items.Add(i.ToString());
                    Win32APIs.SendMessage(_comboBoxCpuId.Handle, Win32APIs.CB_SETITEMDATA, index, i);
                }
            }

            // _cpuId is reset to 0 when it is not below the number of entries, then used as the
            // selected position; setting SelectedIndex fires the change handler, which reads the
            // item data back.
            if (_cpuId >= _comboBoxCpuId.Items.Count)
            {
                _cpuId = 0;
            }
            if (_comboBoxCpuId.Items.Count > 0)
            {
                _comboBoxCpuId.SelectedIndex = _cpuId;
            }
        }


        /// <summary>
        /// Full refresh after the document changes. The row counts and header texts are set before
        /// AutoResizeAllListViewColumns, which measures the cells those counts expose.
        /// </summary>
        public void UpdateViews()
        {
            Cursor = Cursors.WaitCursor;
            UpdateTitleBar();
            UpdateFunctionList();
            UpdateModule();
            UpdateFileInfo();
            AutoResizeAllListViewColumns();
            Cursor = Cursors.Default;
        }


        /// <summary>
        /// A new column starts descending; clicking the same column again flips the order. The
        /// selected rows are saved as FunctionHeader objects and unselected before sorting, then
        /// found again by header afterwards, because sorting changes which index each function sits
        /// at.
        /// </summary>
        private void _listFunction_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            FunctionSummary summary = _talrolorDoc.GetFunctionSummary(_cpuId);

            // save selection state
            FunctionSummary.SortKey key = (FunctionSummary.SortKey)e.Column;
            if (key != _sortKey)
            {
                _sortKey = key;
                _sortOrder = SortOrder.Descending;
            }
            else
            {
                if (_sortOrder == SortOrder.Ascending)
                {
                    _sortOrder = SortOrder.Descending;
                }
                else
                {
                    _sortOrder = SortOrder.Ascending;
                }
            }

            // build up list of selected items
            ArrayList selectedFunctions = new ArrayList(_listFunction.SelectedIndices.Count);
            // Each pass unselects the first selected row, so the loop ends when the selection is
            // empty.
            while (_listFunction.SelectedIndices.Count > 0)
            {
                FunctionHeader h = _talrolorDoc.GetFunctionSummary(_cpuId).GetFunctionHeaderFromIndex(0, _listFunction.SelectedIndices[0]);
                selectedFunctions.Add(h);
                _listFunction.SelectItem((int)_listFunction.SelectedIndices[0], false);
            }

            // sort and reselect
            summary.Sort(0, _sortKey, _sortOrder);
            for (int i = 0; i < selectedFunctions.Count; ++i)
            {
                int index = _talrolorDoc.GetFunctionSummary(_cpuId).GetIndexFromFunctionHeader(0, (FunctionHeader)selectedFunctions[i]);
                _listFunction.SelectItem((int)index, true);
            }
            if (_listFunction.SelectedIndices.Count > 0)
            {
                _listFunction.EnsureVisible((int)_listFunction.SelectedIndices[0]);
            }

            // The icon is set on the clicked column, whose index is the new sort key.
            _listFunction.ShowSortOrderIcon((int)e.Column, _sortOrder);
            _listFunction.Invalidate();
        }



        private void _comboBoxCpuId_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Reads the CPU number stored as item data by UpdateComboBoxCpuId, not the position in
            // the list.
            int index = (int)Win32APIs.SendMessage(_comboBoxCpuId.Handle, Win32APIs.CB_GETITEMDATA, _comboBoxCpuId.SelectedIndex, 0);

            // The function list is rebuilt only when the CPU really changes, which also stops the
            // refresh from running again when UpdateComboBoxCpuId reselects the same CPU.
            if (index != _cpuId)
            {
                _cpuId = index;
                UpdateFunctionList();
            }
        }

        /// <summary>
        /// A null ID means the ready text. An ID missing from the string table throws instead of
        /// showing an empty panel.
        /// </summary>
        public void UpdateStatusBarText(string stringId)
        {
            if (stringId == null)
            {
                stringId = "strIdReady";
            }
            string text = GlobalData.GetString(stringId);
            if (text == null)
            {
                throw new ApplicationException("String ID not found.");
            }
            statusBar.Panels[(int)CPStatusBarPanels.MainTextPanel].Text = text;
        }

        /// <summary>
        /// Shows literal text, falling back to the ready string when given null.
        /// </summary>
        public void UpdateStatusBarTextPlain(string text)
        {
            if (text == null)
            {
                UpdateStatusBarText(null);
            }
            else
            {
                statusBar.Panels[(int)CPStatusBarPanels.MainTextPanel].Text = text;
            }
        }

        private void menuFileSave_Click(object sender, System.EventArgs e)
        {
            // A document with no name has never been saved, so Save becomes Save As. A named
            // document that is not dirty is left alone.
            if (_talrolorDoc.Name == null)
            {
                menuFileSaveAs.PerformClick();
            }
            else if (_talrolorDoc.Dirty)
            {
                _talrolorDoc.SaveDocumentAs(_talrolorDoc.FullName);
            }
        }



        /// <summary>
        /// An empty document is kept as it is; otherwise a fresh empty document replaces it and
        /// every view is cleared.
        /// </summary>
        private void CloseDocument()
        {
            if (_talrolorDoc.Empty)
            {
                return;
            }

            _talrolorDoc = new talrolorDoc();
            GlobalData.CurrentDocument = _talrolorDoc;
            UpdateViews();
        }


        /// <summary>
        /// The old document is closed before loading, so a file that fails to open leaves an empty
        /// document. A good file joins the recent-files list and a bad one is taken off it.
        /// </summary>
        private void OpenDocument(string fileName)
        {
            UpdateStatusBarText("strIdProcessing");
            CloseDocument();
            talrolorDoc document = talrolorDoc.OpenDocument(fileName);
            if (document != null)
            {
                GlobalData.CurrentDocument = document;
                _talrolorDoc = document;
                UpdateComboBoxCpuId();
                UpdateViews();
                GlobalData.Settings.RecentFiles.Add(fileName);
            }
            else
            {
                GlobalData.Settings.RecentFiles.Remove(fileName);
            }
            UpdateStatusBarText(null);
        }


        private void menuFileOpen_Click(object sender, System.EventArgs e)
        {
            // Unsaved changes are handled before the file dialog is shown, so cancelling that
            // prompt never opens the dialog.
            if (OnDocumentClosingPrompt() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                OpenFile(openFileDialog.FileName);
            }
        }


        private void menuFileSaveAs_Click(object sender, System.EventArgs e)
        {
            // Export changes the shared save dialog to CSV, so its extension, filter and title are
            // set back to the document format each time.
            saveFileDialog.DefaultExt = "talrolor";
            saveFileDialog.Filter = GlobalData.GetString("strIdTalrolorFilter");
            saveFileDialog.Title = GlobalData.GetString("strIdSaveAs");

            System.Windows.Forms.DialogResult result = saveFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                _talrolorDoc.SaveDocumentAs(saveFileDialog.FileName);
                UpdateTitleBar();

                // Stores the full path so the recent-files entry still opens correctly when the
                // working directory changes.
                GlobalData.Settings.RecentFiles.Add(System.IO.Path.GetFullPath(saveFileDialog.FileName));
            }
        }


        private void _listCalledBy_Clicked(object sender, System.EventArgs e)
        {
            VirtualListView.SelectedIndexCollection selected = _listCalledBy.SelectedIndices;
            // Makes the clicked called-by row the new butterfly function. The return value is that
            // function's row in the main list, or -1 when there is none.
            int selection = _talrolorDoc.GetFunctionSummary(_cpuId).SetButterflyFunction(1, selected[0]);

            if (selection != -1)
            {
                // unselect all items in main list and select new item
                while (_listFunction.SelectedIndices.Count > 0)
                {
                    _listFunction.SelectItem((int)_listFunction.SelectedIndices[0], false);
                }

                // The main list's selection is replaced by the butterfly function's row so the
                // three panes stay in agreement.
                _listFunction.SelectItem((int)selection, true);
                _listFunction.EnsureVisible((int)selection);
            }

            UpdateButterflyView();

            // File name, line number and description are stored for the function text box;
            // double-clicking the box opens that file and line through LaunchSelectedInVS.
            _selectedFileName = _talrolorDoc.GetFunctionSummary(_cpuId).GetFileName(0, (int)selection);
            _selectedLineNumber = _talrolorDoc.GetFunctionSummary(_cpuId).GetLineNumber(0, (int)selection);
            _functionNameText.Text = _talrolorDoc.GetFunctionSummary(_cpuId).GetFunctionDescription(0, (int)selection);

        }

        /// <summary>
        /// Same as _listCalledBy_Clicked, using pane 2, the calls list.
        /// </summary>
        private void _listCalls_Clicked(object sender, System.EventArgs e)
        {
            VirtualListView.SelectedIndexCollection selected = _listCalls.SelectedIndices;
            int selection = _talrolorDoc.GetFunctionSummary(_cpuId).SetButterflyFunction(2, selected[0]);

            if (selection != -1)
            {
                // unselect all items in main list and select new item
                while (_listFunction.SelectedIndices.Count > 0)
                {
                    _listFunction.SelectItem((int)_listFunction.SelectedIndices[0], false);
                }

                _listFunction.SelectItem((int)selection, true);
                _listFunction.EnsureVisible((int)selection);
            }

            UpdateButterflyView();

            _selectedFileName = _talrolorDoc.GetFunctionSummary(_cpuId).GetFileName(0, (int)selection);
            _selectedLineNumber = _talrolorDoc.GetFunctionSummary(_cpuId).GetLineNumber(0, (int)selection);
            _functionNameText.Text = _talrolorDoc.GetFunctionSummary(_cpuId).GetFunctionDescription(0, (int)selection);      
        }


        private void _listFunction_Clicked(object sender, System.EventArgs e)
        {
            VirtualListView.SelectedIndexCollection selected = _listFunction.SelectedIndices;
            // SelectedIndexChanged also fires when the selection is cleared, for example by the
            // unselect loops in the sort and butterfly code, and there is nothing to show then.
            if (selected.Count == 0) return;    // the selection was cleared

            // Only the first selected row becomes the butterfly function when several are
            // selected.
            _talrolorDoc.GetFunctionSummary(_cpuId).SetButterflyFunction(Convert.ToInt32(FunctionSummary.Pane.MAIN), selected[0]);

            UpdateButterflyView();

            _selectedFileName = _talrolorDoc.GetFunctionSummary(_cpuId).GetFileName(0, (int)selected[0]);
            _selectedLineNumber = _talrolorDoc.GetFunctionSummary(_cpuId).GetLineNumber(0, (int)selected[0]);
            _functionNameText.Text =  _talrolorDoc.GetFunctionSummary(_cpuId).GetFunctionDescription(0, (int)selected[0]);

        }

        /// <summary>
        /// The three QueryItemText handlers differ only in pane number: 0 main list, 1 called-by, 2
        /// calls.
        /// </summary>
        private void _listFunction_QueryItemText(int item, int subItem, out string text)
        {
            text = _talrolorDoc.GetFunctionSummary(_cpuId).ToString(0, item, subItem);
        }

        private void _listCalledBy_QueryItemText(int item, int subItem, out string text)
        {
            text = _talrolorDoc.GetFunctionSummary(_cpuId).ToString(1, item, subItem);
        }

        private void _listCalls_QueryItemText(int item, int subItem, out string text)
        {
            text = _talrolorDoc.GetFunctionSummary(_cpuId).ToString(2, item, subItem);
        }


        private void OnMenuRecentFile_Click(object sender, EventArgs e)
        {
            if (OnDocumentClosingPrompt() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            string text = ((MenuItem)sender).Text;
            // Drops the mnemonic prefix up to the first space, "&3 " or "1&0 ", so file paths that
            // contain spaces are kept whole.
            string fileName = text.Substring(text.IndexOf(' ') + 1);     // remove the &n characters
            OpenFile(fileName);
        }

        /// <summary>
        /// Runs on every idle pass, so these two controls need no updates from the code that
        /// changes the document.
        /// </summary>
        private void IdleEventHandler(object sender, System.EventArgs e)
        {
            toolBarButtonSave.Enabled = _talrolorDoc.Dirty;
            _comboBoxCpuId.Enabled = !_talrolorDoc.Empty;
        }

        private void menuHelpContent_Click(object sender, System.EventArgs e)
        {
            // Builds a compiled-help path under the XEDK folder, using the current UI culture's
            // LCID as a decimal folder name, and opens that topic.
            string path = String.Format("{0}\\doc\\{1}\\xbox360sdk.chm::/system_tools_perf_xbperf_overview.htm",
                           Environment.GetEnvironmentVariable("XEDK"), System.Globalization.CultureInfo.CurrentUICulture.LCID.ToString());
            Win32APIs.HtmlHelp(System.IntPtr.Zero, path, 0, 0);
        }

        /// <summary>
        /// The View page items store their target TabPage in Tag, set in InitializeComponent.
        /// </summary>
        private void menuViewSelectPage_Click(object sender, System.EventArgs e)
        {
            CustomDrawMenuItem item = sender as CustomDrawMenuItem;
            System.Windows.Forms.TabPage tab = item.Tag as System.Windows.Forms.TabPage;
            _tabControl.SelectedTab = tab;
        }

        private void menuToolsOptions_Click(object sender, System.EventArgs e)
        {
            OptionDialog dlg = new OptionDialog();
            dlg.ShowDialog(this);
        }


        private void menuToolsContinuousRecord_Click(object sender, System.EventArgs e)
        {
            UpdateStatusBarText("strIdProcessing");

            RecordDialog dlg = new RecordDialog();
            dlg.ShowDialog(this);

            UpdateStatusBarText(null);
        }

        /// <summary>
        /// deleteFile is true only for freshly captured data, from the record command or the window
        /// message. Such data is removed after import, prompted for beforehand, deleted if the user
        /// cancels, and never added to recent files.
        /// </summary>
        public void ImportRawCapData(string fileName, bool deleteFile)
        {
            // file open and recent file paths have prompted already; captured data has not
            if (deleteFile && OnDocumentClosingPrompt() == System.Windows.Forms.DialogResult.Cancel)
            {
                System.IO.File.Delete(fileName);
                return;
            }
            Cursor = Cursors.WaitCursor;
            UpdateStatusBarText("strIdProcessing");
            CloseDocument();
            // deleteFile is passed on, so the import itself removes the temp capture file once it
            // has been read.
            talrolorDoc newDoc = talrolorDoc.ImportFromCapFile(fileName, deleteFile);
            if (newDoc != null)
            {
                _talrolorDoc = newDoc;
                GlobalData.CurrentDocument = newDoc;
                UpdateComboBoxCpuId();
 
                UpdateViews();
                if (!deleteFile)
                {
                    // only interesting if this is saved for future
                    GlobalData.Settings.RecentFiles.Add(System.IO.Path.GetFullPath(fileName));
                }
            }
            else
            {
                // A file that fails to import is taken off the recent-files list, just as in
                // OpenDocument.
                GlobalData.Settings.RecentFiles.Remove(fileName);
            }
            UpdateStatusBarText(null);
            Cursor = Cursors.Default;
        }


        private void menuFileExport_Click(object sender, System.EventArgs e)
        {
            // Reuses the shared save dialog with CSV settings; menuFileSaveAs_Click sets the
            // document settings back.
            saveFileDialog.DefaultExt = "csv";
            saveFileDialog.Filter = GlobalData.GetString("strIdCsvFilter");
            saveFileDialog.Title = GlobalData.GetString("strIdExport");

            System.Windows.Forms.DialogResult result = saveFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.Cursor = Cursors.WaitCursor;
                _talrolorDoc.ExportAsCSVFile(saveFileDialog.FileName);
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Right-clicks on controls that have a context menu refresh the menu states, alongside the
        /// Popup hook added in the constructor.
        /// </summary>
        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                System.Windows.Forms.Control control = sender as System.Windows.Forms.Control;
                if (control != null && control.ContextMenu != null)
                {
                    UpdateUIStates();
                }
            }
        }

        private void menuEditSelectAll_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.ListView list = _tabControl.SelectedTab.Controls[0] as System.Windows.Forms.ListView;
            // Selects every row through the list's window handle; index -1 is used here, as in the
            // find code, to address all rows.
            VirtualListView.SelectItem(list.Handle, -1, true);
        }

        private void menuEditCopy_Click(object sender, System.EventArgs e)
        {
            VirtualListView list;
            // A focused side pane is copied first; otherwise the copy comes from the list on the
            // selected main tab.
            if (_listCalledBy.Focused)
            {
                list = _listCalledBy;
            }
            else if (_listCalls.Focused)
            {
                list = _listCalls;
            }
            else
            {
                list = _tabControl.SelectedTab.Controls[0] as VirtualListView;
            }

            // copy selected items to clipboard for paste
            int numColumns = list.Columns.Count;
            string copy = null;

            // have column headings
            for (int i = 0; i < numColumns; ++i)
            {
                // Columns with width 0 are the hidden counter columns and are left out of both the
                // header line and the rows. Values are separated by tabs so spreadsheets split
                // them into cells.
                if (list.Columns[i].Width != 0)
                {
                    if (i != 0)
                    {
                        copy += '\t';
                    }
                    copy += list.Columns[i].Text;
                }
            }
            // Rows are copied in the order of SelectedIndices, each on a new CRLF line after the
            // header line.
            foreach (int selected in list.SelectedIndices)
            {
                copy += "\r\n";     // better for csv import and sending to excel
                for (int i = 0; i < numColumns; ++i)
                {
                    if (list.Columns[i].Width != 0)
                    {
                        if (i != 0)
                        {
                            copy += '\t';
                        }
                        copy += list.GetItemText(selected, i);
                    }
                }
            }

            if (copy != null)
            {
                // copy stays null only when no column is visible and nothing is selected. Passing
                // true keeps the text on the clipboard after the program exits.
                Clipboard.SetDataObject(copy, true);
            }
        }

        private void menuEditFind_Click(object sender, EventArgs e)
        {
            lock (GlobalData.MainForm)
            {
                // One modeless find dialog is kept in GlobalData.FindDialog; later Find commands
                // bring it to the front instead of opening another.
                if (GlobalData.FindDialog == null)
                {
                    GlobalData.FindDialog = new FindDialog(this);
                    GlobalData.FindDialog.Show();
                }
                else
                {
                    GlobalData.FindDialog.Activate();
                }
            }
        }

        private void menuEditFindNext_Click(object sender, EventArgs e)
        {
            // Find Next with no search text yet opens the Find dialog instead.
            if (GlobalData.FindString == null)
            {
                menuEditFind.PerformClick();
                return;
            }
            FindStringInListView();
        }

        private void OnFindStringNotFound()
        {
            string text = String.Format(GlobalData.GetString("strIdStringNotFound"), GlobalData.FindString);
            MessageBox.Show(text, GlobalData.GetString("strIdAppName"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
        }

        /// <summary>
        /// Searches column 0 of the list on the selected main tab, starting next to the single
        /// selected row, or at the start when zero or several rows are selected. The search runs
        /// down or up without wrapping and moves the selection to the first match.
        /// </summary>
        private void FindStringInListView()
        {
            VirtualListView list = _tabControl.SelectedTab.Controls[0] as VirtualListView;
            int numItems = list.ItemCount;

            if (numItems <= 0)
            {
                OnFindStringNotFound();
                return;
            }

            int start, end, found;
            int increment = 0, finish = 0;

            if (list.SelectedIndices.Count == 1)
            {
                start = list.SelectedIndices[0];
            }
            else
            {
                start = -1;
            }
            found = start;

            if (GlobalData.FindDirectionUp)
            {
                increment = -1;
                finish = -1;
                // Going up from row 4 checks 3, 2, 1, 0; going down from row 4 of 10 checks 5 to
                // 9; with no selection going down checks 0 to 9.
                end = Math.Max(start - 1, 0);
            }
            else
            {
                increment = 1;
                finish = numItems;
                end = Math.Min(start + 1, numItems - 1);
            }

            for (int current = end; current != finish; current += increment)
            {
                bool match;
                string test = list.GetItemText(current, 0);

                if (GlobalData.FindMatchWholeWord)
                {
                    // Whole-word mode compares the full search text with the full cell text over
                    // the longer of the two lengths, so only an exact match passes, with or
                    // without case as set.
                    match = String.Compare(GlobalData.FindString, 0, test, 0, Math.Max(GlobalData.FindString.Length, test.Length), !GlobalData.FindMatchCase) == 0;
                }
                else if (GlobalData.FindMatchCase)
                {
                    match = test.IndexOf(GlobalData.FindString) != -1;
                }
                else
                {
                    match = test.ToLower().IndexOf(GlobalData.FindString.ToLower()) != -1;
                }
                if (match)
                {
                    found = current;
                    break;
                }
            }

            // found still equal to start means no other row matched, so the user is told nothing
            // was found.
            if (found != start)
            {
                // Clears every selection first so the match ends up as the only selected row.
                list.SelectItem(-1, false);
                list.SelectItem(found, true);
                list.EnsureVisible(found);
            }
            else
            {
                OnFindStringNotFound();
            }
        }


        /// <summary>
        /// True when the text from the last dot on equals ".cap" ignoring case: "run.CAP" is true,
        /// "run.cap.bak" is false, and a null name or a name with no dot is false.
        /// </summary>
        private static bool IsCapFileExtension(string fileName)
        {
            // crude, but first step
            bool isCapFile = false;
            if (fileName != null)
            {
                int index = fileName.LastIndexOf('.');
                if (index != -1)
                {
                    isCapFile = String.Compare(fileName.Substring(index), ".cap", true) == 0;
                }
            }
            return isCapFile;
        }


        /// <summary>
        /// OpenFile: if the extension is .cap do an import, all other go the document open path.
        /// </summary>
        private void OpenFile(string fileName)
        {
            // save the full path to filename so open command's "working directory" will be the source directory
            fileName = System.IO.Path.GetFullPath(fileName);

            // if .cap, import it
            if (IsCapFileExtension(fileName))
            {
                // .cap files are imported with deleteFile false, so the source capture is kept and
                // added to recent files.
                ImportRawCapData(fileName, false);

                // save as: use a name co-related to the .cap file
                int index = fileName.LastIndexOf('.');
                // Suggests a save name with the extension replaced, e.g. "c:\t\run1.cap" becomes
                // "c:\t\run1.xbperf".
                string defaultFileName = fileName.Substring(0, index) + ".xbperf";
                saveFileDialog.FileName = defaultFileName;

                return;
            }

            // Any other extension is opened as a saved document, and its own path becomes the save
            // dialog's default.
            OpenDocument(fileName);
            saveFileDialog.FileName = fileName;
        }

        /// <summary>
        /// Called from the context menu, which UpdateUIStates enables only when exactly one module
        /// row is selected.
        /// </summary>
        private void menuReloadSymbol_Click(object sender, System.EventArgs e)
        {
            int idx = _listModule.SelectedIndices[0];
            RecordModule rec = _talrolorDoc.ModuleList[idx];
            string moduleName = rec.SymbolPath;
            // Keeps the part after the last backslash, or after the last slash if there is no
            // backslash, e.g. "d:\sym\game.pdb" gives "game.pdb".
            if ((idx = moduleName.LastIndexOf('\\')) != -1 || (idx = moduleName.LastIndexOf('/')) != -1)
            {
                moduleName = moduleName.Substring(idx + 1);
            }

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = "pdb";
            // The filter's label and pattern are both the bare file name, so the dialog lists only
            // files with exactly that name.
            dlg.Filter = moduleName + "|" + moduleName;
            dlg.Title = String.Format(GlobalData.GetString("strIdReloadSymbol"), moduleName);
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                rec.SymbolPath = dlg.FileName;
                // The chosen path replaces the record's symbol path before the document reloads
                // symbols and the views are refreshed.
                _talrolorDoc.ReloadSymbols();
                UpdateViews();
            }
        }


        private void _tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Mono lays a list view out again only on a change: the list of a tab that was hidden then is laid out now, header shown
            ListView list = (ListView)_tabControl.SelectedTab.Controls[0];
            list.BeginUpdate();
            list.EndUpdate();
        }

        /// <summary>
        /// Opens a source file at a line through a running COM automation object found by its
        /// ProgID, calling its methods late-bound through reflection. A null file name does
        /// nothing, and any failure shows one message box.
        /// </summary>
        private void LaunchSelectedInVS(string filename, uint lineNumber)
        {
            if (filename == null)
            {
                return;
            }

            string path;
            const string idPrivate = "\\core\\private";
            const string idPublic = "\\core\\public";
            // Paths containing \core\private or \core\public are rebuilt from the _NTDRIVE and
            // _NTROOT environment variables when both are set.
            int core = filename.IndexOf(idPrivate);
            if (core == -1)
            {
                core = filename.IndexOf(idPublic);
            }

            if (core != -1)
            {
                // need enlistment path
                if (Environment.GetEnvironmentVariable("_NTDRIVE") != null && Environment.GetEnvironmentVariable("_NTROOT") != null)
                {
                    // core + 5 skips the five characters of "\core", so ".\core\private\a.cpp"
                    // becomes _NTDRIVE + _NTROOT + "\private\a.cpp".
                    path = Environment.GetEnvironmentVariable("_NTDRIVE") + Environment.GetEnvironmentVariable("_NTROOT") + filename.Substring(core + 5);
                }
                else
                {
                    // just copy the string unaltered
                    path = filename;
                }
            }
            else
            {
                path = filename;
            }

            try
            {
                // GetActiveObject throws when no such object is running; the catch below turns
                // that into the message box.
                object dte = Marshal.GetActiveObject("VisualStudio.DTE.7.1");
                if (dte != null)
                {
                    if (!System.IO.File.Exists(path))
                    {
                        MessageBox.Show("File " + path + " does not exist");
                        return;
                    }
                    // Opens the file first, then goes to the line, then activates the main window,
                    // so the jump lands in the file just opened.
                    dte.GetType().InvokeMember("ExecuteCommand",
                                                System.Reflection.BindingFlags.InvokeMethod,
                                                null,
                                                dte,
                                                new object[] { "File.OpenFile", path }
                                              );
                    dte.GetType().InvokeMember("ExecuteCommand",
                                                System.Reflection.BindingFlags.InvokeMethod,
                                                null,
                                                dte,
                                                new object[] { "Edit.GoTo", lineNumber }
                                              );

                    // return the main window
                    object window = dte.GetType().InvokeMember("MainWindow",
                                                               System.Reflection.BindingFlags.GetProperty,
                                                               null,
                                                               dte,
                                                               new object[] {}
                                                              );
                    window.GetType().InvokeMember("Activate",
                                                   System.Reflection.BindingFlags.InvokeMethod,
                                                   null,
                                                   window,
                                                   new object[]{}
                                                 );
                }
                else
                {
                    MessageBox.Show("No instance of VS.NET 2003 found");
                    return;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("No instance of VS.NET 2003 found");
            }
        }


        /// <summary>
        /// Uses the file and line stored by the last click in one of the three function lists.
        /// </summary>
        private void _functionNameText_DoubleClick(object sender, System.EventArgs e)
        {
            LaunchSelectedInVS(_selectedFileName, _selectedLineNumber);
        }


        private void _selectOpenVS(object sender, System.EventArgs e)
        {

            int pane = 0;
            int selectionIndex = 0;

            // The focused list with a selection decides which pane's file and line are used; with
            // none of them focused and selected, nothing happens.
            if (_listFunction.Focused && _listFunction.SelectedIndices.Count > 0)
            {
                pane = (int)FunctionSummary.Pane.MAIN;
                selectionIndex = _listFunction.SelectedIndices[0];
            }
            else if (_listCalledBy.Focused && _listCalledBy.SelectedIndices.Count > 0)
            {
                pane = (int)FunctionSummary.Pane.CALLEDBY;
                selectionIndex = _listCalledBy.SelectedIndices[0];
            }
            else if (_listCalls.Focused && _listCalls.SelectedIndices.Count > 0)
            {
                pane = (int)FunctionSummary.Pane.CALLS;
                selectionIndex = _listCalls.SelectedIndices[0];
            }
            else
            {
                return;
            }

            LaunchSelectedInVS(_talrolorDoc.GetFunctionSummary(_cpuId).GetFileName(pane, selectionIndex), _talrolorDoc.GetFunctionSummary(_cpuId).GetLineNumber(pane, selectionIndex));
        }

        private void _listFunction_DoubleClick(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Same sort-and-reselect steps as _listFunction_ColumnClick, applied to pane 2 and the
        /// calls pane's own key and order.
        /// </summary>
        private void _listCalls_ColumnClicked(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            FunctionSummary summary = _talrolorDoc.GetFunctionSummary(_cpuId);

            // save selection state
            FunctionSummary.SortKey key = (FunctionSummary.SortKey)e.Column;
            if (key != _sortKeyCalls)
            {
                _sortKeyCalls = key;
                _sortOrderCalls = SortOrder.Descending;
            }
            else
            {
                if (_sortOrderCalls == SortOrder.Ascending)
                {
                    _sortOrderCalls = SortOrder.Descending;
                }
                else
                {
                    _sortOrderCalls = SortOrder.Ascending;
                }
            }

            // build up list of selected items
            ArrayList selectedFunctions = new ArrayList(_listCalls.SelectedIndices.Count);
            while (_listCalls.SelectedIndices.Count > 0)
            {
                FunctionHeader h = _talrolorDoc.GetFunctionSummary(_cpuId).GetFunctionHeaderFromIndex(2, _listCalls.SelectedIndices[0]);
                selectedFunctions.Add(h);
                _listCalls.SelectItem((int)_listCalls.SelectedIndices[0], false);
            }

            // sort and reselect
            summary.Sort(2, _sortKeyCalls, _sortOrderCalls);
            for (int i = 0; i < selectedFunctions.Count; ++i)
            {
                int index = _talrolorDoc.GetFunctionSummary(_cpuId).GetIndexFromFunctionHeader(2, (FunctionHeader)selectedFunctions[i]);
                _listCalls.SelectItem((int)index, true);
            }
            if (_listCalls.SelectedIndices.Count > 0)
            {
                _listCalls.EnsureVisible((int)_listCalls.SelectedIndices[0]);
            }

            _listCalls.ShowSortOrderIcon((int)e.Column, _sortOrderCalls);
            _listCalls.Invalidate();
        }

        /// <summary>
        /// Same sort-and-reselect steps as _listFunction_ColumnClick, applied to pane 1 and the
        /// called-by pane's own key and order.
        /// </summary>
        private void _listCalledBy_ColumnClicked(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            FunctionSummary summary = _talrolorDoc.GetFunctionSummary(_cpuId);

            // save selection state
            FunctionSummary.SortKey key = (FunctionSummary.SortKey)e.Column;
            if (key != _sortKeyCalledBy)
            {
                _sortKeyCalledBy = key;
                _sortOrderCalledBy = SortOrder.Descending;
            }
            else
            {
                if (_sortOrderCalledBy == SortOrder.Ascending)
                {
                    _sortOrderCalledBy = SortOrder.Descending;
                }
                else
                {
                    _sortOrderCalledBy = SortOrder.Ascending;
                }
            }

            // build up list of selected items
            ArrayList selectedFunctions = new ArrayList(_listCalls.SelectedIndices.Count);
            while (_listCalledBy.SelectedIndices.Count > 0)
            {
                FunctionHeader h = _talrolorDoc.GetFunctionSummary(_cpuId).GetFunctionHeaderFromIndex(1, _listCalledBy.SelectedIndices[0]);
                selectedFunctions.Add(h);
                _listCalledBy.SelectItem((int)_listCalledBy.SelectedIndices[0], false);
            }

            // sort and reselect
            summary.Sort(1, _sortKeyCalledBy, _sortOrderCalledBy);
            for (int i = 0; i < selectedFunctions.Count; ++i)
            {
                int index = _talrolorDoc.GetFunctionSummary(_cpuId).GetIndexFromFunctionHeader(1, (FunctionHeader)selectedFunctions[i]);
                _listCalledBy.SelectItem((int)index, true);
            }
            if (_listCalledBy.SelectedIndices.Count > 0)
            {
                _listCalledBy.EnsureVisible((int)_listCalledBy.SelectedIndices[0]);
            }

            _listCalledBy.ShowSortOrderIcon((int)e.Column, _sortOrderCalledBy);
            _listCalledBy.Invalidate();
        }

        private void menuToolAdvanceCapture_Click(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// The 20 headers of each function-type list, built in the constructor; UpdateFunctionList
        /// renames the Variable entries in all three arrays together.
        /// </summary>
        ColumnHeader[] _listFunctionsHeaders;
        ColumnHeader[] _listCallsHeaders;
        ColumnHeader[] _listCalledByHeaders;
        private ColumnHeader columnHeaderModuleName;
        private ColumnHeader columnHeaderBaseAddress;
        private ColumnHeader columnHeaderSymPath;
        private ColumnHeader columnHeaderLoaded;
        private ColumnHeader columnHeaderSize;
        private ColumnHeader columnHeaderTimeStamp;

        
        CustomDrawMenuItem menuReloadSymbol;
        private CustomDrawMenuItem menuViewModule;
        private CustomDrawMenuItem menuReloadSymbolSep;
        private CustomDrawMenuItem menuOpenInVS;
        private CustomDrawMenuItem menuOpenInVSSep;

        private ContextMenu contextMenu;
        private Splitter splitter1;

        private TabControl _tabControlCalls;
        private TabPage _tabCalls;
        private VirtualListView _listCalls;
        private Splitter splitter2;
        private TabControl _tabControlCalledBy;
        private TabPage _tabCalledBy;
        private VirtualListView _listCalledBy;
        private TextBox _functionNameText;

        private CustomDrawMenuItem menuFileExport;
        private CustomDrawMenuItem menuHelpContent;

        private CustomDrawMenuItem menuViewFunctionList;
        private ColumnHeader columnProperty;
        private ColumnHeader columnValue;
        private CustomDrawMenuItem menuViewFileInfo;
        private CustomDrawMenuItem menuViewSep1;
        private CustomDrawMenuItem menuToolsOptions;
        private CustomDrawMenuItem menuToolsSep1;
        private CustomDrawMenuItem menuToolsSep2;
        private string _initialFile;
        private CustomDrawMenuItem menuEdit;
        private CustomDrawMenuItem menuEditSep1;
        private CustomDrawMenuItem menuEditFindNext;
        private CustomDrawMenuItem menuEditSep2;
        private CustomDrawMenuItem menuEditSelectAll;
        /// <summary>
        /// Position of the cloned Copy item in the context menu, set in the constructor and used by
        /// UpdateUIStates.
        /// </summary>
        private int contextMenuIndexEditCopy;
        private ToolBarButton toolBarButton2;
        private ToolBarButton toolBarButtonCapture;
        private TabPage _tabPageModule;
        private VirtualListView _listModule;

        /// <summary>
        /// The file and line of the function shown in the description text box, updated by each
        /// list click.
        /// </summary>
        protected string _selectedFileName = "";
        protected uint _selectedLineNumber = 0;

        private CustomDrawMenuItem menuRecordTrace;
        private CustomDrawMenuItem menuRecordTraceSep;

        private CustomDrawMenuItem menuToolAdvanceCapture;
    }
}
