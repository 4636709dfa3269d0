/*
 * Shows one surface of a captured GPU document for the event under the cursor: a render target,
 * the depth buffer, the stencil, or an emulated front buffer. The panel adds view options, a
 * histograph for float depth data, a details list, saving as DDS, and sending the front buffer to
 * a devkit for preview. Cursor changes arrive through ReceiveEvent, which runs UpdateImagePanel on
 * the UI thread; that method asks GpuDoc for bitmaps and raw images and passes them to SetImage.
 * Front-buffer requests go through AskForFrontbuffer to EmulatorInterface, and each reply comes
 * back in SetFrontBuffer, which branches on the requested type. _CurrentRow holds the last row
 * received and supplies the event id for every request.
 */
namespace PixGpu
{
    using Pix;
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Builds all of its child controls in code. Every later method reacts to events wired up in
    /// the constructor or to calls from ReceiveEvent.
    /// </summary>
    public class ImageCursorPanel : Panel
    {
        /// <summary>
        /// Supplies OptionScale, Mask, Or, ScaleToWindow and the background color, which are passed
        /// with every image request. It stays hidden until the view-options check box is ticked.
        /// </summary>
        private ImageOptions _ImageOptions;
        private CheckBox _Options;
        private Panel _ControlPanel;
        private Panel _FramebufferPanel;
        private ComboBox _ImageSelection;
        private Label _VideoModeLabel;
        private ComboBox _VideoModeSelection;
        private ComboBox _ScaleSelection;
        private Label _ScaleLabel;
        private TextBox _XScale;
        private Label _XScaleLabel;
        private TextBox _YScale;
        private Label _YScaleLabel;
        private Button _UpdateButton;
        private Button _PreviewButton;
        private PreviewDialog _PreviewDialog;
        private Image _NullImage;
        private Image _WaitForPixie;
        private GpuDoc _Document;
        /// <summary>
        /// Kept in a field so the same delegate instance is handed to each GetFrontBuffer call and
        /// stays referenced while the panel lives.
        /// </summary>
        private EmulatorInterface.ImageCallback _FrontBufferCallback;
        private MainWindow _MainWindow;
        /// <summary>
        /// _DevkitWidth, _DevkitHeight, _DevkitFormat and _DevkitBuffer are filled by
        /// SetFrontBuffer when the reply type is 1. PreviewFrontBuffer reads them to write the
        /// temporary file and build the pixpreview command.
        /// </summary>
        private int _DevkitWidth;
        private int _DevkitHeight;
        private int _DevkitFormat;
        private uint[] _DevkitBuffer;
        private ListView _FramebufferDetails;
        private MenuItem _DDSMenuItem;
        /// <summary>
        /// Filled by SetFrontBuffer when the reply type is 2, then written out by SaveRTAsDDS when
        /// the front buffer is the selected image.
        /// </summary>
        private RawImage _RI;
        private GpuView _ParentView;
        private Histograph _Histograph;
        private Label _HistographLabel;
        /// <summary>
        /// _DepthFloat, _DepthRaw, _DepthWidth and _DepthHeight hold the last float depth or
        /// stencil result, so _Histograph_SelectionChanged can redraw it without asking the
        /// document again. UpdateImagePanel clears the float array and raw image at the start of
        /// every depth or stencil update.
        /// </summary>
        private float[] _DepthFloat;
        private RawImage _DepthRaw;
        private int _DepthWidth;
        private int _DepthHeight;
        /// <summary>
        /// The selection index treated as the front buffer in SaveRTAsDDS, UpdateImagePanel and
        /// _ImageSelection_SelectedIndexChanged. The constructor also uses its value of 10 as the
        /// pixel gap between neighbouring controls.
        /// </summary>
        private const int _FrontBufferIndex = 10;
        /// <summary>
        /// UpdateImagePanel casts RawImage.Format to this enum so the details list can print a
        /// format name; a value with no entry prints as its number. The case values in WriteDDSFile
        /// follow the same numbering.
        /// </summary>
        private enum GPUEDRAMCOLORFORMAT
        {
            // Don't rearrange the entries in this enum; they must match GPU's!
            GPUEDRAMCOLORFORMAT_8_8_8_8 = 0,
            GPUEDRAMCOLORFORMAT_8_8_8_8_GAMMA = 1,
            GPUEDRAMCOLORFORMAT_2_10_10_10 = 2,
            GPUEDRAMCOLORFORMAT_2_10_10_10_FLOAT = 3,
            GPUEDRAMCOLORFORMAT_16_16 = 4,
            GPUEDRAMCOLORFORMAT_16_16_16_16 = 5,
            GPUEDRAMCOLORFORMAT_16_16_FLOAT = 6,
            GPUEDRAMCOLORFORMAT_16_16_16_16_FLOAT = 7,
            GPUEDRAMCOLORFORMAT_2_10_10_10_AS_10_10_10_10 = 0xa,
            GPUEDRAMCOLORFORMAT_2_10_10_10_FLOAT_AS_16_16_16_16 = 0xc,
            GPUEDRAMCOLORFORMAT_32_FLOAT = 0xe,
            GPUEDRAMCOLORFORMAT_32_32_FLOAT = 0xf,
        };
        /// <summary>
        /// Used in place of the color enum when the depth buffer (index 4) or stencil (index 5) is
        /// selected.
        /// </summary>
        private enum GPUEDRAMDEPTHFORMAT
        {
            // Don't rearrange the entries in this enum; they must match GPU's!
            GPUEDRAMDEPTHFORMAT_24_8 = 0,
            GPUEDRAMDEPTHFORMAT_24_8_FLOAT = 1,
        };
        private Pix.StdImage _ImagePanel;
        private Pix.TreeGridRow _CurrentRow;

