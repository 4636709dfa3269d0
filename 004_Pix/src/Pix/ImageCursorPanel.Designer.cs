using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Pix
{
	public class ImageCursorPanel : System.Windows.Forms.Panel
	{
		private const int _FrontBufferIndex = 6;

		TreeGridRow _CurrentRow;
		ImageOptions _ImageOptions;
		System.Windows.Forms.CheckBox _Options;
		System.Windows.Forms.Panel _ControlPanel;
		System.Windows.Forms.Panel _FramebufferPanel;
		System.Windows.Forms.ComboBox _ImageSelection;

		System.Windows.Forms.Label _VideoModeLabel;
		System.Windows.Forms.ComboBox _VideoModeSelection;
		System.Windows.Forms.ComboBox _ScaleSelection;
		System.Windows.Forms.Label _ScaleLabel;
		System.Windows.Forms.TextBox _XScale;
		System.Windows.Forms.Label _XScaleLabel;
		System.Windows.Forms.TextBox _YScale;
		System.Windows.Forms.Label _YScaleLabel;
		System.Windows.Forms.Button _UpdateButton;

		Image _NullImage;
		Image _WaitForPixie;
		GpuDoc _Document;
		MainWindow _MainWindow;
		int _DevkitWidth;
		int _DevkitHeight;
		int _DevkitFormat;
		uint[] _DevkitBuffer;
        ListView _FramebufferDetails;
        MenuItem _DDSMenuItem;
        RawImage _RI;
        GpuView _ParentView;
        Histogram _Histogram;
        CheckBox _HistogramLabel;
        StdImage _ImagePanel;
            Image _DisabledImageBitmap;

		public ImageCursorPanel(GpuDoc parentDoc, MainWindow mainWindow, GpuView parentView)
		{
            _Document = parentDoc;
			_MainWindow = mainWindow;
			_ParentView = parentView;
			_CurrentRow = null;

			_ImageOptions = new ImageOptions( "ImageCursorPanel" );
			_ImageOptions.Height = 50;
			_ImageOptions.Dock = DockStyle.Top;
			_ImageOptions.OptionsChanged += new ImageOptions.OptionsChangedHandler(_ImageOptions_OptionsChanged);
			_ImageOptions.BackgroundChanged += new ImageOptions.BackgroundChangedHandler(_ImageOptions_BackgroundChanged);
			_ImageOptions.Visible = false;

			// Make panel to hold controls specific to image & framebuffer
			_ControlPanel = new Panel();
			_ControlPanel.Dock = DockStyle.Top;
			_ControlPanel.BackColor = SystemColors.Control;
			_FramebufferPanel = new Panel();
			_FramebufferPanel.Dock = DockStyle.Top;
			_FramebufferPanel.BackColor = SystemColors.Control;

			//
			// _ImageSelection
			//
			_ImageSelection = new ComboBox();
			_ImageSelection.Location = new Point(25, 20);
			_ImageSelection.Width = 125;
			_ImageSelection.DropDownStyle = ComboBoxStyle.DropDownList;
			_ControlPanel.Height = _ImageSelection.Location.Y + _ImageSelection.Height + 35;
			_ImageSelection.Items.Add(Loc.Get("RT0"));
			_ImageSelection.Items.Add(Loc.Get("RT1"));
			_ImageSelection.Items.Add(Loc.Get("RT2"));
			_ImageSelection.Items.Add(Loc.Get("RT3"));
			_ImageSelection.Items.Add(Loc.Get("DepthBuffer"));
			_ImageSelection.Items.Add(Loc.Get("Stencil"));
			_ImageSelection.Items.Add(Loc.Get("FrontBuffer"));
			_ImageSelection.SelectedIndex = 0;
			_ImageSelection.SelectedIndexChanged += new EventHandler(_ImageSelection_SelectedIndexChanged);
			_ControlPanel.Controls.Add(_ImageSelection);

			Label _ImageSelectionLabel = new Label();
			_ImageSelectionLabel.Location = new Point(_ImageSelection.Location.X, _ImageSelection.Location.Y - 15);
			_ImageSelectionLabel.Text = Loc.Get("Image ");
			_ControlPanel.Controls.Add(_ImageSelectionLabel);

			_Options = new CheckBox();
			_Options.Location = new Point(_ImageSelection.Location.X + _ImageSelection.Width + 10, _ImageSelection.Location.Y);
			_Options.Text = Loc.Get("ViewOptions");
			_Options.Click += new EventHandler(_Options_Click);
			_ControlPanel.Controls.Add(_Options);

			_Histogram = new Histogram();
			_Histogram.Location = new Point(_Options.Right + 10, 0 );
			_Histogram.Width = 256;
			_Histogram.Height = _ControlPanel.Height;
			_Histogram.SelectionChanged += new Histogram.SelectionChangedHandler(_Histogram_SelectionChanged);
			_Histogram.Visible = false;
			_ControlPanel.Controls.Add( _Histogram );

			_HistogramLabel = new CheckBox();
			_HistogramLabel.Text = Loc.Get("HistogramLabel");
			_HistogramLabel.Width = _Histogram.Left - _ImageSelectionLabel.Right - 2;
			_HistogramLabel.Location = new Point( _Options.Left, _ImageSelectionLabel.Top - 4);
			_HistogramLabel.CheckedChanged += new EventHandler(_HistogramLabel_CheckedChanged);
			_ControlPanel.Controls.Add( _HistogramLabel );

			//
			// _VideoModeSelection
			//
			_VideoModeSelection = new ComboBox();
			_VideoModeSelection.Location = new Point(25, 20);
			_VideoModeSelection.Width = 125;
			_VideoModeSelection.DropDownStyle = ComboBoxStyle.DropDownList;
			_VideoModeSelection.Items.Add("640x480 4:3");
			_VideoModeSelection.Items.Add("1280x720 16:9");
			_VideoModeSelection.Items.Add("1920x1080 16:9");
			_VideoModeSelection.SelectedIndex = 0;
			_VideoModeSelection.SelectedIndexChanged += new EventHandler(FrontBufferChanged);
			_FramebufferPanel.Controls.Add(_VideoModeSelection);

			_VideoModeLabel = new Label();
			_VideoModeLabel.Location = new Point(_VideoModeSelection.Location.X, _VideoModeSelection.Location.Y - 15);
			_VideoModeLabel.Text = Loc.Get("VideoMode");
			_FramebufferPanel.Controls.Add(_VideoModeLabel);
			_FramebufferPanel.Height = _VideoModeSelection.Location.Y + _VideoModeSelection.Height + 5;

			//
			// _ScaleSelection
			//
			_ScaleSelection = new ComboBox();
			_ScaleSelection.Location = new Point(_VideoModeSelection.Location.X + _VideoModeSelection.Width + 10, _VideoModeSelection.Location.Y);
			_ScaleSelection.Width = 100;
			_ScaleSelection.DropDownStyle = ComboBoxStyle.DropDownList;
			_ScaleSelection.Items.Add(Loc.Get("FullScreen"));
			_ScaleSelection.Items.Add("16:9 on 4:3");
			_ScaleSelection.Items.Add("4:3 on 16:9");
			_ScaleSelection.Items.Add(Loc.Get("Custom"));
			_ScaleSelection.SelectedIndex = 0;
			_ScaleSelection.SelectedIndexChanged += new EventHandler(FrontBufferChanged);
			_FramebufferPanel.Controls.Add(_ScaleSelection);

			_ScaleLabel = new Label();
			_ScaleLabel.Location = new Point(_ScaleSelection.Location.X, _ScaleSelection.Location.Y - 15);
			_ScaleLabel.Text = Loc.Get("Scale");
			_FramebufferPanel.Controls.Add(_ScaleLabel);

			//
			// _XScale
			//
			_XScale = new TextBox();
			_XScale.Location = new Point(_ScaleSelection.Location.X + _ScaleSelection.Width + 10, _ScaleSelection.Location.Y);
			_XScale.Width = 75;
			_XScale.KeyDown += new KeyEventHandler(_XScale_KeyDown);
			_FramebufferPanel.Controls.Add(_XScale);

			_XScaleLabel = new Label();
			_XScaleLabel.Location = new Point(_XScale.Location.X, _XScale.Location.Y - 15);
			_XScaleLabel.Text = Loc.Get("_Width");
			_XScaleLabel.Width = _XScale.Width;
			_FramebufferPanel.Controls.Add(_XScaleLabel);

			//
			// _YScale
			//
			_YScale = new TextBox();
			_YScale.Location = new Point(_XScale.Location.X + _XScale.Width + 10, _XScale.Location.Y);
			_YScale.Width = 75;
			_YScale.KeyDown += new KeyEventHandler(_XScale_KeyDown);
			_FramebufferPanel.Controls.Add(_YScale);

			_YScaleLabel = new Label();
			_YScaleLabel.Location = new Point(_YScale.Location.X, _YScale.Location.Y - 15);
			_YScaleLabel.Text = Loc.Get("_Height");
			_YScaleLabel.Width = _YScale.Width;
			_FramebufferPanel.Controls.Add(_YScaleLabel);

			//
			// _UpdateButton
			//
			_UpdateButton = new Button();
			_UpdateButton.Location = new Point(_XScale.Location.X , _XScale.Location.Y + _XScale.Height + 5);
			_UpdateButton.Text = Loc.Get("Update");
			_UpdateButton.FlatStyle = FlatStyle.System;
			_UpdateButton.Click += new EventHandler(FrontBufferChanged);
			_FramebufferPanel.Controls.Add(_UpdateButton);

			//
			// _ImagePanel
			//
			_ImagePanel = new StdImage(true, _ImageOptions);			
			_ImagePanel.Dock = DockStyle.Fill;
			_ImagePanel.Picture.DebugPixel += new SavePictureBox.DebugPixelHandler(_ImagePanel_DebugPixel);
            _DDSMenuItem = new MenuItem(Loc.Get("SaveAsDDS"), new EventHandler(SaveRTAsDDS));
            _ImagePanel.Picture.ImageContext.MenuItems.Add(_DDSMenuItem);

            _FramebufferDetails = new ListView();
            _FramebufferDetails.View = System.Windows.Forms.View.Details;
            _FramebufferDetails.Dock = DockStyle.Bottom;
            _FramebufferDetails.Height = 70;
            _FramebufferDetails.FullRowSelect = true;
            _FramebufferDetails.GridLines = true;
            _FramebufferDetails.Visible = true;
            _FramebufferDetails.Scrollable = true;
            _FramebufferDetails.MultiSelect = false;
            _FramebufferDetails.Columns.Add( Loc.Get("Property"), 100, HorizontalAlignment.Left );
            _FramebufferDetails.Columns.Add( Loc.Get("Value"), 300, HorizontalAlignment.Left );

			//
			// ImageCursorPanel
			//
			_FramebufferPanel.Visible = false;

			this.Controls.Add(_ImagePanel);
            this.Controls.Add(_FramebufferDetails);
			this.Controls.Add(_ImageOptions);
			this.Controls.Add(_FramebufferPanel);
			this.Controls.Add(_ControlPanel);

			//
			// Null image
			//
			StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Center;
			stringFormat.LineAlignment = StringAlignment.Center;
			
			_NullImage = new Bitmap( 350, 100 );
			Graphics g = Graphics.FromImage(_NullImage);
			Rectangle r = new Rectangle(0, 0, 349, 99);
			g.FillRectangle( new SolidBrush(SystemColors.Window), r );
			g.DrawRectangle(Pens.Black, r);
			g.DrawString( Loc.Get("RunAnalysisToView"),new Font( new FontFamily("Arial"), 10),
				new SolidBrush(SystemColors.WindowText),r,stringFormat );
            _WaitForPixie = new Bitmap(350, 100);
            g = Graphics.FromImage(_WaitForPixie);
            r = new Rectangle(0, 0, 349, 99);
            g.FillRectangle(new SolidBrush(SystemColors.Window), r);
            g.DrawRectangle(Pens.Black, r);
            g.DrawString(Loc.Get("RetrievingImage"), new Font(new FontFamily("Arial"), 10),
                new SolidBrush(SystemColors.WindowText), r, stringFormat);

			//
			// Disabled image
			//
			_DisabledImageBitmap = new Bitmap( 350, 100 );
			g = Graphics.FromImage(_DisabledImageBitmap);
			r = new Rectangle(0, 0, 349, 99);
			g.FillRectangle( new SolidBrush(SystemColors.Window), r );
			g.DrawRectangle(Pens.Black, r);
			g.DrawString( Loc.Get("ImageDisabled"),new Font( new FontFamily("Arial"), 10),
				new SolidBrush(SystemColors.WindowText),r,stringFormat );


			SetImage(null, false, 1.0f, null);
		}

        void SaveRTAsDDS( object sender, EventArgs e )
        {
            if ( _ImagePanel.Picture.Image != null )
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = Loc.Get("DDSFiles");
                saveFileDialog.DefaultExt = ".dds";
                saveFileDialog.FileName = _ImagePanel.Picture.DefaultName + ".dds";

                DialogResult savedFile = saveFileDialog.ShowDialog( this );

                if ( savedFile == DialogResult.OK )
                    PixCppInterface.SaveImageToDDS( saveFileDialog.FileName );
            }

        }

		[CLSCompliant(false)]
		public void SetImage(Image image, bool scaleToWindow, float scale, RawImage rawImage)
		{
			bool enabled = image != _DisabledImageBitmap;

			if( image == null )
			{
				if ( _MainWindow.Pixie.IsConnected )
				{
					_ImagePanel.ImageStatus.Text = Loc.Get("RetrievingImage");
					if ( _ImagePanel.Picture.Image == null )
						_ImagePanel.Picture.Image = _WaitForPixie;
				}
				else
				{
					_ImagePanel.Picture.Image = _NullImage;
					_ImagePanel.Picture.RawData = null;
				}
				enabled = false;
				_ImagePanel.Picture.SetDebugScaleAndEnable(1, false, 0, _ImageSelection.SelectedIndex, false);
			}
			else
			{
				if ( _MainWindow.Pixie.IsConnected )
					_ImagePanel.ImageStatus.Text = String.Empty;

				_ImagePanel.Picture.Image = image;
				_ImagePanel.Picture.RawData = rawImage;

				_ImagePanel.Picture.SetDebugScaleAndEnable(scale, enabled, _CurrentRow.Event, _ImageSelection.SelectedIndex, enabled);
			}

			if ( scaleToWindow && enabled )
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

		private bool SetFrontBuffer(int eventId, uint type, uint format, int width, int height, int bufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=_FrontBufferIndex)] uint[] buffer)
		{
			if (buffer == null)
			{
				SetImage(null, false, 1.0f, null);
				return true;
			}

			if (type == 0) // Display buffer
			{
				int scale = _ImageOptions.OptionScale;

				if ( width * height * scale * scale * 4 > 132710400 )    // If this image is too big to handle
				{
					PixMessageBox.Error( Loc.Get("SizeExceeds"), "" );

					while (	width * height * scale * scale * 4 > 132710400 )	// Reduce the scale until the image fits
					{
						if ( _ImageOptions.ReduceScale() == false )
						{
							SetImage(null, false, 1, null);
							return true;
						}
						scale = _ImageOptions.OptionScale;
					}
				}

				Bitmap image = BitmapUtilities.CreateScaledBitmap(buffer, width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb, 
					_ImageOptions.OptionScale, _ImageOptions.Mask, _ImageOptions.Or);
				SetImage(image, _ImageOptions.ScaleToWindow, _ImageOptions.OptionScale, null);

				_ImagePanel.Picture.SetDebugScaleAndEnable(1, false, 0, _ImageSelection.SelectedIndex, false);

                _FramebufferDetails.Items.Clear();
                if ( image != null )
                {
                    ListViewItem width_item = new ListViewItem( Loc.Get("Width") );
                    width_item.SubItems.Add( (image.Width / scale).ToString() );
                    _FramebufferDetails.Items.Add( width_item );

                    ListViewItem height_item = new ListViewItem( Loc.Get("Height") );
                    height_item.SubItems.Add( (image.Height / scale).ToString() );
                    _FramebufferDetails.Items.Add( height_item );

                    ListViewItem format_item = new ListViewItem( Loc.Get("Format") );
                    if ( format == 8 )
                        format_item.SubItems.Add( "D3DFMT_A8R8G8B8" );
                    else
                        format_item.SubItems.Add( "D3DFMT_A2R10G10B10" );
                    _FramebufferDetails.Items.Add( format_item );
                }				
			}
			else if (type == 1) // Devkit Display Buffer
			{
				_DevkitWidth = width;
				_DevkitHeight = height;
				_DevkitFormat = (int)format;
				_DevkitBuffer = buffer;
			}
			else if (type == 2) // Raw image
			{
				_RI = new RawImage();
				_RI.Width = width;
				_RI.Height = height;
				_RI.Buffer = buffer;
				if (format == 8)
					_RI.Format = (uint)GPUEDRAMCOLORFORMAT.GPUEDRAMCOLORFORMAT_8_8_8_8;
				else
					_RI.Format = (uint)GPUEDRAMCOLORFORMAT.GPUEDRAMCOLORFORMAT_2_10_10_10;
			}

			return true;
		}

		private void AskForFrontbuffer(int eventID)
		{
			int width, height;
			switch (_VideoModeSelection.SelectedIndex)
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

			float xScale, yScale;
			try
			{
				xScale = Single.Parse(_XScale.Text);
				yScale = Single.Parse(_YScale.Text);
				if (xScale < 25.0f)
				{
					_XScale.Text = "25";
					xScale = 25.0f;
				}
				if (yScale < 25.0f)
				{
					_YScale.Text = "25";
					yScale = 25.0f;
				}
			}
			catch (System.Exception err)
			{
				_XScale.Text = "100";
				_YScale.Text = "100";
				xScale = 100.0f;
				yScale = 100.0f;

				if ( err.GetType() == typeof( System.Exception ) ||
					err.GetType() == typeof( System.SystemException ) )
				{
					throw( err );
				}
			}

			this.TopLevelControl.Cursor = Cursors.WaitCursor;
			PixCppInterface.GetFrontBuffer(eventID, new PixCppInterface.PixcppImageCallback( SetImageResult ) , 
				new PixCppInterface.PixcppImageDetailsCallback( SetFramebufferDetails ),
				(int)((xScale * width)/ 100), (int)((yScale * height) / 100), width, height);
			this.TopLevelControl.Cursor = Cursors.Default;
		}

		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			if ( Parent == null || Parent.Parent == null || ((TabControl)Parent.Parent).SelectedTab != Parent )
				return;

			_CurrentRow = row;
			
			if ( Handle != IntPtr.Zero )
			{
				Profiler.Add( "Before UpdateImagePanel" );
				Invoke(new MethodInvoker( UpdateImagePanel ));
				Profiler.Add( "After UpdateImagePanel" );
			}
		}

		void SetImageResult(int bufferSize, uint[] buffer, bool hasImage, bool enabled, int width, int height)
		{
			Bitmap image = null;
			if ( hasImage )
				image = BitmapUtilities.CreateScaledBitmap(buffer, width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb, 
					_ImageOptions.OptionScale, _ImageOptions.Mask, _ImageOptions.Or);
			else if ( !enabled )
				image = (Bitmap)_DisabledImageBitmap;

			SetImage(image, _ImageOptions.ScaleToWindow, _ImageOptions.OptionScale, null); 
		}

        void SetFramebufferDetails(string property, string valuestr )
        {
            ListViewItem item = new ListViewItem( Loc.Get(property) );
            item.SubItems.Add( valuestr );
            _FramebufferDetails.Items.Add( item );
        }

		void SetHistogram(int bufferSize, float[] buffer)
		{
			_Histogram.SetHistogram( buffer );
		}

        public void UpdateImagePanel()
        {
			BackColor = _ImageOptions.SelectedBackgroundColor;

            if (_CurrentRow != null)
            {
                // Reset the image values for field Info
                _FramebufferDetails.Items.Clear();

                if (!PixCppInterface.GetPixcppImage(
					new PixCppInterface.PixcppImageCallback(SetImageResult), 
					new PixCppInterface.PixcppImageDetailsCallback(SetFramebufferDetails),
					new PixCppInterface.PixcppHistogramCallback(SetHistogram),
					_ImageSelection.SelectedIndex, 
					_CurrentRow.Event,
					_HistogramLabel.Checked, _Histogram.White, _Histogram.Black, _Histogram.Samples))
				{
					_ImagePanel.PixelValue.Text = String.Empty;

					if ( _ImageSelection.SelectedIndex == _FrontBufferIndex )
						AskForFrontbuffer(_CurrentRow.Event);
					else
						_Document.GetImageFromPixie( _ImageSelection.SelectedIndex, _CurrentRow.Event );				
				}
            }
		}

		void _Histogram_SelectionChanged(object sender, EventArgs e)
		{
			if ( _CurrentRow != null )
		        ReceiveEvent(BCEvent.CursorChange, _CurrentRow, 0);
		}

		void _ImageSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            _FramebufferPanel.Visible = _ImageSelection.SelectedIndex == _FrontBufferIndex;

			if ( _FramebufferPanel.Visible )
			{
				if ( _HistogramLabel.Checked )
					_HistogramLabel.Checked = false;
				_HistogramLabel.Enabled = false;
			}
			else
				_HistogramLabel.Enabled = true;

			_Histogram.DepthMode = _ImageSelection.SelectedIndex == 4;

			_UpdateButton.Visible = _ScaleSelection.SelectedIndex == 3;
			_XScale.Enabled = _UpdateButton.Visible;
			_YScale.Enabled = _UpdateButton.Visible;
			switch (_ScaleSelection.SelectedIndex)
			{
				case 0:	// full screen
					_XScale.Text = "100";
					_YScale.Text = "100";
					break;
				case 1: // 16:9 on 4:3
					_XScale.Text = "100";
					_YScale.Text = "75";
					break;
				case 2: // 4:3 on 16:9
					_XScale.Text = "75";
					_YScale.Text = "100";
					break;
			}

			if ( _CurrentRow != null )
				ReceiveEvent(BCEvent.CursorChange, _CurrentRow, 0);
		}

		void FrontBufferChanged(object sender, EventArgs e)
		{
			_ImageSelection_SelectedIndexChanged( sender, e );
		}

		private void _XScale_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				FrontBufferChanged(sender, e);
				e.Handled = true;
			}
		}

		void _ImageOptions_OptionsChanged(object sender, System.EventArgs e)
		{
			if ( _CurrentRow != null )
				ReceiveEvent(BCEvent.CursorChange, _CurrentRow, 0);
		}

		void _Options_Click(object sender, System.EventArgs e)
		{
			if ( _Options.Checked )
				_ImageOptions.Visible = true;
			else
				_ImageOptions.Visible = false;
		}

		void _ImageOptions_BackgroundChanged(object sender, EventArgs e)
		{
			BackColor = _ImageOptions.SelectedBackgroundColor;		
		}

		void _ImagePanel_DebugPixel(object sender, DebugPixelEventArgs e)
		{
			_ParentView.DebuggerTab.DebugPixelHistory(e.EventID, e.X, e.Y, e.Surface);
		}

		void _HistogramLabel_CheckedChanged(object sender, EventArgs e)
		{
			if ( _HistogramLabel.CheckState == CheckState.Checked )
				_Histogram.Visible = true;
			else
				_Histogram.Visible = false;

			if ( _CurrentRow != null )
				ReceiveEvent(BCEvent.CursorChange, _CurrentRow, 0);
		}

		private enum GPUEDRAMCOLORFORMAT : int
		{
			GPUEDRAMCOLORFORMAT_8_8_8_8 = 0,
			GPUEDRAMCOLORFORMAT_8_8_8_8_GAMMA = 1,
			GPUEDRAMCOLORFORMAT_2_10_10_10 = 2,
			GPUEDRAMCOLORFORMAT_2_10_10_10_FLOAT = 3,
			GPUEDRAMCOLORFORMAT_16_16 = 4,
			GPUEDRAMCOLORFORMAT_16_16_16_16 = 5,
			GPUEDRAMCOLORFORMAT_16_16_FLOAT = 6,
			GPUEDRAMCOLORFORMAT_16_16_16_16_FLOAT = 7,
			GPUEDRAMCOLORFORMAT_2_10_10_10_AS_10_10_10_10 = 10,
			GPUEDRAMCOLORFORMAT_2_10_10_10_FLOAT_AS_16_16_16_16 = 12,
			GPUEDRAMCOLORFORMAT_32_FLOAT = 14,
			GPUEDRAMCOLORFORMAT_32_32_FLOAT = 15,
		}

		private enum GPUEDRAMDEPTHFORMAT : int
		{
			GPUEDRAMDEPTHFORMAT_24_8 = 0,
			GPUEDRAMDEPTHFORMAT_24_8_FLOAT = 1,
		}
	}
}
