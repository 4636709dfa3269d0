/*
 * Panel of image display settings: a scale drop-down, alpha/red/green/blue mask check boxes and a
 * background slider, each stored per instance name under a current-user registry key. The
 * constructor loads the stored values, or defaults, and only then hooks the change handlers, so
 * the setup assignments neither raise OptionsChanged nor write back. After that every change
 * raises OptionsChanged, unless ReduceScale is driving it, and rewrites all six stored values. The
 * slider drives a colour ramp that raises BackgroundChanged; callers read the results through
 * Mask, Or, OptionScale, ScaleToWindow and SelectedBackgroundColor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

using Microsoft.Win32;

namespace Pix
{
    [CLSCompliant(false)]
    public class ImageOptions : Panel
    {
        #region Member Data
        private System.Windows.Forms.ComboBox           _DisplayScale;
        private System.Windows.Forms.Label 	            DisplayScaleLabel;
        private System.Windows.Forms.CheckBox _AlphaSelect;
        private System.Windows.Forms.CheckBox _RedSelect;
        private System.Windows.Forms.CheckBox _GreenSelect;
        private System.Windows.Forms.CheckBox _BlueSelect;
        private System.Windows.Forms.Label _ColorMaskLabel;
        private System.Windows.Forms.TrackBar _Background;
        private System.Windows.Forms.Label _BackgroundLabel;
        /// <summary>
        /// Set only by _Background_Scroll: either a ramp colour or, at slider position 0, the
        /// system AppWorkspace colour.
        /// </summary>
        private System.Drawing.Color _SelectedBackgroundColor;
        #endregion Member Data

        #region Delegates
        public delegate void                        OptionsChangedHandler( object sender, EventArgs e );
        public delegate void                        BackgroundChangedHandler( object sender, EventArgs e );
        #endregion Delegates

        #region Events
        public event OptionsChangedHandler          OptionsChanged;
        public event BackgroundChangedHandler       BackgroundChanged;
        #endregion Events

        #region Properties
        public System.Drawing.Color                 SelectedBackgroundColor
        {
            get
            {
                return _SelectedBackgroundColor;
            }
        }
        /// <summary>
        /// Builds an ARGB channel mask with one full byte per checked channel; e.g. red and blue
        /// checked gives 0x00ff00ff, and nothing checked gives 0.
        /// </summary>
        public uint                                 Mask
        { 
            get 
            {
                uint mask = 0;
                if( _AlphaSelect.Checked )
                    mask |= 0xff000000;
                if( _RedSelect.Checked )
                    mask |= 0x00ff0000;
                if( _GreenSelect.Checked )
                    mask |= 0x0000ff00;
                if( _BlueSelect.Checked )
                    mask |= 0x000000ff;
                return mask;
            }
        }

        /// <summary>
        /// Pairs with Mask for the alpha byte: all eight alpha bits when alpha is not selected,
        /// none when it is.
        /// </summary>
        public uint                                 Or
        { 
            get 
            {
                if( _AlphaSelect.Checked )
                    return 0x00000000;
                else
                    return 0xff000000;
            }
        }

        public bool                                 AlphaEnabled
        {
            get
            {
                return _AlphaSelect.Checked;
            }
        }

        public bool                                 ScaleToWindow
        {
            get
            {
                // Index 4 is the last drop-down entry, the localized scale-to-window item.
                return _DisplayScale.SelectedIndex == 4;
            }
        }

        public int                                  OptionScale
        {
            get
            {
                // Positions 0–3 give factors 1, 2, 4 and 8, while scale-to-window and no selection
                // (-1) both report 1. ScaleToWindow is therefore the only way to tell
                // scale-to-window apart from x1.
                switch( _DisplayScale.SelectedIndex )
                {
                case 0:
                    return 1;
                case 1:
                    return 2;
                case 2:
                    return 4;
                case 3:
                    return 8;
                case 4:
                    return 1;
                default:
                    return 1;
                }
            }
        }
        #endregion Properties

        #region Member Data

        /// <summary>
        /// Created or opened once in the constructor; while it is null the defaults are used and
        /// nothing is saved.
        /// </summary>
        private RegistryKey         _ViewOptionsKey = null;
        /// <summary>
        /// True only inside ReduceScale, so that change is still saved but raises no
        /// OptionsChanged.
        /// </summary>
        private bool            _BlockNotification = false;
        #endregion Member Data

        private System.ComponentModel.Container components = null;

        public ImageOptions(string name)
        {
            this.Name = name;
            InitializeComponent();
            _ViewOptionsKey = Registry.CurrentUser.CreateSubKey( @"Software\Microsoft\XenonSDK\PIX\ImageOptions" );
            if( _ViewOptionsKey != null )
            {
                // Every value name starts with this panel's Name, so panels built with different
                // names keep separate settings. Missing values fall back to the given defaults,
                // which match the else branch.
                _DisplayScale.SelectedIndex = (int) _ViewOptionsKey.GetValue( this.Name, 0 );
                _AlphaSelect.Checked = ( (int) _ViewOptionsKey.GetValue( this.Name + "Alpha", 0 ) ) == 1;
                _RedSelect.Checked = ( (int) _ViewOptionsKey.GetValue( this.Name + "Red", 1 ) ) == 1;
                _GreenSelect.Checked = ( (int) _ViewOptionsKey.GetValue( this.Name + "Green", 1 ) ) == 1;
                _BlueSelect.Checked = ( (int) _ViewOptionsKey.GetValue( this.Name + "Blue", 1 ) ) == 1;
                _Background.Value = (int) _ViewOptionsKey.GetValue( this.Name + "Background", 0 );
            }
            else
            {
                _DisplayScale.SelectedIndex = 0;
                _AlphaSelect.Checked = false;
                _RedSelect.Checked = true;
                _GreenSelect.Checked = true;
                _BlueSelect.Checked = true;
                _Background.Value = 0;
            }
            // Called by hand with null arguments, which it ignores, to derive the starting colour
            // from the loaded slider value and announce it.
            _Background_Scroll( null, null );
            BackColor = Color.FromKnownColor(KnownColor.Control);
            _DisplayScale.SelectedValueChanged += new EventHandler(_Update);
            _AlphaSelect.CheckedChanged += new EventHandler(_Update);
            _RedSelect.CheckedChanged += new EventHandler(_Update);
            _GreenSelect.CheckedChanged += new EventHandler(_Update);
            _BlueSelect.CheckedChanged += new EventHandler(_Update);
            // Scroll already runs _Background_Scroll from InitializeComponent, so a scroll first
            // updates the colour and then notifies and saves.
            _Background.Scroll += new EventHandler(_Update);
        }

        /// <summary>
        /// Steps the scale one entry smaller and returns true, or returns false at x1; from
        /// scale-to-window (4) it goes to x8 (3). The flag is raised around the change because
        /// SelectedValueChanged runs _Update during the assignment.
        /// </summary>
        public bool                             ReduceScale()
        {
            if( _DisplayScale.SelectedIndex == 0 )
                return false;
            _BlockNotification = true;
            _DisplayScale.SelectedIndex = _DisplayScale.SelectedIndex - 1;
            _BlockNotification = false;
            return true;
        }

        protected virtual void                  OnOptionsChanged( EventArgs e )
        {
            if ( OptionsChanged != null )
                OptionsChanged( this, e );
        }

        protected virtual void                  OnBackgroundChanged( EventArgs e )
        {
            if ( BackgroundChanged != null )
                BackgroundChanged( this, e );
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._DisplayScale = new System.Windows.Forms.ComboBox();
            this.DisplayScaleLabel = new System.Windows.Forms.Label();
            this._AlphaSelect = new System.Windows.Forms.CheckBox();
            this._RedSelect = new System.Windows.Forms.CheckBox();
            this._GreenSelect = new System.Windows.Forms.CheckBox();
            this._BlueSelect = new System.Windows.Forms.CheckBox();
            this._ColorMaskLabel = new System.Windows.Forms.Label();
            this._Background = new System.Windows.Forms.TrackBar();
            this._BackgroundLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // DisplayScale
            // 
            this._DisplayScale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._DisplayScale.Items.AddRange(new object[] {
                                                               "x1",
                                                               "x2",
                                                               "x4",
                                                               "x8",
                                                               Loc.Get("ScaleToWindow")});
            this._DisplayScale.Location = new System.Drawing.Point(25, 24);
            this._DisplayScale.Name = "_DisplayScale";
            this._DisplayScale.Size = new System.Drawing.Size(64, 21);
            this._DisplayScale.TabIndex = 0;
            // 
            // DisplayScaleLabel
            // 
            this.DisplayScaleLabel.Location = new System.Drawing.Point(25, 0);
            this.DisplayScaleLabel.Name = "DisplayScaleLabel";
            this.DisplayScaleLabel.Size = new System.Drawing.Size(80, 24);
            this.DisplayScaleLabel.TabIndex = 1;
            this.DisplayScaleLabel.Text = Loc.Get("ImageScale");
            this.DisplayScaleLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // _AlphaSelect
            // 
            this._AlphaSelect.Location = new System.Drawing.Point(105, 29);
            this._AlphaSelect.Name = "_AlphaSelect";
            this._AlphaSelect.Size = new System.Drawing.Size(32, 16);
            this._AlphaSelect.TabIndex = 2;
            this._AlphaSelect.Text = "A";
            // 
            // _RedSelect
            // 
            this._RedSelect.Checked = true;
            this._RedSelect.CheckState = System.Windows.Forms.CheckState.Checked;
            this._RedSelect.Location = new System.Drawing.Point(145, 29);
            this._RedSelect.Name = "_RedSelect";
            this._RedSelect.Size = new System.Drawing.Size(32, 16);
            this._RedSelect.TabIndex = 3;
            this._RedSelect.Text = "R";
            // 
            // _GreenSelect
            // 
            this._GreenSelect.Checked = true;
            this._GreenSelect.CheckState = System.Windows.Forms.CheckState.Checked;
            this._GreenSelect.Location = new System.Drawing.Point(185, 29);
            this._GreenSelect.Name = "_GreenSelect";
            this._GreenSelect.Size = new System.Drawing.Size(32, 16);
            this._GreenSelect.TabIndex = 4;
            this._GreenSelect.Text = "G";
            // 
            // _BlueSelect
            // 
            this._BlueSelect.Checked = true;
            this._BlueSelect.CheckState = System.Windows.Forms.CheckState.Checked;
            this._BlueSelect.Location = new System.Drawing.Point(225, 29);
            this._BlueSelect.Name = "_BlueSelect";
            this._BlueSelect.Size = new System.Drawing.Size(32, 16);
            this._BlueSelect.TabIndex = 5;
            this._BlueSelect.Text = "B";
            // 
            // _ColorMaskLabel
            // 
            this._ColorMaskLabel.Location = new System.Drawing.Point(105, 0);
            this._ColorMaskLabel.Name = "_ColorMaskLabel";
            this._ColorMaskLabel.Size = new System.Drawing.Size(80, 24);
            this._ColorMaskLabel.TabIndex = 6;
            this._ColorMaskLabel.Text = Loc.Get("Colormask");
            this._ColorMaskLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // _Background
            // 
            this._Background.Location = new System.Drawing.Point(265, 21);
            this._Background.Name = "_Background";
            this._Background.Size = new System.Drawing.Size(120, 12);
            this._Background.TabIndex = 7;
            this._Background.TickStyle = System.Windows.Forms.TickStyle.None;
            this._Background.Maximum = 100;
            this._Background.TickFrequency = 1;
            this._Background.Scroll += new System.EventHandler(this._Background_Scroll);
            // 
            // _BackgroundLabel
            // 
            this._BackgroundLabel.Location = new System.Drawing.Point(265, 0);
            this._BackgroundLabel.Name = "_BackgroundLabel";
            this._BackgroundLabel.Size = new System.Drawing.Size(120, 24);
            this._BackgroundLabel.TabIndex = 8;
            this._BackgroundLabel.Text = Loc.Get("BackgroundColor");
            this._BackgroundLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // ImageOptions
            // 
            this.ClientSize = new System.Drawing.Size(608, 54);
            this.Controls.Add(this._BackgroundLabel);
            this.Controls.Add(this._Background);
            this.Controls.Add(this._ColorMaskLabel);
            this.Controls.Add(this._BlueSelect);
            this.Controls.Add(this._GreenSelect);
            this.Controls.Add(this._RedSelect);
            this.Controls.Add(this._AlphaSelect);
            this.Controls.Add(this._DisplayScale);
            this.Controls.Add(this.DisplayScaleLabel);
            this.Text = "temp";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Runs on every hooked control change. Notification may be suppressed, but all six values
        /// are written each time, whichever control changed.
        /// </summary>
        private void                        _Update( object sender, System.EventArgs e )
        {
            if( !_BlockNotification )
                OnOptionsChanged( e );
            if( _ViewOptionsKey != null )
            {
                _ViewOptionsKey.SetValue( this.Name, _DisplayScale.SelectedIndex );
                _ViewOptionsKey.SetValue( this.Name + "Alpha", (_AlphaSelect.Checked)?1:0 );
                _ViewOptionsKey.SetValue( this.Name + "Red", (_RedSelect.Checked)?1:0 );
                _ViewOptionsKey.SetValue( this.Name + "Green", (_GreenSelect.Checked)?1:0 );
                _ViewOptionsKey.SetValue( this.Name + "Blue", (_BlueSelect.Checked)?1:0 );
                _ViewOptionsKey.SetValue( this.Name + "Background" , _Background.Value );
            }
        }

        /// <summary>
        /// Maps slider values 0–100 onto a ramp in bands 25 wide: black to blue, blue to red, red
        /// to green, then green to white. E.g. 60 is in the third band: r = 255·(1 − 10/25) = 153,
        /// g = 255·10/25 = 102, b = 0.
        /// </summary>
        private void _Background_Scroll(object sender, System.EventArgs e)
        {
            int r,g,b;
            if( _Background.Value < 25 )
            {
                r = 0;
                g = 0;
                b = (int)( 255.0 * (float)_Background.Value / 25.0 );
            }
            else if( _Background.Value < 50 )
            {
                r = (int)( 255.0 * (float)( _Background.Value - 25 ) / 25.0 );
                g = 0;
                b = (int)( 255.0 * (float)( 1.0f - (float)( _Background.Value - 25 ) / 25.0 ) );
            }
            else if( _Background.Value < 75 )
            {
                r = (int)( 255.0 * (float)( 1.0f - (float)( _Background.Value - 50 ) / 25.0 ) );
                g = (int)( 255.0 * (float)( _Background.Value - 50 ) / 25.0 );
                b = 0;
            }
            else
            {
                // The last band keeps green full and raises red and blue together; 100 gives r = b
                // = 255, which is white.
                r = (int)( 255.0 * (float)( _Background.Value - 75 ) / 25.0 );
                g = 255;
                b = r;
            }
            // Position 0 would give black from the first band; it is shown as the system workspace
            // colour instead.
            if( _Background.Value == 0 )
                _SelectedBackgroundColor = System.Drawing.SystemColors.AppWorkspace;
            else
                _SelectedBackgroundColor = System.Drawing.Color.FromArgb( r, g, b );
            OnBackgroundChanged( new EventArgs() );
        }
    }
}