        /// <summary>
        /// Builds two docked control strips: the top one for surface selection and the histograph,
        /// and one for front-buffer settings that is shown only for the front-buffer selection. It
        /// also builds the image view, the details list, and two placeholder bitmaps. Ends by
        /// showing the empty state through SetImage.
        /// </summary>
        public ImageCursorPanel(GpuDoc emulatorDoc, MainWindow mainWindow, GpuView parentView)
        {
            this._Document = emulatorDoc;
            this._MainWindow = mainWindow;
            this._ParentView = parentView;
            this._CurrentRow = null;
            this._FrontBufferCallback = new EmulatorInterface.ImageCallback(this.SetFrontBuffer);
            this._ImageOptions = new ImageOptions();
            this._ImageOptions.Height = 50;
            this._ImageOptions.Dock = DockStyle.Bottom;
            this._ImageOptions.OptionsChanged += new ImageOptions.OptionsChangedHandler(_ImageOptions_OptionsChanged);
            this._ImageOptions.BackgroundChanged += new ImageOptions.BackgroundChangedHandler(_ImageOptions_BackgroundChanged);
            this._ImageOptions.Visible = false;
            this._ControlPanel = new Panel();
            this._ControlPanel.Dock = DockStyle.Top;
            this._ControlPanel.BackColor = SystemColors.Control;
            this._FramebufferPanel = new Panel();
            this._FramebufferPanel.Dock = DockStyle.Top;
            this._FramebufferPanel.BackColor = SystemColors.Control;
            this._ImageSelection = new ComboBox();
            this._ImageSelection.Location = new Point(25, 20);
            this._ImageSelection.Width = 125;
            this._ImageSelection.DropDownStyle = ComboBoxStyle.DropDownList;
            // The strip height follows the combo box: its top at 20, plus its height, plus a
            // 5-pixel margin.
            this._ControlPanel.Height = _ImageSelection.Location.Y + _ImageSelection.Height + 5;
            this._ImageSelection.Items.Add(Loc.Get("RT0"));
            this._ImageSelection.Items.Add(Loc.Get("RT1"));
            this._ImageSelection.Items.Add(Loc.Get("RT2"));
            this._ImageSelection.Items.Add(Loc.Get("RT3"));
            this._ImageSelection.Items.Add(Loc.Get("DepthBuffer"));
            this._ImageSelection.Items.Add(Loc.Get("Stencil"));
            // Set before the handler is attached, so the default selection does not trigger a
            // refresh during construction.
            this._ImageSelection.SelectedIndex = 0;
            this._ImageSelection.SelectedIndexChanged += new EventHandler(this._ImageSelection_SelectedIndexChanged);
            this._ControlPanel.Controls.Add(this._ImageSelection);
            Label label = new Label();
            label.Location = new Point(_ImageSelection.Location.X, _ImageSelection.Location.Y - 15);
            label.Text = Loc.Get("Image ");
            this._ControlPanel.Controls.Add(label);
            this._Options = new CheckBox();
            this._Options.Location = new Point(_ImageSelection.Location.X + _ImageSelection.Width + _FrontBufferIndex, _ImageSelection.Location.Y);
            this._Options.Text = Loc.Get("ViewOptions");
            this._Options.Click += new EventHandler(this._Options_Click);
            this._ControlPanel.Controls.Add(this._Options);
            this._Histograph = new Histograph();
            // The histograph sits one gap to the right of the check box and is as tall as the
            // whole control strip.
            this._Histograph.Location = new Point(_Options.Right + _FrontBufferIndex, 0);
            this._Histograph.Width = 256;
            this._Histograph.Height = _ControlPanel.Height;
            this._Histograph.SelectionChanged += new Histograph.SelectionChangedHandler(_Histograph_SelectionChanged);
            this._ControlPanel.Controls.Add(this._Histograph);
            this._HistographLabel = new Label();
            this._HistographLabel.Text = Loc.Get("HistographLabel");
            // The label's width fills the space between the right edge of the "Image" label and
            // the histograph, less 2 pixels. It is right-aligned so its text ends just before the
            // histograph.
            this._HistographLabel.Width = _Histograph.Left - label.Right - 2;
            this._HistographLabel.Location = new Point(_Histograph.Left - 2 - _HistographLabel.Width, label.Top);
            this._HistographLabel.TextAlign = ContentAlignment.MiddleRight;
            this._ControlPanel.Controls.Add(this._HistographLabel);
            this._VideoModeSelection = new ComboBox();
            this._VideoModeSelection.Location = new Point(25, 20);
            this._VideoModeSelection.Width = 125;
            this._VideoModeSelection.DropDownStyle = ComboBoxStyle.DropDownList;
            // The order of these entries must match the switch in AskForFrontbuffer that turns the
            // selected index into a width and height.
            this._VideoModeSelection.Items.Add("640x480 4:3");
            this._VideoModeSelection.Items.Add("1280x720 16:9");
            this._VideoModeSelection.Items.Add("1920x1080 16:9");
            this._VideoModeSelection.SelectedIndex = 0;
            // The video mode, the scale preset and the Update button all lead to
            // FrontBufferChanged, which reruns the selection handler and refreshes the image.
            this._VideoModeSelection.SelectedIndexChanged += new EventHandler(this.FrontBufferChanged);
            this._FramebufferPanel.Controls.Add(this._VideoModeSelection);
            this._VideoModeLabel = new Label();
            this._VideoModeLabel.Location = new Point(_VideoModeSelection.Location.X, _VideoModeSelection.Location.Y - 15);
            this._VideoModeLabel.Text = Loc.Get("VideoMode");
            this._FramebufferPanel.Controls.Add(this._VideoModeLabel);
            this._PreviewButton = new Button();
            this._PreviewButton.Location = new Point(_VideoModeSelection.Location.X, _VideoModeSelection.Location.Y + _VideoModeSelection.Height + 5);
            this._PreviewButton.Text = Loc.Get("ViewOnDevKit");
            this._PreviewButton.Width = 150;
            this._PreviewButton.FlatStyle = FlatStyle.Popup;
            this._PreviewButton.Click += new EventHandler(this._PreviewButton_Click);
            this._FramebufferPanel.Controls.Add(this._PreviewButton);
            this._FramebufferPanel.Height = _PreviewButton.Location.Y + _PreviewButton.Height + 5;
            // A single dialog instance is reused for every devkit preview; _PreviewButton_Click
            // resets its progress bar each time.
            this._PreviewDialog = new PreviewDialog();
            this._ScaleSelection = new ComboBox();
            this._ScaleSelection.Location = new Point(_VideoModeSelection.Location.X + _VideoModeSelection.Width + _FrontBufferIndex, _VideoModeSelection.Location.Y);
            this._ScaleSelection.Width = 100;
            this._ScaleSelection.DropDownStyle = ComboBoxStyle.DropDownList;
            // The order of these presets matters: indexes 0 to 2 set fixed percentages in
            // _ImageSelection_SelectedIndexChanged, and index 3 (Custom) enables the text boxes
            // and the Update button.
            this._ScaleSelection.Items.Add(Loc.Get("FullScreen"));
            this._ScaleSelection.Items.Add("16:9 on 4:3");
            this._ScaleSelection.Items.Add("4:3 on 16:9");
            this._ScaleSelection.Items.Add(Loc.Get("Custom"));
            this._ScaleSelection.SelectedIndex = 0;
            this._ScaleSelection.SelectedIndexChanged += new EventHandler(this.FrontBufferChanged);
            this._FramebufferPanel.Controls.Add(this._ScaleSelection);
            this._ScaleLabel = new Label();
            this._ScaleLabel.Location = new Point(_ScaleSelection.Location.X, _ScaleSelection.Location.Y - 15);
            this._ScaleLabel.Text = Loc.Get("Scale");
            this._FramebufferPanel.Controls.Add(this._ScaleLabel);
            this._XScale = new TextBox();
            this._XScale.Location = new Point(_ScaleSelection.Location.X + _ScaleSelection.Width + _FrontBufferIndex, _ScaleSelection.Location.Y);
            this._XScale.Width = 75;
            this._XScale.KeyDown += new KeyEventHandler(this._XScale_KeyDown);
            this._FramebufferPanel.Controls.Add(this._XScale);
            this._XScaleLabel = new Label();
            this._XScaleLabel.Location = new Point(_XScale.Location.X, _XScale.Location.Y - 15);
            this._XScaleLabel.Text = Loc.Get("_Width");
            this._XScaleLabel.Width = _XScale.Width;
            this._FramebufferPanel.Controls.Add(this._XScaleLabel);
            this._YScale = new TextBox();
            this._YScale.Location = new Point(_XScale.Location.X + _XScale.Width + _FrontBufferIndex, _XScale.Location.Y);
            this._YScale.Width = 75;
            // Both text boxes share one key handler, so Enter in either one applies the current
            // width and height percentages.
            this._YScale.KeyDown += new KeyEventHandler(this._XScale_KeyDown);
            this._FramebufferPanel.Controls.Add(this._YScale);
            this._YScaleLabel = new Label();
            this._YScaleLabel.Location = new Point(_YScale.Location.X, _YScale.Location.Y - 15);
            this._YScaleLabel.Text = Loc.Get("_Height");
            this._YScaleLabel.Width = _YScale.Width;
            this._FramebufferPanel.Controls.Add(this._YScaleLabel);
            this._UpdateButton = new Button();
            this._UpdateButton.Location = new Point(_XScale.Location.X, _XScale.Location.Y + _XScale.Height + 5);
            this._UpdateButton.Text = Loc.Get("Update");
            this._UpdateButton.FlatStyle = FlatStyle.Popup;
            this._UpdateButton.Click += new EventHandler(this.FrontBufferChanged);
            this._FramebufferPanel.Controls.Add(this._UpdateButton);
            this._ImagePanel = new StdImage(true, this._ImageOptions);
            this._ImagePanel.Dock = DockStyle.Fill;
            // Pixel-debug requests from the picture are forwarded to the debugger tab through
            // _ImagePanel_DebugPixel.
            this._ImagePanel.Picture.DebugPixel += new Pix.SavePictureBox.DebugPixelHandler(_ImagePanel_DebugPixel);

            this._DDSMenuItem = new MenuItem(Loc.Get("SaveAsDDS"), new EventHandler(this.SaveRTAsDDS));
            this._ImagePanel.Picture.ImageContext.MenuItems.Add(this._DDSMenuItem);

            // Create/add framebuffer details pane
            this._FramebufferDetails = new ListView();
            this._FramebufferDetails.View = View.Details;
            this._FramebufferDetails.Dock = DockStyle.Bottom;
            this._FramebufferDetails.Height = 100;
            this._FramebufferDetails.FullRowSelect = true;
            this._FramebufferDetails.GridLines = true;
            this._FramebufferDetails.Visible = true;
            this._FramebufferDetails.Scrollable = true;
            this._FramebufferDetails.MultiSelect = false;
            this._FramebufferDetails.Columns.Add(Loc.Get("Property"), 100, HorizontalAlignment.Left);
            this._FramebufferDetails.Columns.Add(Loc.Get("Value"), 300, HorizontalAlignment.Left);
            // Hidden at start because the default selection is not the front buffer;
            // _ImageSelection_SelectedIndexChanged toggles it.
            this._FramebufferPanel.Visible = false;

            // WinForms docks controls from the last one added back to the first. The top strip is
            // therefore placed first, then the front-buffer strip below it, then the options and
            // details at the bottom, and the Fill image panel takes whatever space is left.
            this.Controls.Add(this._ImagePanel);
            this.Controls.Add(this._FramebufferDetails);
            this.Controls.Add(this._ImageOptions);
            this.Controls.Add(this._FramebufferPanel);
            this.Controls.Add(this._ControlPanel);

            // Initialize GPU framebuffer image.
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            // The outline rectangle is 349 by 99 so its one-pixel border fits inside the 350 by
            // 100 bitmap. The same layout is then drawn again with the "retrieving" text.
            this._NullImage = new Bitmap(350, 100);
            Graphics g = Graphics.FromImage(this._NullImage);
            Rectangle r = new Rectangle(0, 0, 349, 99);
            g.FillRectangle(SystemBrushes.Window, r);
            g.DrawRectangle(Pens.Black, r);
            g.DrawString(Loc.Get("RunAnalysisToView"), new Font(new FontFamily("Arial"), 10f), SystemBrushes.WindowText, r, stringFormat);
            this._WaitForPixie = new Bitmap(350, 100);
            g = Graphics.FromImage(this._WaitForPixie);
            r = new Rectangle(0, 0, 349, 99);
            g.FillRectangle(SystemBrushes.Window, r);
            g.DrawRectangle(Pens.Black, r);
            g.DrawString(Loc.Get("RetrievingImage"), new Font(new FontFamily("Arial"), 10f), SystemBrushes.WindowText, r, stringFormat);
            // A null image with no current row shows a placeholder, so no event id is needed yet.
            this.SetImage(null, false, 1, null);
        }

