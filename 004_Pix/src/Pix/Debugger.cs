/*
 * Hosts the GPU shader and pixel-history debugger view. A Debug* call or LaunchLink sets
 * _CurrentState to one of three request objects, and UpdateContents fetches a packed uint[] result
 * for it from GpuDoc. SetShaderData and SetPixelHistoryData decode that buffer into _Source and
 * _Instructions. WriteShaderTrace turns the decoded data into an XML package for the single-step
 * panel, and WritePixelHistoryState turns it into XML for the clipboard. SetLabel, SetFullPage and
 * SetSingleStepper switch between the status label and the two panels, with SelectDebugger
 * choosing between the panels; a stack of earlier states backs the Back button.
 */
namespace Pix {
    using Microsoft.DirectX.Direct3D;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Reflection;

    public class Debugger : System.Windows.Forms.Panel, IDebuggerPreferences
    {
        /// <summary>
        /// Values match the positions of the combo items added in the constructor (Default, Hex,
        /// Fixed-Precision), because FloatFormatCombo_SelectionChangeCommitted casts SelectedIndex
        /// straight to this enum.
        /// </summary>
        public enum FloatFormatEnum
        {
            Default = 0,
            Hex     = 1,
            Fixed   = 2,
        }

        /// <summary>
        /// Set when building or loading the last shader trace into the single-step panel threw;
        /// while true, ShouldShowSingleStepper returns false and the full-page panel is shown
        /// instead.
        /// </summary>
        private bool            _SingleStepperPanelDisabled;
        private FloatFormatEnum _FloatFormat = FloatFormatEnum.Default;

        /// <summary>
        /// Request to debug one pixel of one primitive in a GPU event; UpdateContents passes all
        /// four fields to GetPixelShaderData.
        /// </summary>
        public class PSState
        {
            public PSState( int eventID, int triangle, int x, int y )
            {
                EventID  = eventID;
                Triangle = triangle;
                X        = x;
                Y        = y;
            }

            public int EventID;
            public int Triangle;
            public int X;
            public int Y;
        }

        /// <summary>
        /// Request to debug one vertex of a GPU event. When VertexIsIndex is true, Vertex holds an
        /// index-buffer value, and UpdateContents replaces it with that value's position in the
        /// mesh's index list before fetching data.
        /// </summary>
        public class VSState
        {
            public VSState( int eventID, int vertex, bool vertexIsIndex )
            {
                EventID       = eventID;
                this.Vertex   = vertex;
                VertexIsIndex = vertexIsIndex;
            }

            public int  EventID;
            public int  Vertex;
            public bool VertexIsIndex;
        }

        /// <summary>
        /// Placeholder state with no data, used until the first debug request; UpdateContents shows
        /// only the initial message for it, and LaunchLink never switches to it.
        /// </summary>
        public class Initial
        {
            public Initial()
            {
            }
        }

        /// <summary>
        /// Request for the history of one pixel; Surface selects the target, 0 to 3 for render
        /// targets and 4 for the depth buffer, as labelled in UpdateContents.
        /// </summary>
        public class PixelHistoryState
        {
            public PixelHistoryState( int eventID, int x, int y, int surface )
            {
                EventID = eventID;
                X       = x;
                Y       = y;
                Surface = surface;
            }

            public int EventID;
            public int X;
            public int Y;
            public int Surface;
        }

        /// <summary>
        /// One executed shader step decoded from a ShaderDebug.Instruction record. The registers it
        /// reads and writes are gathered from the register records that follow it in the buffer.
        /// </summary>
        public class Instruction
        {
            public Instruction()
            {
                Inputs  = new System.Collections.ArrayList();
                Outputs = new System.Collections.ArrayList();
            }

            /// <summary>
            /// Start, Length and Slot are read in this order from the record; Slot is written as
            /// the PC attribute of the trace.
            /// </summary>
            public int    Start;
            public int    Length;
            public bool   IsControlFlow;
            public int    Slot;
            public ArrayList Inputs;
            public ArrayList Outputs;
        }

        /// <summary>
        /// One register value from the shader buffer. Flags selects which components are present
        /// and how they are formatted (see the _Enable, _Is and _ShowHex masks), and only X is
        /// filled when the _OneValue bit is set.
        /// </summary>
        [CLSCompliant( false )]
        public class Register
        {
            public Register()
            {
            }

            public string Name;
            public uint   Flags;
            public uint   X;
            public uint   Y;
            public uint   Z;
            public uint   W;
        }

        /// <summary>
        /// One entry of a pixel history, built by SetPixelHistoryData from a 20-word record, with
        /// brushes precomputed for drawing the shader colour and the final colour.
        /// </summary>
        public class PixelHistoryOperation
        {
            public PixelHistoryOperation()
            {
            }

            /// <summary>
            /// Splits the 64-bit FinalColor back into the two-word form, low word first, that
            /// ConvertPixelValueToFloat takes together with FinalFormat; for example
            /// 0x0000000100000002 becomes {2, 1}. Only the RGB part of the result is used, and a
            /// failed conversion gives a black brush.
            /// </summary>
            public void SetFinalScreenBrush()
            {
                float argb, r, g, b;
                argb = r = g = b = 0;

                bool ok = PixCppInterface.ConvertPixelValueToFloat(new uint[]{(uint)FinalColor, (uint)(FinalColor >> 32)}, false, (uint)FinalFormat, ref argb, ref r, ref g, ref b);

                if (ok)
                    FinalScreenBrush = new SolidBrush(Color.FromArgb(To255(r), To255(g), To255(b)));
                else
                    FinalScreenBrush = System.Drawing.Brushes.Black;
            }

            /// <summary>
            /// Clamps to 0..1, scales to 0..255 and truncates: 0.5 gives 127, 1.5 gives 255 and
            /// -0.2 gives 0.
            /// </summary>
            private static int To255(float f)
            {
                return (int)(255.0f * Clamp01(f));
            }

            private static float Clamp01(float f)
            {
                return Math.Min(1.0f, Math.Max(0.0f, f));
            }

            /// <summary>
            /// Converts the final colour the same way as SetFinalScreenBrush and formats it with
            /// StdImage.GetPixelString for the stored format; returns an empty string when
            /// conversion fails.
            /// </summary>
            public string FinalColorString()
            {
                float argb, r, g, b;
                argb = r = g = b = 0;

                bool ok = PixCppInterface.ConvertPixelValueToFloat(new uint[]{(uint)FinalColor, (uint)(FinalColor >> 32)}, false, (uint)FinalFormat, ref argb, ref r, ref g, ref b);

                string tr = string.Empty;
                if (ok)
                    return StdImage.GetPixelString((StdImage.GPUEDRAMCOLORFORMAT)(uint)FinalFormat, argb, r, g, b);

                return tr;
            }

