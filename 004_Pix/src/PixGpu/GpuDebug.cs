/*
 * Windows Forms controls for a GPU debugging view: a thumbnail that scales a texture image and
 * selects its entry in a combo box when clicked, a sortable warning record, a debugger panel and a
 * panel that skips background painting. The debugger keeps a current state object and a stack of
 * earlier states. Its Debug methods clear that stack, and LaunchLink pushes onto it.
 * UpdateContents then asks the GpuDoc for a packed uint buffer and parses it into source lines and
 * instruction or pixel-history records. Finally it hands the state to a full-page panel. A status
 * label takes the place of the page whenever no parsed data is on show.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using XDevkit;

namespace PixGpu
{
    /// <summary>
    /// A thumbnail is a panel displaying a label with information about a texture
    /// in addition to displaying the image itself resized so that both its dimensions
    /// fit in a preset maximum dimension.
    /// </summary>
    public class Thumbnail : Panel
    {
        /// <summary>
        /// The picture box fills the space above the label. Its size is set by SetSize.
        /// </summary>
        PictureBox _PictureBox;
        Label _Label;
        /// <summary>
        /// Position of this thumbnail's entry in _Target. A left click selects that entry.
        /// </summary>
        int _Index;
        /// <summary>
        /// Combo box that clicks are sent to. Selecting its entry raises its selection events
        /// instead of this panel raising its own.
        /// </summary>
        ComboBox _Target;
        uint _Uniqueness;
        int _Level;

        // Annoying: the VS IDE won't allow editing of setters/getters for Text and Image
        // in Panel so they have to be reimplemented as separate properties

        public string Caption
        {
            get { return _Label.Text; }
            set { _Label.Text = value; }
        }

        /// <summary>
        /// Must be set to the matching combo box position before the user clicks. Otherwise the
        /// wrong entry, or an out-of-range index, goes to the combo box.
        /// </summary>
        public int Index
        {
            get { return _Index; }
            set { _Index = value; }
        }

        public Image Display
        {
            get { return _PictureBox.Image; }
            set { _PictureBox.Image = value; }
        }

        [CLSCompliant(false)]
        public uint Uniqueness
        {
            get { return _Uniqueness; }
            set { _Uniqueness = value; }
        }
        
        public int Level
        {
            get { return _Level; }
            set { _Level = value; }
        }
    
        /// <summary>
        /// The label is added before the picture box and docked to the bottom. The picture box
        /// stays at the top-left corner. The starting height uses the two controls' default heights
        /// until SetSize resizes them.
        /// </summary>
        public Thumbnail(ComboBox target)
        {
            _Target = target;
            _PictureBox = new PictureBox();
            _PictureBox.Location = new Point(0, 0);
            _PictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            _PictureBox.BorderStyle = BorderStyle.Fixed3D;

            _Label = new Label();
            _Label.Location = new System.Drawing.Point(0, _PictureBox.Height);
            _Label.Font = new Font(new FontFamily("Times New Roman"), 8.0F);
            _Label.TextAlign = ContentAlignment.MiddleCenter;
            _Label.Dock = DockStyle.Bottom;

            Controls.Add(_Label);
            Controls.Add(_PictureBox);

            // Both child controls get the handler because they cover the panel, so a click never
            // reaches the panel itself.
            _PictureBox.MouseDown +=new MouseEventHandler(Thumbnail_MouseDown);
            _Label.MouseDown += new MouseEventHandler(Thumbnail_MouseDown);
            
            // Only a rough starting size. SetSize replaces it once an image is known.
            Height = _PictureBox.Height + _Label.Height;
        }

        /// <summary>
        /// Only the left button selects. Other buttons are ignored so that they can keep any
        /// default handling.
        /// </summary>
        private void Thumbnail_MouseDown(object sender, MouseEventArgs e)
        {
            // Forward this up the chain.
            if (e.Button == MouseButtons.Left)
               _Target.SelectedIndex = _Index;
        }

        /// <summary>
        /// Display must already hold an image, because its Width and Height are read at once. The
        /// panel always becomes maxSize wide and maxSize plus the label height tall, whatever the
        /// image's shape.
        /// </summary>
        public void SetSize(int maxSize)
        {
            Image originalImage = _PictureBox.Image;

            // Resize the image so that both its dimensions fit under the
            // parameter maxSize. At least one of the dimensions will
            // equal maxSize.
            if (originalImage.Height > originalImage.Width)
            {
                // Tall image: height is pinned to maxSize and width is scaled. For example,
                // 100x400 with maxSize 64 gives scale 0.16, so the picture box is 16x64.
                float scale = (float)maxSize / (float)originalImage.Height;
                _PictureBox.Height = maxSize;
                // The cast truncates, so a very narrow image could give 0 without the clamp below.
                _PictureBox.Width = (int)(originalImage.Width * scale);
                // Always reserve at least one horizontal pixel
                if (_PictureBox.Width < 1)
                    _PictureBox.Width = 1;
            }
            else
            {
                // Wide or square image: width is pinned. For example, 200x100 with maxSize 64
                // gives scale 0.32, so the picture box is 64x32. A square image also takes this
                // branch.
                float scale = (float)maxSize / (float)originalImage.Width;
 	            _PictureBox.Width = maxSize;
                _PictureBox.Height = (int)(originalImage.Height * scale);
                if (_PictureBox.Height < 1)
                    _PictureBox.Height = 1;
            }

            // The panel's size does not follow the picture box. The picture keeps its top-left
            // spot and any spare room stays empty.
            Width = maxSize;
            Height = maxSize + _Label.Height;
        }
    }

    /// <summary>
    /// Value type that sorts warnings first by EventID and then by Priority, both ascending, for
    /// example through ArrayList.Sort.
    /// </summary>
    public struct WarningItem : IComparable
    {
        public string Text;
        public int EventID;
        public int Priority;

        public WarningItem(string text, int eventID, int priority)
        {
            Text = text;
            EventID = eventID;
            Priority = priority;
        }

        /// <summary>
        /// Items (3,1), (2,5) and (2,0) sort as (2,0), (2,5), (3,1). Passing null or any
        /// non-WarningItem fails the type test and throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is WarningItem)
            {
                WarningItem item = (WarningItem)obj;

                int res = EventID.CompareTo(item.EventID);

                if (res != 0)
                    return res;

                return Priority.CompareTo(item.Priority);
            }

            throw new ArgumentException("object is not a WarningItem");
        }
    }

    /// <summary>
    /// Wrapper class that holds either a vertex shader or pixel shader debugger display.
    /// </summary>
    public class Debugger : Panel
    {
        /// <summary>
        /// Tag word that starts each record in a shader debug buffer. It tells the parser how many
        /// words and strings follow.
        /// </summary>
        public enum ShaderDebug
        {
            Disassembly = 1,
            Instruction = 2,
            InputRegister = 3,
            OutputRegister = 4,
            Success = 5,
        };

        /// <summary>
        /// Register flag bit. When it is set, the register record carries a single value word
        /// instead of four.
        /// </summary>
        const int _OneValue = 0x80;

        // Shader instructions, registers, etc.
        ArrayList _Source;
        /// <summary>
        /// Holds Instruction objects after a shader parse, or PixelHistoryOperation objects after a
        /// pixel-history parse. Each parse clears it first.
        /// </summary>
        ArrayList _Instructions;
        /// <summary>
        /// Heading text built by UpdateContents for the current state. It stays from the last
        /// request even if that request returned no buffer.
        /// </summary>
        string _IDString;

        Panel _ControlPanel;
        Button _BackButton;

        /// <summary>
        /// Page that shows parsed data. It is given the current state after each successful parse
        /// and reads Source, Instructions and IDString from this debugger.
        /// </summary>
        FullPagePanel _FullPagePanel;
        /// <summary>
        /// Added and hidden by SetLabel and SetFullPage, but no code here shows it.
        /// </summary>
        Panel _SingleStepperPanel;

        Label _StatusLabel;

        GpuView _ParentView;

        // Reference to the document used to request shader debugging data.
        GpuDoc _Document;
        /// <summary>
        /// Used only for its Pixie connection check before each data request.
        /// </summary>
        Pix.MainWindow _MainWindow;

        /// <summary>
        /// Return the source code for a shader.
        /// </summary>
        public ArrayList Source
        {
            get { return _Source; }
        }

        /// <summary>
        /// Return the list of instructions execuded for a shader.
        /// </summary>
        public ArrayList Instructions
        {
            get { return _Instructions; }
        }

        public string IDString
        {
            get { return _IDString; }
        }

        /// <summary>
        /// Identifies one pixel-shader run: event, primitive index and pixel position.
        /// UpdateContents matches it by exact type.
        /// </summary>
        public class PSState
        {
            public int EventID;
            public int Triangle;
            public int X;
            public int Y;
            public PSState(int eventID, int triangle, int x, int y)
            {
                EventID = eventID;
                Triangle = triangle;
                X = x;
                Y = y;
            }
        };
        /// <summary>
        /// Identifies one vertex-shader run by event and vertex index.
        /// </summary>
        public class VSState
        {
            public int EventID;
            public int Vertex;
            public VSState(int eventID, int vertex)
            {
                EventID = eventID;
                Vertex = vertex;
            }
        };
        /// <summary>
        /// Marker state with no data, shown before any debug request. It is also what Back
        /// eventually returns to after LaunchLink has been used from the start.
        /// </summary>
        public class Initial
        {
            public Initial()
            {
            }
        };
        /// <summary>
        /// Identifies a pixel-history request. Surface 0 to 3 picks a render target and 4 the depth
        /// buffer, as UpdateContents maps them.
        /// </summary>
        public class PixelHistoryState
        {
            public int EventID;
            public int X;
            public int Y;
            public int Surface;
            public PixelHistoryState(int eventID, int x, int y, int surface)
            {
                EventID = eventID;
                X = x;
                Y = y;
                Surface = surface;
            }
        };

        /// <summary>
        /// One shader instruction record. Its four number fields come from the four words after an
        /// Instruction tag. Register records that follow it in the buffer are added to Inputs or
        /// Outputs.
        /// </summary>
        public class Instruction
        {
            public int Start;
            public int Length;
            public bool IsControlFlow;
            public int Slot;
            public ArrayList Inputs;
            public ArrayList Outputs;
            public Instruction()
            {
                Inputs = new ArrayList();
                Outputs = new ArrayList();
            }
        };

        [CLSCompliant(false)]
        public class Register
        {
            public string Name;
            public uint Flags;
            public uint X;
            public uint Y;
            public uint Z;
            public uint W;
            public Register()
            {
            }
        };

        /// <summary>
        /// Always one of Initial, VSState, PSState or PixelHistoryState. UpdateContents compares
        /// exact types, so a subclass would match none of them.
        /// </summary>
        object _CurrentState;
        /// <summary>
        /// States that Back can return to. LaunchLink adds to it, and the Debug methods empty it.
        /// </summary>
        Stack _StateRecord;

        public object CurrentState
        {
            get { return _CurrentState; }
        }

        public Debugger(GpuView parentView, GpuDoc document, Pix.MainWindow mainWindow)
        {
            _ParentView = parentView;
            _Document = document;
            _MainWindow = mainWindow;

            _Source = new ArrayList();
            _Instructions = new ArrayList();
            _StateRecord = new Stack();
            // Starting in Initial means Back stays disabled until a LaunchLink pushes a state.
            _CurrentState = new Initial();

            _ControlPanel = new Panel();
            _ControlPanel.Height = 60;
            _ControlPanel.Dock = DockStyle.Top;
            _ControlPanel.BackColor = System.Drawing.SystemColors.Control;
            
            _BackButton = new Button();
            _BackButton.Location = new Point(10, 10);
            _BackButton.Text = Pix.Loc.Get("Back");
            _BackButton.Width = 75;
            _BackButton.FlatStyle = FlatStyle.System;
            _BackButton.Click += new EventHandler(_BackButton_Click);
            _BackButton.Enabled = false;
           
            _ControlPanel.Controls.Add(_BackButton);

            _FullPagePanel = new FullPagePanel(this);
            _FullPagePanel.BackColor = System.Drawing.SystemColors.Window;
            _FullPagePanel.Dock = DockStyle.Fill;

            _SingleStepperPanel = new Panel();
            _SingleStepperPanel.Dock = DockStyle.Fill;

            _StatusLabel = new Label();
            _StatusLabel.Dock = DockStyle.Fill;
            _StatusLabel.TextAlign = ContentAlignment.MiddleCenter;
            _StatusLabel.Font = new Font(new FontFamily("Arial"), 12.0F);


            // Fill-docked children are laid out in reverse order of adding, so the top-docked
            // control panel, added last, claims its strip first. The three fill controls share the
            // rest, and SetLabel or SetFullPage shows only one at a time.
            Dock = DockStyle.Fill;
            Controls.Add(_FullPagePanel);
            Controls.Add(_SingleStepperPanel);
            Controls.Add(_StatusLabel);
            Controls.Add(_ControlPanel);

            SetLabel(Pix.Loc.Get("InitialStateMessage"));
        }

        /// <summary>
        /// Why a pixel was discarded, as read from word 14 of each pixel-history record.
        /// </summary>
        public enum PixKillReason
        {
            PIXKillReason_None      = 0,                                                    
	        PIXKillReason_DepthTest = 1,
	        PIXKillReason_StencilTest = 2,
	        PIXKillReason_AlphaTest = 3,
	        PIXKillReason_AlphaKill = 4,
	        PIXKillReason_ClipPlane = 5
        };

        /// <summary>
        /// Kind of operation that touched the pixel, read from word 4 of each record. Values
        /// outside the list still cast without error.
        /// </summary>
        public enum PixelHistoryEvent
        { 
            PIXEvent_DrawPrimitive = 0,
	        PIXEvent_DrawPrimitiveUP = 1, 
	        PIXEvent_DrawIndexedPrimitive = 2, 
	        PIXEvent_Clear = 3, 
	        PIXEvent_Initial = 4, 
	        PIXEvent_CpuOrOtherModification = 5,
	        PIXEvent_RenderTargetChange = 6,
	        PIXEvent_DrawIndexedPrimitiveUP = 7,
	        PIXEvent_DrawVertices = 8,
	        PIXEvent_DrawIndexedVertices = 9,
	        PIXEvent_Resolve = 10,
        };
        /// <summary>
        /// One step in a pixel's history: the shader's output colour and depth, the stored result,
        /// and the discard reason. Brushes are prepared for drawing swatches.
        /// </summary>
        public class PixelHistoryOperation
        {
            public int Primitive;
            public int Triangle;
            public PixelHistoryEvent Event;

            public int Flags;

            public float ShaderAlpha;
            public float ShaderRed;
            public float ShaderGreen;
            public float ShaderBlue;
            public float ShaderDepth;

            public int FinalFormat;
            /// <summary>
            /// The high half holds the first record word and the low half the second, as
            /// SetPixelHistoryData packs them.
            /// </summary>
            public long FinalColor;
            public float FinalDepth;
            public int FinalStencil;
    
            public PixKillReason KillReason;

            public Brush ShaderScreenBrush;
            public Brush FinalScreenBrush;
            
            /// <summary>
            /// Splits FinalColor back into two words, low half first, and has the emulator decode
            /// them in FinalFormat. Each channel is scaled by 255 and clamped to 0..255, and alpha
            /// is dropped, so the brush is opaque. If decoding fails the brush is black.
            /// </summary>
            public void SetFinalScreenBrush()
            {
                float red = 0.0f;
                float green = 0.0f;
                float blue = 0.0f;
                float alpha = 0.0f;

                uint[] buffer = new uint[2];
                
                buffer[0] = (uint)(FinalColor & 0xffffffff);
                buffer[1] = (uint)((FinalColor >> 32) & 0xffffffff);

                if (Pix.EmulatorInterface.ConvertPixelToFloat(1, 1, (uint)FinalFormat, false, buffer, 0, 0, ref red, ref green, ref blue, ref alpha))
                    FinalScreenBrush = new SolidBrush(Color.FromArgb(Math.Max(0, Math.Min(255, (int)(red * 255))), Math.Max(0, Math.Min(255, (int)(green * 255))), Math.Max(0, Math.Min(255, (int)(blue * 255)))));
                else
                    FinalScreenBrush = Brushes.Black;
            }

            /// <summary>
            /// Same decode as SetFinalScreenBrush. The floats are then formatted for FinalFormat,
            /// and an empty string is returned when decoding fails.
            /// </summary>
            public string FinalColorString()
            {
                float red = 0.0f;
                float green = 0.0f;
                float blue = 0.0f;
                float alpha = 0.0f;

                uint[] buffer = new uint[2];
                
                buffer[0] = (uint)(FinalColor & 0xffffffff);
                buffer[1] = (uint)((FinalColor >> 32) & 0xffffffff);

                if (Pix.EmulatorInterface.ConvertPixelToFloat(1, 1, (uint)FinalFormat, false, buffer, 0, 0, ref red, ref green, ref blue, ref alpha))
                    return Pix.StdImage.GetPixelString((Pix.StdImage.GPUEDRAMCOLORFORMAT)FinalFormat, red, green, blue, alpha);
                else
                    return String.Empty;
            }
           
        }

        /// <summary>
        /// Launch the debugger using its own target.
        /// </summary>
        /// <param name="target"></param>
        public void LaunchLink(Object target)
        {
            // Only these three state types are accepted. Any other object, such as an Initial, is
            // ignored without pushing or redrawing.
            if (target.GetType() == typeof(VSState))
            {
                _StateRecord.Push(_CurrentState);
                // Right after a push the count is at least one, so this always enables Back.
                _BackButton.Enabled = _StateRecord.Count > 0;
                _CurrentState = target;
                UpdateContents();
            }
            else
            if (target.GetType() == typeof(PixelHistoryState))
            {
                _StateRecord.Push(_CurrentState);
                _BackButton.Enabled = _StateRecord.Count > 0;
                _CurrentState = target;
                UpdateContents();
            }
            else
            if (target.GetType() == typeof(PSState))
            {
                _StateRecord.Push(_CurrentState);
                _BackButton.Enabled = _StateRecord.Count > 0;
                _CurrentState = target;
                UpdateContents();
            }
        }

        /// <summary>
        /// Try our ancestors to get the correct tab/window made visible, and this one activated.
        /// </summary>
        private void MakeTabVisible()
        {
            // Easy case, we are a Tab inside a TabControl that belongs to a View
            bool found = false;
            
            // Selects our tab when this control's direct parent is one of the parent view's tab
            // pages.
            foreach ( TabPage tab in _ParentView.Tabs.TabPages )
            {
                if ( tab == Parent )
                {
                    _ParentView.Tabs.SelectedTab = tab;
                    found = true;
                    break;
                }
            }

            if ( !found )
            {
                // Otherwise, we have been launched from within some MDI window that has
                // the pos tabs embedded in it.
                foreach ( Form window in ((Form)this.TopLevelControl).MdiChildren )
                {
                    Pix.View view = (Pix.View)window;
                    // Assumes the layout form, then tab control, then tab page, then this control,
                    // so the third ancestor is the hosting view.
                    if (view == this.Parent.Parent.Parent)
                    {
                        view.Activate();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Launch the debugger from external source code.
        /// </summary>
        /// <param name="eventID"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="surface"></param>
        public void DebugPixelHistory(int eventID, int x, int y, int surface)
        {
            MakeTabVisible();
            
            // A new external request starts a fresh history, so Back cannot return to states from
            // an earlier request.
            _StateRecord.Clear();
            _BackButton.Enabled = false;
            _CurrentState = new PixelHistoryState(eventID, x, y, surface);
            UpdateContents();
        }
        /// <summary>
        /// Launch the debugger from external source code.
        /// </summary>
        /// <param name="eventID"></param>
        /// <param name="vertex"></param>
        public void DebugVertex(int eventID, int vertex)
        {
            MakeTabVisible();
            
            _StateRecord.Clear();
            _BackButton.Enabled = false;
            _CurrentState = new VSState(eventID, vertex);
            UpdateContents();
        }

        /// <summary>
        /// Launch the debugger from external source code.
        /// </summary>
        /// <param name="eventID"></param>
        /// <param name="triangle"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void DebugPixel(int eventID, int triangle, int x, int y)
        {
            MakeTabVisible();

            _StateRecord.Clear();
            _BackButton.Enabled = false;
            _CurrentState = new PSState(eventID, triangle, x, y);
            UpdateContents();
        }

        /// <summary>
        /// Based on our current state, update the contents.
        /// </summary>
        public void UpdateContents()
        {
            // Each data branch does the same steps. It checks the connection, builds _IDString,
            // shows a request message, fetches a buffer from the document, then parses it and
            // switches to the full page. A null buffer leaves the request message showing.
            if (_CurrentState.GetType() == typeof(Initial))
            {
                SetLabel(Pix.Loc.Get("InitialStateMessage"));
                // Update paints the invalidated label now, so the message appears without waiting
                // for the message loop.
                Update();
            }
            else
            if (_CurrentState.GetType() == typeof(VSState))
            {
                if (!_MainWindow.Pixie.IsConnected)
                {
                    SetLabel(Pix.Loc.Get("RunAnalysisToView"));
                    Update();
                    return;
                }
                
                VSState state = (VSState)_CurrentState;
                
                _IDString = Pix.Loc.Get("GPUEvent") + ": " + state.EventID + ",  " + Pix.Loc.Get("Vertex") + " " + state.Vertex;
                
                SetLabel(String.Format(Pix.Loc.Get("RequestVertexDebug"), state.EventID, state.Vertex));
                // Painting before the request means the user sees the request message while the
                // document call runs.
                Update();

                uint[] buffer = _Document.GetVertexShaderData(state.EventID, state.Vertex);
                if (buffer != null)
                {
                    SetVertexShaderData(buffer);
                    _FullPagePanel.Initialize(_CurrentState);
                    SetFullPage();
                }
            }
            else
            if (_CurrentState.GetType() == typeof(PixelHistoryState))
            {
                if (!_MainWindow.Pixie.IsConnected)
                {
                    SetLabel(Pix.Loc.Get("RunAnalysisToView"));
                    Update();
                    return;
                }
                
                PixelHistoryState state = (PixelHistoryState)_CurrentState;

                String textSurface = String.Empty;

                // Surfaces outside 0 to 4 keep an empty name, so the heading ends with "in" and
                // nothing after it.
                switch (state.Surface)
                {
                    case 0: textSurface = Pix.Loc.Get("RT0"); break;
                    case 1: textSurface = Pix.Loc.Get("RT1"); break;
                    case 2: textSurface = Pix.Loc.Get("RT2"); break;
                    case 3: textSurface = Pix.Loc.Get("RT3"); break;
                    case 4: textSurface = Pix.Loc.Get("DepthBuffer"); break;
                }
                
                _IDString = Pix.Loc.Get("GPUEvent") + ": " + state.EventID + ",  " + Pix.Loc.Get("Pixel") + " " + state.X + "," + state.Y + " in " + textSurface;
                
                SetLabel(String.Format(Pix.Loc.Get("RequestPixelHistory"), state.EventID, state.X, state.Y));
                Update();

                // The buffer is parsed into PixelHistoryOperation records instead of instructions.
                // Source is left as it was.
                uint[] buffer = _Document.GetPixelHistoryData(state.EventID, state.X, state.Y, state.Surface);
                if (buffer != null)
                {
                    SetPixelHistoryData(buffer);
                    _FullPagePanel.Initialize(_CurrentState);
                    SetFullPage();
                }
            }
            else
            if (_CurrentState.GetType() == typeof(PSState))
            {
                if (!_MainWindow.Pixie.IsConnected)
                {
                    SetLabel(Pix.Loc.Get("RunAnalysisToView"));
                    Update();
                    return;
                }
                
                PSState state = (PSState)_CurrentState;
                
                // The heading uses the Triangle field as the primitive number.
                _IDString = Pix.Loc.Get("GPUEvent") + ": " + state.EventID + ",  " + Pix.Loc.Get("Primitive") + " " + state.Triangle + " at pixel " + state.X + "," + state.Y;
              
                SetLabel(String.Format(Pix.Loc.Get("RequestPixelDebug"), state.EventID, state.Triangle, state.X, state.Y));
                Update();

                uint[] buffer = _Document.GetPixelShaderData(state.EventID, state.Triangle, state.X, state.Y);
                if (buffer != null)
                {
                    SetPixelShaderData(buffer);
                    _FullPagePanel.Initialize(_CurrentState);
                    SetFullPage();
                }
            }
        }

        // Extract array of strings separated by "\n" terminated by "\0"
        int ExtractStrings(uint[] buffer, int Read, ArrayList destination)
        {
            // Characters are packed four per word, high byte first. A newline closes the current
            // string and adds it to destination. A zero byte stops extraction, and the text
            // gathered since the last newline is not added. For word 0x410A4200 it adds "A" and
            // returns Read+1, and "B" is not kept. The return value is the index of the word after
            // the one holding the zero.
            StringBuilder builder = new StringBuilder();
            char c;
            for (;;)
            {
                c = (char)((buffer[Read] >> 24) & 0xff);
                if (c == 0 || c == '\n')
                {
                    if (c == 0)
                        return Read + 1; 

                    destination.Add(builder.ToString());
                    builder.Remove(0, builder.Length);
                    
                }
                else
                    builder.Append(c);

                c = (char)((buffer[Read] >> 16) & 0xff);
                if (c == 0 || c == '\n')
                {
                    if (c == 0)
                        return Read + 1; 

                    destination.Add(builder.ToString());
                    builder.Remove(0, builder.Length);
                    
                }
                else
                    builder.Append(c);

                c = (char)((buffer[Read] >> 8) & 0xff);
                if (c == 0 || c == '\n')
                {
                    if (c == 0)
                        return Read + 1; 

                    destination.Add(builder.ToString());
                    builder.Remove(0, builder.Length);
                    
                }
                else
                    builder.Append(c);

                c = (char)(buffer[Read] & 0xff);
                if (c == 0 || c == '\n')
                {
                    if (c == 0)
                        return Read + 1; 

                    destination.Add(builder.ToString());
                    builder.Remove(0, builder.Length);
                    
                }
                else
                    builder.Append(c);

                // Moving to the next word happens only after all four bytes are done, because
                // strings may cross word boundaries.
                ++Read;
            }
        }

        // Extract a C-string, terminated by "\0"
        string ExtractString(uint[] buffer, ref int Read)
        {
            // Read is moved forward first and buffer[Read-1] is the word being scanned, so on
            // return Read already points past the word holding the zero. For example, word
            // 0x61620000 gives "ab" and moves Read on by one.
            StringBuilder builder = new StringBuilder();
            ++Read;
            
            for (;;)
            {
                char c = (char)((buffer[Read-1] >> 24) & 0xff);
                if (c == 0)
                    return builder.ToString();

                builder.Append(c);

                c = (char)((buffer[Read-1] >> 16) & 0xff);
                if (c == 0)
                    return builder.ToString();

                builder.Append(c);

                c = (char)((buffer[Read-1] >> 8) & 0xff);
                if (c == 0)
                    return builder.ToString();

                builder.Append(c);

                c = (char)(buffer[Read-1] & 0xff);
                if (c == 0)
                    return builder.ToString();

                builder.Append(c);

                ++Read;
            }
        }

        /// <summary>
        /// Create float 32 from the uint32 as if it contains the bytes of a float32
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [CLSCompliant(false)]
        public float FloatFromUint(uint data)
        {
            // Bytes are placed low-order first. On a little-endian machine BitConverter then
            // treats them as the same IEEE bit pattern, so 0x3F800000 gives 1.0f.
            byte[] buffer = new byte[4];
            buffer[3] = (byte)((data >> 24) & 0xff);
            buffer[2] = (byte)((data >> 16) & 0xff);
            buffer[1] = (byte)((data >> 8)  & 0xff);
            buffer[0] = (byte)(data & 0xff);
            
            return BitConverter.ToSingle(buffer, 0);
        }


        /// <summary>
        /// Extract debugging information and initialize the debugger.
        /// </summary>
        /// <param name="buffer"></param>
        [CLSCompliant(false)]
        public void SetPixelHistoryData(uint[] buffer)
        {
            // Layout: word 0 is the record count, then 16 words per record. Words 0 and 1 of a
            // record hold the final colour halves, words 2 to 14 hold the fields below, and word
            // 15 is not read.
            _Instructions.Clear();

            int Read = 0;

            int Count = (int)buffer[Read];
            
            ++Read;

            for (int i = 0; i < Count; ++i)
            {
                // A record that would run past the end of the buffer is skipped. Read still moves
                // on by 16, so later records are skipped too. With Count 2 and a 33-word buffer,
                // both records fit (17 ≤ 33 and 33 ≤ 33).
                if ((Read + 16) <= buffer.Length)
                {
                    PixelHistoryOperation op = new PixelHistoryOperation();
                    
                    op.Primitive = (int)(buffer[Read + 2]);
                    op.Triangle = (int)(buffer[Read + 3]);
                    op.Event = (PixelHistoryEvent)(buffer[Read + 4]);

                    op.Flags = (int)(buffer[Read + 5]);
                    
                    op.ShaderAlpha = FloatFromUint(buffer[Read + 6]);
                    op.ShaderRed = FloatFromUint(buffer[Read + 7]);
                    op.ShaderGreen = FloatFromUint(buffer[Read + 8]);
                    op.ShaderBlue = FloatFromUint(buffer[Read + 9]);
                    op.ShaderDepth = FloatFromUint(buffer[Read + 10]);
                    
                    op.FinalFormat = (int)(buffer[Read + 11]);
                    op.FinalColor = ((long)buffer[Read]<<32) + buffer[Read+1];
                    op.FinalDepth = FloatFromUint(buffer[Read + 12]);
                    op.FinalStencil = (int)(buffer[Read + 13]);

                    op.KillReason = (PixKillReason)buffer[Read + 14];
                   
                    // Black is set first as a placeholder. SetFinalScreenBrush replaces it with
                    // the decoded colour or black.
                    op.FinalScreenBrush = Brushes.Black;
                    
                    op.ShaderScreenBrush = new SolidBrush(Color.FromArgb(ScaleSat(op.ShaderRed), ScaleSat(op.ShaderGreen), ScaleSat(op.ShaderBlue)));

                    op.SetFinalScreenBrush();
                    
                    _Instructions.Add(op);
                }

                Read += 16;
            }
        }

        /// <summary>
        /// Turns a 0..1 channel into a byte, truncating and clamping. For example, 0.5 gives 127,
        /// 1.2 gives 306 which clamps to 255, and -0.1 gives -25 which clamps to 0.
        /// </summary>
        int ScaleSat(float component)
        {
            int val = (int)(component * 255.0);

            return Math.Max(0, Math.Min(255, val));
        }
        /// <summary>
        /// Based on the current state, initialize the debugger display.
        /// </summary>
        /// <param name="buffer"></param>
        [CLSCompliant(false)]
        public void SetVertexShaderData(uint[] buffer)
        {
            // The buffer is a series of tagged records read until the Success tag or the end of
            // the buffer. A tag not in ShaderDebug matches no case, so only that one word is
            // skipped and the next word is read as a tag.
            int Count = buffer.Length;

            _Source.Clear();
            _Instructions.Clear();
            Instruction i = null;
            Register r = null;
            bool Done = false;
            int Read = 0;
            while (Read < Count)
            {
                switch ((ShaderDebug)buffer[Read++])
                {
                    case ShaderDebug.Disassembly:
                        // ExtractStrings returns the index after the word with the terminating
                        // zero, which becomes the next tag position.
                        Read = ExtractStrings(buffer, Read, _Source);
                        break;
                    case ShaderDebug.Instruction:
                        // The new instruction becomes the target of every register record until
                        // the next Instruction tag.
                        i = new Instruction();
                        i.Start = (int)buffer[Read++];
                        i.Length = (int)buffer[Read++];
                        i.IsControlFlow = buffer[Read++] != 0;
                        i.Slot = (int)buffer[Read++];
                        _Instructions.Add(i);
                        break;
                    case ShaderDebug.InputRegister:
                        r = new Register();
                        r.Name = ExtractString(buffer, ref Read);
                        r.Flags = buffer[Read++];
                        // Example: Flags with bit 0x80 set reads one value word. Flags 0 reads
                        // four words into X, Y, Z and W.
                        if ((r.Flags & _OneValue) != 0)
                            r.X = buffer[Read++];
                        else
                        {
                            r.X = buffer[Read++];
                            r.Y = buffer[Read++];
                            r.Z = buffer[Read++];
                            r.W = buffer[Read++];
                        }
                        i.Inputs.Add(r);
                        break;
                    case ShaderDebug.OutputRegister:
                        r = new Register();
                        r.Name = ExtractString(buffer, ref Read);
                        r.Flags = buffer[Read++];
                        if ((r.Flags & _OneValue) != 0)
                            r.X = buffer[Read++];
                        else
                        {
                            r.X = buffer[Read++];
                            r.Y = buffer[Read++];
                            r.Z = buffer[Read++];
                            r.W = buffer[Read++];
                        }
                        i.Outputs.Add(r);
                        break;
                    // Success ends parsing at once. Any words after it are ignored.
                    case ShaderDebug.Success:
                        Done = true;
                        break;
                }
                if (Done)
                    return;
            }

        }
        
        /// <summary>
        /// Based on the current state, initialize the debugger display.
        /// </summary>
        /// <param name="buffer"></param>
        [CLSCompliant(false)]
        public void SetPixelShaderData(uint[] buffer)
        {
            // Same tagged record format and parse steps as SetVertexShaderData. Both fill _Source
            // and _Instructions, so the full page panel reads them in the same way for either
            // shader.
            int Count = buffer.Length;

            _Source.Clear();
            _Instructions.Clear();
            Instruction i = null;
            Register r = null;
            bool Done = false;
            int Read = 0;
            while (Read < Count)
            {
                // Read moves past the tag before the record's fields are read.
                switch ((ShaderDebug)buffer[Read++])
                {
                    case ShaderDebug.Disassembly:
                        Read = ExtractStrings(buffer, Read, _Source);
                        break;
                    case ShaderDebug.Instruction:
                        i = new Instruction();
                        i.Start = (int)buffer[Read++];
                        i.Length = (int)buffer[Read++];
                        i.IsControlFlow = buffer[Read++] != 0;
                        i.Slot = (int)buffer[Read++];
                        _Instructions.Add(i);
                        break;
                    case ShaderDebug.InputRegister:
                        r = new Register();
                        r.Name = ExtractString(buffer, ref Read);
                        r.Flags = buffer[Read++];
                        if ((r.Flags & _OneValue) != 0)
                            r.X = buffer[Read++];
                        else
                        {
                            r.X = buffer[Read++];
                            r.Y = buffer[Read++];
                            r.Z = buffer[Read++];
                            r.W = buffer[Read++];
                        }
                        i.Inputs.Add(r);
                        break;
                    case ShaderDebug.OutputRegister:
                        r = new Register();
                        r.Name = ExtractString(buffer, ref Read);
                        r.Flags = buffer[Read++];
                        if ((r.Flags & _OneValue) != 0)
                            r.X = buffer[Read++];
                        else
                        {
                            r.X = buffer[Read++];
                            r.Y = buffer[Read++];
                            r.Z = buffer[Read++];
                            r.W = buffer[Read++];
                        }
                        i.Outputs.Add(r);
                        break;
                    case ShaderDebug.Success:
                        Done = true;
                        break;
                }
                if (Done)
                    return;
            }
        }

        /// <summary>
        /// Set the full page version to be displayed.
        /// </summary>
        void SetFullPage()
        {
            // Only one of the three fill-docked views is visible at a time. This one shows the
            // parsed data.
            _StatusLabel.Visible = false;
            _FullPagePanel.Visible = true;
            _SingleStepperPanel.Visible = false;
        }

        /// <summary>
        /// Set a message to be displayed in the label.
        /// </summary>
        /// <param name="text"></param>
        void SetLabel(string text)
        {
            // Hiding the full page here means stale data is never shown beside a status message.
            _StatusLabel.Visible = true;
            _FullPagePanel.Visible = false;
            _SingleStepperPanel.Visible = false;
            _StatusLabel.Text = text;
        }

        /// <summary>
        /// Acts only while this debugger's tab is the selected tab of its tab control, so hidden
        /// debuggers do not send requests to the document. The casts require the parent to be a
        /// TabPage inside a TabControl.
        /// </summary>
        public void ReceiveEvent(Pix.BCEvent thisEvent, Pix.TreeGridRow row, float cursorValue)
        {
            if ((Parent == null) || (Parent.Parent == null))
                return;

            if (((TabControl)Parent.Parent).SelectedTab != ((TabPage)Parent))
                return;

            if (thisEvent == Pix.BCEvent.RedrawAll)
            {
                // Invoke runs UpdateContents on the thread that owns this control and waits for
                // it. This is needed because the event may come from another thread.
                Invoke(new MethodInvoker(this.UpdateContents));
                return;
            }
        }

        private void _BackButton_Click(object sender, EventArgs e)
        {
            // Going back restores the previous state and reloads its data from the document.
            // Nothing is cached. Back is disabled once the stack is empty.
            if (_StateRecord.Count > 0)
            {
                _CurrentState = _StateRecord.Pop();
                _BackButton.Enabled = _StateRecord.Count > 0;
                UpdateContents();
            }
        }
    }


    /// <summary>
    /// Subclassed panel whose main purpose is to not flicker.
    /// </summary>
    public class NoFlickerPanel : Control
    {
        /// <summary>
        /// Skipping the background erase removes the clear-then-draw flash. Because nothing clears
        /// the area, the control's own painting has to cover all of it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pEvent)
        {
            // Do not call the base class, to avoid the flicker while painting.
        }
    }



}