        /// <summary>
        /// Context-menu handler that asks for a file name and then writes the shown surface at its
        /// full data. Nothing happens while no picture is shown.
        /// </summary>
        private void SaveRTAsDDS(object sender, EventArgs e)
        {
            if (this._ImagePanel.Picture.Image != null)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = Loc.Get("DDSFiles");
                sfd.DefaultExt = ".dds";
                sfd.FileName = this._ImagePanel.Picture.DefaultName + ".dds";
                DialogResult dr = sfd.ShowDialog(this);
                if (dr == DialogResult.OK)
                {
                    if (this._ImageSelection.SelectedIndex == _FrontBufferIndex)
                    {
                        // Requests the front buffer with type 2, so SetFrontBuffer stores it in
                        // _RI, and then writes whatever _RI holds.
                        AskForFrontbuffer(this._CurrentRow.Event, 2);
                        WriteDDSFile(this._RI, sfd.FileName);
                    }
                    else
                    {
                        // For any other selection, a raw image is fetched from the document with
                        // the same scale, mask and options used for display.
                        RawImage ri = this._Document.GetRawImage(this._ImageSelection.SelectedIndex, this._CurrentRow.Event, this._ImageOptions.OptionScale, this._ImageOptions.Mask, this._ImageOptions.Or, _ImageOptions);
                        WriteDDSFile(ri, sfd.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a DDS file: a 4-byte magic, a 124-byte header built from fixed fields plus a
        /// 12-value pixel-format-and-caps block chosen from RI.Format, and then every value of
        /// RI.Buffer in order. A null image or an unsupported format writes nothing.
        /// </summary>
        private void WriteDDSFile(RawImage RI, string fileName)
        {
            if (RI != null)
            {
                uint[] fmtdesc = null;
                // The case values are GPUEDRAMCOLORFORMAT numbers. Formats that share a memory
                // layout share a descriptor: 2 with 0x0A, and 3 with 0x0C.
                switch (RI.Format)
                {
                    case 0://D3DFMT_A8R8G8B8:
                    case 1://D3DFMT_X8R8G8B8:
                        // The 0x41 flags mark an RGB layout with alpha, described by the 32-bit
                        // count and the four channel masks that follow.
                        fmtdesc = new uint[]{0x41/*DDS_PIXELFORMAT*/,0x0/*Fourcc*/,0x20/*RGBBitCount*/,0xff0000/*RBitMask*/,0x00ff00/*GBitMask*/,0x0000ff/*BBitMask*/ ,
                                            0xff000000/*ABitMask*/,0x1002/*SURFACE_FLAG*/,0/*CUBEMAP_FLAGS*/,0/*VOLUME_FLAGS*/,0/*COMPLEXITY_FLAGS*/,0};
                        break;
                    case 2://D3DFMT_A2R10G10B10:
                    case 0x0A:
                        fmtdesc = new uint[]{0x41/*DDS_PIXELFORMAT*/,0x0/*Fourcc*/,0x20/*RGBBitCount*/,0x3ff/*RBitMask*/,0xffc00/*GBitMask*/,0x3ff00000/*BBitMask*/ ,
                                            0xc0000000/*ABitMask*/,0x1002/*SURFACE_FLAG*/,0/*CUBEMAP_FLAGS*/,0/*VOLUME_FLAGS*/,0/*COMPLEXITY_FLAGS*/,0};
                        break;
                    case 6://D3DFMT_G16R16F:
                        // For the float formats the flags value 0x4 marks a fourcc layout. The
                        // fourcc field holds a numeric format code instead of four characters, and
                        // the bit count and masks stay zero.
                        fmtdesc = new uint[]{0x4,0x70/*Fourcc*/,0x00/*RGBBitCount*/,0x000/*RBitMask*/,0x0000/*GBitMask*/,0x000000/*BBitMask*/ ,
                                            0x00000000/*ABitMask*/,0x1000/*SURFACE_FLAG*/,0/*CUBEMAP_FLAGS*/,0/*VOLUME_FLAGS*/,0/*COMPLEXITY_FLAGS*/,0};
                        break;
                    case 7://D3DFMT_A16B16G16R16F:
                        fmtdesc = new uint[]{0x4,0x71/*Fourcc*/,0x00/*RGBBitCount*/,0x000/*RBitMask*/,0x0000/*GBitMask*/,0x000000/*BBitMask*/ ,
                                            0x00000000/*ABitMask*/,0x1000/*SURFACE_FLAG*/,0/*CUBEMAP_FLAGS*/,0/*VOLUME_FLAGS*/,0/*COMPLEXITY_FLAGS*/,0};
                        break;
                    case 15://D3DFMT_G32R32F:
                        fmtdesc = new uint[]{0x4,0x73/*Fourcc*/,0x00/*RGBBitCount*/,0x000/*RBitMask*/,0x0000/*GBitMask*/,0x000000/*BBitMask*/ ,
                                            0x00000000/*ABitMask*/,0x1000/*SURFACE_FLAG*/,0/*CUBEMAP_FLAGS*/,0/*VOLUME_FLAGS*/,0/*COMPLEXITY_FLAGS*/,0};
                        break;
                    case 14://D3DFMT_R32F
                        fmtdesc = new uint[]{0x4,0x72/*Fourcc*/,0x00/*RGBBitCount*/,0x000/*RBitMask*/,0x0000/*GBitMask*/,0x000000/*BBitMask*/ ,
                                            0x00000000/*ABitMask*/,0x1000/*SURFACE_FLAG*/,0/*CUBEMAP_FLAGS*/,0/*VOLUME_FLAGS*/,0/*COMPLEXITY_FLAGS*/,0};
                        break;
                    case 4://GPUEDRAMCOLORFORMAT_16_16:
                        fmtdesc = new uint[]{0x04/*DDS_PIXELFORMAT*/,0x31584258/*Fourcc*/,0x00/*RGBBitCount*/,0x0000/*RBitMask*/,0x0000/*GBitMask*/,0x000000/*BBitMask*/ ,
                                            0x00000000/*ABitMask*/,0x1000/*SURFACE_FLAG*/,0/*CUBEMAP_FLAGS*/,0/*VOLUME_FLAGS*/,0/*COMPLEXITY_FLAGS*/,0};
                        // The formats in this case and the next two get a fourcc layout plus a
                        // warning that the file uses an extended DDS form.
                        PixMessageBox.Warning(Loc.Get("ExtendedDDS"), "");
                        break;
                    case 5://GPUEDRAMCOLORFORMAT_16_16_16_16:
                        fmtdesc = new uint[]{0x4,0x32584258/*Fourcc*/,0x00/*RGBBitCount*/,0x000/*RBitMask*/,0x0000/*GBitMask*/,0x000000/*BBitMask*/ ,
                                            0x00000000/*ABitMask*/,0x1000/*SURFACE_FLAG*/,0/*CUBEMAP_FLAGS*/,0/*VOLUME_FLAGS*/,0/*COMPLEXITY_FLAGS*/,0};
                        PixMessageBox.Warning(Loc.Get("ExtendedDDS"), "");
                        break;
                    case 3://GPUEDRAMCOLORFORMAT_2_10_10_10_FLOAT:
                    case 0x0c:
                        fmtdesc = new uint[]{0x04/*DDS_PIXELFORMAT*/,0x33584258/*Fourcc*/,0x0   /*RGBBitCount*/,0x0000/*RBitMask*/,0x0000/*GBitMask*/,0x000000/*BBitMask*/ ,
                                            0x00000000/*ABitMask*/,0x1000/*SURFACE_FLAG*/,0/*CUBEMAP_FLAGS*/,0/*VOLUME_FLAGS*/,0/*COMPLEXITY_FLAGS*/,0};
                        PixMessageBox.Warning(Loc.Get("ExtendedDDS"), "");
                        break;
                    default:
                        // An unknown format shows an error and leaves fmtdesc null, so the check
                        // below returns before any file is created.
                        PixMessageBox.Error(Loc.Get("UnableWriteFormat"), "");
                        break;
                }
                if (fmtdesc == null)
                    return;
                Stream output = File.Open(fileName, FileMode.Create);
                BinaryWriter BinFile = new BinaryWriter(output);
                // Header words counted after the magic: size, flags, height, width, three zeros,
                // 11 reserved zeros, the pixel-format size, and the 12 fmtdesc values make 31
                // uints, which is the 124 bytes (0x7C) written as the length.
                BinFile.Write((uint)0x20534444);//"DDS "
                BinFile.Write((uint)0x7C);//Length
                // In the DDS header these flags mark the caps, height, width and pixel-format
                // fields as valid.
                BinFile.Write((uint)(0x01 + 0x02 + 0x04 + 0x1000/*caps*/));
                BinFile.Write((uint)RI.Height);
                BinFile.Write((uint)RI.Width);
                // Pitch, depth and mipmap count are written as zero: the file holds a single flat
                // surface.
                BinFile.Write((uint)0);
                BinFile.Write((uint)0);
                BinFile.Write((uint)0);
                for (int i = 0; i < 11; ++i) { BinFile.Write((uint)0); }
                // Size of the pixel-format block. Its other seven words are the first seven
                // fmtdesc values, and the last five fmtdesc values are the caps words and the
                // final reserved word.
                BinFile.Write((uint)32);
                foreach (uint u in fmtdesc)
                    BinFile.Write(u);
                // Pixel data follows the header as 32-bit words with no row padding, so the buffer
                // must hold exactly width times height words in the described layout.
                foreach (uint u in RI.Buffer)
                    BinFile.Write(u);
                BinFile.Close();
            }
        }

        /// <summary>
        /// Shows an image or a placeholder and sets up pixel debugging. A non-null image reads
        /// _CurrentRow.Event, so a row must have been received before calling it with an image.
        /// </summary>
        [CLSCompliant(false)]
        public void SetImage(Image image, bool scaleToWindow, float scale, RawImage rawImage)
        {
            if (image == null)
            {
                // While connected, a null image means data is still coming: the status says so,
                // and the wait bitmap appears only if nothing is shown yet, so the last image
                // stays up during a refresh.
                if (this._MainWindow.Pixie.IsConnected)
                {
                    _ImagePanel.ImageStatus.Text = Loc.Get("RetrievingImage");
                    if (this._ImagePanel.Picture.Image == null)
                        this._ImagePanel.Picture.Image = this._WaitForPixie;
                }
                else
                {
                    // When not connected, the "run analysis" placeholder replaces the picture and
                    // the raw data is dropped, so pixel lookups have nothing stale to read.
                    this._ImagePanel.Picture.Image = this._NullImage;
                    this._ImagePanel.Picture.RawData = null;
                }
                this._ImagePanel.Picture.SetDebugScaleAndEnable(1.0f, false, 0, this._ImageSelection.SelectedIndex);
            }
            else
            {
                if (this._MainWindow.Pixie.IsConnected)
                    _ImagePanel.ImageStatus.Text = String.Empty;
                this._ImagePanel.Picture.Image = image;
                this._ImagePanel.Picture.RawData = rawImage;
                // Pixel debugging is enabled unless the document reports this image as disabled.
                bool dis = !this._Document.IsImageDisabled(image);
                this._ImagePanel.Picture.SetDebugScaleAndEnable(scale, dis, this._CurrentRow.Event, this._ImageSelection.SelectedIndex);
            }
            if (scaleToWindow)
            {
                this._ImagePanel.Picture.SizeMode = PictureBoxSizeMode.CenterImage;
                this._ImagePanel.Picture.ScaleToParentWindow();
            }
            else
            {
                // Both branches above leave Picture.Image non-null (a real image, the wait bitmap
                // or the null bitmap), so reading its Size here is safe in every case.
                this._ImagePanel.Picture.SizeMode = PictureBoxSizeMode.AutoSize;
                this._ImagePanel.Picture.Size = this._ImagePanel.Picture.Image.Size;
            }
        }

        /// <summary>
        /// Reply handler for EmulatorInterface.GetFrontBuffer. The callers of AskForFrontbuffer
        /// pass 0, 1 or 2, which are the type values handled here: 0 displays the buffer, 1 stores
        /// it for the devkit preview, and 2 stores it as _RI for saving. It returns true on every
        /// path.
        /// </summary>
        [CLSCompliant(false)]
        private bool SetFrontBuffer(int eventId, uint type, uint format, int width, int height, int bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] uint[] buffer)
        {
            if (buffer == null)
            {
                // A null buffer shows the placeholder whatever the requested type was.
                this.SetImage(null, false, 1, null);
            }
            else
            {
                if (type == 0)
                {
                    int outputScale = this._ImageOptions.OptionScale;
                    // Byte size at four bytes per pixel after scaling each side. For example,
                    // 1280x720 at scale 4 gives 921600*16*4 = 58,982,400, which is over the limit.
                    // The error is shown once, and the loop then asks the options to reduce the
                    // scale and checks again until the size fits.
                    if (width * height * outputScale * outputScale * 4 > 33177600)
                    {
                        PixMessageBox.Error(Loc.Get("SizeExceeds"), "");
                        while (width * height * outputScale * outputScale * 4 > 33177600)
                        {
                            if (!_ImageOptions.ReduceScale())
                            {
                                // If the scale cannot be reduced any further, the placeholder is
                                // shown and nothing else is built.
                                this.SetImage(null, false, 1, null);
                                return true;
                            }
                            outputScale = this._ImageOptions.OptionScale;

                        }
                    }
                    Bitmap image = BitmapUtilities.CreateScaledBitmap(buffer, width, height, PixelFormat.Format32bppArgb, this._ImageOptions.OptionScale, this._ImageOptions.Mask, this._ImageOptions.Or);
                    this.SetImage(image, _ImageOptions.ScaleToWindow, _ImageOptions.OptionScale, null);
                    // Called after SetImage, which enabled pixel debugging, to turn it off again:
                    // the front-buffer bitmap has no document surface behind it to debug.
                    _ImagePanel.Picture.SetDebugScaleAndEnable(1.0f, false, 0, this._ImageSelection.SelectedIndex);

                    // Framebuffer details pane
                    this._FramebufferDetails.Items.Clear();
                    if (image != null)
                    {
                        ListViewItem item = new ListViewItem(Loc.Get("Width"));
                        // Reports the bitmap size divided by the output scale that was used to
                        // build it, so the list shows the buffer's own width and height.
                        item.SubItems.Add((image.Width / outputScale).ToString());
                        this._FramebufferDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Height"));
                        item.SubItems.Add((image.Height / outputScale).ToString());
                        this._FramebufferDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Format"));
                        // Format 8 is labelled A8R8G8B8 and any other value A2R10G10B10, the same
                        // split that sets _RI.Format to 0 or 2 below.
                        if (format == 8)
                            item.SubItems.Add("D3DFMT_A8R8G8B8");
                        else
                            item.SubItems.Add("D3DFMT_A2R10G10B10");
                        this._FramebufferDetails.Items.Add(item);
                    }
                }
                else if (type == 1)
                {
                    this._DevkitWidth = width;
                    this._DevkitHeight = height;
                    this._DevkitFormat = (int)format;
                    // The array reference is kept as it is for PreviewFrontBuffer to write out.
                    this._DevkitBuffer = buffer;
                }
                else if (type == 2)
                {
                    this._RI = new RawImage();
                    this._RI.Width = width;
                    this._RI.Height = height;
                    this._RI.Buffer = buffer;
                    // Converts to the GPUEDRAMCOLORFORMAT numbers WriteDDSFile accepts: 0 for
                    // 8_8_8_8 and 2 for 2_10_10_10.
                    if (format == 8)
                        this._RI.Format = 0;
                    else
                        this._RI.Format = 2;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns the video mode and the width and height percentages into a target size and
        /// requests the front buffer for the event. forDevkit becomes the reply type that
        /// SetFrontBuffer branches on.
        /// </summary>
        private void AskForFrontbuffer(int eventID, int forDevkit)
        {
            int width;
            int height;
            // Indexes follow the order of the items added to _VideoModeSelection. Any other index
            // falls back to 640x480.
            switch (this._VideoModeSelection.SelectedIndex)
            {
                case 0:
                    width = 640;
                    height = 480;
                    break;
                case 1:
                    width = 1280;
                    height = 720;
                    break;
                case 2:
                    width = 1920;
                    height = 1080;
                    break;
                default:
                    width = 640;
                    height = 480;
                    break;
            }
            float xScale;
            float yScale;
            try
            {
                xScale = float.Parse(_XScale.Text);
                yScale = float.Parse(_YScale.Text);
                // Percentages below 25 are raised to 25, and the text box is rewritten so the user
                // sees the value actually used.
                if (xScale < 25f)
                {
                    _XScale.Text = "25";
                    xScale = 25f;
                }
                if (yScale < 25f)
                {
                    _YScale.Text = "25";
                    yScale = 25f;
                }
            }
            catch (Exception e)
            {
                _XScale.Text = "100";
                _YScale.Text = "100";
                xScale = 100f;
                yScale = 100f;
                // Parse failures such as FormatException fall back to 100 percent and continue.
                // Only an exception whose exact type is Exception or SystemException is rethrown.
                if (e.GetType() == typeof(Exception) || e.GetType() == typeof(SystemException))
                    throw e;
            }
            this.TopLevelControl.Cursor = Cursors.WaitCursor;
            // Passes both the scaled size and the full mode size. For example, 1280x720 with 75
            // and 100 percent gives (int)(75*1280/100) = 960, so 960x720 is requested inside a
            // 1280x720 mode.
            EmulatorInterface.GetFrontBuffer(eventID, this._FrontBufferCallback, (int)(xScale * width / 100), (int)(yScale * height / 100), width, height, forDevkit);
            this.TopLevelControl.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Entry point for cursor changes. It stores the row and refreshes the panel, but only when
        /// this panel's tab page is the selected tab of its TabControl, so hidden tabs do no work.
        /// </summary>
        public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
        {
            if (base.Parent == null || base.Parent.Parent == null || ((TabControl)base.Parent.Parent).SelectedTab != (TabPage)this.Parent)
                return;

            this._CurrentRow = row;
            // Invoke runs the refresh on the UI thread and waits for it, so this method can be
            // called from a thread other than the UI thread.
            this.Invoke(new MethodInvoker(this.UpdateImagePanel));
        }

        /// <summary>
        /// Reloads the selected surface for _CurrentRow and rebuilds the details list. Does nothing
        /// but set the background while no row has been received.
        /// </summary>
        public void UpdateImagePanel()
        {
            this.BackColor = _ImageOptions.SelectedBackgroundColor;
            if (_CurrentRow != null)
            {
                // The front-buffer path gets no histograph; its image arrives through
                // SetFrontBuffer with type 0.
                if (_ImageSelection.SelectedIndex == _FrontBufferIndex)
                {
                    _Histograph.Visible = false;
                    _HistographLabel.Visible = false;
                    AskForFrontbuffer(this._CurrentRow.Event, 0);
                }
                else if (_ImageSelection.SelectedIndex == 4 || _ImageSelection.SelectedIndex == 5)
                {
                    _DepthFloat = null;
                    _DepthRaw = null;
                    // The last argument is true for the stencil. The result is null, a Bitmap that
                    // is ready to show, or a float array that needs the histograph to turn it into
                    // an image.
                    Object depth = this._Document.GetDepth(_ImageSelection.SelectedIndex, _CurrentRow.Event, _ImageOptions.OptionScale, _ImageOptions.Mask, _ImageOptions.Or, _ImageOptions, _ImageSelection.SelectedIndex == 5);

                    // A null or Bitmap result is shown directly together with its raw image for
                    // pixel lookups, and the histograph is hidden.
                    if (depth == null || depth.GetType() == typeof(Bitmap))
                    {
                        _Histograph.Visible = false;
                        _HistographLabel.Visible = false;
                        RawImage image = this._Document.GetRawImage(this._ImageSelection.SelectedIndex, _CurrentRow.Event, _ImageOptions.OptionScale, _ImageOptions.Mask, _ImageOptions.Or, _ImageOptions);
                        this.SetImage((Bitmap)depth, _ImageOptions.ScaleToWindow, _ImageOptions.OptionScale, image);
                        _FramebufferDetails.Items.Clear();
                    }
                    else
                    {
                        // Any result that is neither null nor a Bitmap is cast to float[]. The
                        // picture is then rebuilt from _DepthFloat in _Histograph_SelectionChanged
                        // using the white and black points the user picks.
                        _DepthFloat = (float[])depth;
                        RawImage image = this._Document.GetRawImage(this._ImageSelection.SelectedIndex, _CurrentRow.Event, _ImageOptions.OptionScale, _ImageOptions.Mask, _ImageOptions.Or, _ImageOptions);
                        if (image != null)
                        {
                            _DepthWidth = image.Width;
                            _DepthHeight = image.Height;
                            _DepthRaw = image;
                            // The histograph covers the range 0 to 1 over every sample in the
                            // array.
                            _Histograph.SetHistograph(0, 1, _DepthFloat);
                            _Histograph.Visible = true;
                            _HistographLabel.Visible = true;
                            // Index 4 is the depth buffer and index 5 the stencil; the label
                            // follows the selection.
                            if (_ImageSelection.SelectedIndex == 4)
                                _HistographLabel.Text = Loc.Get("HistographLabel");
                            else
                                _HistographLabel.Text = Loc.Get("StencilLabel");
                        }
                    }
                }
                else
                {
                    _Histograph.Visible = false;
                    _HistographLabel.Visible = false;
                    // Color targets fetch both the display bitmap and the raw image; the raw image
                    // backs pixel lookups in SetImage.
                    Bitmap bm = this._Document.GetImage(this._ImageSelection.SelectedIndex, _CurrentRow.Event, _ImageOptions.OptionScale, _ImageOptions.Mask, _ImageOptions.Or, _ImageOptions);
                    RawImage image = this._Document.GetRawImage(this._ImageSelection.SelectedIndex, _CurrentRow.Event, _ImageOptions.OptionScale, _ImageOptions.Mask, _ImageOptions.Or, _ImageOptions);
                    this.SetImage(bm, _ImageOptions.ScaleToWindow, _ImageOptions.OptionScale, image);
                }
                // framebuffer details pane
                this._FramebufferDetails.Items.Clear();
                // Filled from the document's cached raw image, and only for enabled surfaces;
                // otherwise the list stays empty after the clear.
                RawImage blah = this._Document.GetCachedRawImage(this._ImageSelection.SelectedIndex, _CurrentRow.Event, _ImageOptions.OptionScale, _ImageOptions.Mask, _ImageOptions.Or, _ImageOptions);
                if (blah != null && blah.IsEnabled)
                {
                    ListViewItem item = new ListViewItem(Loc.Get("Width"));
                    item.SubItems.Add(blah.Width.ToString());
                    this._FramebufferDetails.Items.Add(item);
                    item = new ListViewItem(Loc.Get("Height"));
                    item.SubItems.Add(blah.Height.ToString());
                    this._FramebufferDetails.Items.Add(item);
                    item = new ListViewItem(Loc.Get("Format"));
                    // Depth and stencil formats are named with the depth enum, and every other
                    // selection with the color enum.
                    if (_ImageSelection.SelectedIndex == 4 || _ImageSelection.SelectedIndex == 5)
                    {
                        GPUEDRAMDEPTHFORMAT format = (GPUEDRAMDEPTHFORMAT)blah.Format;
                        item.SubItems.Add(format.ToString());
                    }
                    else
                    {
                        GPUEDRAMCOLORFORMAT format = (GPUEDRAMCOLORFORMAT)blah.Format;
                        item.SubItems.Add(format.ToString());
                    }
                    this._FramebufferDetails.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Redraws the float depth data with the histograph's current white and black points. It
        /// relies on the _Depth fields set by the last float update in UpdateImagePanel.
        /// </summary>
        private void _Histograph_SelectionChanged(object sender, EventArgs e)
        {
            Bitmap bm = BitmapUtilities.CreateScaledDepthmap(_DepthFloat, _DepthWidth, _DepthHeight, PixelFormat.Format32bppArgb, _ImageOptions.OptionScale, _Histograph.GetWhite(), _Histograph.GetBlack());
            this.SetImage(bm, _ImageOptions.ScaleToWindow, _ImageOptions.OptionScale, _DepthRaw);
        }

        /// <summary>
        /// If the combobox has been switched somehow, update the info panel
        /// </summary>
        private void _ImageSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The front-buffer settings strip is visible only while the front buffer is selected.
            this._FramebufferPanel.Visible = (this._ImageSelection.SelectedIndex == _FrontBufferIndex);
            // Width and height can be edited and applied only with the Custom preset (index 3).
            this._UpdateButton.Visible = (this._ScaleSelection.SelectedIndex == 3);
            this._XScale.Enabled = this._UpdateButton.Visible;
            this._YScale.Enabled = this._UpdateButton.Visible;
            // Presets as width and height percentages: full screen uses 100/100, "16:9 on 4:3"
            // uses 100/75, and "4:3 on 16:9" uses 75/100. Custom keeps whatever the text boxes
            // hold.
            switch (this._ScaleSelection.SelectedIndex)
            {
                case 0:
                    _XScale.Text = "100";
                    _YScale.Text = "100";
                    break;
                case 1:
                    _XScale.Text = "100";
                    _YScale.Text = "75";
                    break;
                case 2:
                    _XScale.Text = "75";
                    _YScale.Text = "100";
                    break;
                default:
                    break;
            }
            // Goes through ReceiveEvent, so the refresh still happens only while this tab is
            // selected.
            if (this._CurrentRow != null)
                this.ReceiveEvent(BCEvent.CursorChange, this._CurrentRow, 0);
        }

        /// <summary>
        /// When the videomode or scaleto selections change
        /// </summary>
        private void FrontBufferChanged(object sender, EventArgs e)
        {
            // The video mode, scale preset, Update button and Enter key all share this refresh
            // path.
            this._ImageSelection_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Enter key when scalex fields change
        /// </summary>
        private void _XScale_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                this.FrontBufferChanged(sender, e);
                // Marking the key handled keeps Enter from being processed any further by the text
                // box.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Send the frontbuffer to the devkit for preview
        /// </summary>
        [CLSCompliant(false)]
        private void PreviewFrontBuffer()
        {
            // phase records how far the preview got, so the catch block can show a message for the
            // step that failed.
            int phase = 0;
            try
            {
                // Cleared first so that a null value after the request below means no buffer came
                // back.
                this._DevkitBuffer = null;
                // The request runs on the UI thread through Invoke, and the reply with type 1
                // fills the _Devkit fields before Invoke returns control to this worker.
                this.Invoke(new MethodInvoker(this.AskForDevkitFrontbuffer));
                if (this._DevkitBuffer == null)
                {
                    this.Invoke(new MethodInvoker(this.CancelPreviewDialog));
                    return;
                }
                // Each completed step advances the bar by 20. The two steps after the command
                // bring it to 100.
                this.Invoke(new MethodInvoker(this._PreviewDialog.ProgressBar.PerformStep));
                phase = 1;
                // A failed connect becomes an exception, so it is reported through the phase-1
                // message.
                if (!this._MainWindow.XDKConnection.Connect())
                    throw new Exception();
                this.Invoke(new MethodInvoker(this._PreviewDialog.ProgressBar.PerformStep));
                phase = 2;
                // The buffer is written as raw 32-bit words to a temporary file, which is then
                // copied to the devkit.
                Stream file = File.Open(Environment.GetEnvironmentVariable("TEMP") + "\\frontbuffer.bin", FileMode.Create);
                BinaryWriter stream = new BinaryWriter(file);
                foreach (uint i in this._DevkitBuffer)
                    stream.Write(i);
                file.Close();
                this.Invoke(new MethodInvoker(this._PreviewDialog.ProgressBar.PerformStep));
                phase = 3;
                this._MainWindow.XDKConnection.SendFile(Environment.GetEnvironmentVariable("TEMP") + "\\frontbuffer.bin", "e:\\pix\\frontbuffer.bin");
                this.Invoke(new MethodInvoker(this._PreviewDialog.ProgressBar.PerformStep));
                phase = 4;
                string s;
                string t;
                // The command gives the devkit the size, format and path it needs to read the
                // copied file.
                s =  "pixpreview cmd=begin w=" + this._DevkitWidth + " h=" + this._DevkitHeight + " format=" + this._DevkitFormat + " filename=e:\\pix\\frontbuffer.bin";
                this._MainWindow.XDKConnection.SendGenericTextCommand(s, out t);
                this.Invoke(new MethodInvoker(this._PreviewDialog.ProgressBar.PerformStep));
                this.Invoke(new MethodInvoker(this._PreviewDialog.ProgressBar.PerformStep));
                phase = 5;
            }
            catch (ThreadAbortException abortException)
            {
                // Reached when _PreviewButton_Click aborts this thread after the dialog closed
                // with Cancel.
                this._PreviewDialog.DialogResult = DialogResult.Cancel;
                if (abortException.GetType() == typeof(Exception) || abortException.GetType() == typeof(SystemException))
                    throw abortException;
                return;
            }
            catch (Exception e)
            {
                // Phases 0 to 4 each have their own message; a failure after phase 5 shows none.
                switch (phase)
                {
                    case 0:
                        PixMessageBox.Error(Loc.Get("UnableGetFrontBuffer"), e.ToString());
                        break;
                    case 1:
                        PixMessageBox.Error(Loc.Get("UnableConnectXDK") + Loc.Get("VerifyDirectory") + Loc.Get("CanConnectXDK"), e.ToString());
                        break;
                    case 2:
                        PixMessageBox.Error(String.Format(Loc.Get("UnableWrite"), Environment.GetEnvironmentVariable("TEMP")), e.ToString());
                        break;
                    case 3:
                        PixMessageBox.Error(Loc.Get("UnableCopy"), e.ToString());
                        break;
                    case 4:
                        PixMessageBox.Error(Loc.Get("UnableProcessCommand"), e.ToString());
                        break;
                    default:
                        break;
                }
                // Every failure before the preview starts disconnects and closes the dialog on the
                // UI thread.
                this._MainWindow.XDKConnection.Disconnect();
                this.Invoke(new MethodInvoker(this.CancelPreviewDialog));
                return;
            }
            try
            {
                // Pings every 500 ms while the dialog stays open, then sends the end command once
                // it closes.
                while (this._PreviewDialog.Visible)
                {
                    string s2;
                    this._MainWindow.XDKConnection.SendGenericTextCommand("pixpreview cmd=ping", out s2);
                    Thread.Sleep(500);
                }
                string s1;
                this._MainWindow.XDKConnection.SendGenericTextCommand("pixpreview cmd=end", out s1);
            }
            catch (ThreadAbortException abortException)
            {
                this._PreviewDialog.DialogResult = DialogResult.Cancel;
                if (abortException.GetType() == typeof(Exception) || abortException.GetType() == typeof(SystemException))
                    throw abortException;
            }
            catch (Exception e)
            {
                // Any failure during the ping loop or the end command is treated as a lost
                // connection: disconnect, then close the dialog if it is still open.
                PixMessageBox.Error(Loc.Get("XDKLost"), e.ToString());
                this._MainWindow.XDKConnection.Disconnect();
                if (this._PreviewDialog.Visible)
                    this.Invoke(new MethodInvoker(this.CancelPreviewDialog));
            }
        }

        /// <summary>
        /// Wrapper with no arguments so the request can be marshalled through MethodInvoker. Type 1
        /// routes the reply into the _Devkit fields.
        /// </summary>
        private void AskForDevkitFrontbuffer()
        {
            this.AskForFrontbuffer(this._CurrentRow.Event, 1);
        }

        private void CancelPreviewDialog()
        {
            // The result is set to Cancel before closing, so ShowDialog in _PreviewButton_Click
            // returns Cancel.
            this._PreviewDialog.DialogResult = DialogResult.Cancel;
            this._PreviewDialog.Close();
        }

        /// <summary>
        /// When the preview button is clicked
        /// </summary>
        private void _PreviewButton_Click(object sender, EventArgs e)
        {
            // Cancel is the default result, so closing the dialog by any means counts as a cancel.
            this._PreviewDialog.DialogResult = DialogResult.Cancel;
            this._PreviewDialog.ProgressBar.Value = 0;
            this._PreviewDialog.ProgressBar.Maximum = 100;
            this._PreviewDialog.ProgressBar.Step = 20;
            // The preview runs on a worker thread so the modal dialog can show progress while it
            // works.
            Thread t = new Thread(new ThreadStart(this.PreviewFrontBuffer));
            t.Start();
            // ShowDialog blocks until the dialog closes. If it closed with Cancel while the worker
            // is still running, the worker is aborted.
            if (this._PreviewDialog.ShowDialog(this) == DialogResult.Cancel && t.IsAlive)
                t.Abort();
        }

        /// <summary>
        /// Update the framebuffer if options change
        /// </summary>
        private void _ImageOptions_OptionsChanged(object sender, EventArgs e)
        {
            // An option change refreshes through ReceiveEvent, and only once a row has been
            // received.
            if (this._CurrentRow != null)
                this.ReceiveEvent(BCEvent.CursorChange, this._CurrentRow, 0);
        }

        private void _Options_Click(object sender, EventArgs e)
        {
            // The check box only shows or hides the options strip.
            if (this._Options.Checked)
                this._ImageOptions.Visible = true;
            else
                this._ImageOptions.Visible = false;
        }

        private void _ImageOptions_BackgroundChanged(object sender, EventArgs e)
        {
            // Only the background changes; the image is not fetched again.
            this.BackColor = this._ImageOptions.SelectedBackgroundColor;
        }

        private void _ImagePanel_DebugPixel(object sender, DebugPixelEventArgs e)
        {
            // Forwards the event, the pixel coordinates and the surface so the debugger tab can
            // build the pixel history.
            this._ParentView.DebuggerTab.DebugPixelHistory(e.EventID, e.X, e.Y, e.Surface);
        }
    }
}