            public int Primitive;
            public int Triangle;
            /// <summary>
            /// Set from the record's event word by a plain cast, so a code outside
            /// PixelHistoryEvent is kept as a bare number and WritePixelHistoryState writes only
            /// its Event element.
            /// </summary>
            public PixelHistoryEvent Event;
            /// <summary>
            /// Bits 0x100, 0x200 and 0x400 mark whether the colour, depth and stencil values are
            /// valid, as tested in WritePixelHistoryState.
            /// </summary>
            public int Flags;

            public float ShaderAlpha;
            public float ShaderRed;
            public float ShaderGreen;
            public float ShaderBlue;
            public float ShaderDepth;

            public int FinalFormat;
            public Int64 FinalColor;
            public float FinalDepth;
            public int FinalStencil;
            /// <summary>
            /// Bit set of the reasons the pixel was rejected, 0x01 to 0x40, named in
            /// WritePixelHistoryState; zero means no reason was recorded.
            /// </summary>
            public int KillReason;

            public Brush ShaderScreenBrush;
            public Brush FinalScreenBrush;

            /// <summary>
            /// Vertex indices of the primitive; WritePixelHistoryState stops listing them at the
            /// first -1.
            /// </summary>
            public int[] Vertex = new int[4];
        }

        /// <summary>
        /// SetPixelHistoryData casts the raw event word to this enum, so each member's position is
        /// its wire code and the order must not change.
        /// </summary>
        public enum PixelHistoryEvent {
            PIXEvent_DrawPrimitive,
            PIXEvent_DrawPrimitiveUP,
            PIXEvent_DrawIndexedPrimitive,
            PIXEvent_Clear,
            PIXEvent_Initial,
            PIXEvent_CpuOrOtherModification,
            PIXEvent_RenderTargetChange,
            PIXEvent_DrawIndexedPrimitiveUP,
            PIXEvent_DrawVertices,
            PIXEvent_DrawIndexedVertices,
            PIXEvent_Resolve,
            };

        /// <summary>
        /// Tag words of the shader debug buffer parsed by SetShaderData; Disassembly starts at 1
        /// and the rest follow in order, while a tag of 0 is skipped.
        /// </summary>
        public enum ShaderDebug
        {
            Disassembly = 1,
            Instruction,
            InputRegister,
            OutputRegister,
            Success,
            PDBHint,
            PDBPathHint
        }

        /// <summary>
        /// Register flag bits. _OneValue means a single stored component; the _Enable bits select
        /// which of x, y, z and w are written; _IsDWORD and _IsINT choose unsigned or signed
        /// formatting instead of float; _ShowHex asks for hex.
        /// </summary>
        private const int _OneValue   = 0x00000080;
        private const int _EnableX    = 0x00000001;
        private const int _EnableY    = 0x00000002;
        private const int _EnableZ    = 0x00000004;
        private const int _EnableW    = 0x00000008;
        private const int _IsDWORD    = 0x00000010;
        private const int _IsINT      = 0x00000020;
        private const int _ShowHex    = 0x00000040;

        private Panel                  _ControlPanel;
        private Button                 _BackButton;
        private FullPagePanel          _FullPagePanel;
        private DebuggerPanel          _SingleStepperPanel;
        private Label                  _StatusLabel;
        private GpuView                _ParentView;
        private ArrayList              _Source;
        /// <summary>
        /// Holds Instruction objects after SetShaderData and PixelHistoryOperation objects after
        /// SetPixelHistoryData; readers cast according to the current state type.
        /// </summary>
        private ArrayList              _Instructions;
        private string                 _IDString;
        private GpuDoc                 _Document;
        private MainWindow             _MainWindow;
        /// <summary>
        /// One of Initial, VSState, PSState or PixelHistoryState; its runtime type drives
        /// UpdateContents, SelectDebugger, WriteShaderTrace and CopyStateText.
        /// </summary>
        private object                 _CurrentState;
        /// <summary>
        /// Earlier states for the Back button; LaunchLink pushes onto it, and the Debug* entry
        /// points clear it.
        /// </summary>
        private Stack                  _StateRecord;
        private string                 _ShaderPDBHint;
        private string                 _ShaderPDBPathHint;
        private ComboBox               _FloatFormatCombo;
        private CheckBox               _DebuggerSelect;

        public ArrayList Source
        {
            get
            {
                return _Source;
            }
        }

        public ArrayList Instructions
        {
            get
            {
                return _Instructions;
            }
        }

        public string IDString
        {
            get
            {
                return _IDString;
            }
        }

        public object CurrentState
        {
            get
            {
                return _CurrentState;
            }
        }

        public string ShaderPDBHint
        {
            get
            {
                return _ShaderPDBHint;
            }
        }

        public string ShaderPDBPathHint
        {
            get
            {
                return _ShaderPDBPathHint;
            }
        }

        public FloatFormatEnum FloatFormat
        {
            get
            {
                return _FloatFormat;
            }
        }

