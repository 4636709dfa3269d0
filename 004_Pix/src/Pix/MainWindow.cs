/*
 * Runs the application's main MDI window: Main reads the command line, and the constructor builds
 * the menus and toolbar, restores settings and the window position from the current user's
 * registry, then starts whatever the command line asked for. Documents are opened, recorded, saved
 * and closed here and shown in child views. A capture runs on a worker thread that talks to the
 * console through ConsoleConnection, while a modal progress dialog waits for the DialogResult the
 * worker sets. The copied file is then opened like any other file, with CreateDocument picking the
 * document class from its first four bytes. A script, read from a file or generated for -timing,
 * runs one line per Application.Idle event and pauses while a capture dialog is up. Menu clicks
 * and popups go through Original and ShowOriginal, so cloned menus act on and show the state of
 * this window's own items.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using XDevkit;

using Microsoft.DirectX.Direct3D;

using System.Drawing;
using System.Drawing.Printing;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Collections;

using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Pix {
    /// <summary>
    /// This window is the parent MDI window of all captures and other documents.
    /// </summary>
    public class MainWindow : Form {
        /// <summary>
        /// Picked by Main from the command line and passed to the constructor, whose switch decides
        /// the startup work: open a file, run a script file, run a generated timing script, write a
        /// certification log and exit, show the command line help, or report an invalid command
        /// line.
        /// </summary>
        public enum ActionType { NoAction, OpenFile, ExecuteScriptFile, ExecuteTiming, InvalidCommandLine, ShowHelp, Cert };

        /// <summary>
        /// States shown in the connection panel of the status bar by SetConnectionStatus; Clear
        /// empties both its text and its icon.
        /// </summary>
        public enum StatusMessage { Connecting, Connected, CannotConnect, Clear }

        /// <summary>
        /// States for the analysis panel, set through SetPixieStatus; only Connecting, Connected
        /// and Clear also switch the system monitor's analysis flag.
        /// </summary>
        public enum PixieStatus { Connecting, Connected, Requesting, Received, Clear }

        private IContainer components;

        private System.Windows.Forms.HelpProvider _HelpProvider1;
        private System.Windows.Forms.StatusBar _StatusBar1;
        private System.Windows.Forms.StatusBarPanel _ConnectionPanel;
        private System.Windows.Forms.StatusBarPanel _PixiePanel;
        private System.Drawing.Icon _ConnectionPanelIcon;
        private string _ConnectionPanelText;
        private System.Drawing.Icon _PixiePanelIcon;
        private string _PixiePanelText;
        private System.Windows.Forms.ImageList _ImageList1;
        private System.Windows.Forms.ToolBarButton _HelpButton;
        private System.Windows.Forms.ToolBarButton _PrintButton;
        private System.Windows.Forms.ToolBarButton _PreviewButton;
        private System.Windows.Forms.ToolBarButton _SaveButton;
        private System.Windows.Forms.ToolBarButton _OpenButton;
        private System.Windows.Forms.ToolBarButton _SysMonButton;
        private System.Windows.Forms.ToolBarButton _NewButton;
        private System.Windows.Forms.ToolBarButton _PixieButton;
        private System.Windows.Forms.ToolBar _ToolBar1;
        private System.Drawing.Printing.PrintDocument _PrintDocument;
        private System.Windows.Forms.MenuItem _MenuItemAbout;
        private System.Windows.Forms.MenuItem _MenuItem37;
        private System.Windows.Forms.MenuItem _MenuItemHelpTopics;
        private System.Windows.Forms.MenuItem _MenuItemStatusbar;
        private System.Windows.Forms.MenuItem _MenuItemSysMon;
        private System.Windows.Forms.MenuItem _MenuItemToolbar;
        private System.Windows.Forms.MenuItem _MenuItemExit;
        private System.Windows.Forms.MenuItem _MenuItemPreview;
        private System.Windows.Forms.MenuItem _MenuItemPrint;
        private System.Windows.Forms.MenuItem _MenuItemSaveAs;
        private System.Windows.Forms.MenuItem _MenuItemSave;
        private System.Windows.Forms.MenuItem _MenuItemClose;
        private System.Windows.Forms.MenuItem _MenuItemOpen;
        private System.Windows.Forms.MenuItem _MenuItemOpenCrashDump;
        private System.Windows.Forms.MenuItem _MenuItemNew;
        private System.Windows.Forms.MenuItem _MenuItemHelp;
        private System.Windows.Forms.MenuItem _MenuItemView;
        private System.Windows.Forms.MenuItem _MenuItemWindow;
        /// <summary>
        /// Forty reusable entries for the Window menu, created in the constructor and appended
        /// after the three tile items and a separator, so the first entry sits at menu index 4;
        /// _MenuItemWindow_Popup fills them with the open views.
        /// </summary>
        private System.Windows.Forms.MenuItem[] _MenuItemWindowItem = new MenuItem[40];
        private System.Windows.Forms.MenuItem _MenuItemTileHorizontal;
        private System.Windows.Forms.MenuItem _MenuItemTileVertical;
        private System.Windows.Forms.MenuItem _MenuItemTileCascade;
        private System.Windows.Forms.MenuItem _MenuItemFile;
        private MdiClient _MDIClient1;

        /// <summary>
        /// Frame count for Record Timing kept as a character, where '0' stands for one frame: New
        /// passes char - 48 + 1 to the dialog and stores count + 48 - 1, so 3 frames are stored as
        /// '2'. RecordProc sends this character right after the timing command.
        /// </summary>
        char _FrameCount = '0';
        /// <summary>
        /// Eight most recently used paths, newest first; an empty string marks an unused slot, and
        /// its menu item then stays hidden.
        /// </summary>
        string[] _RecentFiles = { "", "", "", "", "", "", "", "" };
        /// <summary>
        /// When set, Application_Idle runs no further script line until this thread has finished.
        /// </summary>
        Thread _ScriptWaitOnThread = null;
        private MenuItem _MenuRecentFile2;
        private MenuItem _MenuRecentFile3;
        private MenuItem _MenuRecentFile4;
        private MenuItem _MenuRecentFile1;
        private MainMenu _MainMenu1;

        private RegistryKey _RecentFileKey;         // Holds the list of most recently opened files.
        private RegistryKey _OptionsKey;            // Holds valued changeable in the Options dialog
        private RegistryKey _PositionKey;           // Where is the window located on screen.
        /// <summary>
        /// True from the moment the constructor starts a script until Application_Idle reaches its
        /// end.
        /// </summary>
        bool _ScriptEnabled = false;
        /// <summary>
        /// Set while New or OpenCrashDump runs its modal progress dialog; Application_Idle skips
        /// script lines meanwhile, so a capture is not interleaved with the next command.
        /// </summary>
        bool _IsRecording = false;
        bool _NoConfirm = false;    // Don't confirm anything if true

        // The connection state user interface.  It updates the panel with new information.
        private void UpdatePixiePanel() {
            _PixiePanel.Text = _PixiePanelText;
            _PixiePanel.Icon = _PixiePanelIcon;
        }

        // The connection state user has called to change the status.  Do appropriate action w/ UI and Pixie
        // Connections.
        public void SetPixieStatus( PixieStatus status, string target ) {
            // Invoke needs a window handle, so status changes that arrive before the handle exists
            // are dropped rather than queued.
            if (!IsHandleCreated)
                return;

            switch (status) {
                case PixieStatus.Connecting:
                    _PixiePanelIcon = _WarnIcon;
                    _PixiePanelText = Loc.Get("InitAnalysis");
                    // The system monitor is told that analysis is active on Connecting and
                    // Connected and inactive on Clear; Requesting and Received leave its flag
                    // unchanged.
                    if (_SysMonDoc != null)
                        _SysMonDoc.SetPixieActive(true);
                    Invoke(new MethodInvoker(UpdatePixiePanel));
                    break;

                case PixieStatus.Connected:
                    _PixiePanelIcon = _OKIcon;
                    _PixiePanelText = Loc.Get("AnalysisRunning");
                    if (_SysMonDoc != null)
                        _SysMonDoc.SetPixieActive(true);
                    Invoke(new MethodInvoker(UpdatePixiePanel));
                    break;

                // Requesting and Received report progress for the named target, with the warning
                // and the OK icon respectively.
                case PixieStatus.Requesting:
                    _PixiePanelIcon = _WarnIcon;
                    _PixiePanelText = string.Format(Loc.Get("AnalysisRequesting"), target);
                    Invoke(new MethodInvoker(UpdatePixiePanel));
                    break;

                case PixieStatus.Received:
                    _PixiePanelIcon = _OKIcon;
                    _PixiePanelText = string.Format(Loc.Get("AnalysisReceived"), target);
                    Invoke(new MethodInvoker(UpdatePixiePanel));
                    break;

                case PixieStatus.Clear:
                    _PixiePanelIcon = null;
                    _PixiePanelText = string.Empty;
                    if (_SysMonDoc != null)
                        _SysMonDoc.SetPixieActive(false);
                    Invoke(new MethodInvoker(UpdatePixiePanel));
                    break;

            }
        }

        /// <summary>
        /// UI-thread half of SetConnectionStatus: it applies the text and icon stored in the
        /// fields.
        /// </summary>
        private void UpdateConnectionPanel() {
            _ConnectionPanel.Text = _ConnectionPanelText;
            _ConnectionPanel.Icon = _ConnectionPanelIcon;
        }

        /// <summary>
        /// Same pattern as SetPixieStatus, for the console link: changes are ignored before the
        /// handle exists, otherwise the panel is updated on the UI thread. The text is a fixed
        /// prefix followed by the target name.
        /// </summary>
        public void SetConnectionStatus( StatusMessage msg, string target ) {
            if (!IsHandleCreated)
                return;

            switch (msg) {
                case StatusMessage.Connecting:
                    _ConnectionPanelText = "Connecting to " + target;
                    _ConnectionPanelIcon = _WarnIcon;
                    Invoke(new System.Windows.Forms.MethodInvoker(UpdateConnectionPanel));
                    break;

                case StatusMessage.Connected:
                    _ConnectionPanelText = "Connected to " + target;
                    _ConnectionPanelIcon = _OKIcon;
                    Invoke(new System.Windows.Forms.MethodInvoker(UpdateConnectionPanel));
                    break;

                case StatusMessage.CannotConnect:
                    _ConnectionPanelText = "Cannot connect to " + target;
                    _ConnectionPanelIcon = _ErrorIcon;
                    Invoke(new System.Windows.Forms.MethodInvoker(UpdateConnectionPanel));
                    break;

                case StatusMessage.Clear:
                    _ConnectionPanelText = string.Empty;
                    _ConnectionPanelIcon = null;
                    Invoke(new System.Windows.Forms.MethodInvoker(UpdateConnectionPanel));
                    break;
            }
        }

        /// <summary>
        /// Drops the system monitor reference and shows toolbar image 7, the same image
        /// UpdateSystemMonitorUIElements uses when no monitor is open.
        /// </summary>
        public void SysMonClosed() {
            _SysMonDoc = null;
            _SysMonButton.ImageIndex = 7;
        }

        /// <summary>
        /// The document of the active child window, if any.
        /// </summary>
        public PixDoc CurrentDocument {
            get {
                if (ActiveMdiChild == null)
                    return null;
                // Every MDI child is expected to be a View; any other form here makes the cast
                // throw InvalidCastException.
                return ((View)ActiveMdiChild).ViewDocument;
            }
        }

        /// <summary>
        /// Returns true if a child window is open and active.
        /// </summary>
        public bool HasOpenDocument {
            // Both checks are needed, because a child can exist while none of them is active.
            get { return MdiChildren.Length != 0 && ActiveMdiChild != null; }
        }

        private MenuItem _MenuItemGpu;
        private MenuItem _MenuItemAtg;
        private MenuItem _MenuItemPixie;
        private MenuItem _MenuItemInternal;
        private MenuItem _MenuItemSaveAsRTL;
        private MenuItem _MenuItemLoopPixie;
        private MenuItem _MenuItemRawData;

        /// <summary>
        /// Capture kind that RecordProc turns into a console command: New passes 0 for timing, 2
        /// for GPU, 3 for the hidden ATG item and 4 for CPU trace; RecordProc also maps 1.
        /// </summary>
        private uint _CaptureType;
        /// <summary>
        /// File name that New builds from the current time; it begins with a backslash, because
        /// RecordProc and New append it directly to the TEMP folder path.
        /// </summary>
        private string _CaptureName;

        /// <summary>
        /// Script source that Application_Idle reads one line at a time; it stays null when no
        /// script runs.
        /// </summary>
        private TextReader _ScriptStream;

        /// <summary>
        /// Log list docked at the bottom of the window while a script runs; Log and LogError write
        /// to it, and the savelogfile command saves it to a file.
        /// </summary>
        private ListBox _ScriptLog;
        private MenuItem _MenuItemOptions;

        private ToolBarButton _GpuButton;
        private System.Windows.Forms.Timer _ScriptTimer;
        private MenuItem _MenuItem2;
        private MenuItem _MenuItemUnits;
        private MenuItem _MenuItemNanoseconds;
        private MenuItem _MenuItemMicroseconds;
        private MenuItem _MenuItemFinalGPU;
        private MenuItem _MenuItemEdit;
        private MenuItem _MenuItemCut;
        private MenuItem _MenuItemCopy;
        private MenuItem _MenuItemPaste;
        /// <summary>
        /// Set to this window by the constructor; CreateDocument passes it to each new document.
        /// </summary>
        private MainWindow _ParentWindow = null;

        /// <summary>
        /// Progress dialogs created once and reused for every capture and crash dump; the worker
        /// thread sets their DialogResult to end ShowDialog.
        /// </summary>
        private RecordProgress _RecordProgress = null;
        private RecordProgress _OpenCrashDump = null;

        private ConsoleConnection _ConsoleConnection = null;
        private PixieConnection _PixieConnection = null;

        /// <summary>
        /// Fixed en-US culture used to lowercase script commands, so matching does not depend on
        /// the user's locale.
        /// </summary>
        private System.Globalization.CultureInfo _CultureInfo = new CultureInfo("en-US", false );
        private int _CaptureTimeout;
        private bool _StartSysmon;
        private bool _DisableAnalysisWarning;
        private bool _DisableSaveWarning;
        private string _UPDBSearchPaths;

        private ArrayList _WindowList;
        private SysMonDoc _SysMonDoc = null;
        /// <summary>
        /// Last bounds seen while the window was in the normal state; MainWindow_Resize keeps it
        /// current and Dispose saves it when the window is maximized or minimized.
        /// </summary>
        private System.Drawing.Rectangle _DesktopBounds = new Rectangle(0, 0, 1024, 768);
        private MenuItem _MenuFileBar1;
        private MenuItem _MenuFileBar2;
        private MenuItem _MenuFileBar3;
        private MenuItem _MenuRecentFile5;
        private MenuItem _MenuRecentFile6;
        private MenuItem _MenuRecentFile7;
        private MenuItem _MenuRecentFile8;

        /// <summary>
        /// Static because Main sets them from -x and -a before any window exists; the constructor
        /// reads them.
        /// </summary>
        private static string _CmdLineConsoleName = string.Empty;
        private static string _CmdLinePixieName = string.Empty;
        /// <summary>
        /// Set when the saved Maximized value is 1; MainWindow_VisibleChanged maximizes the window
        /// once, on first show, and then clears it.
        /// </summary>
        private bool _SetMaximized = false;
        private ImageList _StatusIcons;
        /// <summary>
        /// True when the _NTROOT environment variable exists; it controls whether the Internal menu
        /// is visible.
        /// </summary>
        private bool _Internal = false;
        private Icon _OKIcon;
        private Icon _WarnIcon;
        private Icon _ErrorIcon;
        private MenuItem _MenuItemSetDevkit;
        private MenuItem _MenuItemProfileView;


        /// <summary>
        /// Access to the current console connection, if any.
        /// </summary>
        public ConsoleConnection XDKConnection {
            get { return _ConsoleConnection;}
        }

        /// <summary>
        /// Access to the current Pixie connection.
        /// </summary>
        public PixieConnection Pixie {
            get { return _PixieConnection; }
        }

        /// <summary>
        /// Allows direct acccess to the system monitor.
        /// </summary>
        public SysMonDoc SystemMonitorDoc {
            get { return _SysMonDoc; }
        }

        /// <summary>
        /// Mode of the program is intended for internal developer use.
        /// </summary>
        public bool Internal {
            get { return _Internal; }
        }

        /// <summary>
        /// The XBox being targeted.
        /// </summary>
        public string XboxTarget {
            get { return _XboxTarget; }
            set { _XboxTarget = value; }
        }

        /// <summary>
        /// The PC targeted for Pixie.
        /// </summary>
        public string AnalysisTarget {
            get { return _AnalysisTarget; }
            set { _AnalysisTarget = value; }
        }

        private string _XboxTarget = string.Empty;
        string _AnalysisTarget = string.Empty;
        private MenuItem _MenuItemCpuTrace;
        private ToolBarButton _CpuTraceButton;
        private MenuItem _menuItemEnableGPUDeltas;

        /// <summary>
        /// Uses a hidden option to determine if we're going to attempt to use the device delta information.
        /// </summary>
        public bool GPUDeltasEnabled {
            // The menu item's check mark is the setting itself: it is on by default and flipped by
            // _menuItemEnableGPUDeltas_Click.
            get { return _menuItemEnableGPUDeltas.Checked; }
        }

        /// <summary>
        /// The registry key holding the values changeable in the Options dialog.
        /// </summary>
        public Microsoft.Win32.RegistryKey OptionsKey {
            get { return _OptionsKey; }
        }

        /// <summary>
        /// True while all documents are being closed, so nothing asks for confirmation.
        /// </summary>
        public bool NoConfirm {
            get { return _NoConfirm; }
        }
        /// <summary>
        /// Returns true if Pix is executing a script.
        /// </summary>
        public bool ScriptEnabled {
            get { return _ScriptEnabled; }
        }

        /// <summary>
        /// The amount of time to wait for a capture to finish on the console.
        /// </summary>
        public int CaptureTimeout {
            // Seconds, because RecordProc compares it with the elapsed TotalSeconds; the registry
            // default is 30.
            get { return _CaptureTimeout; }
        }
        /// <summary>
        /// Flag to determine if we're starting Sysmon at startup.
        /// </summary>
        public bool StartSysmon {
            get { return _StartSysmon; }
        }
        /// <summary>
        /// Returns true if the analysis warning is disabled. Defaults false.
        /// </summary>
        public bool DisableAnalysisWarning { get { return _DisableAnalysisWarning; } }

        /// <summary>
        /// Returns true if the warning shown when we're about to save is disabled.
        /// Defaults false.
        /// </summary>
        public bool DisableSaveWarning {
            get { return _DisableSaveWarning; }
        }

        /// <summary>
        /// What search paths do we use for UPDB?
        /// </summary>
        public string UPDBSearchPaths {
            get { return _UPDBSearchPaths; }
        }


        //--------------------------------------------------------------------------------------
        // Main Menu Handlers
        //--------------------------------------------------------------------------------------
        // Ctrl+T is both Record CPU Trace and Goto Item: Windows answers a shared shortcut with the first item, Mono with the last.
        protected override bool ProcessCmdKey( ref Message msg, Keys keyData ) {
            // When Record CPU Trace is disabled, for instance by SetCaptureEnable(false), Ctrl+T
            // goes to the base handling instead and so reaches Goto Item.
            if( keyData != (Keys)Shortcut.CtrlT || !_MenuItemCpuTrace.Enabled )
                return base.ProcessCmdKey( ref msg, keyData );
            // PerformClick raises the item's Click event, which MenuItemHandler turns into New(4);
            // returning true marks the key as handled.
            _MenuItemCpuTrace.PerformClick();
            return true;
        }

        private void MenuItemHandler( object sender, System.EventArgs e )
        {
            // Maps a click on a cloned menu item back to this window's own item, so the reference
            // comparisons below also match clones.
            sender = Original( (MenuItem)sender );
            // New takes the capture kind that RecordProc turns into a console command: 0 timing, 2
            // GPU, 4 CPU trace, 3 the ATG item.
            if( sender == _MenuItemNew )                New( 0 );
            else if( sender == _MenuItemGpu )           New( 2 );
            else if( sender == _MenuItemCpuTrace )      New( 4 );
            else if( sender == _MenuItemAtg )           New( 3 );
            else if( sender == _MenuItemPixie )         _PixieConnection.Toggle();
            else if( sender == _MenuItemOpen )          Open();
            else if( sender == _MenuItemOpenCrashDump ) OpenCrashDump();
            else if( sender == _MenuItemSave )          Save();
            else if( sender == _MenuItemSaveAs )        SaveAs();
            else if( sender == _MenuItemPreview )       PrintPreview();
            else if( sender == _MenuItemPrint )         Print();
            else if( sender == _MenuItemAbout )         AboutHelp();
            else if( sender == _MenuItemExit )          Exit();
            else if( sender == _MenuItemClose )         CloseView();
            else if( sender == _MenuItemHelpTopics )    ShowHelpTopics();
            else if( sender == _MenuItemToolbar ) 
            {
                // The check mark follows the bar's new visibility, so the menu item and the bar
                // stay in step.
                _ToolBar1.Visible = !_ToolBar1.Visible;
                _MenuItemToolbar.Checked = _ToolBar1.Visible;
            }
            else if( sender == _MenuItemStatusbar )
            {
                _StatusBar1.Visible = !_StatusBar1.Visible;
                _MenuItemStatusbar.Checked = _StatusBar1.Visible;
            }
            else if( sender == _MenuItemSysMon ) {
                // The system Monitor acts like a child view off the give document not off
                // the MainWindow.
                ToggleSystemMonitor();
            }
            else if( sender == _MenuItemOptions ) {
                ShowOptionsDialog();
            }
            else if(sender == _MenuRecentFile1) 	OpenFilename(_RecentFiles[0], true);
            else if(sender == _MenuRecentFile2) 	OpenFilename(_RecentFiles[1], true);
            else if(sender == _MenuRecentFile3) 	OpenFilename(_RecentFiles[2], true);
            else if(sender == _MenuRecentFile4) 	OpenFilename(_RecentFiles[3], true);
            else if(sender == _MenuRecentFile5) 	OpenFilename(_RecentFiles[4], true);
            else if(sender == _MenuRecentFile6) 	OpenFilename(_RecentFiles[5], true);
            else if(sender == _MenuRecentFile7) 	OpenFilename(_RecentFiles[6], true);
            else if(sender == _MenuRecentFile8) 	OpenFilename(_RecentFiles[7], true);
            else if(sender == _MenuItemSaveAsRTL)
            {
                // Needs an active document. The dialog opens for any document type, but the native
                // interface writes the file only when the current document is exactly a GpuDoc.
                if(!HasOpenDocument) return;

                View theView = (View)ActiveMdiChild;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter			= Loc.Get("PIXRTL");
                saveFileDialog.DefaultExt		= ".pixrtl";
                saveFileDialog.FileName			= CurrentDocument.ShortName;
                DialogResult dlgResult = saveFileDialog.ShowDialog(this);
                if(dlgResult == DialogResult.OK && CurrentDocument.GetType() == typeof(GpuDoc) ) {
                    Pix.PixCppInterface.SaveAsRichText( saveFileDialog.FileName );
                }
            }
            else if(sender == _MenuItemLoopPixie)
            {
                // GetType equality matches GpuDoc itself and not types derived from it.
                if(CurrentDocument.GetType( ) == typeof(GpuDoc)) 
                    ((GpuDoc)CurrentDocument).LoopPixie();
            }
            else if(sender == _MenuItemNanoseconds)
            {
                // The three unit items act as a radio group: each click checks one item and
                // unchecks the other two before it sets the shared scale and label.
                _MenuItemNanoseconds.Checked = true;
                _MenuItemMicroseconds.Checked = false;
                _MenuItemFinalGPU.Checked = false;
                // UnitScale holds the factor and column suffix for the chosen unit: 1 for
                // nanoseconds, 0.001 for microseconds, 0.5 for GPU cycles.
                UnitScale.CurrentScale = 1;
                UnitScale.CurrentString = "(ns)";
                InvalidateAll( this ); // So it redraws immediately.
            }
            else if(sender == _MenuItemMicroseconds)
            {
                _MenuItemNanoseconds.Checked = false;
                _MenuItemMicroseconds.Checked = true;
                _MenuItemFinalGPU.Checked = false;
                UnitScale.CurrentScale = 0.001f;
                UnitScale.CurrentString = "(us)";
                InvalidateAll( this );
            }
            else if(sender == _MenuItemFinalGPU)
            {
                _MenuItemNanoseconds.Checked = false;
                _MenuItemMicroseconds.Checked = false;
                _MenuItemFinalGPU.Checked = true;
                UnitScale.CurrentScale = 0.5f;
                UnitScale.CurrentString = "(GPUCycles)";
                InvalidateAll( this );
            }
            else if(sender == _MenuItemCopy)
            {
                EditCopy();
            }
            else if(sender == _MenuItemCut)
            {
                EditCut();
            }
            else if(sender == _MenuItemPaste)
            {
                EditPaste();
            }
            else if(sender == _MenuItemSaveErrorLog)
            {
                // Batch actions run only when the current document is exactly a BatchDoc;
                // SetMenusOpened shows the Batch menu only for a BatchView.
                if( CurrentDocument.GetType() == typeof( BatchDoc ) ) {
                    BatchDoc bd = (BatchDoc)CurrentDocument;
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = Loc.Get("Text Files");
                    saveFileDialog.DefaultExt = ".txt";
                    saveFileDialog.FileName = "err.txt";
                    DialogResult dlgResult = saveFileDialog.ShowDialog(this);
                    if(dlgResult == DialogResult.OK) {
                        Cursor = Cursors.WaitCursor;
                        bd.WriteErrorLog(saveFileDialog.FileName);
                        bd.UpdateAllWindowText();
                        Cursor = Cursors.Default;
                    }
                }
            }
            else if(sender == _MenuItemLoadImages)
            {
                if( CurrentDocument.GetType() == typeof( BatchDoc ) ) {
                    BatchDoc bd = (BatchDoc)CurrentDocument;
                    // Bring up dialog to get the file name
                    OpenFileDialog ofd = new OpenFileDialog();
                    ofd.Filter = Loc.Get("Image Header Files");
                    ofd.FileName = "imageheader.piximg";
                    ofd.DefaultExt = ".piximg";
                    ofd.CheckFileExists = true;
                    ofd.CheckPathExists = true;
                    DialogResult dlgResult = ofd.ShowDialog(this);
        
                    // Process the input
                    if( dlgResult == DialogResult.OK ) {
                        // The chosen image header file is processed by the batch document, and
                        // then all of its window titles are refreshed.
                        Cursor = Cursors.WaitCursor;
                        ((BatchDoc)CurrentDocument).ProcessImageheader( ofd.FileName );
                        bd.UpdateAllWindowText();
                        Cursor = Cursors.Default;
                    }
                }
            }
            else if(sender == _MenuItemGoto)
            {
                GotoDialog gd = new GotoDialog();
                DialogResult dlgResult = gd.ShowDialog(this);
                // The dialog text is parsed as an integer, and int.Parse throws FormatException
                // for non-numeric text. A number with no matching row is ignored; a found row
                // becomes the current item.
                if( dlgResult == DialogResult.OK && gd.Value != string.Empty ) {
                    GpuDoc doc = (GpuDoc)CurrentDocument;
                    TreeGridRow row = doc.FindItem(int.Parse(gd.Value));
                    if(row!=null)
                        doc.GotoItem(row);
                }
            }
        }

        // Mono shows an MDI child's own menu merged into a clone of this menu, where Windows hands a clone's click and popup on to
        // its original and shows the original's state: a clone's original is found by its place, and a popup copies the state over.
        private MenuItem Original( MenuItem item ) {
            // A nested item is resolved through its resolved parent at the same Index: a clone at
            // index 10 of a File menu clone maps to item 10 of this window's File menu, which is
            // Save.
            if( item.Parent is MenuItem )
                return Original( (MenuItem)item.Parent ).MenuItems[item.Index];
            // A top-level item is matched by its Text among this window's top menus; when nothing
            // matches, the item itself is returned.
            foreach( MenuItem top in Menu.MenuItems )
                if( top.Text == item.Text )
                    return top;
            return item;
        }

        /// <summary>
        /// Copies Text, Visible, Enabled and Checked from each original item to the item being
        /// shown, recursing into every submenu; for this window's own menus the copy is onto the
        /// same item.
        /// </summary>
        private void ShowOriginal( object sender, System.EventArgs e ) {
            foreach( MenuItem item in ((MenuItem)sender).MenuItems ) {
                MenuItem original = Original( item );
                item.Text = original.Text;
                item.Visible = original.Visible;
                item.Enabled = original.Enabled;
                item.Checked = original.Checked;
                ShowOriginal( item, e );
            }
        }

        /// <summary>
        /// Find acts only when the innermost active control is a TreeGrid; the Edit popup enables
        /// the item only in that case.
        /// </summary>
        private void _MenuItemFind_Click( object sender, System.EventArgs e ) {
            Control myControl = GetCurrentActiveControl();
            if(myControl is TreeGrid ) {
                TreeGrid tg = (TreeGrid)myControl;
                tg.Find();
            }
        } 
        private MenuItem _MenuItemBatch;
        private MenuItem _MenuItemLoadImages;
        private MenuItem _MenuItemSaveErrorLog;
        private MenuItem _MenuItemGoto;
        private MenuItem _MenuItemCopyGrid;
        private MenuItem _MenuItemFind;
        private MenuItem _MenuItemCloseAll;

        /// <summary>
        /// Toolbar buttons run the same actions as the matching menu items; the sender is compared
        /// by reference with each button field.
        /// </summary>
        private void toolBar1_ButtonClick( object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e ) {
            if (e.Button == _NewButton) {
                New(0);
            }
            else if (e.Button == _GpuButton) {
                New(2);
            }
            else if (e.Button == _CpuTraceButton) {
                New(4);
            }
            else if (e.Button == _OpenButton) {
                Open();
            }
            else if (e.Button == _SysMonButton) {
                ToggleSystemMonitor();
            }
            else if (e.Button == _PixieButton ) {
                _PixieConnection.Toggle();
            }
            else if (e.Button == _SaveButton) {
                Save();
            }
            else if (e.Button == _PreviewButton) {
                PrintPreview();
            }
            else if (e.Button == _PrintButton) {
                Print();
            }
            else if (e.Button == _HelpButton) {
                ShowHelpTopics();
            }
        }

        //--------------------------------------------------------------------------------------
        // Various Handlers
        //--------------------------------------------------------------------------------------
        // About Box Help
        private void AboutHelp()
        {
            // The native interface fills three StringBuilders, so each is given 1024 characters of
            // capacity first.
            About aboutDialog = new About();
            StringBuilder versionString = new StringBuilder();
            StringBuilder copyrightString = new StringBuilder();
            StringBuilder warningString = new StringBuilder();
            
            versionString.EnsureCapacity(1024);
            copyrightString.EnsureCapacity(1024);
            warningString.EnsureCapacity(1024);
            PixCppInterface.GetAboutInfo( versionString, copyrightString, warningString );
            
            aboutDialog.Version.Text = versionString.ToString();
            aboutDialog.Copyright.Text = copyrightString.ToString();
            aboutDialog.Warning.Text = warningString.ToString();
            aboutDialog.ShowDialog(this);
        }
        // Show Options dialog.
        private void ShowOptionsDialog() {
            Options optionsDialog = new Options();
            // Shows the dialog again until its input is accepted or cancelled. Non-numeric text
            // makes int.Parse throw FormatException, and a value below 1 throws
            // ArgumentOutOfRangeException; both are reported as an invalid timeout before the next
            // round.
            for(bool bDone=false; !bDone; ) {
                // Set the information
                optionsDialog.CaptureTimeoutText.Text = _CaptureTimeout.ToString();
                optionsDialog.StartSysMon.Checked = StartSysmon;
                optionsDialog.DisableSaveWarning.Checked = DisableSaveWarning;
                optionsDialog.DisableAnalysisWarning.Checked = DisableAnalysisWarning;
                optionsDialog.UPDBSearchPaths.Text = _UPDBSearchPaths;

                if (optionsDialog.ShowDialog(this) == DialogResult.OK) {
                    try {
                        _CaptureTimeout = int.Parse(optionsDialog.CaptureTimeoutText.Text);
                        // Each setting is stored in the Options key as soon as it is read,
                        // booleans as the ints 1 or 0, which is how the constructor reads them
                        // back.
                        _OptionsKey.SetValue("CaptureTimeout", _CaptureTimeout);
                        _StartSysmon = optionsDialog.StartSysMon.Checked;
                        _OptionsKey.SetValue("StartSysmon", StartSysmon ? 1 : 0);
                        _DisableAnalysisWarning = optionsDialog.DisableAnalysisWarning.Checked;
                        _OptionsKey.SetValue("DisableAnalysisWarning", DisableAnalysisWarning ? 1 : 0);
                        _DisableSaveWarning = optionsDialog.DisableSaveWarning.Checked;
                        _OptionsKey.SetValue("DisableSaveWarning", DisableSaveWarning ? 1 : 0);
                        _UPDBSearchPaths = optionsDialog.UPDBSearchPaths.Text;
                        _OptionsKey.SetValue("UPDBSearchPaths", _UPDBSearchPaths);

                        if (_CaptureTimeout < 1)
                            throw new ArgumentOutOfRangeException();
                        bDone = true;
                    }
                    catch (Exception exc) {
                        // Don't worry about the value here, the message will tell us what's wrong.
                        PixMessageBox.Error(Loc.Get("InvalidTimeout"), "");
                        // Only exceptions whose exact type is Exception or SystemException are
                        // rethrown; derived types such as FormatException end at the message. The
                        // other catch blocks in this window follow the same rule.
                        if (exc.GetType() == typeof(Exception) || exc.GetType() == typeof(SystemException))
                        {
                            throw(exc);
                        }                        
                    }
                }
                else
                    bDone = true;
            }
        }
        // Help topics
        private void ShowHelpTopics() {
            // The install path comes from the local machine key and is empty when the key is
            // missing. The help file is looked up in a folder named by the UI culture's LCID, for
            // example 1033 for en-US.
            RegistryKey AppKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Xbox\2.0\sdk");
            string Path = AppKey == null ? string.Empty : (string)AppKey.GetValue("InstallPath", string.Empty );
            string Specifier = Path + @"\doc\" + System.Threading.Thread.CurrentThread.CurrentUICulture.LCID + @"\Xbox360SDK.chm";
            Help.ShowHelp( this, Specifier, HelpNavigator.Topic, "system_tools_perf_pix_overview.htm");
        }
        // Printing and Print Preview
        private void Print()
        {
            try
            {
                // Printing raises _PrintDocument.PrintPage, which pixPrintPage handles.
                _PrintDocument.Print();
            }
            catch(Exception e) 
            {
                PixMessageBox.Error(e.ToString(), "");
                if ( e.GetType()==typeof(Exception)||e.GetType()==typeof(SystemException) ) {
                    throw(e);
                }
            }
        }
        /// <summary>
        /// Wired to _PrintDocument.PrintPage, so both Print and the preview dialog call it for each
        /// page.
        /// </summary>
        private void pixPrintPage( object sender, System.Drawing.Printing.PrintPageEventArgs ev )
        {
            try
            {
                View CurrentView = (View)ActiveMdiChild;
                PixDoc CurrentDocument = CurrentView.ViewDocument;
            }	
            catch(Exception e) 
            {
                PixMessageBox.Error(e.ToString(), "");
                if ( e.GetType()==typeof(Exception)||e.GetType()==typeof(SystemException) ) {
                    throw(e);
                }
            }	
        }

        private void PrintPreview() {
            try {
                // The preview dialog renders through the same PrintDocument, so it also goes
                // through pixPrintPage.
                PrintPreviewDialog PrintPreviewDlg = new PrintPreviewDialog();
                PrintPreviewDlg.Document=_PrintDocument;
                PrintPreviewDlg.Size = new System.Drawing.Size(600, 329);
                PrintPreviewDlg.ShowDialog( this );
            }
            catch(Exception e) 
            {
                PixMessageBox.Error(e.ToString(), "");
                if ( e.GetType()==typeof(Exception)||e.GetType()==typeof(SystemException) ) {
                    throw(e);
                }
            }
        }
        // File menu handlers
        private void Exit() {
            // Closes the active document over and over, with confirmation; if the user refuses any
            // close, the exit is abandoned and the remaining documents stay open.
            while( HasOpenDocument ) {
                if( !CurrentDocument.CloseDocument( true ) )
                    return;
            }
            System.Windows.Forms.Application.Exit();
        }

        private void CloseView() {
            // Needs an active child; SetMenusClosed hides the Close item when there is none.
            View popped = (View)ActiveMdiChild;
            popped.Close();
        }

        private void Open() {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Uses the capture file filter with .pix2 as the default extension; a chosen file is
            // opened and added to the recent list.
            openFileDialog.Filter = Loc.Get("PIXFiles");
            openFileDialog.FileName = "";
            openFileDialog.DefaultExt = ".pix2";
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            DialogResult dr = openFileDialog.ShowDialog(this);
            if (dr == DialogResult.OK) {
                OpenFilename(openFileDialog.FileName, true);
            }
        }

        private PixDoc OpenFilename( string Filename, bool addRecentFilename ) {
            // Files ending in .trace do not become documents: they are handed to DebuggerTest, and
            // null is returned.
            if (Filename.EndsWith(".trace")) {
                DebuggerTest.Test(this, Filename);
                return null;
            }
            else {
                PixDoc newDoc = null;
                // Check if there's a child window open with that names.
                foreach( View subView in this.MdiChildren ) {   
                    // Documents without a full name are skipped. The comparison ignores case, so
                    // the same path in different casing activates the window that is already open.
                    if (subView.ViewDocument.FullName == null)
                        continue;
                    else if (subView.ViewDocument.FullName.ToLower() == Filename.ToLower()) {
                        subView.Activate();
                        return subView.ViewDocument;
                    }
                }

                // The Load slows things down enough to worry about this.
                this.Cursor = Cursors.WaitCursor;

                try {
                    // CreateDocument picks the document class from the file header and may show
                    // its own message and return null.
                    newDoc = CreateDocument( Filename );
                    if (newDoc != null) {
                        // Captures and crash dumps pass false here, so their temporary paths stay
                        // off the recent list.
                        if( addRecentFilename )
                            AddRecentFilename(Filename);
                        // This will set it up so the "Save..." 
                        newDoc.SetDocumentName(Filename);
                        newDoc.OpenDocument(Filename);
                    }
                }
                catch (Exception e) {
                    // Failures are reported together with the path; a file shorter than four
                    // bytes, for example, makes ReadUInt32 throw EndOfStreamException.
                    PixMessageBox.Error( Loc.Get("UnableOpen") + Filename + ".", e.ToString() );
                    if ( e.GetType()==typeof(Exception)||e.GetType()==typeof(SystemException) ) {
                        throw(e);
                    }
                }
                this.Cursor = Cursors.Default;
                return newDoc;
            }
        }

        private void SaveAs() {
            if( !HasOpenDocument ) return;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = Loc.Get("PIXFiles");
            saveFileDialog.DefaultExt = ".pix2";
            // A capture still in TEMP needs a real name, so the dialog proposes only its short
            // name with no start folder; a named document proposes its full path.
            if( CurrentDocument.NeedsRename ) {
                saveFileDialog.FileName = CurrentDocument.ShortName;
                saveFileDialog.InitialDirectory = string.Empty;
            }
            else {
                saveFileDialog.FileName = CurrentDocument.FullName;
            }
            DialogResult dlgResult = saveFileDialog.ShowDialog(this);
            if (dlgResult == DialogResult.OK) {
                // Wait cursor, especially important when tracelw does a Save As.
                Cursor = Cursors.WaitCursor;
                // Actually save the document
                CurrentDocument.SaveDocument(saveFileDialog.FileName);
                // After the new file is written, a document that still had its temporary name has
                // that file deleted. This must happen before SetDocumentName replaces FullName
                // with the new path. System monitor documents skip this bookkeeping.
                if( CurrentDocument.GetType() != typeof( SysMonDoc ) ) {
                    if( CurrentDocument.NeedsRename ) {
                        File.Delete( CurrentDocument.FullName );
                    }
                    CurrentDocument.NeedsRename = false;
                }
                // Don't want the outdated window text, so get rid of it.
                CurrentDocument.SetDocumentName(saveFileDialog.FileName);
                // The saved path moves to the top of the recent list, and the window titles are
                // refreshed to the new name.
                AddRecentFilename(saveFileDialog.FileName);
                CurrentDocument.UpdateAllWindowText();
                Cursor = Cursors.Default;
            }
        }

        private void Save() {
            if( !HasOpenDocument ) return;

            // A document that was never named, such as a fresh capture, goes through Save As;
            // otherwise it is written to its own path, and the recent list is left as it is.
            if( CurrentDocument.NeedsRename )
            {
                SaveAs();
            }
            else
            {
                string filename = CurrentDocument.FullName;
                Cursor = Cursors.WaitCursor;
                CurrentDocument.SaveDocument(filename);
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The procedure capture the data off the XBox, usually, executed in another thread.
        /// </summary>
        public void RecordProc() {
            //Traps the error type.
            int state = 0;
            // state counts the steps passed, so the catch can tell which one failed: 0 connecting,
            // 1 the first command's reply, 2 the capture command's reply, 3 the wait for the
            // capture, 4 copying the file.
            try {
                if (!_ConsoleConnection.Connect()) {
                    throw new Exception();
                }
                // New sets Step to 20 and Maximum to 100, so the five steps of a full run fill the
                // bar.
                _RecordProgress.PerformStep();
                state++;
                string response;
                // Any reply other than this exact text fails at state 1, which is reported as
                // captures not being supported.
                _ConsoleConnection.SendTextCommand("PIX!t", out response);
                if (response != "200- PIX!OK")
                    throw new Exception();
                state++;
                // GotResponse is cleared before the capture command is sent, so only a response
                // that arrives afterwards ends the wait below.
                _ConsoleConnection.GotResponse = false;
                
                // A timing capture puts the frame character from _FrameCount between the command
                // and the file name; the other kinds send only the file name.
                if (_CaptureType == 0) _ConsoleConnection.SendTextCommand("PIX!a" + _FrameCount + " unnamed.pix2", out response);
                else if (_CaptureType == 1) _ConsoleConnection.SendTextCommand("PIX!c unnamed.pix2", out response);
                else if (_CaptureType == 2) _ConsoleConnection.SendTextCommand("PIX!g unnamed.pix2", out response);
                else if (_CaptureType == 3) _ConsoleConnection.SendTextCommand("PIX!z unnamed.pix2", out response);
                else if (_CaptureType == 4) _ConsoleConnection.SendTextCommand("PIX!d unnamed.pix2", out response);

                if (response != "200- PIX!OK")
                    throw new System.Exception();
                state++;

                _RecordProgress.PerformStep();
                DateTime AwaitingResponse = System.DateTime.Now;
                // Polls every 50 ms until GotResponse becomes true; after more than
                // _CaptureTimeout seconds (30 by default) it throws, and the catch reports the
                // timeout for state 3.
                while (!_ConsoleConnection.GotResponse) {
                    if ((System.DateTime.Now - AwaitingResponse).TotalSeconds > _CaptureTimeout)
                        throw new System.Exception();
                    System.Threading.Thread.Sleep(50);
                }
                _RecordProgress.PerformStep();
                state++;

                // The capture is copied from the console into TEMP under _CaptureName and then
                // deleted on the console; a failure here or later is reported as a copy error.
                _ConsoleConnection.ReceiveFile(Environment.GetEnvironmentVariable("TEMP") + _CaptureName, @"e:\pix\unnamed.pix2");

                _RecordProgress.PerformStep();
                _ConsoleConnection.DeleteFile(@"e:\pix\unnamed.pix2");

                _RecordProgress.PerformStep();
            } catch (System.Threading.ThreadAbortException ae) {
                // Reached when New aborts this thread after the dialog was cancelled; the result
                // stays Cancel.
                _RecordProgress.DialogResult = DialogResult.Cancel;

                if (ae.GetType()==typeof(Exception)||ae.GetType()==typeof(SystemException)) {
                    throw(ae);
                }

                return;
            } catch (System.Exception){
                // Describes the error to the user the error type is tested.
                switch (state) {
                    case 0:
                        PixMessageBox.Error(Loc.Get("UnableConnectXDK"), "");
                        break;
                    case 1:
                        PixMessageBox.Error(Loc.Get("NotSupportPIXCaptures"), "");
                        break;
                    case 2:
                        PixMessageBox.Error(Loc.Get("CaptureFailed"), "");
                        break;
                    case 3:
                        PixMessageBox.Error(string.Format(Loc.Get("CaptureTimed"), _CaptureTimeout), "");
                        break;
                    default:
                        PixMessageBox.Error(Loc.Get("ErrorCopying"), "");
                        break;
                }
                // After the report, the console connection is dropped, and Cancel closes the
                // progress dialog, so New opens nothing.
                _ConsoleConnection.Disconnect();
                _RecordProgress.DialogResult = DialogResult.Cancel;
                return;
            }
            // OK closes the dialog as a success, and New then opens the copied file.
            _RecordProgress.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Only a timing capture asks for the frame count first; cancelling that dialog records
        /// nothing.
        /// </summary>
        private void New(uint type) {
            if (type == 0) {//allow the user to pick a number of frames to record
                // CaptureUI receives the count as a number: for the initial '0' (48) it gets 48 -
                // 48 + 1 = 1, and a chosen 3 is stored back as (char)(3 + 48 - 1), which is '2'.
                CaptureUI get = new CaptureUI(_FrameCount - 48 + 1);
                if (get.ShowDialog() == DialogResult.OK) {
                    _FrameCount = (char) (get.FrameCount + 48 - 1);
                }
                else return;
            }

            _IsRecording = true;
            _CaptureType = type;
            // The time part uses dots instead of colons, since a colon is not allowed in a Windows
            // file name.
            _CaptureName = "\\Capture (" + DateTime.Now.ToString("MMM-dd HH.mm.ss.f") + ").pix2";

            // Cancel is preset, so a dialog that closes without the worker reporting success
            // counts as cancelled.
            _RecordProgress.DialogResult = DialogResult.Cancel;
            _RecordProgress.ProgressBar1.Value = 0;
            _RecordProgress.ProgressBar1.Maximum = 100;
            // Five steps of 20 take the bar to its Maximum of 100.
            _RecordProgress.ProgressBar1.Step = 20;

            Thread ThreadWait = new Thread(new ThreadStart(RecordProc));
            BeginInvoke(new MethodInvoker(ThreadWait.Start));   // once the dialog runs: a result set before ShowDialog is lost

            // Cancel, whether from the user or from a failed worker, aborts a worker that is still
            // running. OK opens the copied file without adding it to the recent list and marks it
            // unnamed and dirty, so Save goes through Save As, which deletes the temporary file.
            if (_RecordProgress.ShowDialog(this) == DialogResult.Cancel) {
                if (ThreadWait.IsAlive)
                    ThreadWait.Abort();
            }
            else {
                PixDoc newDoc = OpenFilename(Environment.GetEnvironmentVariable("TEMP") + _CaptureName, false);
                if (newDoc != null) {
                    newDoc.NeedsRename = true;
                    newDoc.IsDirty = true;
                }
            }
            // Lets Application_Idle run script lines again.
            _IsRecording = false;
        }

        /// <summary>
        /// The process to capture the data on another thread.
        /// </summary>
        public void CrashDumpProc() {
            //Traps the error type.
            int state = 0;
            // Same scheme as RecordProc, with two failure messages: one for state 0, the
            // connection, and one for any later step, a crash dump that is missing or could not be
            // copied.
            try {
                if (!_ConsoleConnection.Connect()) {
                    throw new System.Exception();
                }
                // Step is 40 here, so three steps would pass 100, but ProgressBar.PerformStep
                // never sets a value above Maximum.
                _OpenCrashDump.ProgressBar1.PerformStep();
                state++;

                // The dump is copied to a fixed name in TEMP and then deleted on the console.
                _ConsoleConnection.ReceiveFile( Environment.GetEnvironmentVariable("TEMP") + "\\crashdump.pix2", @"e:\pix\crashdump.pix2");

                _OpenCrashDump.ProgressBar1.PerformStep();
                _ConsoleConnection.DeleteFile( @"e:\pix\crashdump.pix2");

                _OpenCrashDump.ProgressBar1.PerformStep();
            } catch (System.Threading.ThreadAbortException ae) {
                _OpenCrashDump.DialogResult = DialogResult.Cancel;

                if (ae.GetType()==typeof(Exception)||ae.GetType()==typeof(SystemException)) {
                    throw(ae);
                }

                return;
            } catch (System.Exception) {
                // Describes the error to the user the error type is tested.
                switch (state) {
                    case 0:
                        PixMessageBox.Error(Loc.Get("UnableConnectXDK"), "");
                        break;
                    default:
                        PixMessageBox.Error(Loc.Get("NoCrashDump"), "");
                        break;
                }
                _OpenCrashDump.DialogResult = DialogResult.Cancel;
                _OpenCrashDump.Close();
                return;
            }
            _OpenCrashDump.DialogResult = DialogResult.OK;
            _OpenCrashDump.Close();
        }

        /// <summary>
        /// Runs the crash dump copy the way New runs a capture: preset Cancel, start the worker
        /// once the dialog is up, and on OK open the copied file as an unnamed, dirty document.
        /// </summary>
        private void OpenCrashDump() {
            _IsRecording = true;
            _OpenCrashDump.DialogResult = DialogResult.Cancel;
            _OpenCrashDump.ProgressBar1.Value = 0;
            _OpenCrashDump.ProgressBar1.Maximum = 100;
            _OpenCrashDump.ProgressBar1.Step = 40;

            Thread ThreadWait = new Thread(new ThreadStart(CrashDumpProc));
            BeginInvoke(new MethodInvoker(ThreadWait.Start));   // once the dialog runs: a result set before ShowDialog is lost

            if (_OpenCrashDump.ShowDialog(this) == DialogResult.Cancel) {
                if (ThreadWait.IsAlive)
                    ThreadWait.Abort();
            }
            else {
                PixDoc newDoc = OpenFilename(Environment.GetEnvironmentVariable("TEMP") + @"\crashdump.pix2", false);
                if (newDoc != null) {
                    newDoc.NeedsRename = true;
                    newDoc.IsDirty = true;
                }
                _IsRecording = false;
            }
        }

        // Special function used by Open and New to make sure any CModel 
        // files are encapsulated properly.
        private bool CloseCModelDocs() {
            // Closes every open GPU document before CreateDocument makes a new one. After each
            // close the scan starts again over the current child list, and a refused close stops
            // the whole open.
            bool somethingFound = true;
            while( somethingFound ) {
                // If something's found, set it false.
                somethingFound = false;
                foreach(View subView in MdiChildren) {
                    // Only views of exact type GpuView count; CloseDocument(false) is asked to
                    // close their document.
                    if( subView.GetType() == typeof( GpuView ) ) {
                        if ( !subView.ViewDocument.CloseDocument( false ) )
                            return false;
                        somethingFound = true;
                        break;
                    }
                }
            }
            return true;
        }

        // Alert the GpuViews so they can display some scroll bars.
        public void UpdateWarningCallbacks( bool bUpdate ) {
            // Passes the flag to each open view of exact type GpuView.
            foreach( View subView in MdiChildren ) {
                if( subView.GetType() == typeof( GpuView ) ) {
                    ((GpuView)subView).UpdateWarningCallbacks(bUpdate);
                }
            }
        }

        // Special function used by Open and New to make sure BatchDoc and BatchViews are
        // processed properly.
        private bool CloseBatchDocs() {
            // Batch counterpart of CloseCModelDocs: the document of any open BatchView is closed
            // before a new BatchDoc is made.
            bool somethingFound = true;
            while( somethingFound ) {
                // If something's found, set it false.
                somethingFound = false;
                foreach(View subView in MdiChildren) {
                    if( subView.GetType() == typeof( BatchView ) ) {
                        if ( !subView.ViewDocument.CloseDocument( false ) )
                            return false;
                        somethingFound = true;
                        break;
                    }
                }
            }
            return true;
        }

        private PixDoc CreateDocument( string Filename ) {
            // Only the first four bytes are read, as a little-endian UInt32 by BinaryReader, and
            // the file is closed again before any document loads it.
            Stream fileStream = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader binReader = new BinaryReader(fileStream);
            uint documentType = binReader.ReadUInt32();
            fileStream.Close();

            // The value selects the document class. Unknown values first go through the system
            // monitor test on the low 24 bits; otherwise they are rejected with a message and
            // null.
            switch(documentType) {
                default: {
                    // The mask keeps the low three bytes, so any high byte passes: 0x05000032 &
                    // 0x00FFFFFF = 0x32 opens a SysMonDoc.
                    if ( (documentType&0x00FFFFFF)==(uint)0x00000032 )
                         return new SysMonDoc( _ParentWindow, false );
                    PixMessageBox.Error(Loc.Get("DoesNotContainCapture"), "");
                     return null;
                }
                case 0x1A000002: return new FrameDoc( _ParentWindow );
                case 0x1B000001: 
                case 0x1B000002: 
                // GPU files first close the existing GPU documents; if the user keeps one open,
                // nothing is opened.
                case 0x34000002: if( !CloseCModelDocs() ) return null; return new GpuDoc(_ParentWindow);
                case 0x4B000001: 
                case 0x4B000002: if( !CloseBatchDocs() ) return null; return new BatchDoc(_ParentWindow);
                case 0x44000001: return new ThreadDoc( _ParentWindow );
                case 0x98BADCFE: return new CrashDumpDoc( _ParentWindow );
                // This value is refused with a message of its own rather than the generic one.
                case 0x4B524D01: {
                    PixMessageBox.Error(Loc.Get("Xbox1File"), "");
                     return null;
                }
                case 0x43415254: return new CPUTraceDoc( _ParentWindow );
            }
        }

        public void AddRecentFilename( string newFilename ) {
            // Moves a name to the front and shifts the entries that were ahead of it down by one:
            // with A, B, C first, adding C gives C, A, B. The comparison is exact and
            // case-sensitive.
            if( newFilename == _RecentFiles[0] ) {	// if the filename I just opened is already first in the recent list, do nothing
            }
            else if ( newFilename == _RecentFiles[1] ) {	// if the filename is 2nd, then put it first, and everything else after it.
                _RecentFiles[1] = _RecentFiles[0];
                _RecentFiles[0] = newFilename;
                SetMenusRecentFiles();
            }
            else if( newFilename == _RecentFiles[2] ) {	// if the filename is 3rd, then put it first, and everything else after it.
                _RecentFiles[2] = _RecentFiles[1];
                _RecentFiles[1] = _RecentFiles[0];
                _RecentFiles[0] = newFilename;
                SetMenusRecentFiles();
            }
            else if( newFilename == _RecentFiles[3] ) {	// if the filename is 4th, then put it first, and everything else after it.
                _RecentFiles[3] = _RecentFiles[2];
                _RecentFiles[2] = _RecentFiles[1];
                _RecentFiles[1] = _RecentFiles[0];
                _RecentFiles[0] = newFilename;
                SetMenusRecentFiles();
            }
            else if( newFilename == _RecentFiles[4] ) {	// if the filename is 5th, then put it first, and everything else after it.
                _RecentFiles[4] = _RecentFiles[3];
                _RecentFiles[3] = _RecentFiles[2];
                _RecentFiles[2] = _RecentFiles[1];
                _RecentFiles[1] = _RecentFiles[0];
                _RecentFiles[0] = newFilename;
                SetMenusRecentFiles();
            }
            else if( newFilename == _RecentFiles[5] ) {	// if the filename is 6th, then put it first, and everything else after it.
                _RecentFiles[5] = _RecentFiles[4];
                _RecentFiles[4] = _RecentFiles[3];
                _RecentFiles[3] = _RecentFiles[2];
                _RecentFiles[2] = _RecentFiles[1];
                _RecentFiles[1] = _RecentFiles[0];
                _RecentFiles[0] = newFilename;
                SetMenusRecentFiles();
            }
            else if( newFilename == _RecentFiles[6] ) {	// if the filename is 7th, then put it first, and everything else after it.
                _RecentFiles[6] = _RecentFiles[5];
                _RecentFiles[5] = _RecentFiles[4];
                _RecentFiles[4] = _RecentFiles[3];
                _RecentFiles[3] = _RecentFiles[2];
                _RecentFiles[2] = _RecentFiles[1];
                _RecentFiles[1] = _RecentFiles[0];
                _RecentFiles[0] = newFilename;
                SetMenusRecentFiles();
            }
            else {										// if the filename is not in the list, then put it first, and everything else after it.
                // A new name pushes every entry down and drops the eighth. A name found only in
                // slot 8 also lands here, which gives the same result as moving it to the front.
                _RecentFiles[7] = _RecentFiles[6];
                _RecentFiles[6] = _RecentFiles[5];
                _RecentFiles[5] = _RecentFiles[4];
                _RecentFiles[4] = _RecentFiles[3];
                _RecentFiles[3] = _RecentFiles[2];
                _RecentFiles[2] = _RecentFiles[1];
                _RecentFiles[1] = _RecentFiles[0];
                _RecentFiles[0] = newFilename;
                SetMenusRecentFiles();
            }

            // update the file registry
            _RecentFileKey.SetValue("File1", _RecentFiles[0]);
            _RecentFileKey.SetValue("File2", _RecentFiles[1]);
            _RecentFileKey.SetValue("File3", _RecentFiles[2]);
            _RecentFileKey.SetValue("File4", _RecentFiles[3]);
            _RecentFileKey.SetValue("File5", _RecentFiles[4]);
            _RecentFileKey.SetValue("File6", _RecentFiles[5]);
            _RecentFileKey.SetValue("File7", _RecentFiles[6]);
            _RecentFileKey.SetValue("File8", _RecentFiles[7]);
        }

        public void SetMenusRecentFiles() {
            // Items are only shown here, never hidden; AddRecentFilename only shifts entries down,
            // so a slot it has filled stays filled. The separator below the list appears when any
            // slot holds a name.
            _MenuFileBar3.Visible = false;
            if( _RecentFiles[7].Length != 0) {
                // The number prefix gives the item a keyboard mnemonic, &8 for the eighth entry.
                _MenuRecentFile8.Text = "&8 " + _RecentFiles[7];
                _MenuRecentFile8.Visible = true;
                _MenuRecentFile8.Enabled = true;
                _MenuFileBar3.Visible = true;
            }
            if( _RecentFiles[6].Length != 0) {
                _MenuRecentFile7.Text = "&7 " + _RecentFiles[6];
                _MenuRecentFile7.Visible = true;
                _MenuRecentFile7.Enabled = true;
                _MenuFileBar3.Visible = true;
            }
            if( _RecentFiles[5].Length != 0) {
                _MenuRecentFile6.Text = "&6 " + _RecentFiles[5];
                _MenuRecentFile6.Visible = true;
                _MenuRecentFile6.Enabled = true;
                _MenuFileBar3.Visible = true;
            }
            if( _RecentFiles[4].Length != 0) {
                _MenuRecentFile5.Text = "&5 " + _RecentFiles[4];
                _MenuRecentFile5.Visible = true;
                _MenuRecentFile5.Enabled = true;
                _MenuFileBar3.Visible = true;
            }
            if( _RecentFiles[3].Length != 0) {
                _MenuRecentFile4.Text = "&4 " + _RecentFiles[3];
                _MenuRecentFile4.Visible = true;
                _MenuRecentFile4.Enabled = true;
                _MenuFileBar3.Visible = true;
            }
            if( _RecentFiles[2].Length != 0) {
                _MenuRecentFile3.Text = "&3 " + _RecentFiles[2];
                _MenuRecentFile3.Visible = true;
                _MenuRecentFile3.Enabled = true;
                _MenuFileBar3.Visible = true;
            }
            if( _RecentFiles[1].Length != 0) {
                _MenuRecentFile2.Text = "&2 " + _RecentFiles[1];
                _MenuRecentFile2.Visible = true;
                _MenuRecentFile2.Enabled = true;
                _MenuFileBar3.Visible = true;
            }
            if( _RecentFiles[0].Length != 0) {
                _MenuRecentFile1.Text = "&1 " + _RecentFiles[0];
                _MenuRecentFile1.Visible = true;
                _MenuRecentFile1.Enabled = true;
                _MenuFileBar3.Visible = true;
            }
        }

        public void SetMenusClosed() {
            // Hides the document actions and disables the matching toolbar buttons;
            // MainWindow_MdiChildActivate calls it when no child is active, and the constructor
            // calls it once.
            _MenuItemClose.Visible = false;
            _MenuItemSave.Visible = false;
            _MenuItemSaveAs.Visible = false;
            _MenuItemPrint.Visible = false;
            _MenuItemPreview.Visible = false;
            _SaveButton.Enabled = false;
            _PreviewButton.Enabled = false;
            _PrintButton.Enabled = false;
            _MenuItemInternal.Visible = _Internal;
            _MenuItemBatch.Visible = false;
        }

        public void SetMenusOpened() {
            _MenuItemClose.Visible = true;
            _MenuItemSave.Visible = true;
            _MenuItemSaveAs.Visible = true;
            _MenuItemPrint.Visible = true;
            _MenuItemPreview.Visible = true;
            _SaveButton.Enabled = true;
            _PreviewButton.Enabled = true;
            _PrintButton.Enabled = true;
            _MenuItemInternal.Visible = _Internal;
            // The Batch menu is shown only when the active child is exactly a BatchView.
            _MenuItemBatch.Visible = ActiveMdiChild.GetType() == typeof( BatchView );
        }

        [STAThread]
        public static void Main(string[] args) {
            Application.EnableVisualStyles();
            Application.DoEvents();
            // Parse arguments
            while (args.Length>0) {
                // Each pass looks only at args[0]. -x and -a take their value from args[1] and
                // loop again with both removed; every other option starts the window right away.
                string command = args[0].ToLower(new System.Globalization.CultureInfo("en-US", false)); //Have to force it to use the US, because .TOLOWER() reacts to Region
                command = command.Replace( "/", "-" ); // Cross plateform support for passing with slashes
                bool invalidCommand = false;
                // Script and timing runs need a second argument; without one the command line is
                // invalid.
                if (command == "-script" || command == "-s") {      // Executes the named script file
                    // Check to see if an argument was added
                    if(args.Length>=2)
                    {
                        Application.Run(new MainWindow(ActionType.ExecuteScriptFile, args[1], null));
                        return;
                    }
                    else
                        invalidCommand = true;
                }
                else if (command == "-timing") {
                    if(args.Length>=2)
                    {
                        Application.Run(new MainWindow(ActionType.ExecuteTiming, args[1], null));
                        return;
                    }
                    else
                        invalidCommand = true;
                }
                else if (command == "-help" || command == "-?") {                       // Shows the command line help
                    Application.Run(new MainWindow(ActionType.ShowHelp, null, null));
                    return;
                }
                else if (command == "-cert") {
                    // -cert needs two values, the folder of files and the log name; a wrong count
                    // is reported before any window exists.
                    if (args.Length < 3) {
                        PixMessageBox.Error("The format for -cert is: dir_of_files output_log_filename", "");
                        return;
                    }
                    else {
                        Application.Run(new MainWindow(ActionType.Cert, args[1], args[2]));
                        return;
                    }
                }
                else if (command.Contains("-") && args.Length > 1) {
                    if (command == "-x") {
                        // Kept in statics for the constructor: -x names the console and -a the
                        // analysis machine, so -x kit -a pc file.pix2 sets both and then opens the
                        // file.
                        _CmdLineConsoleName = args[1];
                        args = Strip(args, 2);
                        continue;
                    }
                    else if (command == "-a") {
                        _CmdLinePixieName = args[1];
                        args = Strip(args, 2);
                        continue;
                    }
                    invalidCommand = true;
                }
                else {
                    // No options therefore we have to assume this file being opened.
                    Application.Run(new MainWindow(ActionType.OpenFile, args[0], null));
                    return;
                }
                if(invalidCommand) {
                    Application.Run(new MainWindow(ActionType.InvalidCommandLine, null, null));
                    return;
                }
            }
            // Reached when no arguments are left, either none were given or only -x or -a pairs.
            Application.Run(new MainWindow(ActionType.NoAction,null,null));
        }

        /// <summary>
        /// Returns the arguments without the option and its value: -x kit a.pix2 becomes a.pix2.
        /// </summary>
        static private string[] Strip( string[] args, int n ) {
            string[] ret = new string[args.Length-2];
            for( int i = 0; i < ret.Length; i++ )
                ret[i] = args[i+2];
            return ret;
        }

        public MainWindow( ActionType action, string argument0, string argument1 )
        {
            // Order matters: the shared string resources and the status icons are set up before
            // InitializeComponent and the first status call, and the Window menu entries exist
            // before they are appended.
            Profiler.Initialize();
            Profiler.Add( "MainWindow Constructor" );
            _ParentWindow = this;
            PixMessageBox.Owner = this;
            PixMessageBox.StringResources = new System.Resources.ResourceManager("Strings", this.GetType().Assembly);
            _WindowList = new ArrayList();
            Loc.StringResources = PixMessageBox.StringResources;
            _OKIcon = (Icon)Loc.GetObject( "OK.Icon");
            _WarnIcon = (Icon)Loc.GetObject("Warn.Icon");
            _ErrorIcon = (Icon)Loc.GetObject("Error.Icon");
            // All forty window entries share WindowChosen, which finds the view from the entry's
            // menu index.
            for ( int i = 0; i < this._MenuItemWindowItem.Length; i++ ) 
                _MenuItemWindowItem[i] = new MenuItem("", new System.EventHandler(WindowChosen));

            InitializeComponent();

            // Don't do anything with pixie connection.  It's just initialized the first time.
            SetConnectionStatus( StatusMessage.Clear, string.Empty );

            // The separator and the forty entries follow the three tile items, so the entries
            // start at index 4, as WindowChosen expects.
            this._MenuItemWindow.MenuItems.Add("-");
            this._MenuItemWindow.MenuItems.AddRange(this._MenuItemWindowItem);
            _OpenButton.ToolTipText      = Loc.Get("Open ");
            _SysMonButton.ToolTipText   = Loc.Get("SysMonToggle");
            _PixieButton.ToolTipText      = Loc.Get("StartAnalysis");
            _MenuItemOpen.Text           = Loc.Get("&Open");
            _MenuItemOpenCrashDump.Text = Loc.Get("OpenCrashDump");
            _MenuItemClose.Text          = Loc.Get("&Close");
            _MenuItemView.Text           = Loc.Get("View");
            _MenuItemView.Popup += new EventHandler(_MenuItemView_Popup);
            _MenuItemWindow.Text         = Loc.Get("Window");
            _MenuItemTileHorizontal.Text = Loc.Get("TileHorizontal");
            _MenuItemTileVertical.Text   = Loc.Get("TileVertical");
            _MenuItemTileCascade.Text    = Loc.Get("TileCascade");
            _MenuItemWindow.Popup += new EventHandler(this._MenuItemWindow_Popup);
            _MenuItemToolbar.Text        = Loc.Get("&Toolbar");
            _MenuItemStatusbar.Text      = Loc.Get("&StatusBar");
            _MenuItemSysMon.Text      = Loc.Get("SysMon");
            _MenuItemOptions.Text        = Loc.Get("&Options");
            _SaveButton.ToolTipText      = Loc.Get("Save");
            _MenuItemHelp.Text           = Loc.Get("Help ");
            _MenuItemHelpTopics.Text     = Loc.Get("HelpTopics");
            _MenuItemAbout.Text          = Loc.Get("AboutPIX");
            _MenuItemNew.Text            = Loc.Get("&RecordTiming");
            _MenuItemFile.Text           = Loc.Get("File");
            _MenuItemGpu.Text    = Loc.Get("RecordGpuShort");
            _MenuItemCpuTrace.Text    = Loc.Get("RecordCpuTrace");			
            // The ATG item gets empty text; InitializeComponent also hides it.
            _MenuItemAtg.Text   = string.Empty;
            _MenuItemSave.Text                = Loc.Get("&Save");
            _MenuItemSaveAs.Text         = Loc.Get("SaveAs");
            _MenuItemExit.Text           = Loc.Get("Exit");
            _MenuItemPrint.Text          = Loc.Get("&Print");
            _MenuItemPreview.Text        = Loc.Get("PrintPreviewShort");
            _MenuItemSetDevkit.Text      = Loc.Get("SelectDevKit");
            _PrintButton.ToolTipText     = Loc.Get("Print");
            _NewButton.ToolTipText       = Loc.Get("RecordTiming");
            _GpuButton.ToolTipText       = Loc.Get("GpuButtonTip");
            _CpuTraceButton.ToolTipText       = Loc.Get("CpuButtonTip");
            _HelpButton.ToolTipText      = Loc.Get("Help ");
            _PreviewButton.ToolTipText   = Loc.Get("PrintPreview ");
            _MenuItemInternal.Text       = Loc.Get("Internal");
            _MenuItemSaveAsRTL.Text   = Loc.Get("SaveAsRTL");
            _MenuItemLoopPixie.Text   = "Pixie Continuous Render";
            _MenuItemRawData.Text     = Loc.Get("ShowRawData");
            Text                      = Loc.Get("PerformanceInvestigator");
            _MenuItemUnits.Text          = Loc.Get("Units");
            _MenuItemNanoseconds.Text    = Loc.Get("Nanoseconds");
            _MenuItemMicroseconds.Text   = Loc.Get("Microseconds");
            _MenuItemFinalGPU.Text       = Loc.Get("FinalGPU");
            _MenuItemEdit.Text           = Loc.Get("Edit");
            _MenuItemCut.Text            = Loc.Get("Cut");
            _MenuItemCopy.Text           = Loc.Get("Copy");
            _MenuItemPaste.Text          = Loc.Get("Paste");
            _MenuItemGoto.Text           = Loc.Get("GotoItem...");
            _MenuItemEdit.Popup += new EventHandler( this._MenuItemEdit_Popup);
            _MenuItemBatch.Text             = Loc.Get("BatchViewMenu");
            _MenuItemLoadImages.Text        = Loc.Get("OpenImageList");
            _MenuItemSaveErrorLog.Text      = Loc.Get("WriteLog");
            _MenuItemCloseAll.Text          = Loc.Get("CloseAll");
            _MenuItemFind.Text              = Loc.Get("Find");

            // Check the environment variable to see if the environment is internal.
            _Internal = Environment.GetEnvironmentVariable( "_NTROOT" ) != null;

            // Close All and Find are wired here rather than in InitializeComponent. SetMenusClosed
            // runs only after _Internal is known, because it sets the Internal menu's visibility
            // from it.
            this._MenuItemCloseAll.Click += new System.EventHandler(this._MenuItemCloseAll_Click);
            this._MenuItemFind.Click += new EventHandler( this._MenuItemFind_Click );            
            this.Resize += new EventHandler( this.MainWindow_Resize );
            this.SetMenusClosed();
            // Added after the View, Window and Edit popup handlers above; handlers run in
            // subscription order, so the originals are updated before ShowOriginal copies their
            // state.
            foreach( MenuItem top in Menu.MenuItems )
                top.Popup += new EventHandler( ShowOriginal );
            // Child activation drives SetMenusOpened or SetMenusClosed and the visibility of the
            // analysis controls.
            MdiChildActivate += new EventHandler(this.MainWindow_MdiChildActivate);
            foreach( Control client in Controls )       // Mono raises no MdiChildActivate when the last child closes, nor when a child is clicked
                if( client is MdiClient ) {
                    // Removing a child rechecks the menus with null arguments, and each added
                    // child form reports its own activation to the same handler.
                    client.ControlRemoved += delegate { MainWindow_MdiChildActivate( null, null ); };
                    client.ControlAdded += delegate( object s, ControlEventArgs a ) { ((Form)a.Control).Activated += MainWindow_MdiChildActivate; };
                }

            // Open Registry Area to save in the absolute locations preferences
            _RecentFileKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Recent File List");
            // A missing value reads as the empty string, which marks an unused slot.
            _RecentFiles[0] = (string)_RecentFileKey.GetValue("File1", "");
            _RecentFiles[1] = (string)_RecentFileKey.GetValue("File2", "");
            _RecentFiles[2] = (string)_RecentFileKey.GetValue("File3", "");
            _RecentFiles[3] = (string)_RecentFileKey.GetValue("File4", "");
            _RecentFiles[4] = (string)_RecentFileKey.GetValue("File5", "");
            _RecentFiles[5] = (string)_RecentFileKey.GetValue("File6", "");
            _RecentFiles[6] = (string)_RecentFileKey.GetValue("File7", "");
            _RecentFiles[7] = (string)_RecentFileKey.GetValue("File8", "");
            SetMenusRecentFiles();

            // Both progress dialogs are made once; New and OpenCrashDump reset their bars before
            // each use.
            _RecordProgress = new RecordProgress( Loc.Get("RecordProgress") );
            _OpenCrashDump = new RecordProgress( Loc.Get("CrashDumpProgress") );

            // Connection Structures
            _ConsoleConnection = new ConsoleConnection( this );
            // The analysis connection gets the toolbar button and menu item it updates, as well as
            // the console connection.
            _PixieConnection = new PixieConnection( this, _PixieButton, _MenuItemPixie, _ConsoleConnection );

            Closed += new EventHandler(this.MainWindow_Closed);

            // Global Options
            _OptionsKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Options");
            // Defaults when the key has no values: a 30-second timeout, the system monitor started
            // at launch, both warnings enabled, no search paths. Values are read as ints, matching
            // the 1 or 0 ints that ShowOptionsDialog writes.
            _CaptureTimeout = (int)_OptionsKey.GetValue("CaptureTimeout",30);
            int iStartSysmon  = (int)_OptionsKey.GetValue("StartSysmon", 1 );
            _StartSysmon = iStartSysmon != 0;
            int iDAW = (int)_OptionsKey.GetValue("DisableAnalysisWarning", 0);
            _DisableAnalysisWarning = iDAW != 0;
            int iDSW = (int)_OptionsKey.GetValue("DisableSaveWarning", 0);
            _DisableSaveWarning = iDSW != 0;
            _UPDBSearchPaths = (string)_OptionsKey.GetValue("UPDBSearchPaths", "");

            XboxTarget = string.Empty;
            XboxManager xboxManager;
            // A console named with -x becomes the default console of the development kit manager.
            if( _CmdLineConsoleName != string.Empty ) {
                xboxManager = new XboxManagerClass();
                xboxManager.DefaultConsole = _CmdLineConsoleName;
            }
            // The analysis target comes from -a unless it equals the console name; when neither
            // was given, both names are empty and so is the target.
            if( _CmdLinePixieName != _CmdLineConsoleName )
                AnalysisTarget = _CmdLinePixieName;
            else
                AnalysisTarget = string.Empty;

            // Manual placement lets the saved location below take effect.
            this.StartPosition = FormStartPosition.Manual;

            // Get the position for the main window
            _PositionKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\PIX\Position");
            // The defaults place a 1024 by 768 window at the origin, maximized; Maximized 1 is
            // applied only when the window is first shown, through _SetMaximized.
            int x = (int)_PositionKey.GetValue("X", 0);
            int y = (int)_PositionKey.GetValue("Y", 0);
            int width = (int)_PositionKey.GetValue("Width", 1024);
            int height = (int)_PositionKey.GetValue("Height", 768);
            int maximized= (int)_PositionKey.GetValue("Maximized", 1);
            _SetMaximized = (maximized==1);
            this.Location = new Point(x, y);
            this.Size = new Size(width, height);
            this.AutoScale = false;     // Mono scales the restored size at Load: the size saved grew at every start

            this.VisibleChanged += new EventHandler(this.MainWindow_VisibleChanged);
            // Sets the menus for the no-child state before any document opens.
            MainWindow_MdiChildActivate( null, null );
            // Script handling
            _ScriptStream = null;

            string script;
            // The action from Main decides the startup work; only the default case starts the
            // system monitor, and only when the option asks for it.
            switch (action) {
                case ActionType.InvalidCommandLine:
                    PixMessageBox.Error(Loc.Get("InvalidCommandLine"),"");
                    break;
                case ActionType.ShowHelp:
                    PixMessageBox.OK(Loc.Get("CommandLineHelp"));
                    break;
                case ActionType.OpenFile:
                    OpenFilename(argument0, false);
                    break;

                case ActionType.ExecuteScriptFile:
                    //Open up the script file.
                    try {
                        // Only a missing file is reported here; _ScriptStream then stays null, and
                        // no script starts.
                        _ScriptStream = File.OpenText(argument0);
                    }
                    catch (FileNotFoundException fnfe) {
                        PixMessageBox.Error(Loc.Get("UnableToExecuteScriptFile") + argument0, fnfe.ToString());
                    }
                    break;

                case ActionType.ExecuteTiming:
                    // The timing script has three lines: record one timing capture, save it under
                    // the given name, exit. -timing out.pix2 runs CaptureTiming, then save
                    // out.pix2, then exit.
                    script = "CaptureTiming \n save <outfilename> \n exit";
                    script = script.Replace("<outfilename>", argument0);
                    _ScriptStream = new StringReader( script );
                    break;
                case ActionType.Cert:
                    // Certification loads a folder into a batch document, writes its error log,
                    // and exits when the message loop first goes idle.
                    BatchDoc bd = new BatchDoc( this );
                    bd.OpenDocument( argument0 );
                    bd.WriteErrorLog( argument1 );
                    Application.Idle += new EventHandler( this.Cert_Idle );
                    break;
                default:
                    // If there is a command to start sysMon at start up then do so here.
                    if( _StartSysmon ) {
                        _SysMonDoc = new SysMonDoc( this, true );
                        _SysMonDoc.OpenDocument( null );
                    }
                    UpdateSystemMonitorUIElements();
                    break;
            }

            // Execute the script if there is one.
            if (_ScriptStream!=null) {
                try {
                    // Open up the log for the script.
                    _ScriptLog = new ListBox();
                    // Script runs get a 100-pixel log list docked at the bottom; the first entry
                    // gives the start time and the script source.
                    _ScriptLog.Dock = DockStyle.Bottom;
                    _ScriptLog.Height = 100;
                    Controls.Add(_ScriptLog);
                    DateTime time = System.DateTime.Now;
                    switch( action ) {
                        case ActionType.ExecuteScriptFile:
                            Log(string.Format( Loc.Get("BeginExecuting"), time, argument0 ));
                            break;
                        case ActionType.ExecuteTiming:
                            Log(string.Format( Loc.Get("CaptureTiming"), time, argument0 ));
                            break;
                    }
                    // No Tick handler is attached here, but the timer's messages still pass
                    // through the message loop, so Application.Idle keeps being raised about once
                    // a second while the script runs.
                    _ScriptTimer = new System.Windows.Forms.Timer();
                    _ScriptTimer.Interval = 1000;
                    _ScriptTimer.Start();
                    _ScriptEnabled = true;
                    // From now on Application_Idle runs one script line per idle event.
                    Application.Idle += new EventHandler(Application_Idle);
                }
                catch (Exception e) {
                    // This might actually occur (HD Full?)
                    PixMessageBox.Error(Loc.Get("UnableToExecuteScriptFile"),e.ToString());
                    if ( e.GetType()==typeof(Exception)||e.GetType()==typeof(SystemException) ) {
                        throw(e);
                    }
                }
            }
        }

        private void _MenuItemCloseAll_Click( object sender, System.EventArgs e ) {
            // _NoConfirm tells documents not to ask questions while all of them are closed; it is
            // cleared once none is left.
            _NoConfirm = true;
            while( HasOpenDocument ) {
                CurrentDocument.CloseDocument( true );
            }
            _NoConfirm = false;
        }

        public void SetCaptureEnable( bool enable ) {
            // This would disable/enable the captures during profile runs.
            _MenuItemNew.Enabled = enable;
            _MenuItemGpu.Enabled = enable;
            _MenuItemCpuTrace.Enabled = enable;
            _NewButton.Enabled = enable;
            _GpuButton.Enabled = enable;
        }

        /// <summary>
        /// Space left for a child window: the client size minus the visible toolbar and status bar
        /// and a 4-pixel margin. A 588 by 400 client with a 28-pixel toolbar and a 20-pixel status
        /// bar gives 584 by 348.
        /// </summary>
        public Size GetChildSize() {
            Size size = new Size();
            size = ClientSize;
            if (_ToolBar1.Visible) size.Height -= _ToolBar1.Height;
            if (_StatusBar1.Visible) size.Height -= _StatusBar1.Height;
            size.Height -= 4;
            size.Width -= 4;
            return size;
        }

        protected override void Dispose( bool disposing )
        {
            // Saves the recent list and the window placement before the components are released.
            if( disposing )
            {
                // Record the files on the list
                 _RecentFileKey.SetValue("File1", _RecentFiles[0]);
                 _RecentFileKey.SetValue("File2", _RecentFiles[1]);
                 _RecentFileKey.SetValue("File3", _RecentFiles[2]);
                 _RecentFileKey.SetValue("File4", _RecentFiles[3]);
                 _RecentFileKey.SetValue("File5", _RecentFiles[4]);
                 _RecentFileKey.SetValue("File6", _RecentFiles[5]);
                 _RecentFileKey.SetValue("File7", _RecentFiles[6]);
                 _RecentFileKey.SetValue("File8", _RecentFiles[7]);

                // Record the locations and visibility of the windows
                if( WindowState == FormWindowState.Maximized ) {
                    // When maximized or minimized, the last normal bounds are saved with Maximized
                    // 1 or 2. The next start maximizes only for 1, so a window closed while
                    // minimized reopens at its normal size.
                    _PositionKey.SetValue("Maximized", 1 );
                    _PositionKey.SetValue("X", _DesktopBounds.X);
                    _PositionKey.SetValue("Y", _DesktopBounds.Y);
                    _PositionKey.SetValue("Width", _DesktopBounds.Width);
                    _PositionKey.SetValue("Height", _DesktopBounds.Height);
                }
                else if( WindowState == FormWindowState.Minimized ) {
                    _PositionKey.SetValue("Maximized", 2 );
                    _PositionKey.SetValue("X", _DesktopBounds.X);
                    _PositionKey.SetValue("Y", _DesktopBounds.Y);
                    _PositionKey.SetValue("Width", _DesktopBounds.Width);
                    _PositionKey.SetValue("Height", _DesktopBounds.Height);
                }
                else {
                    // In the normal state, the current location and size are saved with Maximized
                    // 0.
                    _PositionKey.SetValue("Maximized", 0 );
                    _PositionKey.SetValue("X", Location.X);
                    _PositionKey.SetValue("Y", Location.Y);
                    _PositionKey.SetValue("Width", Size.Width);
                    _PositionKey.SetValue("Height", Size.Height);
                }

                if(components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds the menus, toolbar and status bar: the File, Edit, View, Window, Batch, Help and
        /// Internal menus in that order, with Batch and Internal hidden at first. Print, Print
        /// Preview and Rip Data get index -1 and are added to no menu. Ctrl+T is set on both Record
        /// CPU Trace and Goto Item, which ProcessCmdKey settles. Setting IsMdiContainer adds the
        /// MDI client that the constructor hooks.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this._OpenButton = new System.Windows.Forms.ToolBarButton();
            this._SysMonButton = new System.Windows.Forms.ToolBarButton();
            this._PixieButton = new System.Windows.Forms.ToolBarButton();
            this._PrintDocument = new System.Drawing.Printing.PrintDocument();
            this._MenuItemOpen = new MenuItem();
            this._MenuItemOpenCrashDump = new MenuItem();
            this._MenuItemClose = new MenuItem();
            this._MenuItemView = new MenuItem();
            this._MenuItemToolbar = new MenuItem();
            this._MenuItemStatusbar = new MenuItem();
            this._MenuItemSysMon = new MenuItem();
            this._MenuItem2 = new MenuItem();
            this._MenuItemOptions = new MenuItem();
            this._MenuItemSetDevkit = new MenuItem();
            this._MenuItemUnits = new MenuItem();
            this._MenuItemNanoseconds = new MenuItem();
            this._MenuItemMicroseconds = new MenuItem();
            this._MenuItemFinalGPU = new MenuItem();
            this._MenuItemGoto = new MenuItem();
            this._MenuItemWindow = new MenuItem();
            this._MenuItemTileHorizontal = new MenuItem();
            this._MenuItemTileVertical = new MenuItem();
            this._MenuItemTileCascade = new MenuItem();
            this._SaveButton = new System.Windows.Forms.ToolBarButton();
            this._MenuItemHelp = new MenuItem();
            this._MenuItemHelpTopics = new MenuItem();
            this._MenuItem37 = new MenuItem();
            this._MenuItemAbout = new MenuItem();
            this._MenuItemNew = new MenuItem();
            this._MenuItemFile = new MenuItem();
            this._MenuItemGpu = new MenuItem();
            this._MenuItemCpuTrace = new MenuItem();
            this._MenuItemAtg = new MenuItem();
            this._MenuItemPixie = new MenuItem();
            this._MenuFileBar1 = new MenuItem();
            this._MenuItemCloseAll = new MenuItem();
            this._MenuItemSave = new MenuItem();
            this._MenuItemSaveAs = new MenuItem();
            this._MenuFileBar2 = new MenuItem();
            this._MenuRecentFile1 = new MenuItem();
            this._MenuRecentFile2 = new MenuItem();
            this._MenuRecentFile3 = new MenuItem();
            this._MenuRecentFile4 = new MenuItem();
            this._MenuRecentFile5 = new MenuItem();
            this._MenuRecentFile6 = new MenuItem();
            this._MenuRecentFile7 = new MenuItem();
            this._MenuRecentFile8 = new MenuItem();
            this._MenuFileBar3 = new MenuItem();
            this._MenuItemExit = new MenuItem();
            this._MenuItemPrint = new MenuItem();
            this._MenuItemPreview = new MenuItem();
            this._PrintButton = new System.Windows.Forms.ToolBarButton();
            this._ToolBar1 = new System.Windows.Forms.ToolBar();
            this._NewButton = new System.Windows.Forms.ToolBarButton();
            this._GpuButton = new System.Windows.Forms.ToolBarButton();
            this._CpuTraceButton = new System.Windows.Forms.ToolBarButton();
            this._HelpButton = new System.Windows.Forms.ToolBarButton();
            this._ImageList1 = new System.Windows.Forms.ImageList(this.components);
            this._PreviewButton = new System.Windows.Forms.ToolBarButton();
            this._HelpProvider1 = new System.Windows.Forms.HelpProvider();
            this._MainMenu1 = new MainMenu(this.components);
            this._MenuItemEdit = new MenuItem();
            this._MenuItemCut = new MenuItem();
            this._MenuItemCopy = new MenuItem();
            this._MenuItemPaste = new MenuItem();
            this._MenuItemCopyGrid = new MenuItem();
            this._MenuItemFind = new MenuItem();
            this._MenuItemBatch = new MenuItem();
            this._MenuItemLoadImages = new MenuItem();
            this._MenuItemSaveErrorLog = new MenuItem();
            this._MenuItemInternal = new MenuItem();
            this._MenuItemSaveAsRTL = new MenuItem();
            this._MenuItemLoopPixie = new MenuItem();
            this._MenuItemProfileView = new MenuItem();
            this._menuItemEnableGPUDeltas = new MenuItem();
            this._MenuItemRawData = new MenuItem();
            this._StatusBar1 = new StatusBar();
            this._ConnectionPanel = new StatusBarPanel();
            this._PixiePanel = new StatusBarPanel();
            this._MDIClient1 = new MdiClient();
            this._StatusIcons = new ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._ConnectionPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._PixiePanel)).BeginInit();
            this.SuspendLayout();
            // 
            // _OpenButton
            // 
            this._OpenButton.ImageIndex = 1;
            this._OpenButton.Name = "_OpenButton";
            // 
            // _SysMonButton
            // 
            this._SysMonButton.ImageIndex = 8;
            this._SysMonButton.Name = "_SysMonButton";
            // 
            // _PixieButton
            // 
            this._PixieButton.ImageIndex = 9;
            this._PixieButton.Name = "_PixieButton";
            // 
            // _PrintDocument
            // 
            this._PrintDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.pixPrintPage);
            // 
            // _MenuItemOpen
            // 
            this._MenuItemOpen.Index = 6;
            this._MenuItemOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this._MenuItemOpen.Text = "Open ...";
            this._MenuItemOpen.Click += new EventHandler( this.MenuItemHandler);
            // 
            // _MenuItemOpenCrashDump
            // 
            this._MenuItemOpenCrashDump.Index = 7;
            this._MenuItemOpenCrashDump.Text = "Open Crash Dump";
            this._MenuItemOpenCrashDump.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemClose
            // 
            this._MenuItemClose.Index = 8;
            this._MenuItemClose.Text = "Close";
            this._MenuItemClose.Click += new EventHandler( this.MenuItemHandler);
            // 
            // _MenuItemView
            // 
            this._MenuItemView.Index = 2;
            this._MenuItemView.MenuItems.AddRange(new MenuItem[] {
                                                                     this._MenuItemToolbar,
                                                                     this._MenuItemStatusbar,
                                                                     this._MenuItemSysMon,
                                                                     this._MenuItem2,
                                                                     this._MenuItemOptions,
                                                                     this._MenuItemSetDevkit,
                                                                     this._MenuItemUnits,
                                                                     this._MenuItemGoto});
            this._MenuItemView.Text = "&View";
            // 
            // _MenuItemToolbar
            // 
            this._MenuItemToolbar.Checked = true;
            this._MenuItemToolbar.Index = 0;
            this._MenuItemToolbar.Text = "&Toolbar";
            this._MenuItemToolbar.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemStatusbar
            // 
            this._MenuItemStatusbar.Checked = true;
            this._MenuItemStatusbar.Index = 1;
            this._MenuItemStatusbar.Text = "&StatusBar";
            this._MenuItemStatusbar.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemSysMon
            // 
            this._MenuItemSysMon.Checked = true;
            this._MenuItemSysMon.Index = 2;
            this._MenuItemSysMon.Text = "S&ysMon";
            this._MenuItemSysMon.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItem2
            // 
            this._MenuItem2.Index = 3;
            this._MenuItem2.Text = "-";
            // 
            // _MenuItemOptions
            // 
            this._MenuItemOptions.Index = 4;
            this._MenuItemOptions.Text = "Options";
            this._MenuItemOptions.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemSetDevkit
            // 
            this._MenuItemSetDevkit.Index = 5;
            this._MenuItemSetDevkit.Text = "Select Development Kit...";
            this._MenuItemSetDevkit.Click += new EventHandler(this._MenuItemSetDevkit_Click);
            // 
            // _MenuItemUnits
            // 
            this._MenuItemUnits.Index = 6;
            this._MenuItemUnits.MenuItems.AddRange(new MenuItem[] {
                                                                      this._MenuItemNanoseconds,
                                                                      this._MenuItemMicroseconds,
                                                                      this._MenuItemFinalGPU});
            this._MenuItemUnits.Text = "&Units";
            this._MenuItemUnits.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemNanoseconds
            // 
            this._MenuItemNanoseconds.Checked = true;
            this._MenuItemNanoseconds.Index = 0;
            this._MenuItemNanoseconds.RadioCheck = true;
            this._MenuItemNanoseconds.Text = "&Nanoseconds";
            this._MenuItemNanoseconds.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemMicroseconds
            // 
            this._MenuItemMicroseconds.Index = 1;
            this._MenuItemMicroseconds.RadioCheck = true;
            this._MenuItemMicroseconds.Text = "&Microseconds";
            this._MenuItemMicroseconds.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemFinalGPU
            // 
            this._MenuItemFinalGPU.Index = 2;
            this._MenuItemFinalGPU.RadioCheck = true;
            this._MenuItemFinalGPU.Text = "&GPU Cycles";
            this._MenuItemFinalGPU.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemGoto
            // 
            this._MenuItemGoto.Index = 7;
            this._MenuItemGoto.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
            this._MenuItemGoto.Text = "Goto Item ...";
            this._MenuItemGoto.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemWindow
            // 
            this._MenuItemWindow.Index = 3;
            this._MenuItemWindow.MenuItems.AddRange(new MenuItem[] {
                                                                       this._MenuItemTileHorizontal,
                                                                       this._MenuItemTileVertical,
                                                                       this._MenuItemTileCascade});
            this._MenuItemWindow.Text = "&Window";
            // 
            // _MenuItemTileHorizontal
            // 
            this._MenuItemTileHorizontal.Enabled = false;
            this._MenuItemTileHorizontal.Index = 0;
            this._MenuItemTileHorizontal.Text = "Tile &Horizontal";
            this._MenuItemTileHorizontal.Click += new EventHandler(this.WindowChosen);
            // 
            // _MenuItemTileVertical
            // 
            this._MenuItemTileVertical.Enabled = false;
            this._MenuItemTileVertical.Index = 1;
            this._MenuItemTileVertical.Text = "Tile &Vertical";
            this._MenuItemTileVertical.Click += new EventHandler(this.WindowChosen);
            // 
            // _MenuItemTileCascade
            // 
            this._MenuItemTileCascade.Enabled = false;
            this._MenuItemTileCascade.Index = 2;
            this._MenuItemTileCascade.Text = "&Cascade";
            this._MenuItemTileCascade.Click += new EventHandler(this.WindowChosen);
            // 
            // _SaveButton
            // 
            this._SaveButton.ImageIndex = 2;
            this._SaveButton.Name = "_SaveButton";
            // 
            // _MenuItemHelp
            // 
            this._MenuItemHelp.Index = 5;
            this._MenuItemHelp.MenuItems.AddRange(new MenuItem[] {
                                                                     this._MenuItemHelpTopics,
                                                                     this._MenuItem37,
                                                                     this._MenuItemAbout});
            this._MenuItemHelp.MergeOrder = 10;
            this._MenuItemHelp.Text = "&Help";
            // 
            // _MenuItemHelpTopics
            // 
            this._MenuItemHelpTopics.Index = 0;
            this._MenuItemHelpTopics.Text = "Help &Topics    F1";
            this._MenuItemHelpTopics.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItem37
            // 
            this._MenuItem37.Index = 1;
            this._MenuItem37.Text = "-";
            // 
            // _MenuItemAbout
            // 
            this._MenuItemAbout.Index = 2;
            this._MenuItemAbout.Text = "&About Pix for Windows";
            this._MenuItemAbout.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemNew
            // 
            this._MenuItemNew.Index = 0;
            this._MenuItemNew.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
            this._MenuItemNew.Text = "&Record Timing";
            this._MenuItemNew.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemFile
            // 
            this._MenuItemFile.Index = 0;
            this._MenuItemFile.MenuItems.AddRange(new MenuItem[] {
                                                                     this._MenuItemNew,
                                                                     this._MenuItemGpu,
                                                                     this._MenuItemCpuTrace,
                                                                     this._MenuItemAtg,
                                                                     this._MenuItemPixie,
                                                                     this._MenuFileBar1,
                                                                     this._MenuItemOpen,
                                                                     this._MenuItemOpenCrashDump,
                                                                     this._MenuItemClose,
                                                                     this._MenuItemCloseAll,
                                                                     this._MenuItemSave,
                                                                     this._MenuItemSaveAs,
                                                                     this._MenuFileBar2,
                                                                     this._MenuRecentFile1,
                                                                     this._MenuRecentFile2,
                                                                     this._MenuRecentFile3,
                                                                     this._MenuRecentFile4,
                                                                     this._MenuRecentFile5,
                                                                     this._MenuRecentFile6,
                                                                     this._MenuRecentFile7,
                                                                     this._MenuRecentFile8,
                                                                     this._MenuFileBar3,
                                                                     this._MenuItemExit});
            this._MenuItemFile.Text = "&File";
            // 
            // _MenuItemGpu
            // 
            this._MenuItemGpu.Index = 1;
            this._MenuItemGpu.Shortcut = System.Windows.Forms.Shortcut.CtrlG;
            this._MenuItemGpu.Text = "Record &GPU";
            this._MenuItemGpu.Click += new EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemCpuTrace
            // 
            this._MenuItemCpuTrace.Index = 2;
            this._MenuItemCpuTrace.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
            this._MenuItemCpuTrace.Text = "Record CPU &Trace";
            this._MenuItemCpuTrace.Click += new EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemAtg
            // 
            this._MenuItemAtg.Index = 3;
            this._MenuItemAtg.Shortcut = System.Windows.Forms.Shortcut.CtrlF12;
            this._MenuItemAtg.Text = "ATG Capture";
            this._MenuItemAtg.Visible = false;
            this._MenuItemAtg.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemPixie
            // 
            this._MenuItemPixie.Index = 4;
            this._MenuItemPixie.Shortcut = System.Windows.Forms.Shortcut.F5;
            this._MenuItemPixie.Text = "Start Analysis";
            this._MenuItemPixie.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuFileBar1
            // 
            this._MenuFileBar1.Index = 5;
            this._MenuFileBar1.Text = "-";
            // 
            // _MenuItemCloseAll
            // 
            this._MenuItemCloseAll.Index = 9;
            this._MenuItemCloseAll.Text = "C&lose All";
            // 
            // _MenuItemSave
            // 
            this._MenuItemSave.Index = 10;
            this._MenuItemSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this._MenuItemSave.Text = "Save";
            this._MenuItemSave.Click += new EventHandler( this.MenuItemHandler);
            // 
            // _MenuItemSaveAs
            // 
            this._MenuItemSaveAs.Index = 11;
            this._MenuItemSaveAs.Text = "Save As";
            this._MenuItemSaveAs.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuFileBar2
            // 
            this._MenuFileBar2.Index = 12;
            this._MenuFileBar2.Text = "-";
            // 
            // _MenuRecentFile1
            // 
            this._MenuRecentFile1.Enabled = false;
            this._MenuRecentFile1.Index = 13;
            this._MenuRecentFile1.Text = "File 1";
            this._MenuRecentFile1.Visible = false;
            this._MenuRecentFile1.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuRecentFile2
            // 
            this._MenuRecentFile2.Enabled = false;
            this._MenuRecentFile2.Index = 14;
            this._MenuRecentFile2.Text = "File 2";
            this._MenuRecentFile2.Visible = false;
            this._MenuRecentFile2.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuRecentFile3
            // 
            this._MenuRecentFile3.Enabled = false;
            this._MenuRecentFile3.Index = 15;
            this._MenuRecentFile3.Text = "File 3";
            this._MenuRecentFile3.Visible = false;
            this._MenuRecentFile3.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuRecentFile4
            // 
            this._MenuRecentFile4.Enabled = false;
            this._MenuRecentFile4.Index = 16;
            this._MenuRecentFile4.Text = "File 4";
            this._MenuRecentFile4.Visible = false;
            this._MenuRecentFile4.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuRecentFile5
            // 
            this._MenuRecentFile5.Index = 17;
            this._MenuRecentFile5.Text = "File 5";
            this._MenuRecentFile5.Visible = false;
            this._MenuRecentFile5.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuRecentFile6
            // 
            this._MenuRecentFile6.Index = 18;
            this._MenuRecentFile6.Text = "File 6";
            this._MenuRecentFile6.Visible = false;
            this._MenuRecentFile6.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuRecentFile7
            // 
            this._MenuRecentFile7.Index = 19;
            this._MenuRecentFile7.Text = "File 7";
            this._MenuRecentFile7.Visible = false;
            this._MenuRecentFile7.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuRecentFile8
            // 
            this._MenuRecentFile8.Index = 20;
            this._MenuRecentFile8.Text = "File 8";
            this._MenuRecentFile8.Visible = false;
            this._MenuRecentFile8.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuFileBar3
            // 
            this._MenuFileBar3.Index = 21;
            this._MenuFileBar3.Text = "-";
            // 
            // _MenuItemExit
            // 
            this._MenuItemExit.Index = 22;
            this._MenuItemExit.Text = "Exit";
            this._MenuItemExit.Click += new EventHandler( this.MenuItemHandler);
            // 
            // _MenuItemPrint
            // 
            this._MenuItemPrint.Index = -1;
            this._MenuItemPrint.Text = "&Print";
            this._MenuItemPrint.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemPreview
            // 
            this._MenuItemPreview.Index = -1;
            this._MenuItemPreview.Text = "Print Pre&view";
            this._MenuItemPreview.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _PrintButton
            // 
            this._PrintButton.ImageIndex = 5;
            this._PrintButton.Name = "_PrintButton";
            // 
            // _ToolBar1
            // 
            this._ToolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                         this._NewButton,
                                                                                         this._GpuButton,
                                                                                         this._CpuTraceButton,
                                                                                         this._OpenButton,
                                                                                         this._SaveButton,
                                                                                         this._SysMonButton,
                                                                                         this._PixieButton,
                                                                                         this._HelpButton});
            this._ToolBar1.DropDownArrows = true;
            this._ToolBar1.ImageList = this._ImageList1;
            this._ToolBar1.Location = new System.Drawing.Point(0, 0);
            this._ToolBar1.Name = "_ToolBar1";
            this._ToolBar1.ShowToolTips = true;
            this._ToolBar1.Size = new System.Drawing.Size(588, 28);
            this._ToolBar1.TabIndex = 1;
            this._ToolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // _NewButton
            // 
            this._NewButton.ImageIndex = 0;
            this._NewButton.Name = "_NewButton";
            // 
            // _GpuButton
            // 
            this._GpuButton.ImageIndex = 11;
            this._GpuButton.Name = "_GpuButton";
            // 
            // _CpuTraceButton
            // 
            this._CpuTraceButton.ImageIndex = 16;
            this._CpuTraceButton.Name = "_CpuTraceButton";
            // 
            // _HelpButton
            // 
            this._HelpButton.ImageIndex = 5;
            this._HelpButton.Name = "_HelpButton";
            // 
            // _ImageList1
            // 
            this._ImageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_ImageList1.ImageStream")));
            this._ImageList1.TransparentColor = System.Drawing.Color.Transparent;
            this._ImageList1.Images.SetKeyName(0, "tm.bmp");
            this._ImageList1.Images.SetKeyName(1, "");
            this._ImageList1.Images.SetKeyName(2, "");
            this._ImageList1.Images.SetKeyName(3, "");
            this._ImageList1.Images.SetKeyName(4, "");
            this._ImageList1.Images.SetKeyName(5, "");
            this._ImageList1.Images.SetKeyName(6, "");
            this._ImageList1.Images.SetKeyName(7, "");
            this._ImageList1.Images.SetKeyName(8, "");
            this._ImageList1.Images.SetKeyName(9, "");
            this._ImageList1.Images.SetKeyName(10, "");
            this._ImageList1.Images.SetKeyName(11, "G.bmp");
            this._ImageList1.Images.SetKeyName(12, "");
            this._ImageList1.Images.SetKeyName(13, "");
            this._ImageList1.Images.SetKeyName(14, "");
            this._ImageList1.Images.SetKeyName(15, "");
            this._ImageList1.Images.SetKeyName(16, "Tr.bmp");
            // 
            // _PreviewButton
            // 
            this._PreviewButton.ImageIndex = 3;
            this._PreviewButton.Name = "_PreviewButton";
            // 
            // _HelpProvider1
            // 
            this._HelpProvider1.HelpNamespace = "..\\..\\Help\\pix.chm";
            // 
            // _MainMenu1
            // 
            this._MainMenu1.MenuItems.AddRange(new MenuItem[] {
                                                                  this._MenuItemFile,
                                                                  this._MenuItemEdit,
                                                                  this._MenuItemView,
                                                                  this._MenuItemWindow,
                                                                  this._MenuItemBatch,
                                                                  this._MenuItemHelp,
                                                                  this._MenuItemInternal});
            // 
            // _MenuItemEdit
            // 
            this._MenuItemEdit.Index = 1;
            this._MenuItemEdit.MenuItems.AddRange(new MenuItem[] {
                                                                     this._MenuItemCut,
                                                                     this._MenuItemCopy,
                                                                     this._MenuItemPaste,
                                                                     this._MenuItemCopyGrid,
                                                                     this._MenuItemFind});
            this._MenuItemEdit.Text = "&Edit";
            // 
            // _MenuItemCut
            // 
            this._MenuItemCut.Index = 0;
            this._MenuItemCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this._MenuItemCut.Text = "Cu&t";
            this._MenuItemCut.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemCopy
            // 
            this._MenuItemCopy.Index = 1;
            this._MenuItemCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this._MenuItemCopy.Text = "&Copy";
            this._MenuItemCopy.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemPaste
            // 
            this._MenuItemPaste.Index = 2;
            this._MenuItemPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this._MenuItemPaste.Text = "&Paste";
            this._MenuItemPaste.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemCopyGrid
            // 
            this._MenuItemCopyGrid.Index = 3;
            this._MenuItemCopyGrid.Shortcut = System.Windows.Forms.Shortcut.CtrlB;
            this._MenuItemCopyGrid.Text = "Copy &Grid";
            this._MenuItemCopyGrid.Click += new System.EventHandler(this._MenuItemCopyGrid_Click);
            // 
            // _MenuItemFind
            // 
            this._MenuItemFind.Index = 4;
            this._MenuItemFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this._MenuItemFind.Text = "&Find";
            // 
            // _MenuItemBatch
            // 
            this._MenuItemBatch.Index = 4;
            this._MenuItemBatch.MenuItems.AddRange(new MenuItem[] {
                                                                      this._MenuItemLoadImages,
                                                                      this._MenuItemSaveErrorLog});
            this._MenuItemBatch.Text = "Batch";
            this._MenuItemBatch.Visible = false;
            // 
            // _MenuItemLoadImages
            // 
            this._MenuItemLoadImages.Index = 0;
            this._MenuItemLoadImages.Text = "Open & Expand Image List";
            this._MenuItemLoadImages.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemSaveErrorLog
            // 
            this._MenuItemSaveErrorLog.Index = 1;
            this._MenuItemSaveErrorLog.Text = "Write Error Log";
            this._MenuItemSaveErrorLog.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemInternal
            // 
            this._MenuItemInternal.Index = 6;
            this._MenuItemInternal.MenuItems.AddRange(new MenuItem[] {
                                                                         this._MenuItemSaveAsRTL,
                                                                         this._MenuItemLoopPixie,
                                                                         this._MenuItemProfileView,
                                                                         this._menuItemEnableGPUDeltas});
            this._MenuItemInternal.Text = "Internal";
            this._MenuItemInternal.Visible = false;
            // 
            // _MenuItemSaveAsRTL
            // 
            this._MenuItemSaveAsRTL.Index = 0;
            this._MenuItemSaveAsRTL.Text = "Save As RTL ...";
            this._MenuItemSaveAsRTL.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemLoopPixie
            // 
            this._MenuItemLoopPixie.Index = 1;
            this._MenuItemLoopPixie.Text = "Loop Pixie";
            this._MenuItemLoopPixie.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _MenuItemProfileView
            // 
            this._MenuItemProfileView.Index = 2;
            this._MenuItemProfileView.Text = "Profile View ...";
            this._MenuItemProfileView.Click += new EventHandler(this._MenuItemProfileView_Click);
            // 
            // _menuItemEnableGPUDeltas
            // 
            this._menuItemEnableGPUDeltas.Checked = true;
            this._menuItemEnableGPUDeltas.Index = 3;
            this._menuItemEnableGPUDeltas.Text = "Enable GPU Deltas";
            this._menuItemEnableGPUDeltas.Click += new EventHandler(this._menuItemEnableGPUDeltas_Click);
            // 
            // _MenuItemRawData
            // 
            this._MenuItemRawData.Index = -1;
            this._MenuItemRawData.Text = "Rip &Data";
            this._MenuItemRawData.Click += new System.EventHandler(this.MenuItemHandler);
            // 
            // _StatusBar1
            // 
            this._StatusBar1.Font = new System.Drawing.Font("Arial", 8F);
            this._StatusBar1.Location = new System.Drawing.Point(0, 380);
            this._StatusBar1.Name = "_StatusBar1";
            this._StatusBar1.Panels.AddRange(new StatusBarPanel[] {
                                                                      this._ConnectionPanel,
                                                                      this._PixiePanel});
            this._StatusBar1.ShowPanels = true;
            this._StatusBar1.Size = new System.Drawing.Size(588, 20);
            this._StatusBar1.TabIndex = 2;
            this._StatusBar1.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this._StatusBar1_PanelClick);
            // 
            // _ConnectionPanel
            // 
            this._ConnectionPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this._ConnectionPanel.Name = "_ConnectionPanel";
            this._ConnectionPanel.Width = 10;
            // 
            // _PixiePanel
            // 
            this._PixiePanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this._PixiePanel.Name = "_PixiePanel";
            this._PixiePanel.Width = 10;
            // 
            // _MDIClient1
            // 
            this._MDIClient1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._MDIClient1.Location = new System.Drawing.Point(0, 28);
            this._MDIClient1.Name = "_MDIClient1";
            this._MDIClient1.Size = new System.Drawing.Size(588, 352);
            this._MDIClient1.TabIndex = 0;
            // 
            // _StatusIcons
            // 
            this._StatusIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
            this._StatusIcons.ImageSize = new System.Drawing.Size(16, 16);
            this._StatusIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // MainWindow
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(588, 400);
            this.Controls.Add(this._ToolBar1);
            this.Controls.Add(this._StatusBar1);
            // IsMdiContainer adds the MDI client; under Mono a second client added here takes the space and hides the windows.
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.Menu = this._MainMenu1;
            this.Name = "MainWindow";
            this._HelpProvider1.SetShowHelp(this, true);
            ((System.ComponentModel.ISupportInitialize)(this._ConnectionPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._PixiePanel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // System Reporting Service.
        
        private void UpdateSystemMonitorUIElements() {
            // Image 8 while a system monitor is open, image 7 otherwise.
            if( _SysMonDoc != null ) {
                _SysMonButton.ImageIndex = 8;
            }
            else {
                _SysMonButton.ImageIndex = 7;
            }
        }

        private void ToggleSystemMonitor() {
            // Closing does not clear _SysMonDoc here; SysMonClosed is the member that does, and
            // the button image below follows whatever the field holds afterwards.
            if( _SysMonDoc != null ) {
                _SysMonDoc.Close();
            }
            else {
                _SysMonDoc = new SysMonDoc( this, true );
                _SysMonDoc.OpenDocument( null );
            }

            UpdateSystemMonitorUIElements();
        }

        //--------------------------------------------------------------------------------------
        // Script handling
        //--------------------------------------------------------------------------------------
        private void Cert_Idle( object sender, System.EventArgs e ) {
            // Runs on the first idle event after the certification log is written and exits the
            // application.
            Exit();
        }

        // Executes one line of the script each time the application goes idle.
        private void Application_Idle( object sender, System.EventArgs e ) {
            // No line runs while a script thread is alive or a capture dialog is up; a finished
            // thread is dropped.
            if( _ScriptWaitOnThread != null ) {
                if( _ScriptWaitOnThread.IsAlive )
                    return;
                _ScriptWaitOnThread = null;
            }
            if( _IsRecording )
                return;

            // One line per idle event. At the end the stream is closed, the handler removed and
            // the timer stopped; removing a newly made delegate works because delegates with the
            // same target and method compare equal.
            string line = _ScriptStream.ReadLine();
            if( line == null ) {
                // End of the script
                _ScriptStream.Close();
                _ScriptEnabled = false;
                Application.Idle -= new EventHandler(Application_Idle);
                _ScriptTimer.Stop();
                return;
            }

            try {
                int commandIndex = -1;
                int argumentIndex = -1;
                // Splitting on null splits at white space and leaves empty tokens for runs of
                // spaces. The first two non-empty tokens become the command and the argument, and
                // // ends the line: '  save  out.pix2 // x' gives save at index 2 and its argument
                // at index 4.
                string[] tokens = line.Split((char[])null);
                int index = 0;
                foreach( string token in tokens ) {
                    if( token.Length != 0 ) {
                        if( token.StartsWith("//") )
                            break;
                        if( commandIndex == -1 )
                            commandIndex = index;
                        else if( argumentIndex == -1 )
                            argumentIndex = index;
                        else
                            break;
                    }
                    index++;
                }

                // Every line is logged with the time, including blank and comment-only lines,
                // which then do nothing.
                Log(DateTime.Now.ToString() + ": " + line);
                if( commandIndex < 0 )
                    return;

                // Commands match case-insensitively through the en-US culture; arguments keep
                // their case.
                switch( tokens[commandIndex].ToLower(_CultureInfo) ) {
                    case "open":
                        // The current document is marked clean before another one is opened or
                        // captured.
                        if( HasOpenDocument )
                            CurrentDocument.IsDirty = false;
                        if( argumentIndex >= 0 )
                            OpenFilename(tokens[argumentIndex], false);
                        else
                            LogError(Loc.Get("MissingFilename"));
                        break;

                    case "capturetiming":
                        if( HasOpenDocument )
                            CurrentDocument.IsDirty = false;
                        // The capture dialog is modal, and Application_Idle skips lines while
                        // _IsRecording is set.
                        New(0);
                        break;

                    case "gotoevent":
                        // Needs an open document and an argument; last maps to -1, and any other
                        // value is parsed as an integer with the current culture.
                        if( !HasOpenDocument )
                            LogError(Loc.Get("NoFileOpen"));
                        else if( argumentIndex < 0 )
                            LogError(Loc.Get("MissingEvent"));
                        else if( tokens[argumentIndex].ToLower(_CultureInfo) == "last" )
                            CurrentDocument.GotoEvent(-1);
                        else
                            CurrentDocument.GotoEvent(int.Parse(tokens[argumentIndex], (IFormatProvider)null));
                        break;

                    // Saving with no document open throws, and the catch below logs it as a bad
                    // command.
                    case "save":
                        if( argumentIndex < 0 )
                            LogError(Loc.Get("MissingFilename"));
                        else
                            CurrentDocument.SaveDocument(tokens[argumentIndex]);
                        break;

                    case "close":
                        if( HasOpenDocument ) {
                            // The document is marked clean and then closed.
                            CurrentDocument.IsDirty = false;
                            CurrentDocument.CloseDocument(false);
                        }
                        else
                            LogError(Loc.Get("NoFileOpen"));
                        break;

                    case "savelogfile":
                        if( argumentIndex < 0 )
                            LogError(Loc.Get("MissingFilename"));
                        else {
                            // The log is written as it stands, including this command's own line,
                            // one entry per line.
                            StreamWriter logWriter = new StreamWriter(tokens[argumentIndex]);
                            for( int i = 0; i < _ScriptLog.Items.Count; i++ )
                                logWriter.WriteLine(_ScriptLog.Items[i]);
                            logWriter.Close();
                        }
                        break;

                    case "exit":
                        Exit();
                        break;

                    case "exporttocsv":
                        if( argumentIndex < 0 )
                            LogError(Loc.Get("MissingFilename"));
                        else {
                            // The flag passed to ExportToCSV is true for the flat export and false
                            // for the export with hierarchy.
                            StreamWriter csvWriter = new StreamWriter(tokens[argumentIndex]);
                            CurrentDocument.ExportToCSV(csvWriter, true);
                            csvWriter.Close();
                        }
                        break;

                    case "exporttocsvwithhierarchy":
                        if( argumentIndex < 0 )
                            LogError(Loc.Get("MissingFilename"));
                        else {
                            StreamWriter csvWriter = new StreamWriter(tokens[argumentIndex]);
                            CurrentDocument.ExportToCSV(csvWriter, false);
                            csvWriter.Close();
                        }
                        break;

                    default:
                        LogError(Loc.Get("UnrecognizedCommand") + tokens[commandIndex] + ".");
                        break;
                }
            }
            catch (Exception exc) {
                // A failing command, such as a non-numeric gotoevent, is logged as a bad command,
                // and the script goes on with the next line; only exceptions of exact type
                // Exception or SystemException are rethrown.
                LogError(Loc.Get("BadCommand"));
                if ( exc.GetType()==typeof(Exception)||exc.GetType()==typeof(SystemException) ) {
                    throw(exc);
                }
            }
        }

        private void Log( string label ) {
            _ScriptLog.Items.Add(label);
            // Scrolls so the newest entries stay in view, with the top row five entries above the
            // end.
            _ScriptLog.TopIndex = _ScriptLog.Items.Count - 5;
        }

        public void LogError( string label ) {
            _ScriptLog.Items.Add(Loc.Get("Error") + label);
            _ScriptLog.TopIndex = _ScriptLog.Items.Count - 5;
        }

        //--------------------------------------------------------------------------------------
        // Window menu
        //--------------------------------------------------------------------------------------
        private void _MenuItemWindow_Popup( object sender, System.EventArgs e ) {
            // The list is rebuilt on every popup: all forty entries are hidden and unchecked
            // first.
            foreach( MenuItem item in _MenuItemWindowItem ) {
                item.Visible = false;
                item.Checked = false;
            }

            if( !HasOpenDocument ) {
                _MenuItemTileHorizontal.Enabled = false;
                _MenuItemTileVertical.Enabled = false;
                _MenuItemTileCascade.Enabled = false;
            }
            else {
                _MenuItemTileHorizontal.Enabled = true;
                _MenuItemTileVertical.Enabled = true;
                _MenuItemTileCascade.Enabled = true;
                // _WindowList is filled in the same order as the entries, so entry i maps to
                // _WindowList[i].
                _WindowList.Clear();
                int index = 0;
                foreach( View view in MdiChildren ) {
                    // Each anchor view starts a group, and the other views of its document follow
                    // it.
                    if( view.IsAnchorView )
                        index = AddViewAndChildren(index, view);
                }
            }
        }

        // Lists an anchor view and, indented below it, the other views of its document.
        private int AddViewAndChildren( int index, View view ) {
            // Stops when all forty entries are in use.
            if( index >= _MenuItemWindowItem.Length )
                return index;

            _WindowList.Add(view);
            // The active view gets the check mark.
            _MenuItemWindowItem[index].Text = GetPrefixString(index) + view.Text;
            _MenuItemWindowItem[index].Visible = true;
            if( view == ActiveMdiChild )
                _MenuItemWindowItem[index].Checked = true;
            index++;

            PixDoc doc = view.ViewDocument;
            foreach( View child in doc.ViewList ) {
                if( child.IsAnchorView )
                    continue;
                _WindowList.Add(child);
                // Views that are not anchors are indented four spaces under their anchor.
                _MenuItemWindowItem[index].Text = GetPrefixString(index) + "    " + child.Text;
                _MenuItemWindowItem[index].Visible = true;
                if( child == ActiveMdiChild )
                    _MenuItemWindowItem[index].Checked = true;
                index++;
            }
            return index;
        }

        private string GetPrefixString( int index ) {
            // Numbers below 10 get a mnemonic: 3 gives &3 and 12 gives plain 12.
            if( index < 10 )
                return "&" + index.ToString() + " ";
            return index.ToString() + " ";
        }

        private void WindowChosen( object sender, System.EventArgs e ) {
            // Entries start at index 4, after three tile items and the separator, so the entry at
            // index 4 activates _WindowList[0].
            MenuItem item = Original( (MenuItem)sender );
            if( item == _MenuItemTileHorizontal )
                LayoutMdi(MdiLayout.TileHorizontal);
            else if( item == _MenuItemTileVertical )
                LayoutMdi(MdiLayout.TileVertical);
            else if( item == _MenuItemTileCascade )
                LayoutMdi(MdiLayout.Cascade);
            else
                ((View)_WindowList[item.Index - 4]).Activate();
        }

        //--------------------------------------------------------------------------------------
        // Edit menu
        //--------------------------------------------------------------------------------------
        private Control GetCurrentActiveControl() {
            // Walks down nested container controls to the innermost active control, so a view
            // whose active control is a container holding a focused grid yields the grid. Returns
            // null when no child is active.
            Control control = null;
            Form child = ActiveMdiChild;
            if( child != null ) {
                control = child.ActiveControl;
                while( control is ContainerControl ) {
                    Control inner = ((ContainerControl)control).ActiveControl;
                    if( inner == null )
                        break;
                    control = inner;
                }
            }
            return control;
        }

        private void EditCopy() {
            Control control = GetCurrentActiveControl();
            if( control == null )
                return;

            // HelpRichTextBox is tested before TextBoxBase, so it always takes its own branch.
            if( control is HelpRichTextBox ) {
                ((HelpRichTextBox)control).Copy();
            }
            else if( control is TextBoxBase ) {
                ((TextBoxBase)control).Copy();
            }
            else if( control is TreeGrid ) {
                ((TreeGrid)control).Copy();
            }
            else if( control is TimelineControl ) {
                ((TimelineControl)control).Copy();
            }
            else if( control is ListView ) {
                ListView listView = (ListView)control;
                if( listView.SelectedItems.Count == 0 )
                    return;
                StringBuilder text = new StringBuilder();
                ListView.SelectedListViewItemCollection selected = listView.SelectedItems;
                // One row gives its cells joined by tabs with no line end; with several rows each
                // ends with a newline, so rows a,b and c,d give a, tab, b, newline, c, tab, d,
                // newline.
                bool multipleLines = selected.Count > 1;
                foreach( ListViewItem item in selected ) {
                    foreach( ListViewItem.ListViewSubItem subItem in item.SubItems ) {
                        if( subItem != item.SubItems[0] )
                            text.Append('\t');
                        text.Append(subItem.Text);
                    }
                    if( multipleLines )
                        text.AppendLine();
                }
                // Passing true keeps the text on the clipboard after the program exits.
                Clipboard.SetDataObject(text.ToString(), true);
            }
            else if( control is NoFlickerPanel ) {
                ((NoFlickerPanel)control).Copy();
            }
        }

        // Mono's Invalidate(true) reaches the direct children only; the grids inside the views redraw in the new units
        private static void InvalidateAll( Control control ) {
            // Invalidates the control and then, recursively, its whole subtree.
            control.Invalidate();
            foreach( Control child in control.Controls )
                InvalidateAll( child );
        }

        private void EditCut() {
            Control control = GetCurrentActiveControl();
            // Cut and Paste apply only to text boxes.
            if( control != null && control is TextBoxBase )
                ((TextBoxBase)control).Cut();
        }

        private void EditPaste() {
            Control control = GetCurrentActiveControl();
            if( control != null && control is TextBoxBase )
                ((TextBoxBase)control).Paste();
        }

        private void _MenuItemEdit_Popup( object sender, System.EventArgs e ) {
            // Everything is disabled first and then enabled by the kind of the innermost active
            // control; Copy Grid and Find are offered only for a TreeGrid.
            _MenuItemCut.Enabled = false;
            _MenuItemCopy.Enabled = false;
            _MenuItemPaste.Enabled = false;
            _MenuItemCopyGrid.Visible = false;
            _MenuItemCopyGrid.Enabled = false;
            _MenuItemFind.Enabled = false;

            Control control = GetCurrentActiveControl();
            if( control == null )
                return;

            if( control is HelpRichTextBox ) {
                _MenuItemCut.Enabled = false;
                _MenuItemCopy.Enabled = ((HelpRichTextBox)control).SelectedText.Length != 0;
                _MenuItemPaste.Enabled = false;
            }
            else if( control is TextBoxBase ) {
                TextBoxBase textBox = (TextBoxBase)control;
                bool hasSelection = textBox.SelectedText.Length != 0;
                bool readOnly = textBox.ReadOnly;
                // Cut needs a selection and a writable box; Paste needs only a writable box.
                _MenuItemCut.Enabled = readOnly ? false : hasSelection;
                _MenuItemCopy.Enabled = hasSelection;
                _MenuItemPaste.Enabled = !readOnly;
            }
            else if( control is TimelineControl ) {
                _MenuItemCut.Enabled = false;
                _MenuItemCopy.Enabled = true;
                _MenuItemPaste.Enabled = false;
            }
            else if( control is TreeGrid ) {
                _MenuItemCut.Enabled = false;
                _MenuItemCopy.Enabled = true;
                _MenuItemCopyGrid.Enabled = true;
                _MenuItemCopyGrid.Visible = true;
                _MenuItemPaste.Enabled = false;
                _MenuItemFind.Enabled = true;
            }
            else if( control is ListView ) {
                _MenuItemCut.Enabled = false;
                _MenuItemCopy.Enabled = ((ListView)control).SelectedItems != null;
                _MenuItemPaste.Enabled = false;
            }
            else if( control is NoFlickerPanel ) {
                _MenuItemCut.Enabled = false;
                _MenuItemCopy.Enabled = true;
                _MenuItemPaste.Enabled = false;
            }
        }

        //--------------------------------------------------------------------------------------
        // Window events
        //--------------------------------------------------------------------------------------
        private void MainWindow_MdiChildActivate( object sender, System.EventArgs e ) {
            // Also called with null arguments, from the constructor and when a child is removed.
            // With no active child, the document items and the analysis controls are hidden.
            if( ActiveMdiChild == null ) {
                SetMenusClosed();
                _PixieButton.Visible = false;
                _MenuItemPixie.Visible = false;
            }
            else {
                SetMenusOpened();
                // The analysis button and menu item appear only for a view of exact type GpuView,
                // after the analysis connection has refreshed them.
                if( ActiveMdiChild.GetType() == typeof( GpuView ) ) {
                    _PixieConnection.UpdatePixieUIElements();
                    _PixieButton.Visible = true;
                    _MenuItemPixie.Visible = true;
                }
                else {
                    _PixieButton.Visible = false;
                    _MenuItemPixie.Visible = false;
                }
            }
        }

        private void _MenuItemView_Popup( object sender, System.EventArgs e ) {
            // The check mark shows whether a system monitor is open; Goto is shown and enabled
            // only for a GpuDoc.
            _MenuItemSysMon.Checked = _SysMonDoc != null;
            if( CurrentDocument != null )
                _MenuItemGoto.Visible = CurrentDocument.GetType() == typeof( GpuDoc );
            else
                _MenuItemGoto.Visible = false;
            _MenuItemGoto.Enabled = _MenuItemGoto.Visible;
        }

        private void MainWindow_Resize( object sender, System.EventArgs e ) {
            // Only bounds from the normal state are kept, so a window that is maximized at close
            // still saves its restored size.
            if( WindowState == FormWindowState.Normal )
                _DesktopBounds = DesktopBounds;
        }

        private void MainWindow_Closed( object sender, System.EventArgs e ) {
            // An open analysis connection is closed together with the window.
            if( _PixieConnection.IsConnected )
                _PixieConnection.Disconnect(false);
        }

        private void MainWindow_VisibleChanged( object sender, System.EventArgs e ) {
            // Maximizes once, on first show, when the saved state asked for it; clearing the flag
            // keeps it from happening again.
            if( Visible && WindowState == FormWindowState.Normal && _SetMaximized ) {
                WindowState = FormWindowState.Maximized;
                _SetMaximized = false;
            }
        }

        private void _StatusBar1_PanelClick( object sender, System.Windows.Forms.StatusBarPanelClickEventArgs e ) {
            // A click on either status panel opens the development kit selector, the same dialog
            // as View, Select Development Kit.
            XboxSelector selector = new XboxSelector( this );
            selector.ShowDialog();
        }

        private void _MenuItemSetDevkit_Click( object sender, System.EventArgs e ) {
            XboxSelector selector = new XboxSelector( this );
            selector.ShowDialog();
        }

        private void _MenuItemProfileView_Click( object sender, System.EventArgs e ) {
            // Creates a document only in order to open its profile view.
            PixDoc doc = new PixDoc( this );
            doc.CreateProfileView();
        }

        private void _menuItemEnableGPUDeltas_Click( object sender, System.EventArgs e ) {
            // Flips the check mark that GPUDeltasEnabled reports.
            _menuItemEnableGPUDeltas.Checked = !_menuItemEnableGPUDeltas.Checked;
        }

        private void _MenuItemCopyGrid_Click( object sender, System.EventArgs e ) {
            Control myControl = GetCurrentActiveControl();
            // Copy Grid acts only when the innermost active control is a TreeGrid.
            if(myControl != null && myControl is TreeGrid) {
                TreeGrid tg = (TreeGrid)myControl;
                tg.CopyGrid();
            } 
        }
    }
}
