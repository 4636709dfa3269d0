/*
 * Shows the textures bound to a captured GPU event, either as a grid of up to 32 sampler
 * thumbnails (sampler list entry 0) or as one sampler's texture with selectable MIP level and
 * array slice, a property list and a DDS export. Every UI change funnels into ReceiveEvent, which
 * asks PixCppInterface for texture details and then, when needed, for pixels, handing over the
 * four callback delegates. The details callbacks leave their decisions in shared fields
 * (_GetTexture, _Uniqueness, _NextThumbnail), which ReceiveEvent reads right after
 * GetTextureDetails returns. So details must be requested before pixels, and both pixel callbacks
 * rely on that state.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
namespace Pix
{
    public class TextureCursorPanel : Panel
    {
        GpuDoc _Document;
        /// <summary>
        /// Native code calls back through these delegates, so they are kept in fields to stay
        /// reachable for as long as this panel exists; a delegate created inline for each call
        /// could be garbage collected.
        /// </summary>
        PixCppInterface.TextureCallback _TextureCallback;
        PixCppInterface.TextureDetailsCallback _TextureDetailsCallback;
        PixCppInterface.TextureCallback _ThumbnailCallback;
        PixCppInterface.TextureDetailsCallback _ThumbnailDetailsCallback;
        TreeGridRow _CurrentRow;

        Label _ErrorLabel;
        ImageOptions _ImageOptions;
        CheckBox _Options;
        StdImage _ImagePanel;
        Panel _ThumbnailPanel;
        ListView _TextureDetails;
        Image _NullImage;
        Image _RenderTarget;
        Panel _ControlPanel;
        ComboBox _Sampler;
        NumericUpDown _Array;
        /// <summary>
        /// Re-entry guard: changing _Array or _MIP bounds or values inside the details callback
        /// raises ValueChanged, which calls ReceiveEvent again; this flag makes that nested call
        /// return at once.
        /// </summary>
        bool _InReceiveEvent;
        /// <summary>
        /// Set by SetTextureDetails when the reported uniqueness differs from the last one shown;
        /// ReceiveEvent fetches pixels only when it is true.
        /// </summary>
        bool _GetTexture;
        /// <summary>
        /// Thumbnail slot that SetThumbnailDetails picked for the next SetThumbnail call, or -1
        /// when no pixel fetch is needed for the current sampler.
        /// </summary>
        int _NextThumbnail;
        /// <summary>
        /// Uniqueness value of the texture currently shown; 0 forces the next details callback to
        /// see a change (unless it also reports 0).
        /// </summary>
        uint _Uniqueness;
        bool _InSetTexture = false;
        Thumbnail[] _Thumbnails;
        /// <summary>
        /// Thumbnail grid cursor: _Row counts tiles across the current line and _Column counts
        /// lines down; both are reset at the start of each thumbnail pass.
        /// </summary>
        int _Row;
        int _Column;
        int _SamplerIndex;
        NumericUpDown _MIP;
        Label _ArrayLabel;
        Label _MIPLabel;
        ComboBox _ThumbnailSize;
        Label _ThumbnailSizeLabel;
        Label _NoTextures;
        Button _ShowThumbnails;
        Label _Disclaimer;
        GpuView _ParentView;
        MenuItem _DDSMenuItem;


        /// <summary>
        /// Magnification per MIP level, 2^level for levels 0 to 12, so a smaller MIP is drawn at
        /// the base size. For example MIP 3 with an option scale of 1 gives a scale of 8. The 13
        /// entries match _MIP.Maximum = 12 and the clamp in SetTextureDetails.
        /// </summary>
        int[] ScaleFromMIP = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096 };

        public TextureCursorPanel(GpuDoc GpuDoc, GpuView parentView)
        {
            _Document = GpuDoc;
            _ParentView = parentView;
            _InReceiveEvent = false;
            // One slot per sampler index scanned in thumbnail mode (0 to 31); slots are created
            // lazily by SetThumbnailDetails.
            _Thumbnails = new Thumbnail[32];

            _ErrorLabel = new Label();
            _ErrorLabel.Dock = DockStyle.Fill;
            _ErrorLabel.TextAlign = ContentAlignment.MiddleCenter;
            _ErrorLabel.Font = new Font("Arial", 16.0f);
            _ErrorLabel.Text = Loc.Get("CantDisplay");
            _ErrorLabel.Visible = false;
            Controls.Add(_ErrorLabel);
            
            _ImageOptions = new ImageOptions("TextureCursorPanel");
            _ImageOptions.Height = 50;
            _ImageOptions.Dock = DockStyle.Top;
            _ImageOptions.OptionsChanged += new ImageOptions.OptionsChangedHandler(_ImageOptions_OptionsChanged);
            _ImageOptions.BackgroundChanged += new ImageOptions.BackgroundChangedHandler(_ImageOptions_BackgroundChanged);
            _ImageOptions.Visible = false;

            _ControlPanel = new Panel();
            _ControlPanel.Dock = DockStyle.Top;
            _ControlPanel.BackColor = SystemColors.Control;

            _Sampler = new ComboBox();
            _Sampler.Location = new Point(25,20);
            _Sampler.Width = 100;
            _Sampler.DropDownStyle = ComboBoxStyle.DropDownList;
            // List index n maps to native sampler n-1 (see the SelectedIndex - 1 casts); index 0
            // is the thumbnail mode and does not name a sampler. For example "VS Sampler 0" at
            // index 17 is native sampler 16.
            _Sampler.Items.Add(Loc.Get("Thumbnails "));
            _Sampler.Items.Add("PS Sampler 0");
            _Sampler.Items.Add("PS Sampler 1");
            _Sampler.Items.Add("PS Sampler 2");
            _Sampler.Items.Add("PS Sampler 3");
            _Sampler.Items.Add("PS Sampler 4");
            _Sampler.Items.Add("PS Sampler 5");
            _Sampler.Items.Add("PS Sampler 6");
            _Sampler.Items.Add("PS Sampler 7");
            _Sampler.Items.Add("PS Sampler 8");
            _Sampler.Items.Add("PS Sampler 9");
            _Sampler.Items.Add("PS Sampler 10");
            _Sampler.Items.Add("PS Sampler 11");
            _Sampler.Items.Add("PS Sampler 12");
            _Sampler.Items.Add("PS Sampler 13");
            _Sampler.Items.Add("PS Sampler 14");
            _Sampler.Items.Add("PS Sampler 15");
            _Sampler.Items.Add("VS Sampler 0");
            _Sampler.Items.Add("VS Sampler 1");
            _Sampler.Items.Add("VS Sampler 2");
            _Sampler.Items.Add("VS Sampler 3");
            _Sampler.Items.Add("Sampler 20");
            _Sampler.Items.Add("Sampler 21");
            _Sampler.Items.Add("Sampler 22");
            _Sampler.Items.Add("Sampler 23");
            _Sampler.Items.Add("Sampler 24");
            _Sampler.Items.Add("Sampler 25");
            _Sampler.Items.Add("Sampler 26");
            _Sampler.Items.Add("Sampler 27");
            _Sampler.Items.Add("Sampler 28");
            _Sampler.Items.Add("Sampler 29");
            _Sampler.Items.Add("Sampler 30");
            _Sampler.Items.Add("Sampler 31");
            _Sampler.SelectedIndex = 0;
            _Sampler.SelectedIndexChanged += new EventHandler(_Sampler_SelectedIndexChanged);
            _ControlPanel.Controls.Add(_Sampler);

            Label label = new Label();
            label.Location = new Point(_Sampler.Location.X, _Sampler.Location.Y - 15);
            label.Text = Loc.Get("Sampler");
            _ControlPanel.Controls.Add(label);
            // Control panel height: 20 (sampler top) plus the combo height plus a 5 pixel margin.
            _ControlPanel.Height = _Sampler.Location.Y + _Sampler.Height + 5;

            _MIP = new NumericUpDown();
            _MIP.Location = new Point(_Sampler.Location.X + _Sampler.Width + 10, _Sampler.Location.Y);
            _MIP.Width = 60;
            _MIP.Minimum = 0;
            _MIP.Maximum = 12;
            _MIP.Increment = 1;
            _MIP.Value = 0;
            // ReadOnly blocks typing in the box only; the arrows still change the value and raise
            // ValueChanged.
            _MIP.ReadOnly = true;
            _MIP.TextAlign = HorizontalAlignment.Center;
            _ControlPanel.Controls.Add(_MIP);
            _MIPLabel = new Label();
            _MIPLabel.Location = new Point(_MIP.Location.X, _MIP.Location.Y - 15);
            _MIPLabel.Text = Loc.Get("MIPLevel");
            _MIPLabel.Width = _MIP.Width + 10;
            _MIPLabel.Height = _Sampler.Height;
            _ControlPanel.Controls.Add(_MIPLabel);
            _MIP.ValueChanged += new EventHandler(_MIP_ValueChanged);


            _Array = new NumericUpDown();
            _Array.Location = new Point(_MIP.Location.X + _MIP.Width + 10, _MIP.Location.Y);
            _Array.Width = 60;
            _Array.Minimum = 0;
            _Array.Maximum = 65536;
            _Array.Increment = 1;
            _Array.Value = 0;
            _Array.ReadOnly = true;
            _Array.TextAlign = HorizontalAlignment.Center;
            _ControlPanel.Controls.Add(_Array);
            _ArrayLabel = new Label();
            _ArrayLabel.Location = new Point(_Array.Location.X, _Array.Location.Y - 15);
            _ArrayLabel.Text = Loc.Get("ArrayIndex");
            _ArrayLabel.Width = _Array.Width + 50;
            _ControlPanel.Controls.Add(_ArrayLabel);
            _Array.ValueChanged += new EventHandler(_Array_ValueChanged);

            _ThumbnailSize = new ComboBox();
            _ThumbnailSize.DropDownStyle = ComboBoxStyle.DropDownList;
            // Sits at the same spot as _MIP; ReceiveEvent shows only one of the two, depending on
            // the mode.
            _ThumbnailSize.Location = new Point(_Sampler.Location.X + _Sampler.Width + 10, _Sampler.Location.Y);
            _ThumbnailSize.Items.Add("64x64");
            _ThumbnailSize.Items.Add("128x128");
            _ThumbnailSize.Items.Add("192x192");
            _ThumbnailSize.Items.Add("256x256");
            _ThumbnailSize.SelectedIndex = 0;
            // Shares the sampler handler, so picking a new size redoes the whole thumbnail pass
            // with the new tile size.
            _ThumbnailSize.SelectedIndexChanged += new EventHandler(_Sampler_SelectedIndexChanged);
            _ControlPanel.Controls.Add(_ThumbnailSize);
            _ThumbnailSizeLabel = new Label();
            _ThumbnailSizeLabel.Location = new Point(_ThumbnailSize.Location.X, _ThumbnailSize.Location.Y - 15);
            _ThumbnailSizeLabel.Text = Loc.Get("ThumbnailSize");
            _ThumbnailSizeLabel.Width = 500;
            _ControlPanel.Controls.Add(_ThumbnailSizeLabel);

            _TextureDetails = new ListView();
            _TextureDetails.View = System.Windows.Forms.View.Details;
            _TextureDetails.Dock = DockStyle.Bottom;
            _TextureDetails.Height = 150;
            _TextureDetails.FullRowSelect = true;
            _TextureDetails.GridLines = true;
            _TextureDetails.Visible = true;
            _TextureDetails.Scrollable = true;
            _TextureDetails.MultiSelect = false;
            _TextureDetails.Columns.Add(Loc.Get("Property"), 100, HorizontalAlignment.Left);
            _TextureDetails.Columns.Add(Loc.Get("Value"), 200, HorizontalAlignment.Left);

            _ImagePanel = new StdImage(false, _ImageOptions);
            _ImagePanel.Dock = DockStyle.Fill;
            _ImagePanel.IsTexture = true;
            _DDSMenuItem = new MenuItem(Loc.Get("SaveAsDDS"), new EventHandler(SaveTxtAsDDS));
            // Enabled only while a real texture is shown; SetTextureImage turns it off for the
            // placeholder images.
            _ImagePanel.Picture.ImageContext.MenuItems.Add(_DDSMenuItem);

            _NoTextures = new Label();
            _NoTextures.Text = Loc.Get("NoTexture");
            _NoTextures.Location = new Point(_Sampler.Location.X, 5);
            _NoTextures.Size = new Size(300, 200);
            _NoTextures.Font = new Font("Arial", 16.0f);

            _ThumbnailPanel = new Panel();
            _ThumbnailPanel.AutoScroll = true;
            _ThumbnailPanel.Dock = DockStyle.Fill;
            _ThumbnailPanel.Controls.Add(_NoTextures);

            _Options = new CheckBox();
            _Options.Location = new Point(_Array.Location.X + _Array.Width + 10, _Array.Location.Y);
            _Options.Text = Loc.Get("ViewOptions");
            _Options.Click += new EventHandler(_Options_Click);
            _ControlPanel.Controls.Add(_Options);

            _ShowThumbnails = new Button();
            _ShowThumbnails.Text = Loc.Get("ShowThumbnails");
            _ShowThumbnails.Location = new Point(_Options.Location.X + _Options.Width + 10, _Options.Location.Y);
            _ShowThumbnails.Width = 150;
            _ShowThumbnails.FlatStyle = FlatStyle.System;
            _ShowThumbnails.Click += new EventHandler(_ShowThumbnails_Click);
            _ControlPanel.Controls.Add(_ShowThumbnails);

            // WinForms lays out docking from the last-added control backward, so the control panel
            // takes the very top, image options sit below it, the details list takes the bottom,
            // and the two fill panels share what is left.
            Controls.Add(_ImagePanel);
            Controls.Add(_ThumbnailPanel);
            Controls.Add(_TextureDetails);
            Controls.Add(_ImageOptions);
            Controls.Add(_ControlPanel);

            StringFormat Center = new StringFormat();
            Center.Alignment = StringAlignment.Center;
            Center.LineAlignment = StringAlignment.Center;
            Font font = new Font(new FontFamily("Arial"), 12.0f);

            // 128x128 placeholder shown when there is no texture. The rectangle ends at 127 so the
            // drawn border stays inside the bitmap.
            _NullImage = new Bitmap(128,128);
            Graphics graphics = Graphics.FromImage(_NullImage);
            Rectangle rc = new Rectangle(0,0,127,127);
            graphics.FillRectangle(SystemBrushes.Window, rc);
            graphics.DrawString(Loc.Get("ThisNoTexture"), font, SystemBrushes.WindowText, rc, Center);
            // Second placeholder, used when a callback reports flag bit 2 (value 2) instead of
            // pixel data.
            _RenderTarget = new Bitmap(128, 128);
            graphics = Graphics.FromImage(_RenderTarget);
            graphics.FillRectangle(SystemBrushes.Highlight, rc);
            graphics.DrawRectangle(SystemPens.HighlightText, rc);
            graphics.DrawString(Loc.Get("RT"), font, SystemBrushes.HighlightText, rc, Center);
            // Starts with the no-texture placeholder, so Picture.Image is never null afterward.
            SetTextureImage(null, 0, false);

            _TextureCallback = new PixCppInterface.TextureCallback(SetTexture);
            _TextureDetailsCallback = new PixCppInterface.TextureDetailsCallback(SetTextureDetails);
            _ThumbnailCallback = new PixCppInterface.TextureCallback(SetThumbnail);
            _ThumbnailDetailsCallback = new PixCppInterface.TextureDetailsCallback(SetThumbnailDetails);
            _Disclaimer = new Label();
            _Disclaimer.Text = Loc.Get("TextureInaccurate");
            _Disclaimer.Location = new Point(_Sampler.Location.X, _Sampler.Location.Y + _Sampler.Height+10);
            _Disclaimer.Width = 500;
            _ControlPanel.Controls.Add(_Disclaimer);
            _Uniqueness = 0;
        }
        /// <summary>
        /// Writes the texture currently on screen to a DDS file. It passes the same sampler (list
        /// index minus 1), array slice and MIP level as the view, in GetTexture's array-then-MIP
        /// order. It does nothing while no image is set.
        /// </summary>
        void SaveTxtAsDDS(object sender, EventArgs e)
        {
            if (_ImagePanel.Picture.Image != null)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = Loc.Get("DDSFiles");
                saveFileDialog.DefaultExt = ".dds";
                saveFileDialog.FileName = _ImagePanel.Picture.DefaultName + ".dds";
                DialogResult ret = saveFileDialog.ShowDialog(this);
                if (ret == DialogResult.OK)
                {
                    PixCppInterface.SaveTextureToDDS(_CurrentRow.Event, false, (uint)(_Sampler.SelectedIndex-1), (uint)_Array.Value, (uint)_MIP.Value, 0, saveFileDialog.FileName);
                }
            }
        }
        /// <summary>
        /// Resetting _Uniqueness makes the next details callback treat the texture as changed, so
        /// the pixels are fetched again and rebuilt with the new mask, OR value and scale.
        /// </summary>
        void _ImageOptions_OptionsChanged(object sender, EventArgs e)
        {
            if (_CurrentRow != null)
            {
                _Uniqueness = 0;
                ReceiveEvent(BCEvent.CursorChange, _CurrentRow, 0.0f);
            }
        }

        void _Options_Click(object sender, EventArgs e)
        {
            if (_Options.Checked)
                _ImageOptions.Visible = true;
            else
                _ImageOptions.Visible = false;
        }

        /// <summary>
        /// Shows a bitmap, or a placeholder when image is null: the render-target image if flags
        /// bit 2 is set, otherwise the no-texture image. A placeholder also clears _Uniqueness so
        /// the texture is refetched next time. scaleToWindow stretches the picture to its parent;
        /// otherwise the picture box takes the image's own size.
        /// </summary>
        public void SetTextureImage(Image image, int flags, bool scaleToWindow)
        {
            if (image == null)
            {
                if ((flags & 2) == 0)
                    _ImagePanel.Picture.Image = _NullImage;
                else
                    _ImagePanel.Picture.Image = _RenderTarget;
                _Uniqueness = 0;
                _DDSMenuItem.Enabled = false;
                _ImagePanel.Picture.SetDebugScaleAndEnable(1.0f, false, 0, 0, false);
            }
            else
            {
                _ImagePanel.Picture.Image = image;
                _DDSMenuItem.Enabled = true;
                // Same scale as SetTexture used to build the bitmap, passed on so the picture can
                // map positions back to texels of _CurrentRow's event.
                int visualScale = ScaleFromMIP[(int)_MIP.Value] * _ImageOptions.OptionScale;
                _ImagePanel.Picture.SetDebugScaleAndEnable(visualScale, true, _CurrentRow.Event, 0, true);
            }

            if (scaleToWindow)
            {
                _ImagePanel.Picture.SizeMode = PictureBoxSizeMode.StretchImage;
                _ImagePanel.Picture.ScaleToParentWindow();
            }
            else
            {
                _ImagePanel.Picture.SizeMode = PictureBoxSizeMode.Normal;
                _ImagePanel.Picture.Size = _ImagePanel.Picture.Image.Size;
            }
        }

        /// <summary>
        /// Pixel callback for the single-sampler view. Null data shows a placeholder chosen by
        /// flags. Otherwise it builds a bitmap magnified by the MIP scale times the option scale,
        /// applying the user's mask and OR value. It always returns true.
        /// </summary>
        bool SetTexture(int eventId, uint flags, int width, int height, int stride, int bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)]UInt32[] buffer)
        {
            // Drops nested calls that arrive while a bitmap is being built; the finally block
            // clears the flag on every exit path.
            if (_InSetTexture)
                return true;
            _InSetTexture = true;
            try
            {
                if (buffer == null)
                {
                    SetTextureImage(null, (int)flags, false);
                    return true;
                }
                int visualScale = ScaleFromMIP[(int)_MIP.Value] * _ImageOptions.OptionScale;
                // Byte cap on the magnified 4-byte-per-pixel bitmap. For example a 1024x1024 level
                // at scale 4 needs 1024*1024*16*4 = 67,108,864 bytes and passes, while scale 8
                // needs 268,435,456 and triggers the loop below.
                if (width * height * visualScale * visualScale * 4 > 132710400)
                {
                    PixMessageBox.Error( Loc.Get("SizeExceeds"), "");
                    // Lowers the option scale step by step until the bitmap fits. If ReduceScale
                    // reports that it cannot go lower, the placeholder is shown instead.
                    while (width * height * visualScale * visualScale * 4 > 132710400)
                    {
                        if (!_ImageOptions.ReduceScale())
                        {
                            SetTextureImage(null, 0, false);
                            return true;
                        }
                        visualScale = ScaleFromMIP[(int)_MIP.Value] * _ImageOptions.OptionScale;
                    }
                }
                Bitmap image = BitmapUtilities.CreateScaledBitmap(buffer, width, height, PixelFormat.Format32bppArgb, visualScale, _ImageOptions.Mask, _ImageOptions.Or);
                SetTextureImage(image, 0, _ImageOptions.ScaleToWindow);
                return true;
            }
            finally
            {
                _InSetTexture = false;
            }
        }
        /// <summary>
        /// Pixel callback for thumbnail mode. It fills the slot chosen by the preceding
        /// SetThumbnailDetails call and lays it out in the grid. A missing texture (no data, or a
        /// failed bitmap) hides the slot and zeroes its uniqueness so it is never reused as a
        /// cached match.
        /// </summary>
        bool SetThumbnail(int eventId, uint flags, int width, int height, int stride, int bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)]UInt32[] buffer)
        {
            Bitmap bitmap;
            if (buffer == null)
            {
                if ((flags & 2) != 0)
                {
                    // Render targets get the shared placeholder instead of their pixels.
                    bitmap = (Bitmap)_RenderTarget;
                }
                else
                {
                    _Thumbnails[_NextThumbnail].Visible = false;
                    _Thumbnails[_NextThumbnail].Uniqueness = 0;
                    return false;
                }
            }
            else
            {
               // Thumbnails ignore the view options: scale 1 with a fixed mask and OR value.
               bitmap = BitmapUtilities.CreateScaledBitmap(buffer, width, height, PixelFormat.Format32bppRgb, 1, 0x00ffffff, 0xff000000);
                if (bitmap == null)
                {
                    _Thumbnails[_NextThumbnail].Visible = false;
                    _Thumbnails[_NextThumbnail].Uniqueness = 0;
                    return false;
                }
            }
            Thumbnail tn = _Thumbnails[_NextThumbnail];
            // Stores the list index (sampler + 1) so the caption can be read straight from the
            // sampler list.
            tn.Index = _SamplerIndex + 1;
            tn.Display = bitmap;
            PlaceThumbnail(tn);
            return true;
        }
        /// <summary>
        /// Sizes a tile from the thumbnail size choice and places it at the next grid cell,
        /// wrapping to a new line when the tile would pass the image panel's client width. For
        /// example with tiles 68 wide (step 72) and a width of 300, tiles land at x = 10, 82, 154,
        /// 226. The fifth tile fails (4+1)*72+10 = 370 &gt; 300 and starts the next line.
        /// </summary>
        void PlaceThumbnail(Thumbnail TN)
        {
            switch (_ThumbnailSize.SelectedIndex)
            {
                case 0:
                    TN.SetSize(60 + 8);
                    break;
                case 1:
                    TN.SetSize(124 + 8);
                    break;
                case 2:
                    TN.SetSize(188 + 8);
                    break;
                case 3:
                    TN.SetSize(252 + 8);
                    break;
            }
            // Any index other than 0 to 3 leaves the tile's size unchanged.
            if ((_Row + 1) * (TN.Width + 4) + 10 > _ImagePanel.ClientSize.Width)
            {
                _Row = 0;
                _Column++;
            }
            // Post-increment: the tile uses the current _Row, and the next tile moves one step
            // right.
            TN.Location = new Point(_Row++ * (TN.Width + 4) + 10, _Column * (TN.Height + 6) + 4);
            TN.Caption = _Sampler.Items[TN.Index].ToString();
            TN.Visible = true;
        }

        /// <summary>
        /// Redraws the panel for the given row, but only while this panel's parent is the selected
        /// page of the enclosing TabControl and no redraw is already running. The event kind and
        /// cursor value are not used. A null row changes nothing except hiding the disclaimer.
        /// </summary>
        public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
        {
            if (Parent == null || Parent.Parent == null || ((TabControl)Parent.Parent).SelectedTab != (TabPage)Parent || _InReceiveEvent)
                return;
            _InReceiveEvent = true;
            try
            {
                _Disclaimer.Visible = false;
                if (row != null)
                {
                    _ControlPanel.Visible = true;
                    _ErrorLabel.Visible = false;
                    _CurrentRow = row;
                    int i;
                    if (_Sampler.SelectedIndex == 0)
                    {
                        // Special case for thumbnails - fill in all 32 views
                        _MIP.Visible = false;
                        _Array.Visible = false;
                        _MIPLabel.Visible = false;
                        _ArrayLabel.Visible = false;
                        _ImagePanel.Visible = false;
                        _ThumbnailPanel.Visible = true;
                        _ThumbnailSize.Visible = true;
                        _ThumbnailSizeLabel.Visible = true;
                        _ShowThumbnails.Visible = false;
                        _Options.Visible = false;
                        _ImageOptions.Visible = false;
                        BackColor = SystemColors.Control;

                        _TextureDetails.Items.Clear();
                        // Hides every existing slot first. The slot search in SetThumbnailDetails
                        // treats hidden slots as free or cacheable and visible ones as taken in
                        // this pass.
                        for (i = 0; i < 32; i++)
                            if (_Thumbnails[i] != null)
                                _Thumbnails[i].Visible = false;
                        _Row = 0;
                        _Column = 0;
                        // The loop variable is the _SamplerIndex field, so the callbacks can read
                        // which sampler they are answering for.
                        for (_SamplerIndex = 0; _SamplerIndex < 32; _SamplerIndex++)
                        {
                            PixCppInterface.GetTextureDetails(row.Event, false, (uint)_SamplerIndex, 0, 0, 0, _ThumbnailDetailsCallback);
                            // -1 means the sampler has no texture, or a cached hidden thumbnail
                            // with the same uniqueness was already placed again. Either way no
                            // pixel fetch is needed. Otherwise pixels are fetched at the slot's
                            // recorded minimum level.
                            if (_NextThumbnail >= 0)
                            {
                                PixCppInterface.GetTexture(row.Event, false, (uint)_SamplerIndex, 0, (uint)_Thumbnails[_NextThumbnail].Level, 0,_ThumbnailCallback);
                            }
                        }
                        // Every PlaceThumbnail call advances _Row, so both counters are still 0
                        // only when no thumbnail was placed.
                        _NoTextures.Visible = (_Row == 0) && (_Column == 0);
                    }
                    else
                    {
                        _ImagePanel.Visible = true;
                        _ThumbnailPanel.Visible = false;
                        _ThumbnailSize.Visible = false;
                        _ThumbnailSizeLabel.Visible = false;
                        _NoTextures.Visible = false;
                        _ShowThumbnails.Visible = true;
                        _Options.Visible = true;
                        _ImageOptions.Visible = _Options.Checked;
                        BackColor = _ImageOptions.SelectedBackgroundColor;

                        for (i = 0; i < 32; i++)
                            if (_Thumbnails[i] != null)
                                _Thumbnails[i].Visible = false;

                        _TextureDetails.Items.Clear();
                        // Details come first: the callback updates the MIP and array bounds and
                        // sets _GetTexture, which decides whether the GetTexture call below runs.
                        PixCppInterface.GetTextureDetails(row.Event, false, (uint)(_Sampler.SelectedIndex - 1), (uint)_MIP.Value, (uint)_Array.Value, 0, _TextureDetailsCallback);
                        if (_GetTexture)
                        {
                            PixCppInterface.GetTexture(row.Event, false, (uint)(_Sampler.SelectedIndex - 1), (uint)_Array.Value, (uint)_MIP.Value, 0,  _TextureCallback);
                        }
                    }
                }
            }
            finally
            {
                _InReceiveEvent = false;
            }




        }

        /// <summary>
        /// Details callback for the single-sampler view. It fills the property list, sets the MIP
        /// and array control ranges, and decides through _GetTexture whether pixels must be
        /// fetched. Flags bit 2 adds an "unable to display" row and shows the render-target
        /// placeholder. Flags bit 1 (with bit 2 clear) shows the no-texture placeholder. It always
        /// returns true.
        /// </summary>
        bool SetTextureDetails(uint uniqueness, uint flags, int type, string format, int width, int height, int depth, int minLevel, int levelCount, uint baseAddress, uint mipAddress)
        {
            _GetTexture = false;       // Do we need to recompute the texture?
            if ((flags & 2) == 2)
            {
                ListViewItem item;
                item = new ListViewItem(Loc.Get("UnableToDisplay"));
                _TextureDetails.Items.Add(item);
                SetTextureImage(null, (int)flags, false);
                return true;
            }
            if ((flags & 1) == 0)
            {
                // Same uniqueness as the image already shown means its pixels are reused and no
                // fetch happens.
                if (uniqueness == _Uniqueness)
                    _GetTexture = false;
                else
                    _GetTexture = true;
                _Uniqueness = uniqueness;
                ListViewItem item;
                item = new ListViewItem(Loc.Get("Type"));
                // Types 0 and 1 have no slices, so the array control is hidden and reset to 0.
                // Types 2 and 3 show it with a range of 0 to depth-1. A type outside 0 to 3 adds
                // no type, size or depth rows.
                switch (type)
                {
                    case 0:
                        item.SubItems.Add(Loc.Get("1DTexture"));
                        _TextureDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Width"));
                        item.SubItems.Add(width.ToString());
                        _TextureDetails.Items.Add(item);
                        _Array.Visible = false;
                        _Array.Value = 0;
                        _ArrayLabel.Visible = false;
                        break;
                    case 1:
                        item.SubItems.Add(Loc.Get("2DTexture"));
                        _TextureDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Width"));
                        item.SubItems.Add(width.ToString());
                        _TextureDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Height"));
                        item.SubItems.Add(height.ToString());
                        _TextureDetails.Items.Add(item);
                        _Array.Visible = false;
                        _Array.Value = 0;
                        _ArrayLabel.Visible = false;
                        break;
                    case 2:
                        item.SubItems.Add(Loc.Get("3DTexture"));
                        _TextureDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Width"));
                        item.SubItems.Add(width.ToString());
                        _TextureDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Height"));
                        item.SubItems.Add(height.ToString());
                        _TextureDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Depth"));
                        item.SubItems.Add(depth.ToString());
                        _TextureDetails.Items.Add(item);
                        _Array.Visible = true;
                        _ArrayLabel.Visible = true;
                        _Array.Maximum = depth - 1;
                        break;
                    case 3:
                        item.SubItems.Add(Loc.Get("CubemapOrArrayTexture"));
                        _TextureDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Width"));
                        item.SubItems.Add(width.ToString());
                        _TextureDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Height"));
                        item.SubItems.Add(height.ToString());
                        _TextureDetails.Items.Add(item);
                        item = new ListViewItem(Loc.Get("Depth"));
                        item.SubItems.Add(depth.ToString());
                        _TextureDetails.Items.Add(item);
                        _Array.Visible = true;
                        _ArrayLabel.Visible = true;
                        _Array.Maximum = depth - 1;
                        break;
                }
                item = new ListViewItem(Loc.Get("Format"));
                item.SubItems.Add(format);
                _TextureDetails.Items.Add(item);
                item = new ListViewItem(Loc.Get("MinMIPLevel"));
                item.SubItems.Add(minLevel.ToString());
                _TextureDetails.Items.Add(item);
                // Raising Minimum can also raise the current value, which fires ValueChanged. The
                // nested ReceiveEvent call returns at once because of _InReceiveEvent.
                _MIP.Minimum = minLevel;
                item = new ListViewItem(Loc.Get("MaxMIPLevel"));
                item.SubItems.Add((levelCount - 1).ToString());
                _TextureDetails.Items.Add(item);
                // The list shows the real last level, but the control is capped at 12 so
                // ScaleFromMIP[_MIP.Value] stays in range. For example a levelCount of 10 gives a
                // maximum of 9, while 14 gives 12 even though the list reads 13.
                _MIP.Maximum = Math.Min(levelCount - 1, ScaleFromMIP.Length - 1);
                if (levelCount > 1)
                {
                    _MIP.Visible = true;
                    _MIPLabel.Visible = true;
                }
                else
                {
                    _MIP.Visible = false;
                    _MIPLabel.Visible = false;
                }
                item = new ListViewItem(Loc.Get("BaseAddress"));
                // Addresses are shown as 8 hex digits, for example 0x0001a2b0.
                item.SubItems.Add("0x"+baseAddress.ToString("x8"));
                _TextureDetails.Items.Add(item);
                item = new ListViewItem(Loc.Get("MIPAddress"));
                item.SubItems.Add("0x"+mipAddress.ToString("x8"));
                _TextureDetails.Items.Add(item);
            }
            else
            {
                SetTextureImage(null, (int)flags, false);
            }
            return true;
        }
        /// <summary>
        /// Details callback for thumbnail mode. It picks the slot for the current sampler and
        /// stores it in _NextThumbnail, or -1 when there is nothing to fetch. A hidden slot whose
        /// uniqueness matches is reused as is and placed immediately, so its pixels are not fetched
        /// again.
        /// </summary>
        bool SetThumbnailDetails(uint uniqueness, uint flags, int type, string format, int width, int height, int depth, int minLevel, int levelCount, uint baseAddress, uint mipAddress)
        {
            if ((flags & 1) == 0)
            {
                int i;
                // First pass: skip slots already shown in this pass and stop at a hidden slot with
                // the same uniqueness. If no such slot exists, the loop stops at the first
                // unallocated slot or runs off the end.
                for (i = 0; i < 32; i++)
                {
                    if (_Thumbnails[i] == null)
                        break;
                    if (_Thumbnails[i].Visible)
                        continue;
                    if (_Thumbnails[i].Uniqueness == uniqueness)
                        break;
                }
                if (i == 32 || _Thumbnails[i] == null)
                {
                    // No cached match: take the first hidden slot, or failing that the first
                    // unallocated one, whichever comes first.
                    for (i = 0; i < 32; i++)
                    {
                        if (_Thumbnails[i] == null)
                            break;
                        if (_Thumbnails[i].Visible == false)
                            break;
                    }
                }
                if (_Thumbnails[i] == null)
                {
                    // New slot: create it, add it to the scroll panel and record the texture
                    // identity and the level to fetch, so SetThumbnail fills it.
                    _Thumbnails[i] = new Thumbnail(_Sampler);
                    _ThumbnailPanel.Controls.Add(_Thumbnails[i]);
                    _Thumbnails[i].Uniqueness = uniqueness;
                    _Thumbnails[i].Level = minLevel;
                    _NextThumbnail = i;
                }
                else if (_Thumbnails[i].Uniqueness == uniqueness)
                {
                    // Cache hit: reuse the existing bitmap, relabel it for this sampler and lay it
                    // out. -1 makes ReceiveEvent skip GetTexture.
                    _NextThumbnail = -1;
                    _Thumbnails[i].Index = _SamplerIndex + 1;
                    PlaceThumbnail(_Thumbnails[i]);
                }
                else
                {
                    // Reused hidden slot that held another texture: overwrite its identity, and
                    // the pixels are fetched anew.
                    _Thumbnails[i].Uniqueness = uniqueness;
                    _Thumbnails[i].Level = minLevel;
                    _NextThumbnail = i;
                }
            }
            else
            {
                // Flag bit 1 means no texture at this sampler, so the slot is left empty and the
                // grid does not advance.
                _NextThumbnail = -1;
            }
            return true;
        }

        /// <summary>
        /// Sampler, thumbnail size, array and MIP changes all rerun ReceiveEvent for the current
        /// row, once one has been received.
        /// </summary>
        void _Sampler_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_CurrentRow != null)
                ReceiveEvent(BCEvent.CursorChange,_CurrentRow,0.0f);
        }

        void _Array_ValueChanged(object sender, EventArgs e)
        {
            if (_CurrentRow != null)
                ReceiveEvent(BCEvent.CursorChange, _CurrentRow, 0.0f);
        }
        
        void _MIP_ValueChanged(object sender, EventArgs e)
        {
            if (_CurrentRow != null)
                ReceiveEvent(BCEvent.CursorChange, _CurrentRow, 0.0f);
        }

        void _ShowThumbnails_Click(object sender, EventArgs e)
        {
            // Switching to list index 0 raises SelectedIndexChanged, which redraws in thumbnail
            // mode; the button is visible only in the single-sampler view, where the index is not
            // 0.
            _Sampler.SelectedIndex = 0;
        }

        void _ImageOptions_BackgroundChanged(object sender, EventArgs e)
        {
            // Applies the chosen background right away, without refetching the texture.
            BackColor = _ImageOptions.SelectedBackgroundColor;
        }
    }
}