        /// <summary>
        /// Builds the control strip and three stacked views docked to fill, then shows the initial
        /// message. The control strip is added last, so with WinForms docking it is laid out first
        /// and takes the top 45 pixels before the fill controls share the rest.
        /// </summary>
        public Debugger( GpuView parentView, GpuDoc document, MainWindow mainWindow )
        {
            _ParentView    = parentView;
            _Document      = document;
            _MainWindow    = mainWindow;
            _Source        = new ArrayList();
            _Instructions  = new ArrayList();
            _StateRecord   = new Stack();
            _CurrentState  = new Initial();

            _ControlPanel                  = new Panel();
            _ControlPanel.Height           = 45;
            _ControlPanel.Dock             = DockStyle.Top;
            _ControlPanel.BackColor        = SystemColors.Control;

            _BackButton                    = new Button();
            _BackButton.Location           = new System.Drawing.Point( 10, 10 );
            _BackButton.Text               = Loc.Get( "Back" );
            _BackButton.Width              = 75;
            _BackButton.FlatStyle          = FlatStyle.System;
            _BackButton.Click             += new EventHandler( _BackButton_Click );
            _BackButton.Enabled            = false;

            _ControlPanel.Controls.Add( _BackButton );

            _FloatFormatCombo              = new ComboBox();
            // Each control in the strip is placed 20 pixels to the right of the previous one.
            _FloatFormatCombo.Location     = new System.Drawing.Point( _BackButton.Location.X + _BackButton.Width + 20, 10 );
            _FloatFormatCombo.Items.Add("Default");
            _FloatFormatCombo.Items.Add("Hex");
            _FloatFormatCombo.Items.Add("Fixed-Precision");
            _FloatFormatCombo.Text         = Loc.Get("FloatFormat");
            _FloatFormatCombo.SelectionChangeCommitted   += new EventHandler( FloatFormatCombo_SelectionChangeCommitted );

            _ControlPanel.Controls.Add( _FloatFormatCombo );

            _FullPagePanel                 = new FullPagePanel( this );
            _FullPagePanel.BackColor       = SystemColors.Window;
            _FullPagePanel.Dock            = DockStyle.Fill;

            _SingleStepperPanel            = new DebuggerPanel();
            _SingleStepperPanel.Dock       = DockStyle.Fill;

            _StatusLabel                   = new Label();
            _StatusLabel.Dock              = DockStyle.Fill;
            _StatusLabel.TextAlign         = System.Drawing.ContentAlignment.MiddleCenter;
            _StatusLabel.Font              = new System.Drawing.Font( new FontFamily( "Arial" ), 12.0f );

            _DebuggerSelect = new CheckBox();
            _DebuggerSelect.Location = new Point(_FloatFormatCombo.Width + _FloatFormatCombo.Location.X + 20, 10);
            _DebuggerSelect.Text = Loc.Get("DebuggerSelect");
            _DebuggerSelect.Width = 500;
            // The checkbox state is kept in the options key as 1 or 0, and defaults to 1 (checked)
            // when no value is stored.
            _DebuggerSelect.Checked = (int)_MainWindow.OptionsKey.GetValue("DebuggerSelect", 1) == 1;
            _DebuggerSelect.CheckedChanged += new EventHandler(_DebuggerSelect_CheckedChanged);
            // SetLabel at the end of the constructor disables the checkbox again, whatever this
            // call decides.
            SelectDebugger(false);
            _ControlPanel.Controls.Add(_DebuggerSelect);
            
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Controls.Add(_FullPagePanel);
            this.Controls.Add(_SingleStepperPanel);
            this.Controls.Add(_StatusLabel);
            this.Controls.Add( _ControlPanel );
            SetLabel(Loc.Get("InitialStateMessage"));
        }

        /// <summary>
        /// Stores the new choice and re-runs panel selection without hiding the label, so a status
        /// message that is showing stays in place.
        /// </summary>
        private void _DebuggerSelect_CheckedChanged(object sender, EventArgs e)
        {
            _MainWindow.OptionsKey.SetValue("DebuggerSelect", _DebuggerSelect.Checked ? 1 : 0);
            SelectDebugger(false);
        }

        /// <summary>
        /// Follows a link to another debug state and keeps the current one on the stack so Back
        /// returns to it; targets of other types are ignored. Unlike the Debug* methods, it neither
        /// clears history nor brings the tab forward.
        /// </summary>
        public void LaunchLink( object target )
        {
            Type targetType;

            targetType = target.GetType();
            if( targetType == typeof( VSState ) || targetType == typeof( PixelHistoryState ) || targetType == typeof( PSState ) )
            {
                _StateRecord.Push( _CurrentState );
                _BackButton.Enabled = _StateRecord.Count > 0;
                _CurrentState = target;
                UpdateContents();
            }
        }

