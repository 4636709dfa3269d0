/*
 * Shows the textures bound to the sampler slots of the currently selected event row. It has two
 * modes: a grid of thumbnails covering all 32 slots, or one texture viewed at a chosen MIP level
 * and array slice. ReceiveEvent drives both modes by asking EmulatorInterface first for texture
 * details and then for texture data. The emulator answers through four delegates:
 * SetTextureDetails and SetTexture for the single view, and SetThumbnailDetails and SetThumbnail
 * for the grid. The code reads _GetTexture or _NextThumbnail right after the details request
 * returns, so the details callback must already have set them. _Uniqueness remembers the texture
 * last shown so an unchanged texture is not fetched again, and resetting it to zero forces a
 * refresh.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Pix;

namespace PixGpu
{
	public class TextureCursorPanel : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Row last passed to ReceiveEvent; the control handlers re-run the display for it, and
		/// they do nothing until it is set.
		/// </summary>
		TreeGridRow				_CurrentRow;
		ImageOptions			_ImageOptions;
		CheckBox				_Options;
		StdImage				_ImagePanel;
		Panel					_ThumbnailPanel;
		ListView				_TextureDetails;
		Panel					_ControlPanel;
		ComboBox				_Sampler;
		NumericUpDown			_Array;
		NumericUpDown			_MIP;
		Label					_ArrayLabel;
		Label					_MIPLabel;
		/// <summary>
		/// Placeholder drawn in the constructor, shown when a slot has no texture and the
		/// render-target flag is clear.
		/// </summary>
		Image					_NullImage;
		/// <summary>
		/// Placeholder shown instead of _NullImage when the flags passed with an empty result have
		/// the value 2 bit set.
		/// </summary>
		Image					_RenderTarget;
		GpuDoc					_Document;
		/// <summary>
		/// These four delegates are created once in the constructor and handed to every
		/// EmulatorInterface query.
		/// </summary>
		EmulatorInterface.TextureCallback			_TextureCallback;
		EmulatorInterface.TextureDetailsCallback	_TextureDetailsCallback;
		EmulatorInterface.TextureCallback			_ThumbnailCallback;
		EmulatorInterface.TextureDetailsCallback	_ThumbnailDetailsCallback;
		private System.Windows.Forms.Label _ErrorLabel;
		/// <summary>
		/// Set by SetTextureDetails and read by ReceiveEvent straight after the details request, to
		/// decide whether texture data must be fetched.
		/// </summary>
		private bool _GetTexture;
		/// <summary>
		/// Pool index that SetThumbnail fills next, or -1 when SetThumbnailDetails decided no data
		/// fetch is needed.
		/// </summary>
		private int _NextThumbnail;
		/// <summary>
		/// Identity of the texture last shown in single view; zero never matches a real value here,
		/// so setting it to zero forces the next details call to request the data again.
		/// </summary>
		private uint _Uniqueness;
		/// <summary>
		/// Pool of up to 32 reusable thumbnail controls, filled from the front; the search loops
		/// stop at the first null entry.
		/// </summary>
		private Thumbnail[] _Thumbnails;
		/// <summary>
		/// Thumbnails placed on the current line; PlaceThumbnail resets it to zero when it wraps.
		/// </summary>
		private int _Row;
		/// <summary>
		/// Number of wrapped lines above the current one; the vertical position is this times the
		/// thumbnail height plus 6.
		/// </summary>
		private int _Column;
		/// <summary>
		/// Slot being queried in the thumbnail loop, kept in a field because the thumbnail
		/// callbacks need it to caption their thumbnail.
		/// </summary>
		private int _SamplerIndex;
		private ComboBox _ThumbnailSize;
		private Label _ThumbnailSizeLabel;
		private Label _NoTextures;
		private Button _ShowThumbnails;
		private Label _Disclaimer;
		GpuView _ParentView;
		MenuItem _DDSMenuItem;
		/// <summary>
		/// Guards ReceiveEvent against re-entry, for example from the ValueChanged events fired
		/// when SetTextureDetails changes _Array or _MIP.
		/// </summary>
		private bool _InReceiveEvent;
		/// <summary>
		/// Makes a nested SetTexture call return at once while a texture is being built.
		/// </summary>
		private bool _InSetTexture = false;
          
		/// <summary>
		/// Builds all child controls, the two placeholder bitmaps and the callback delegates.
		/// _ImageOptions must exist before StdImage is built from it, and _DDSMenuItem before
		/// SetTextureImage runs.
		/// </summary>
		public TextureCursorPanel( GpuDoc GpuDoc, GpuView parentView )
		{
			_Document = GpuDoc;
			_ParentView = parentView;
          
			// Various initialization bits
			_InReceiveEvent = false;

			// Default panel used when nothing is being displayed
			// Initialization
			_Thumbnails = new Thumbnail[32];
			_ErrorLabel = new System.Windows.Forms.Label();
			_ErrorLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			_ErrorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			_ErrorLabel.Font = new System.Drawing.Font("Arial",16);
			_ErrorLabel.Text = Loc.Get( "CantDisplay" );
			_ErrorLabel.Visible = false;
			this.Controls.Add(_ErrorLabel);

			// Pane for adjusting how textures are displayed
			// Initialization
			_ImageOptions = new ImageOptions();
			_ImageOptions.Height = 50;
			_ImageOptions.Dock = DockStyle.Top;
			_ImageOptions.OptionsChanged += new ImageOptions.OptionsChangedHandler( this._ImageOptions_OptionsChanged );
			_ImageOptions.BackgroundChanged  +=new Pix.ImageOptions.BackgroundChangedHandler(_ImageOptions_BackgroundChanged);
			_ImageOptions.Visible = false;
          
			// Controls for current event (sampler, MIP, array)
			// Initialization
			_ControlPanel = new Panel();
			_ControlPanel.Dock = DockStyle.Top;
			_ControlPanel.BackColor = SystemColors.Control;

			_Sampler = new ComboBox();
			_Sampler.Location = new Point( 25, 20 );
			_Sampler.Width = 100;
			_Sampler.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// Index 0 selects the thumbnail grid, and index n selects sampler slot n-1. This is
			// why other code passes SelectedIndex - 1, and why PlaceThumbnail captions a thumbnail
			// with the item at slot + 1.
			_Sampler.Items.Add( Loc.Get( "Thumbnails ") );
			_Sampler.Items.Add( "PS Sampler 0" );
			_Sampler.Items.Add( "PS Sampler 1" );
			_Sampler.Items.Add( "PS Sampler 2" );
			_Sampler.Items.Add( "PS Sampler 3" );
			_Sampler.Items.Add( "PS Sampler 4" );
			_Sampler.Items.Add( "PS Sampler 5" );
			_Sampler.Items.Add( "PS Sampler 6" );
			_Sampler.Items.Add( "PS Sampler 7" );
			_Sampler.Items.Add( "PS Sampler 8" );
			_Sampler.Items.Add( "PS Sampler 9" );
			_Sampler.Items.Add( "PS Sampler 10" );
			_Sampler.Items.Add( "PS Sampler 11" );
			_Sampler.Items.Add( "PS Sampler 12" );
			_Sampler.Items.Add( "PS Sampler 13" );
			_Sampler.Items.Add( "PS Sampler 14" );
			_Sampler.Items.Add( "PS Sampler 15" );
			_Sampler.Items.Add( "VS Sampler 0" );
			_Sampler.Items.Add( "VS Sampler 1" );
			_Sampler.Items.Add( "VS Sampler 2" );
			_Sampler.Items.Add( "VS Sampler 3" );
			_Sampler.Items.Add( "Sampler 20" );
			_Sampler.Items.Add( "Sampler 21" );
			_Sampler.Items.Add( "Sampler 22" );
			_Sampler.Items.Add( "Sampler 23" );
			_Sampler.Items.Add( "Sampler 24" );
			_Sampler.Items.Add( "Sampler 25" );
			_Sampler.Items.Add( "Sampler 26" );
			_Sampler.Items.Add( "Sampler 27" );
			_Sampler.Items.Add( "Sampler 28" );
			_Sampler.Items.Add( "Sampler 29" );
			_Sampler.Items.Add( "Sampler 30" );
			_Sampler.Items.Add( "Sampler 31" );
			// The initial selection is made before the handler is attached, so construction does
			// not trigger a redraw.
			_Sampler.SelectedIndex = 0;
			_Sampler.SelectedIndexChanged += new EventHandler(_Sampler_SelectedIndexChanged);
			_ControlPanel.Controls.Add( this._Sampler );

			Label samplerLabel = new Label();
			samplerLabel.Location = new System.Drawing.Point( _Sampler.Location.X, _Sampler.Location.Y - 15 );
			samplerLabel.Text = Loc.Get( "Sampler" );
			_ControlPanel.Controls.Add( samplerLabel );
			// Panel height follows the combo: 20 for the top offset, plus the combo height, plus a
			// 5-pixel margin.
			_ControlPanel.Height = _Sampler.Location.Y + _Sampler.Height + 5;

			_MIP = new NumericUpDown();
			_MIP.Location = new Point( _Sampler.Location.X + _Sampler.Width + 10, _Sampler.Location.Y );
			_MIP.Width = 60;
			_MIP.Minimum = 0;
			// The upper bound of 12 matches the last index of the powers table in SetTexture;
			// SetTextureDetails later narrows the range to the texture's own levels.
			_MIP.Maximum = 12;
			_MIP.Increment = 1;
			_MIP.Value = 0;
			_MIP.ReadOnly = true;
			_MIP.TextAlign = HorizontalAlignment.Center;
			_ControlPanel.Controls.Add( this._MIP );

			_MIPLabel = new Label();
			_MIPLabel.Location = new System.Drawing.Point( _MIP.Location.X, _MIP.Location.Y - 15 );
			_MIPLabel.Text = Loc.Get( "MIPLevel" );
			_MIPLabel.Width = _MIP.Width + 10;
			_MIPLabel.Height = _Sampler.Height;
			_ControlPanel.Controls.Add( _MIPLabel );

			_MIP.ValueChanged +=new EventHandler(_MIP_ValueChanged);

			// UpDownControl to select 0-indexed array entry (for array and volume textures)
			_Array = new NumericUpDown();
			_Array.Location = new Point( _MIP.Location.X + _MIP.Width + 10, _MIP.Location.Y );
			_Array.Width = 60;
			_Array.Minimum = 0;
			// Placeholder range; SetTextureDetails sets the real maximum to depth - 1 for 3D and
			// cubemap or array textures.
			_Array.Maximum = 65536;
			_Array.Increment = 1;
			_Array.Value = 0;
			_Array.ReadOnly = true;
			_Array.TextAlign = HorizontalAlignment.Center;
			_ControlPanel.Controls.Add( this._Array );

			_ArrayLabel = new Label();
			_ArrayLabel.Location = new System.Drawing.Point( _Array.Location.X, _Array.Location.Y - 15 );
			_ArrayLabel.Text = Loc.Get( "ArrayIndex" );
			_ArrayLabel.Width = _Array.Width + 50;
			_ControlPanel.Controls.Add( _ArrayLabel );

			_Array.ValueChanged +=new EventHandler(_Array_ValueChanged);

			// Thumbmail size selection
			_ThumbnailSize = new ComboBox();
			_ThumbnailSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// Sits at the same spot as _MIP; ReceiveEvent shows only one of the two, depending on
			// the mode.
			_ThumbnailSize.Location = new Point( _Sampler.Location.X + _Sampler.Width + 10, _Sampler.Location.Y );
			_ThumbnailSize.Items.Add( "64x64" );
			_ThumbnailSize.Items.Add( "128x128" );
			_ThumbnailSize.Items.Add( "192x192" );
			_ThumbnailSize.Items.Add( "256x256" );
			_ThumbnailSize.SelectedIndex = 0;
			// Shares the sampler handler, so a size change simply redraws the current row and
			// re-lays out the grid.
			_ThumbnailSize.SelectedIndexChanged += new EventHandler(_Sampler_SelectedIndexChanged);
			_ControlPanel.Controls.Add( _ThumbnailSize );

			_ThumbnailSizeLabel = new Label();
			_ThumbnailSizeLabel.Location = new System.Drawing.Point( _ThumbnailSize.Location.X, _ThumbnailSize.Location.Y - 15 );
			_ThumbnailSizeLabel.Text = Loc.Get( "ThumbnailSize" );
			_ThumbnailSizeLabel.Width = 500;
			_ControlPanel.Controls.Add( _ThumbnailSizeLabel );

			// Ordered list of parameters for a current texture
			_TextureDetails = new ListView();
			_TextureDetails.View = View.Details;
			_TextureDetails.Dock = DockStyle.Bottom;
			_TextureDetails.Height = 150;
			_TextureDetails.FullRowSelect = true;
			_TextureDetails.GridLines = true;
			_TextureDetails.Visible = true;
			_TextureDetails.Scrollable = true;
			_TextureDetails.MultiSelect = false;
			_TextureDetails.Columns.Add( Loc.Get( "Property" ), 100, HorizontalAlignment.Left );
			_TextureDetails.Columns.Add( Loc.Get( "Value" ), 200, HorizontalAlignment.Left );

			// Zoomable image representation
			this._ImagePanel = new StdImage( false, this._ImageOptions );
			this._ImagePanel.Dock = DockStyle.Fill;
			
			this._DDSMenuItem = new MenuItem( Loc.Get( "SaveAsDDS" ), new EventHandler( SaveTxtAsDDS ) );
			this._ImagePanel.Picture.ImageContext.MenuItems.Add(this._DDSMenuItem);

			_NoTextures = new Label();
			_NoTextures.Text = Loc.Get( "NoTexture" );
			_NoTextures.Location = new Point( _Sampler.Location.X, 5 );
			_NoTextures.Size = new Size( 300, 200 );
			_NoTextures.Font = new Font( "Arial", 16 );

			_ThumbnailPanel = new Panel();
			_ThumbnailPanel.AutoScroll = true;
			_ThumbnailPanel.Dock = DockStyle.Fill;
			_ThumbnailPanel.Controls.Add( _NoTextures );

			this._Options = new CheckBox();
			this._Options.Location = new System.Drawing.Point( _Array.Location.X + _Array.Width + 10, _Array.Location.Y );
			this._Options.Text = Loc.Get( "ViewOptions" );
			this._Options.Click += new System.EventHandler(this._Options_Click);
			this._ControlPanel.Controls.Add( _Options );

			_ShowThumbnails = new Button();
			_ShowThumbnails.Text = Loc.Get( "ShowThumbnails" );
			_ShowThumbnails.Location = new Point( _Options.Location.X + _Options.Width + 10, _Options.Location.Y );
			_ShowThumbnails.Width = 150;
			_ShowThumbnails.FlatStyle = FlatStyle.Flat;
			_ShowThumbnails.Click += new EventHandler(_ShowThumbnails_Click);
			_ControlPanel.Controls.Add( _ShowThumbnails );

			// Docking is applied in reverse order of addition. _ControlPanel therefore takes the
			// top edge first, _ImageOptions sits under it, the details list takes the bottom, and
			// the two Fill panels share what is left.
			this.Controls.Add( this._ImagePanel );
			this.Controls.Add( _ThumbnailPanel );
			this.Controls.Add( this._TextureDetails );
			this.Controls.Add( this._ImageOptions );
			this.Controls.Add( this._ControlPanel );
   
			// Create textures for specifying RT and null rendering
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			Font font = new Font( new FontFamily("Arial"), 12 );
			_NullImage = new Bitmap( 128, 128, PixelFormat.Format32bppArgb );
			Graphics g = Graphics.FromImage( _NullImage);
			Rectangle rect = new Rectangle( 0, 0, 127, 127 );
			g.FillRectangle( SystemBrushes.Window, rect );
			g.DrawString( Loc.Get( "ThisNoTexture" ), font, SystemBrushes.WindowText, rect, format );
			_RenderTarget = new Bitmap( 128, 128, PixelFormat.Format32bppArgb );
			g = Graphics.FromImage( _RenderTarget);
			g.FillRectangle( SystemBrushes.Highlight, rect );
			g.DrawRectangle( SystemPens.HighlightText, rect );
			g.DrawString( Loc.Get( "RT" ), font, SystemBrushes.HighlightText, rect, format );
			// Starts with the no-texture placeholder, since flags 0 has the render-target bit
			// clear; this also disables the DDS menu item.
			this.SetTextureImage( null, 0, false);
          
			_TextureCallback = new EmulatorInterface.TextureCallback( this.SetTexture );
			_TextureDetailsCallback = new EmulatorInterface.TextureDetailsCallback( this.SetTextureDetails );
			_ThumbnailCallback = new EmulatorInterface.TextureCallback( this.SetThumbnail );
			_ThumbnailDetailsCallback = new EmulatorInterface.TextureDetailsCallback( this.SetThumbnailDetails );

			_Disclaimer = new Label();
			_Disclaimer.Text = Loc.Get( "TextureInaccurate" );
			_Disclaimer.Location = new Point( _Sampler.Location.X, _Sampler.Location.Y + _Sampler.Height + 10 );
			_Disclaimer.Width = 500;
			_ControlPanel.Controls.Add( _Disclaimer );

			_Uniqueness = 0;
		}
   
		/// <summary>
		/// Asks the emulator to write the texture at the selected sampler, array slice and MIP
		/// level to a DDS file. The menu item is enabled only after SetTextureImage has shown a
		/// real bitmap.
		/// </summary>
		private void SaveTxtAsDDS( object sender, EventArgs e )
		{
			if( this._ImagePanel.Picture.Image != null )
			{
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.Filter = Loc.Get( "DDSFiles" );
				sfd.DefaultExt = ".dds";
				sfd.FileName = this._ImagePanel.Picture.DefaultName + ".dds";
				DialogResult res = sfd.ShowDialog( this );
				if( res == DialogResult.OK )
				{		
					EmulatorInterface.SaveTextureToDDS( this._CurrentRow.Event,
                                                         false,
                                                         (uint)(this._Sampler.SelectedIndex - 1 ),
                                                         (uint)this._Array.Value, 
                                                         (uint)this._MIP.Value, 0,  
                                                         sfd.FileName ) ;
				}
			}
		}
        
		/// <summary>
		/// Zeroing _Uniqueness makes SetTextureDetails see a changed texture, so the bitmap is
		/// rebuilt with the new options.
		/// </summary>
		private void _ImageOptions_OptionsChanged( object sender, System.EventArgs e )
		{
			if( this._CurrentRow != null )
			{
				this._Uniqueness = 0; // Ensure that textures are refreshed
				ReceiveEvent( BCEvent.CursorChange, this._CurrentRow, 0.0F );
			}
		}

		private void _Options_Click( object sender, System.EventArgs e )
		{
			if( this._Options.Checked )
				this._ImageOptions.Visible = true;
			else
				this._ImageOptions.Visible = false;
		}

		/// <summary>
		/// Shows a bitmap, or one of the placeholders when image is null. The value 2 bit of flags
		/// picks the render-target placeholder over the no-texture one. Zoom mode fits the picture
		/// to the parent window, while CenterImage sizes the picture box to the bitmap.
		/// </summary>
		public void SetTextureImage( Image image, int flags, Boolean scaleToWindow )
		{
			if( image == null )
			{
				if( ( flags & 2 ) == 0 )
					this._ImagePanel.Picture.Image = _NullImage;
				else
					this._ImagePanel.Picture.Image = _RenderTarget;
				// Placeholders do not match any cached texture, so the next real texture is always
				// fetched.
				this._Uniqueness = 0; // Ensure that textures are refreshed
				this._DDSMenuItem.Enabled = false;
			}
			else
			{
				this._ImagePanel.Picture.Image = image;
				this._DDSMenuItem.Enabled = true;
			}

			if( scaleToWindow )
			{
				this._ImagePanel.Picture.SizeMode = PictureBoxSizeMode.Zoom;
				this._ImagePanel.Picture.ScaleToParentWindow();
			}
			else
			{
				this._ImagePanel.Picture.SizeMode = PictureBoxSizeMode.CenterImage;
				this._ImagePanel.Picture.Size = _ImagePanel.Picture.Image.Size;
			}
		}

        /// <summary>
        /// Emulator callback with the pixel data for the single-texture view. A null buffer shows a
        /// placeholder chosen by flags. Otherwise the bitmap is scaled by 2^MIP times the option
        /// scale; for example, MIP 2 at scale 3 gives a factor of 4 * 3 = 12.
        /// </summary>
        [CLSCompliant(false)]
        private bool SetTexture(int eventId, uint flags, int width, int height, int stride, 
                                int bufferSize, [MarshalAs(UnmanagedType.LPArray,SizeParamIndex=6)] uint[] buffer )
		{
			int[]	powers = {1,2,4,8,16,32,64,128,256,512,1024,2048,4096}; 	

			if( _InSetTexture )
				return true;

			_InSetTexture = true;
			try
			{
				if( buffer == null )
				{
					this.SetTextureImage( null, (int)flags, false );
					return true;
				}

				// displayWidth and displayHeight are equal and act as a per-axis scale factor;
				// only displayWidth is passed to CreateScaledBitmap.
				int displayWidth = powers[(int)this._MIP.Value] * _ImageOptions.OptionScale;
				int displayHeight = powers[(int)this._MIP.Value] * _ImageOptions.OptionScale;
			
				// Estimates output bytes as width * height * factor² * 4. For example, 512x512 at
				// factor 4 gives 16,777,216, which passes, while factor 8 gives 67,108,864, which
				// exceeds the limit.
				if( width * height * displayWidth * displayHeight * 4 > 33177600 )
				{
					PixMessageBox.Error( Loc.Get( "SizeExceeds" ), "" );
					// Preserve uniqueness by not directly assigning MIP and Scale for lower size
					while( width * height * displayWidth * displayHeight * 4 > 33177600 )
					{
						// Shrinks the option scale one step per pass and recomputes the factor.
						// When the scale can shrink no further, the placeholder is shown instead.
						if( !_ImageOptions.ReduceScale() )
						{
							this.SetTextureImage( null, 0, false );
							return true;
						}
						displayWidth = powers[(int)this._MIP.Value] * _ImageOptions.OptionScale;
						displayHeight = powers[(int)this._MIP.Value] * _ImageOptions.OptionScale;
					}				
				}

				Bitmap textureImage = BitmapUtilities.CreateScaledBitmap( buffer, width, height, PixelFormat.Format32bppArgb, displayWidth, _ImageOptions.Mask, _ImageOptions.Or );
			
				SetTextureImage( textureImage, 0, _ImageOptions.ScaleToWindow );

				return true;
			}
			finally
			{
				_InSetTexture = false;
			}
		}

        /// <summary>
        /// Emulator callback filling the pool entry chosen by SetThumbnailDetails. The scale is 1,
        /// and the Mask and Or values are fixed rather than taken from the image options.
        /// </summary>
        [CLSCompliant(false)]
        private bool SetThumbnail( int eventId, 
                                   uint flags, 
                                   int width,
                                   int height,
                                   int stride, 
                                   int bufferSize, 
                                   [MarshalAs(UnmanagedType.LPArray,SizeParamIndex=6)] uint[] buffer )
		{
			Bitmap bitmap;
			if( buffer == null )
				if( ( flags & 2 ) != 0 )
					bitmap = (Bitmap)_RenderTarget;
				else
				{
					// An empty slot without the render-target flag gets no thumbnail. Its
					// uniqueness is zeroed so SetThumbnailDetails will not match it for reuse
					// later.
					_Thumbnails[_NextThumbnail].Visible = false;
					_Thumbnails[_NextThumbnail].Uniqueness = 0;
					return false;
				}
			else
				bitmap = BitmapUtilities.CreateScaledBitmap( buffer, width, height, PixelFormat.Format32bppRgb, 1, 0xffffff, 0xff000000 );
          
			Thumbnail newThumbnail = _Thumbnails[_NextThumbnail];
			newThumbnail.Index = _SamplerIndex + 1;
			newThumbnail.Display = bitmap;
			PlaceThumbnail( newThumbnail );
         
			return true;
		}

		/// <summary>
		/// Sizes a thumbnail from _ThumbnailSize (64 to 256, plus a 4-pixel border) and places it
		/// left to right, wrapping before the right edge. For example, with size 68 and a 400-pixel
		/// panel, _Row 5 gives 6 * 72 + 10 = 442 &gt; 400, so five thumbnails fit per line.
		/// </summary>
		private void PlaceThumbnail( Thumbnail TN )
		{
			switch( _ThumbnailSize.SelectedIndex )
			{
				case 0: TN.SetSize( 68 );
					break;
				case 1: TN.SetSize( 132 );
					break;
				case 2: TN.SetSize( 196 );
					break;
				case 3: TN.SetSize( 260 );
					break;
			}

			// The wrap test uses the width of _ImagePanel, which is docked Fill like the thumbnail
			// panel.
			if( ( _Row + 1 ) * ( TN.Width + 4 ) + 10 > this._ImagePanel.ClientSize.Width )
			{
				_Row = 0;
				++_Column;
			}
			TN.Location = new Point( ( _Row++ ) * ( TN.Width + 4 ) + 10, _Column * (TN.Height + 6) + 4 );    
			// Index is the slot plus one, matching the order of the _Sampler items.
			TN.Caption = _Sampler.Items[TN.Index].ToString();
			TN.Visible = true;
		}

		/// <summary>
		/// Redraws the panel for a row, but only when the panel's tab is the selected one in its
		/// parent TabControl. Thumbnail mode queries all 32 slots in turn. Single mode queries the
		/// selected slot, MIP level and array slice, and fetches pixels only when the details show
		/// a changed texture.
		/// </summary>
		public void ReceiveEvent( BCEvent thisEvent, TreeGridRow row, float cursorValue )
		{
			// Only if visible and not in primary (source) cursor panel
			if( this.Parent == null || this.Parent.Parent == null || ((TabControl)this.Parent.Parent).SelectedTab != this.Parent || this._InReceiveEvent)
				return;

			this._InReceiveEvent = true;
			try
			{
				_Disclaimer.Visible = false;
				if( row != null )	//row == null is only true upon initialization
				{
					_ControlPanel.Visible = true;
					_ErrorLabel.Visible = false;
					_CurrentRow = row;
					if( this._Sampler.SelectedIndex == 0 )	// Display all thumbnails
					{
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
						this.BackColor = System.Drawing.SystemColors.Control;
						this._TextureDetails.Items.Clear();
						// Every pooled thumbnail is hidden first. This makes each one free for
						// reuse, and an unchanged texture is found again by its uniqueness without
						// a data fetch.
						for( int j = 0; j < 32; j++ )
							if( this._Thumbnails[j] != null )
								this._Thumbnails[j].Visible = false;
						// Layout counters restart, so PlaceThumbnail begins again at the top left.
						this._Row = 0;
						this._Column = 0;
						for( this._SamplerIndex = 0; this._SamplerIndex < 32; this._SamplerIndex++ )
						{
							EmulatorInterface.GetTextureDetails(row.Event, 
                                                                false,	// IsVS
                                                                (uint)this._SamplerIndex, 
                                                                0, 0, 0,	// Currently unused parameters for texture arrays 
                                                                this._ThumbnailDetailsCallback );
							// A negative _NextThumbnail means the details callback reused an
							// existing thumbnail or found no valid texture; the data fetch uses
							// the pooled entry's Level, which is the texture's minimum MIP.
							if( this._NextThumbnail >= 0 )
								EmulatorInterface.GetTexture(row.Event, 
                                                            false,	// IsVS
                                                            (uint)this._SamplerIndex, 
                                                            0,
                                                            (uint)this._Thumbnails[this._NextThumbnail].Level,
                                                            0,  //Currently unused parameter for texture arrays
                                                            this._ThumbnailCallback ); 
						}
						// Nothing was placed only if both counters are still zero.
						_NoTextures.Visible = _Row == 0 && _Column == 0;
					}
					else	// Display specific texture
					{
						_ImagePanel.Visible = true;
						_ThumbnailPanel.Visible = false;
						_ThumbnailSize.Visible = false;
						_ThumbnailSizeLabel.Visible = false;
						_NoTextures.Visible = false;
						this._ShowThumbnails.Visible = true;
						this._Options.Visible = true;
						this._ImageOptions.Visible = this._Options.Checked;
						this.BackColor = _ImageOptions.SelectedBackgroundColor;
						for( int j = 0; j < 32; j++ )
							if( this._Thumbnails[j] != null )
								this._Thumbnails[j].Visible = false;
						// The list is cleared before the request, because SetTextureDetails only
						// appends rows.
						this._TextureDetails.Items.Clear();
						EmulatorInterface.GetTextureDetails(row.Event, 
                                                            false,	// IsVS
                                                            (uint)(this._Sampler.SelectedIndex - 1 ), 
                                                            (uint)this._MIP.Value, 
                                                            (uint)this._Array.Value, 
                                                            0,  //Currently unused parameter for texture arrays
                                                            this._TextureDetailsCallback );
						// The fetch is skipped when the uniqueness is unchanged, so the bitmap
						// already shown stays.
						if( this._GetTexture )
							EmulatorInterface.GetTexture(row.Event, 
                                                        false,	// IsVS
                                                        (uint)(this._Sampler.SelectedIndex - 1 ),
                                                        (uint)this._Array.Value, 
                                                        (uint)this._MIP.Value, 
                                                        0,  //Currently unused parameter for texture arrays
                                                        this._TextureCallback );
					}
				}
			}
			finally
			{
				this._InReceiveEvent = false;
			}
		}

        /// <summary>
        /// Details callback for single view. With the value 2 flag set, it lists an error and shows
        /// the render-target placeholder. With the value 1 flag clear, it lists the properties and
        /// sets up the MIP and array controls. Otherwise it shows a placeholder.
        /// </summary>
        private bool SetTextureDetails( uint uniqueness,
                                        uint flags, 
                                        int type, 
                                        String format, 
                                        int width, 
                                        int height, 
                                        int depth,
                                        int minLevel,
                                        int levelCount,
                                        uint baseAddress,
                                        uint mipAddress )
		{
			this._GetTexture = false;

			if( ( flags & 2 ) == 2 )
			{
				ListViewItem prop = new ListViewItem( Loc.Get( "UnableToDisplay" ) );
				_TextureDetails.Items.Add( prop );
				this.SetTextureImage( null, (int)flags, false );
			}
			else if( ( flags & 1 ) == 0 )
			{
				// A data fetch is requested only when the emulator reports a different uniqueness
				// from the one cached.
				this._GetTexture = !( uniqueness == this._Uniqueness );
				this._Uniqueness = uniqueness;
				ListViewItem prop = new ListViewItem( Loc.Get( "Type" ) );
				switch( type )
				{
					case 0:		// 1D
						prop.SubItems.Add( Loc.Get( "1DTexture" ) );
						_TextureDetails.Items.Add( prop );
						prop = new ListViewItem( Loc.Get( "Width" ) );
						prop.SubItems.Add( width.ToString() );
						_TextureDetails.Items.Add( prop );
						this._Array.Visible = false;
						// Setting the value may raise ValueChanged, but ReceiveEvent is still
						// running, so its guard ignores the event.
						this._Array.Value = 0;
						this._ArrayLabel.Visible = false;
						break;
					case 1:		// 2D
						prop.SubItems.Add( Loc.Get( "2DTexture" ) );
						_TextureDetails.Items.Add( prop );
						prop = new ListViewItem( Loc.Get( "Width" ) );
						prop.SubItems.Add( width.ToString() );
						_TextureDetails.Items.Add( prop );
						prop = new ListViewItem( Loc.Get( "Height" ) );
						prop.SubItems.Add( height.ToString() );
						_TextureDetails.Items.Add( prop );
						this._Array.Visible = false;
						this._Array.Value = 0;
						this._ArrayLabel.Visible = false;
						break;
					case 2:		// 3D
						prop.SubItems.Add( Loc.Get( "3DTexture" ) );
						_TextureDetails.Items.Add( prop );
						prop = new ListViewItem( Loc.Get( "Width" ) );
						prop.SubItems.Add( width.ToString() );
						_TextureDetails.Items.Add( prop );
						prop = new ListViewItem( Loc.Get( "Height" ) );
						prop.SubItems.Add( height.ToString() );
						_TextureDetails.Items.Add( prop );
						prop = new ListViewItem( Loc.Get( "Depth" ) );
						prop.SubItems.Add( depth.ToString() );
						_TextureDetails.Items.Add( prop );
						this._Array.Visible = true;
						this._ArrayLabel.Visible = true;
						// Slices are numbered from zero, so depth 6 allows 0 to 5; setting a lower
						// maximum clamps the current value.
						this._Array.Maximum = depth - 1;
						break;
					case 3:		// cubemap or Array
						prop.SubItems.Add( Loc.Get( "CubemapOrArrayTexture" ) );
						_TextureDetails.Items.Add( prop );
						prop = new ListViewItem( Loc.Get( "Width" ) );
						prop.SubItems.Add( width.ToString() );
						_TextureDetails.Items.Add( prop );
						prop = new ListViewItem( Loc.Get( "Height" ) );
						prop.SubItems.Add( height.ToString() );
						_TextureDetails.Items.Add( prop );
						prop = new ListViewItem( Loc.Get( "Depth" ) );
						prop.SubItems.Add( depth.ToString() );
						_TextureDetails.Items.Add( prop );
						this._Array.Visible = true;
						this._ArrayLabel.Visible = true;
						this._Array.Maximum = depth - 1;
						break;
				}
				prop = new ListViewItem( Loc.Get( "Format" ) );
				prop.SubItems.Add( format );
				_TextureDetails.Items.Add( prop );
				prop = new ListViewItem( Loc.Get( "MinMIPLevel" ) );
				prop.SubItems.Add( minLevel.ToString() );
				_TextureDetails.Items.Add( prop );
				// The MIP range follows the texture. For example, minLevel 0 and levelCount 10
				// give 0 to 9, and the spinner is shown because the count is above 1.
				this._MIP.Minimum = minLevel;
				prop = new ListViewItem( Loc.Get( "MaxMIPLevel" ) );
				prop.SubItems.Add( ( levelCount - 1 ).ToString() );
				_TextureDetails.Items.Add( prop );
				this._MIP.Maximum = levelCount - 1;
				if( levelCount > 1 )
				{
					this._MIP.Visible = true;
					this._MIPLabel.Visible = true;
				}
				prop = new ListViewItem( Loc.Get( "BaseAddress" ) );
				// Addresses are shown as eight hex digits, for example 0x0001a000.
				prop.SubItems.Add( "0x" + baseAddress.ToString( "x8" ) );
				_TextureDetails.Items.Add( prop );
				prop = new ListViewItem( Loc.Get( "MIPAddress" ) );
				prop.SubItems.Add( "0x" + mipAddress.ToString( "x8" ) );
				_TextureDetails.Items.Add( prop );
			} else this.SetTextureImage( null, (int)flags, false );
			return true;
		}

        /// <summary>
        /// Details callback for one thumbnail slot. It picks a pool entry in this order: an
        /// invisible entry with the same uniqueness (kept, and placed at once without new data),
        /// then the first invisible or unused entry (filled later by SetThumbnail). It stores the
        /// choice in _NextThumbnail, or -1 when nothing is to be fetched.
        /// </summary>
        private bool SetThumbnailDetails( uint uniqueness, 
                                         uint flags, 
                                         int type, 
                                         String format, 
                                         int width,
                                         int height,
                                         int depth,
                                         int minLevel,
                                         int levelCount,
                                         uint baseAddress,
                                         uint mipAddress  )
		{
			if( ( flags & 1 ) == 0 )
			{
				// First check whether there is an invisible thumbnail	with the given uniqueness value
				int i = 0;
				// Only hidden entries are matched, so a texture bound to two slots gets two
				// thumbnails.
				for( ; i < 32 && _Thumbnails[i] != null; i++ )
					if( !_Thumbnails[i].Visible && _Thumbnails[i].Uniqueness == uniqueness )
						break;
				// The match failed when the scan ran off the end or hit an unused entry.
				if( i == 32 || _Thumbnails[i] == null )
				{
					// Now find an invisible thumbnail to use (with a different uniqueness value)
					for( i = 0; i < 32 && _Thumbnails[i] != null && _Thumbnails[i].Visible; i++ );
				}
				if( _Thumbnails[i] == null )
				{
					// Create a new thumbnail
					_Thumbnails[i] = new Thumbnail( _Sampler );
					_ThumbnailPanel.Controls.Add( _Thumbnails[i] );
					_Thumbnails[i].Uniqueness = uniqueness;
					// Level records the texture's minimum MIP, which ReceiveEvent later requests
					// for this thumbnail.
					_Thumbnails[i].Level = minLevel;
					this._NextThumbnail = i;
				}
				else if( _Thumbnails[i].Uniqueness == uniqueness )
				{
					// Thumbnail already exists
					this._NextThumbnail = -1;
					_Thumbnails[i].Index = _SamplerIndex + 1;
					PlaceThumbnail( _Thumbnails[i] );
				}
				else	// Reuse an invisible thumbnail
				{
					_Thumbnails[i].Uniqueness = uniqueness;
					_Thumbnails[i].Level = minLevel;
					this._NextThumbnail = i;
				}
			}
			else this._NextThumbnail = -1;
			return true;
		}

		/// <summary>
		/// Changing the sampler, or the thumbnail size that shares this handler, switches or
		/// refreshes the view for the current row.
		/// </summary>
		private void _Sampler_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if( this._CurrentRow != null )
				ReceiveEvent( BCEvent.CursorChange, this._CurrentRow, 0 );
		}

		private void _Array_ValueChanged(object sender, System.EventArgs e)
		{
			if( this._CurrentRow != null )
				ReceiveEvent( BCEvent.CursorChange, this._CurrentRow, 0.0F );
		}

		private void _MIP_ValueChanged(object sender, System.EventArgs e)
		{
			if( this._CurrentRow != null )
				ReceiveEvent( BCEvent.CursorChange, this._CurrentRow, 0.0F );
		}

		/// <summary>
		/// Selecting index 0 raises SelectedIndexChanged, which switches the panel back to the
		/// thumbnail grid.
		/// </summary>
		private void _ShowThumbnails_Click( object sender, System.EventArgs e)
		{
			this._Sampler.SelectedIndex = 0;
		}

		/// <summary>
		/// Background follows the image options at once, without refetching the texture.
		/// </summary>
		private void _ImageOptions_BackgroundChanged(object sender, EventArgs e)
		{
			this.BackColor = _ImageOptions.SelectedBackgroundColor;
		}
	}
}