        /// <summary>
        /// Brings this debugger to the front: first by selecting the tab page that directly
        /// contains it, otherwise by activating the MDI child window three parent levels up. The
        /// casts assume the top-level control is an MDI form whose children are all View instances.
        /// </summary>
        private void MakeTabVisible()
        {
            bool foundTabPage = false;

            foreach( TabPage current in _ParentView.Tabs.TabPages )
            {
                if( current == Parent )
                {
                    _ParentView.Tabs.SelectedTab = current;
                    foundTabPage = true;
                    break;
                }
            }

            if( !foundTabPage )
            {
                foreach( System.Windows.Forms.Form current in ((System.Windows.Forms.Form) TopLevelControl).MdiChildren )
                {
                    View currentView = (View) current;
                    if( currentView == Parent.Parent.Parent )
                    {
                        currentView.Activate();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each Debug* entry point starts a new history: the Back stack is cleared before the new
        /// state is set, then UpdateContents fetches its data.
        /// </summary>
        public void DebugPixelHistory( int eventID, int x, int y, int surface )
        {
            MakeTabVisible();

            _StateRecord.Clear();
            _BackButton.Enabled = false;
            _CurrentState       = new PixelHistoryState( eventID, x, y, surface );

            UpdateContents();
        }

        public void DebugVertex( int eventID, int vertex )
        {
            MakeTabVisible();

            _StateRecord.Clear();
            _BackButton.Enabled = false;
            _CurrentState       = new VSState( eventID, vertex, false );

            UpdateContents();
        }

        public void DebugPixel( int eventID, int triangle, int x, int y )
        {
            MakeTabVisible();

            _StateRecord.Clear();
            _BackButton.Enabled = false;
            _CurrentState       = new PSState( eventID, triangle, x, y );

            UpdateContents();
        }

        /// <summary>
        /// Dispatches on the type of _CurrentState. For each request it first shows a status
        /// message and forces a repaint with Update, since the GpuDoc call that follows may take
        /// time; if that call returns null, the message stays up. Without a connection to the
        /// target, only the run-analysis message is shown.
        /// </summary>
        public void UpdateContents()
        {
            Type       currentStateType;
            VSState    vsState;
            RawMesh    data;
            int[]      indices;
            int        i;
            uint[]     vertexShaderData  = null;
            PixelHistoryState psh;
            string     surface;
            uint[]     pixelHistoryData  = null;
            PSState    psState;
            uint[]     pixelShaderData   = null;
            string[] idStrings;

            currentStateType = _CurrentState.GetType();
            if( currentStateType == typeof( Initial ) )
            {
                SetLabel( Loc.Get( "InitialStateMessage" ) );
                this.Update();
            }
            else if( currentStateType == typeof( VSState ) )
            {
                if( !_MainWindow.Pixie.IsConnected )
                {
                    SetLabel( Loc.Get( "RunAnalysisToView" ) );
                    this.Update();
                    return;
                }

                vsState = (VSState) _CurrentState;

                if( vsState.VertexIsIndex )
                {
                    // Both branches build the same ID and differ only in the label; the numbers
                    // are the values from before the index lookup below.
                    idStrings = new string[] {Loc.Get("GPUEvent"), ": ", vsState.EventID.ToString(),",  ", Loc.Get("VertexIndex")," ", vsState.Vertex.ToString()};                    
                    _IDString = System.String.Concat(idStrings);
                    SetLabel( String.Format( Loc.Get( "RequestVertexIndexDebug" ), vsState.EventID, vsState.Vertex ) );
                }
                else
                {
                    idStrings = new string[] {Loc.Get("GPUEvent"), ": ", vsState.EventID.ToString(),",  ", Loc.Get("Vertex")," ", vsState.Vertex.ToString()};                    
                    _IDString = System.String.Concat(idStrings);

                    SetLabel( String.Format( Loc.Get( "RequestVertexDebug" ), vsState.EventID, vsState.Vertex ) );
                }
                this.Update();

                // Turns an index-buffer value into a vertex position by taking the first position
                // in the mesh's index list that holds the value. With indices {4, 7, 7, 2} and
                // Vertex 7, Vertex becomes 1 and VertexIsIndex false, so a later refresh of the
                // same state skips the search. A missing mesh returns with the message still
                // shown; a null index list or an absent value throws.
                if( vsState.VertexIsIndex )
                {
                    data = _Document.GetMesh( vsState.EventID );
                    if(data == null)
                    {
                        return;
                    }
                    indices = data.Indices;
                    if( indices != null )
                    {
                        for( i = 0; i < indices.Length; i++ )
                        {
                            if( indices[i] == vsState.Vertex )
                            {
                                vsState.VertexIsIndex = false;
                                vsState.Vertex        = i;
                                break;
                            }
                        }
                    }
                    if( vsState.VertexIsIndex )
                    {
                        throw new ApplicationException( String.Format( "Could not find index {0} in primitive {1}", vsState.Vertex, vsState.EventID ) );
                    }
                }

                // The decoded trace is stored before InitializeDebuggerPanels runs, because that
                // method reads Source and Instructions through WriteShaderTrace.
                vertexShaderData = _Document.GetVertexShaderData( vsState.EventID, vsState.Vertex );
                if( vertexShaderData != null )
                {
                    SetVertexShaderData( vertexShaderData );
                    InitializeDebuggerPanels();
                }
            }
            else if( currentStateType == typeof( PixelHistoryState ) )
            {
                if( !_MainWindow.Pixie.IsConnected )
                {
                    SetLabel( Loc.Get( "RunAnalysisToView" ) );
                    this.Update();
                    return;
                }

                psh     = (PixelHistoryState) _CurrentState;
                surface = String.Empty;

                // A surface code outside 0 to 4 leaves the name empty in IDString.
                switch( psh.Surface )
                {
                    case 0:
                        {
                            surface = Loc.Get( "RT0" );
                            break;
                        }
                    case 1:
                        {
                            surface = Loc.Get( "RT1" );
                            break;
                        }
                    case 2:
                        {
                            surface = Loc.Get( "RT2" );
                            break;
                        }
                    case 3:
                        {
                            surface = Loc.Get( "RT3" );
                            break;
                        }
                    case 4:
                        {
                            surface = Loc.Get( "DepthBuffer" );
                            break;
                        }
                }

                idStrings = new string[] {Loc.Get("GPUEvent"), ": ", psh.EventID.ToString(),",  ", Loc.Get("Pixel")," ", psh.X.ToString(),",",psh.Y.ToString()," in ", surface};
               _IDString = System.String.Concat(idStrings);
                SetLabel( String.Format( Loc.Get( "RequestPixelHistory" ), psh.EventID, psh.X, psh.Y ) );
                this.Update();

                // Pixel history goes only to the full-page panel; SelectDebugger keeps the
                // checkbox disabled for this state, so the single-step panel is never chosen.
                pixelHistoryData = _Document.GetPixelHistoryData( psh.EventID, psh.X, psh.Y, psh.Surface );
                if( pixelHistoryData != null )
                {
                    SetPixelHistoryData( pixelHistoryData );
                    _FullPagePanel.Initialize( _CurrentState );
                    SelectDebugger(true);
                }
            }
            else if( currentStateType == typeof( PSState ) )
            {
                if( !_MainWindow.Pixie.IsConnected )
                {
                    SetLabel( Loc.Get( "RunAnalysisToView" ) );
                    this.Update();
                    return;
                }

                psState = (PSState) _CurrentState;

                idStrings = new string[] {Loc.Get("GPUEvent"), ": ", psState.EventID.ToString(),",  ", Loc.Get("Primitive")," ", psState.Triangle.ToString()," at pixel ", psState.X.ToString(),",",psState.Y.ToString()};
                _IDString = System.String.Concat(idStrings);
                SetLabel( String.Format( Loc.Get( "RequestPixelDebug" ), psState.EventID, psState.Triangle, psState.X, psState.Y ) );
                this.Update();

                pixelShaderData = _Document.GetPixelShaderData( psState.EventID, psState.Triangle, psState.X, psState.Y );
                if( pixelShaderData != null )
                {
                    SetPixelShaderData( pixelShaderData );
                    InitializeDebuggerPanels();

                }
            }
        }

        /// <summary>
        /// Always initializes the full-page panel. Any exception while building or setting the XML
        /// trace marks the single-step panel unusable instead of propagating. The finally block
        /// selects a panel in either case, so a failed trace still leaves the full-page view
        /// showing.
        /// </summary>
        private void InitializeDebuggerPanels()
        {
            _FullPagePanel.Initialize( _CurrentState );

            try {
                try {   
                    _SingleStepperPanel.SetTrace( GetShaderTrace(), this );
                    _SingleStepperPanelDisabled = false;
               }
               catch {
                   _SingleStepperPanelDisabled = true;
               }
            }
            finally {
                SelectDebugger(true);
            }
        }

        /// <summary>
        /// Reads zero-terminated 8-bit text packed four characters per uint, most significant byte
        /// first, starting at word Read, and splits it on '\n' into destination. Only text ended by
        /// a newline is added. Returns the index of the word after the one holding the zero; for
        /// example, words 0x41420A43 and 0x0A000000 add "AB" and "C" and return Read + 2.
        /// </summary>
        private int ExtractStrings( uint[] buffer, int Read, ArrayList destination )
        {
            StringBuilder builder;
            char          character;

            builder = new StringBuilder();
            for( ; ; )
            {
                character = (char) ((buffer[Read] >> 24) & 255);
                if( character == 0 || character == '\n' )
                {
                    if( character == 0 )
                    {
                        return Read + 1;
                    }
                    destination.Add( builder.ToString() );
                    builder.Remove( 0, builder.Length );
                }
                else
                {
                    builder.Append( character );
                }

                character = (char) ((buffer[Read] >> 16) & 255);
                if( character == 0 || character == '\n' )
                {
                    if( character == 0 )
                    {
                        return Read + 1;
                    }
                    destination.Add( builder.ToString() );
                    builder.Remove( 0, builder.Length );
                }
                else
                {
                    builder.Append( character );
                }

                character = (char) ((buffer[Read] >> 8) & 255);
                if( character == 0 || character == '\n' )
                {
                    if( character == 0 )
                    {
                        return Read + 1;
                    }
                    destination.Add( builder.ToString() );
                    builder.Remove( 0, builder.Length );
                }
                else
                {
                    builder.Append( character );
                }

                character = (char) ((buffer[Read] >> 0) & 255);
                if( character == 0 || character == '\n' )
                {
                    if( character == 0 )
                    {
                        return Read + 1;
                    }
                    destination.Add( builder.ToString() );
                    builder.Remove( 0, builder.Length );
                }
                else
                {
                    builder.Append( character );
                }

                Read++;
            }
        }

        /// <summary>
        /// Reads one zero-terminated string packed the same way and leaves Read at the word after
        /// the one holding the terminator. Read is advanced before the loop, which then indexes
        /// Read - 1: with Read 5 and word 5 equal to 0x52300000, the result is "R0" and Read
        /// becomes 6. Four non-zero characters carry the string into the next word.
        /// </summary>
        private string ExtractString( uint[] buffer, ref int Read )
        {
            StringBuilder buffer_sb;
            char          character;

            buffer_sb = new StringBuilder();

            Read = Read + 1;
            for( ; ; )
            {
                character = (char)((buffer[Read-1] >> 24) & 255);
                if( character == 0 )
                {
                    return buffer_sb.ToString();
                }
                buffer_sb.Append( character );

                character = (char)((buffer[Read-1] >> 16) & 255);
                if( character == 0 )
                {
                    return buffer_sb.ToString();
                }
                buffer_sb.Append( character );

                character = (char)((buffer[Read-1] >> 8) & 255);
                if( character == 0 )
                {
                    return buffer_sb.ToString();
                }
                buffer_sb.Append( character );

                character = (char)((buffer[Read-1]) & 255) ;
                if( character == 0 )
                {
                    return buffer_sb.ToString();
                }
                buffer_sb.Append( character );

                Read = Read + 1;
            }
        }
        /// <summary>
        /// Reinterprets the bits of data as an IEEE single by laying them out least significant
        /// byte first for BitConverter; on a little-endian machine 0x3F800000 yields 1.0f.
        /// </summary>
        [CLSCompliant(false)]
        public float FloatFromUint( uint data )
        {
            byte [] packedBytes = new byte[4];

            packedBytes[3] = (byte)((data >> 24) & 255);
            packedBytes[2] = (byte)((data >> 16) & 255);
            packedBytes[1] = (byte)((data >> 8) & 255);
            packedBytes[0] = (byte)((data >> 0) & 255);

            return BitConverter.ToSingle(packedBytes, 0);
        }

        /// <summary>
        /// Word 0 is the operation count, and each operation takes the next 20 words: 0-1 the final
        /// colour's high and low words, 2 primitive, 3 triangle, 4 event, 5 flags, 6-10 the shader
        /// alpha, red, green, blue and depth as float bits, 11 format, 12 depth, 13 stencil, 14
        /// kill reason, 15-18 vertex indices; word 19 is not read.
        /// </summary>
        [CLSCompliant(false)]
        public void SetPixelHistoryData( uint[] buffer )
        {
            int         i;
            int         opCount;
            int         position;
            PixelHistoryOperation operation;

            _Instructions.Clear();

            opCount = (int)buffer[0];
            position = 1;
            for( i = 0 ; i < opCount ; i++ )
            {
                // Stops early when the buffer is too short for a whole record. With a count of 2
                // and a 40-word buffer, the first record at 1 fits (1 + 20 = 21), but the second
                // at 21 would need 41 words, so only one operation is kept.
                if( position + 20 > buffer.Length )
                    break;

                operation               = new PixelHistoryOperation();
                operation.Primitive     = (int)buffer[position + 2];
                operation.Triangle      = (int)buffer[position + 3];
                operation.Event         = (PixelHistoryEvent)(int)buffer[position + 4];
                operation.Flags         = (int)buffer[position + 5];
                operation.ShaderAlpha   = FloatFromUint( buffer[position + 6] );
                operation.ShaderRed     = FloatFromUint( buffer[position + 7] );
                operation.ShaderGreen   = FloatFromUint( buffer[position + 8] );
                operation.ShaderBlue    = FloatFromUint( buffer[position + 9] );
                operation.ShaderDepth   = FloatFromUint( buffer[position + 10]);
                operation.FinalFormat   = (int)buffer[position + 11];
                // Word 0 is the high half: words 0x00000001 and 0x00000002 give
                // 0x0000000100000002. The word is widened to long before the shift, so no bits are
                // lost.
                operation.FinalColor    = ((long)buffer[position]<<32) + buffer[position+1];
                operation.FinalDepth    = FloatFromUint( buffer[position + 12]);
                operation.FinalStencil  = (int)buffer[position + 13];
                operation.KillReason    = (int)buffer[position + 14];
                for(int j = 0; j < 4; ++j)
                {
                    operation.Vertex[j] = (int)buffer[position + 15 + j];
                }

                // The shader brush uses only RGB, clamped by ScaleSat; the black final brush is a
                // default that SetFinalScreenBrush then replaces.
                operation.FinalScreenBrush = Brushes.Black;
                operation.ShaderScreenBrush = new SolidBrush(Color.FromArgb(ScaleSat(operation.ShaderRed),
                                                                            ScaleSat(operation.ShaderGreen),
                                                                            ScaleSat(operation.ShaderBlue)));
                  operation.SetFinalScreenBrush();
                _Instructions.Add( operation );

                position += 20;
            }
        }

        /// <summary>
        /// Scales a 0..1 colour component to 0..255, truncates and clamps: 0.5 gives 127 and 1.2
        /// gives 255. NaN does not compare, so it is mapped by its sign bit instead: 0 when the bit
        /// is set, 255 otherwise.
        /// </summary>
        int ScaleSat(float component)
        {
            if( float.IsNaN( component ) )
            {
                uint u;

                u = FormatUtil.Bits(component);
                if( (u & 0x80000000) != 0 )
                {
                    return 0;
                }
                return 255;
            }
            int  value;

            value = (int)(component * 255.0);
            return Math.Max( 0, Math.Min( 255, value ) );
        }

        [CLSCompliant(false)]
        public void SetVertexShaderData( uint[] buffer )
        {
            SetShaderData( buffer, false );
        }

        [CLSCompliant(false)]
        public void SetPixelShaderData( uint[] buffer )
        {
            SetShaderData( buffer, true );
        }

        /// <summary>
        /// Parses a stream of tagged records, each starting with a ShaderDebug word. Register
        /// records attach to the most recently read Instruction record, so an instruction must come
        /// before its registers. Source, Instructions and both PDB hints are reset first. Parsing
        /// ends at a Success tag or at the end of the buffer; tag 0 is skipped as filler, and an
        /// unknown tag throws ArgumentException.
        /// </summary>
        [CLSCompliant(false)]
        public void SetShaderData( uint[] buffer, bool isPixelShader )
        {
            int         length;
            int         i;
            Instruction instruction = null;
            Register    parameter = null;
            bool        quit = false;

            length = buffer.Length;

            _Source.Clear();
            _Instructions.Clear();
            _ShaderPDBPathHint = null;
            _ShaderPDBHint = null;
            i = 0;
            while( i < length )
            {
                switch( (ShaderDebug)buffer[i++] )
                {
                    case ShaderDebug.Disassembly:
                    {
                        i = ExtractStrings( buffer, i, _Source);
                        break;
                    }
                    // Four payload words follow in order: start, length, control-flow flag
                    // (nonzero means true) and slot.
                    case ShaderDebug.Instruction:
                    {
                        instruction = new Instruction();
                        instruction.Start = (int)buffer[i++];
                        instruction.Length = (int)buffer[i++];
                        instruction.IsControlFlow = !( buffer[i++] == 0 );
                        instruction.Slot = (int)buffer[i++];
                        _Instructions.Add( instruction );

                        break;
                    }
                    // Name string, then flags word, then one value word if _OneValue is set,
                    // otherwise four words for x, y, z and w.
                    case ShaderDebug.InputRegister:
                    {
                        parameter       = new Register();
                        parameter.Name  = ExtractString( buffer, ref i );
                        parameter.Flags = buffer[i++];

                        if( (parameter.Flags & _OneValue) != 0 )
                        {
                            parameter.X = buffer[i++];
                        }
                        else
                        {
                            parameter.X = buffer[i++];
                            parameter.Y = buffer[i++];
                            parameter.Z = buffer[i++];
                            parameter.W = buffer[i++];
                        }

                        instruction.Inputs.Add( parameter );
                        break;
                    }
                    case ShaderDebug.OutputRegister:
                    {
                        parameter       = new Register();
                        parameter.Name  = ExtractString( buffer, ref i );
                        parameter.Flags = buffer[i++];

                        if( (parameter.Flags & _OneValue) != 0 )
                        {
                            parameter.X = buffer[i++];
                        }
                        else
                        {
                            parameter.X = buffer[i++];
                            parameter.Y = buffer[i++];
                            parameter.Z = buffer[i++];
                            parameter.W = buffer[i++];
                        }

                        instruction.Outputs.Add( parameter );
                        break;
                    }
                    case ShaderDebug.Success:
                    {
                        quit = true;
                        break;
                    }
                    // Three words printed as 8-digit lowercase hex numbers joined by dashes;
                    // WriteShaderTrace writes the result as the pdbHint attribute.
                    case ShaderDebug.PDBHint:
                    {
                        uint a,b,c;
                        a = buffer[i++];
                        b = buffer[i++];
                        c = buffer[i++];
                        _ShaderPDBHint = String.Format("{0:x8}-{1:x8}-{2:x8}", a,b,c);
                        break;
                    }
                    case ShaderDebug.PDBPathHint:
                    {
                        _ShaderPDBPathHint = ExtractString( buffer, ref i );
                        break;
                    }
                    // A zero tag carries no payload and is passed over.
                    case (ShaderDebug)0:
                    {
                        break;
                    }
                    default:
                    {
                        throw new ArgumentException( "Shader debug callback passed bad data." );
                    }
                }

                // Success ends parsing even if words remain in the buffer.
                if( quit )
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the XML that WriteShaderTrace produces as a string, for the single-step panel.
        /// </summary>
        private string GetShaderTrace()
        {
            StringWriter textWriter;

            textWriter = new StringWriter();
            WriteShaderTrace( textWriter );
            return textWriter.ToString();
        }

        /// <summary>
        /// Writes a shaderDebugPackage element with optional pdbHint and pdbPathHint attributes, a
        /// disassembly element, and a trace element with one instruction element per decoded step.
        /// It reads Source and Instructions as filled by SetShaderData, so it must run after that
        /// call.
        /// </summary>
        internal void WriteShaderTrace( TextWriter textWriter )
        {
            XmlTextWriter writer;
            bool          isPixelShader;

            writer = new XmlTextWriter( textWriter );
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument( true );

            writer.WriteStartElement( "shaderDebugPackage" );

            if( ShaderPDBHint != null )
                writer.WriteAttributeString( "pdbHint", ShaderPDBHint);

            if( ShaderPDBPathHint != null )
                writer.WriteAttributeString( "pdbPathHint", ShaderPDBPathHint);

            // Any state other than VSState is written as a pixel shader, including the Initial
            // state.
            isPixelShader = ( CurrentState.GetType() != typeof( VSState ) );
            writer.WriteAttributeString("shaderType", isPixelShader ? "ps": "vs");
            writer.WriteStartElement( "disassembly" );

            // The disassembly text starts with a shader version line and a config line, followed
            // by each source line, all ended with CR LF.
            if( isPixelShader )
            {
                writer.WriteString( "xps_3_0\r\n" );
            }
            else
            {
                writer.WriteString( "xvs_3_0\r\n" );
            }

            writer.WriteString( "    config AutoSerialize=false\r\n" );

            foreach( string text in Source )
            {
                writer.WriteString( text );
                writer.WriteString( "\r\n" );
            }

            writer.WriteEndElement(); // disassembly

            writer.WriteStartElement( "trace" );

            // IsControlFlow is written only when true; PC comes from the instruction's Slot.
            foreach( Instruction instruction in Instructions )
            {
                writer.WriteStartElement( "instruction" );
                if( instruction.IsControlFlow )
                    writer.WriteAttributeString( "IsControlFlow", instruction.IsControlFlow.ToString() );

                writer.WriteAttributeString( "PC", instruction.Slot.ToString() );

                WriteRegisters( writer, "inputs", instruction.Inputs );
                WriteRegisters( writer, "outputs", instruction.Outputs );

                writer.WriteEndElement(); // instruction
            }
            
            writer.WriteEndElement(); // trace

            writer.WriteEndElement(); // shaderDebugPackage

            writer.WriteEndDocument();
        }

        /// <summary>
        /// Writes a register list only when it is non-empty, with one register element per register
        /// giving its name and enabled components. The _ShowHex bit is cleared first, so values in
        /// the trace are written in decimal; y, z and w are considered only for four-value
        /// registers.
        /// </summary>
        void WriteRegisters( XmlTextWriter writer, string localName, ArrayList registers )
        {
            if( registers.Count > 0 )
            {
                writer.WriteStartElement( localName );
                foreach( Register register in registers )
                {
                    uint flags;
                    
                    writer.WriteStartElement( "register" );
                    writer.WriteAttributeString( "name", register.Name );

                    flags = register.Flags & ~(uint)(_ShowHex);

                    if( (flags & _EnableX) != 0 )
                        writer.WriteAttributeString( "x", FormatValue( register.X, flags ) );

                    if( (flags & _OneValue) == 0 )
                    {
                        if( (flags & _EnableY) != 0 )
                            writer.WriteAttributeString( "y", FormatValue( register.Y, flags ) );
                        if( (flags & _EnableZ) != 0 )
                            writer.WriteAttributeString( "z", FormatValue( register.Z, flags ) );
                        if( (flags & _EnableW) != 0 )
                            writer.WriteAttributeString( "w", FormatValue( register.W, flags ) );
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Chooses how to read the raw bits from the flags: _IsDWORD as unsigned, _IsINT as signed,
        /// otherwise as float, each by reinterpreting the same 32 bits. For example, 0xFFFFFFFF is
        /// 4294967295 as a DWORD and -1 as an INT, and 0x3F800000 is 1 as a float. _ShowHex gives
        /// eight hex digits prefixed with 0x.
        /// </summary>
        private unsafe string FormatValue( uint value, uint flags )
        {
            if( (flags & _IsDWORD) != 0 )
            {
                if( ( flags & _ShowHex ) != 0 )
                    return "0x" + value.ToString("x8");
                else
                    return value.ToString( "g" );
            }
            else if( (flags & _IsINT) != 0 )
            {
                int i = *(int*)&value;

                if( ( flags & _ShowHex ) != 0 )
                    return "0x" + i.ToString("x8");
                else
                    return i.ToString( "g" );
            }
            else
            {
                // Float values are passed to FormatUtil with the Default style.
                float f = *(float*)&value;

                return FormatUtil.ToString( f, (int) FloatFormatEnum.Default );
            }
        }

        /// <summary>
        /// Picks which view to show. With hideLabel false and the status label visible, it only
        /// disables the checkbox and leaves the label in place; the data-loading paths pass true so
        /// the label is replaced. A pixel-history state disables the checkbox, which through
        /// ShouldShowSingleStepper forces the full-page view.
        /// </summary>
        private void SelectDebugger(bool hideLabel)
        {
            if( (!hideLabel && _StatusLabel.Visible == true))
            {
                _DebuggerSelect.Enabled = false;
                return;
            }

            if ( CurrentState.GetType() == typeof( PixelHistoryState ) )
                _DebuggerSelect.Enabled = false;
            else
                _DebuggerSelect.Enabled = true;
            
            if ( ShouldShowSingleStepper() )
                SetSingleStepper( );
            else
                SetFullPage( );          
        }

        /// <summary>
        /// All three must hold: the checkbox is enabled (not pixel history and not behind the
        /// label), the user has checked it, and the last trace was set on the single-step panel
        /// without throwing.
        /// </summary>
        private bool ShouldShowSingleStepper()
        {
            return _DebuggerSelect.Enabled && _DebuggerSelect.Checked && !_SingleStepperPanelDisabled;
        }

        private void SetFullPage()
        {
            _StatusLabel.Visible = false;
            _FullPagePanel.Visible = true;
            _SingleStepperPanel.Visible = false;
        }

        /// <summary>
        /// Shows only the status label and disables the debugger checkbox, since neither panel then
        /// has data to choose between.
        /// </summary>
        private void SetLabel( string text )
        {
            _StatusLabel.Visible = true;
            _FullPagePanel.Visible = false;
            _SingleStepperPanel.Visible = false;
            _StatusLabel.Text      = text;
            _DebuggerSelect.Enabled = false;

        }

        private void SetSingleStepper( )
        {
            _StatusLabel.Visible = false;
            _FullPagePanel.Visible = false;
            _SingleStepperPanel.Visible = true;
        }


        /// <summary>
        /// Acts only while this debugger's tab is the selected page of its tab control, and only on
        /// RedrawAll. Invoke runs UpdateContents on the control's UI thread, as WinForms controls
        /// require, and waits for it to finish.
        /// </summary>
        public void ReceiveEvent( BCEvent thisEvent, TreeGridRow row, float cursorValue )
        {
            if ((Parent == null) || (Parent.Parent == null) || (((TabControl) Parent.Parent).SelectedTab != Parent))
                return;

            if ( thisEvent == BCEvent.RedrawAll )
                Invoke( new MethodInvoker( UpdateContents ) );
        }

        /// <summary>
        /// Pops the previous state and reloads it; the button is disabled once the stack is empty.
        /// </summary>
        private void _BackButton_Click(object sender, EventArgs e)
        {
            if( _StateRecord.Count > 0 )
            {
                _CurrentState       = _StateRecord.Pop();
                _BackButton.Enabled = _StateRecord.Count > 0;
                UpdateContents();
            }
        }

        /// <summary>
        /// SelectedIndex follows FloatFormatEnum order. The single-step panel can reformat in
        /// place; otherwise UpdateContents rebuilds the whole view and fetches the data again.
        /// </summary>
        private void FloatFormatCombo_SelectionChangeCommitted(object sender, EventArgs e)
        {
            _FloatFormat = (FloatFormatEnum) _FloatFormatCombo.SelectedIndex;

            if( ShouldShowSingleStepper() && CurrentState.GetType() != typeof( PixelHistoryState ) )
            {
                    _SingleStepperPanel.HandleFormatChange();
            }
            else
            {
                UpdateContents();
            }
        }

        /// <summary>
        /// Copies the current state to the clipboard as XML: the shader trace for vertex and pixel
        /// requests, the pixel history for history requests; any other state yields an empty
        /// string.
        /// </summary>
        internal void CopyStateText()
        {
            StringWriter textWriter;
            Type currentStateType = _CurrentState.GetType();
            textWriter = new StringWriter();
            if( currentStateType == typeof( VSState ) || currentStateType == typeof( PSState ) )
            {
                WriteShaderTrace(textWriter);
            }
            else if( currentStateType == typeof( PixelHistoryState ) )
            {
                WritePixelHistoryState(textWriter);
            }

            Clipboard.SetText(textWriter.ToString());
        }
        
        /// <summary>
        /// Writes one operation element per PixelHistoryOperation in Instructions, so it must run
        /// after SetPixelHistoryData. Colour, depth and stencil elements appear only when their
        /// flag bit is set, and float values follow the current FloatFormat.
        /// </summary>
        private void WritePixelHistoryState( TextWriter textWriter )
        {
            const int finalColorFlag   = 0x00000100;
            const int finalDepthFlag   = 0x00000200;
            const int finalStencilFlag = 0x00000400;

            XmlTextWriter writer;

            writer = new XmlTextWriter( textWriter );
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument( true );

            writer.WriteStartElement( "pixelHistory" );

            foreach( PixelHistoryOperation instruction in Instructions )
            {
                writer.WriteStartElement( "operation" );

                writer.WriteElementString( "Event", instruction.Event.ToString() );

                switch( instruction.Event )
                {
                    // Events without a primitive (initial contents, CPU or other writes,
                    // render-target changes) carry only final framebuffer values.
                    case PixelHistoryEvent.PIXEvent_Initial :
                    case PixelHistoryEvent.PIXEvent_CpuOrOtherModification :
                    case PixelHistoryEvent.PIXEvent_RenderTargetChange:
                    {
                        if( ( instruction.Flags & finalColorFlag ) != 0 )
                        {
                            writer.WriteElementString("FinalColor",instruction.FinalColorString());
                        }
                        if( ( instruction.Flags & finalDepthFlag ) != 0 )
                        {
                            writer.WriteElementString("FinalDepth",FormatUtil.ToString(instruction.FinalDepth, (int)FloatFormat));
                        }
                        if( ( instruction.Flags & finalStencilFlag ) != 0 )
                        {
                            writer.WriteElementString("FinalStencil",FormatUtil.ToString((float)instruction.FinalStencil, (int)FloatFormat));
                        }
                        break;
                    }
                    case PixelHistoryEvent.PIXEvent_DrawPrimitive:
                    case PixelHistoryEvent.PIXEvent_DrawPrimitiveUP:
                    case PixelHistoryEvent.PIXEvent_DrawIndexedPrimitive:
                    case PixelHistoryEvent.PIXEvent_Clear:
                    case PixelHistoryEvent.PIXEvent_DrawIndexedPrimitiveUP:
                    case PixelHistoryEvent.PIXEvent_DrawVertices:
                    case PixelHistoryEvent.PIXEvent_DrawIndexedVertices:
                    case PixelHistoryEvent.PIXEvent_Resolve:
                    {
                        writer.WriteElementString("PrimitiveElement",instruction.Triangle.ToString());

                        // Vertex indices are listed space-separated up to the first -1; {3, 4, 5,
                        // -1} gives "3 4 5".
                        StringBuilder vertices = new StringBuilder();
                        for( int i=0; i<4; ++i )
                        {
                            float fvert = instruction.Vertex[i];
                            if(fvert==-1.0f) break;
                            if(i>0) vertices.Append(' ');
                            vertices.Append(fvert.ToString());
                        }
                        writer.WriteElementString("PrimitiveVertexIndices",vertices.ToString());

                        if( ( instruction.Flags & finalColorFlag ) != 0 )
                        {
                            writer.WriteElementString("ShaderColorAlpha",FormatUtil.ToString(instruction.ShaderAlpha, (int)FloatFormat));
                            writer.WriteElementString("ShaderColorRed"  ,FormatUtil.ToString(instruction.ShaderRed, (int)FloatFormat));
                            writer.WriteElementString("ShaderColorGreen",FormatUtil.ToString(instruction.ShaderGreen, (int)FloatFormat));
                            writer.WriteElementString("ShaderColorBlue" ,FormatUtil.ToString(instruction.ShaderBlue, (int)FloatFormat));
                            writer.WriteElementString("FramebufferColor",instruction.FinalColorString());
                        }
                        if( ( instruction.Flags & finalDepthFlag ) != 0 )
                        {
                            writer.WriteElementString("ShaderDepth"    ,FormatUtil.ToString(instruction.ShaderDepth, (int)FloatFormat));
                        }
                        if( ( instruction.Flags & finalStencilFlag ) != 0 )
                        {
                            writer.WriteElementString("FinalStencil",FormatUtil.ToString((float)instruction.FinalStencil, (int)FloatFormat));
                        }
                        // Each set bit from 0x01 to 0x40 adds its name, separated by spaces;
                        // KillReason 0x05 gives "DepthTest AlphaTest". Bits above 0x40 are not
                        // listed.
                        if( instruction.KillReason != 0 )
                        {
                            StringBuilder kr = new StringBuilder();
                            for(int i=1; i<=0x40; i<<= 1)
                            {
                                int mask = i & instruction.KillReason;
                                if(mask != 0)
                                {
                                        string killReason = string.Empty;
                                        switch(mask)
                                        {
                                            case 0x01: killReason = "DepthTest";        break;
                                            case 0x02: killReason = "StencilTest";      break;
                                            case 0x04: killReason = "AlphaTest";        break;
                                            case 0x08: killReason = "ShaderKill";       break;
                                            case 0x10: killReason = "ClipPlane";        break;
                                            case 0x20: killReason = "AlphaToMask";      break;
                                            case 0x40: killReason = "MultisampleMask";  break;
                                        }
                                        if(kr.Length > 0)
                                        {
                                            kr.Append(" ");
                                        }
                                        kr.Append(killReason);
                                }
                            }
                            writer.WriteElementString("KillReason",kr.ToString());
                        }
                        break;
                    }
                }
                writer.WriteEndElement(); // operation
            }
            
            writer.WriteEndElement(); // pixelHistory
        }
    }
}
