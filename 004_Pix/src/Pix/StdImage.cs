/*
 * A panel that shows a SavePictureBox with scroll bars and a status bar. It scrolls by placing the
 * picture at negative offsets equal to the scroll values. A resize of the panel or the picture
 * recomputes the scroll bars. In scale-to-window mode it instead hides them and fits the image to
 * the panel. A drag on the picture arrives through MouseDelta and moves the same scroll values. On
 * mouse move the pixel under the cursor is read through PixCppInterface.ConvertPixelToFloat and
 * formatted per texture, depth or colour format into the PixelValue panel, which is cleared on
 * mouse leave.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using XDevkit;

namespace Pix {
  public class StdImage : Panel {
    private HScrollBar    _HScroll;
    private VScrollBar    _VScroll;
    private SavePictureBox _Picture;
    private ImageOptions   _ImageOptions;

    private StatusBar      _Status;
    private StatusBarPanel _PixelValue;
    private StatusBarPanel _ImageStatus;

    /// <summary>
    /// Chooses both the flag passed to ConvertPixelToFloat and the texture formatting branch.
    /// </summary>
    private bool           _IsTexture;


    public SavePictureBox Picture {
      get { return _Picture; }
    }

    public StatusBarPanel PixelValue {
      get { return _PixelValue; }
    }
    public StatusBarPanel ImageStatus {
      get { return _ImageStatus; }
    }
    public bool IsTexture {
      get { return _IsTexture; }
      set { _IsTexture = value; }
    }


    /// <summary>
    /// The picture's Resize is wired to the same handler as the panel's. Setting an image size, or
    /// a resize done by ScaleToParentWindow, recomputes the layout. A repeat fit computes the same
    /// size, so no further Resize follows.
    /// </summary>
    [CLSCompliant(false)]
    public StdImage(bool allowDebug, ImageOptions options) {
      _ImageOptions = options;
      _IsTexture = false;

      _Status = new StatusBar();
      _Status.Dock = DockStyle.Bottom;
      _Status.ShowPanels = true;
      _Status.SizingGrip = false;
      _PixelValue = new StatusBarPanel();
      _ImageStatus = new StatusBarPanel();
      _PixelValue.BorderStyle = StatusBarPanelBorderStyle.Sunken;
      _PixelValue.Text = String.Empty;
      _PixelValue.AutoSize = StatusBarPanelAutoSize.Spring;
      _ImageStatus.BorderStyle = StatusBarPanelBorderStyle.Raised;
      _ImageStatus.Text = String.Empty;
      _ImageStatus.AutoSize = StatusBarPanelAutoSize.Contents;
      _Status.Panels.Add(_PixelValue);
      _Status.Panels.Add(_ImageStatus);

      _HScroll = new HScrollBar();
      _HScroll.Dock = DockStyle.Bottom;
      _HScroll.Visible = false;
      _VScroll = new VScrollBar();
      _VScroll.Dock = DockStyle.Right;
      _VScroll.Visible = false;
      Controls.Add(_HScroll);
      Controls.Add(_VScroll);
      Controls.Add(_Status);
      _HScroll.Scroll += new ScrollEventHandler(StdImage_Scroll);
      _VScroll.Scroll += new ScrollEventHandler(StdImage_Scroll);
      this.Resize     += new EventHandler(StdImage_AdjustScroll);

      _Picture = new SavePictureBox(allowDebug);
      _Picture.SizeMode = PictureBoxSizeMode.Normal;
      this.Controls.Add(_Picture);
      _Picture.Resize += new EventHandler(StdImage_AdjustScroll);
      _Picture.MouseMove  += new MouseEventHandler(_Picture_MouseMove);
      _Picture.MouseLeave += new EventHandler(_Picture_MouseLeave);

      MoveTarget();
    }

    private void StdImage_Scroll(object sender, ScrollEventArgs e) {
      MoveTarget();
    }
    /// <summary>
    /// A scroll value of 120 puts the picture at x=-120, so image column 120 sits at the panel's
    /// left edge.
    /// </summary>
    private void MoveTarget() {
      if (_Picture != null) {
        _Picture.Location = new Point(-_HScroll.Value, -_VScroll.Value);
      }
    }
    private void StdImage_AdjustScroll(object sender, EventArgs e) {
      if (_ImageOptions != null && _ImageOptions.ScaleToWindow) {
        _HScroll.Visible = false;
        _HScroll.Value   = 0;
        _VScroll.Visible = false;
        _VScroll.Value   = 0;
        MoveTarget();
        _Picture.ScaleToParentWindow();
      } else {
        // The horizontal test uses the full panel width. The vertical test takes off the
        // horizontal bar, if shown, and the status bar.
        bool showhoriz = _Picture.Width  > this.Width;
        int  labelhgt = showhoriz ? _HScroll.Height : 0;
        bool showvert  = _Picture.Height > this.Height - labelhgt - _Status.Height;
        int  labelwidth = showvert ? _VScroll.Width : 0;
        int temp;

        if (showhoriz) {
          _HScroll.Visible = true;
          // Maximum is first the overflow, then grows by LargeChange-1, because a scroll bar's
          // reachable Value stops at Maximum-LargeChange+1. With a picture 1000 wide, a panel 600
          // wide and a vertical bar 17 wide, the overflow is 417, Maximum becomes 1016 and
          // LargeChange 600, so the last value is 417. SmallChange is 30.
          _HScroll.Maximum = _Picture.Width - (this.Width - labelwidth);
          temp = Math.Max(0, this.Width);
          _HScroll.SmallChange = temp / 20;
          _HScroll.Maximum += temp - 1;
          _HScroll.LargeChange = temp;
        } else {
          _HScroll.Visible = false;
          _HScroll.Value = 0;
        }
        if (showvert) {
          _VScroll.Visible = true;
          _VScroll.Maximum = _Picture.Height - (this.Height - labelhgt - _Status.Height);
          temp = Math.Max(0, this.Height);
          _VScroll.SmallChange = temp / 20;
          _VScroll.Maximum += temp - 1;
          _VScroll.LargeChange = temp;
        } else {
          _VScroll.Visible = false;
          _VScroll.Value = 0;
        }
        // Every recompute scrolls back to the top-left corner.
        _HScroll.Value = 0;
        _VScroll.Value = 0;
        MoveTarget();
      }
    }
    /// <summary>
    /// The delta is subtracted, so the image follows the cursor: dx=-20 raises the value from 100
    /// to 120 and shifts the picture left. The upper clamp is Maximum-LargeChange, which is 416
    /// with Maximum 1016 and LargeChange 600. Only visible bars move.
    /// </summary>
    public void MouseDelta(int dx, int dy) {
      bool changed = false;
      if (_HScroll.Visible) {
        _HScroll.Value = Math.Max(Math.Min(_HScroll.Maximum - _HScroll.LargeChange, _HScroll.Value - dx), 0);
        changed = true;
      }
      if (_VScroll.Visible) {
        _VScroll.Value = Math.Max(Math.Min(_VScroll.Maximum - _VScroll.LargeChange, _VScroll.Value - dy), 0);
        changed = true;
      }
      if (changed) MoveTarget();
    }

    private void _Picture_MouseLeave(object sender, EventArgs e) {
      _PixelValue.Text = String.Empty;
    }

    private void _Picture_MouseMove(object sender, MouseEventArgs e) {
      // Now, the normal float values
      float alpha = 0.0f;
      float  red = 0.0f;
      float green = 0.0f;
      float  blue = 0.0f;

      bool isDepth = false;
      UInt32 format = 0;

      // Maps client coordinates to image pixels, matching the scale used for the debug event.
      int x = (int)(e.X / _Picture.DebugScale);
      int y = (int)(e.Y / _Picture.DebugScale);

      // When the conversion returns false the previous text stays.
      if (PixCppInterface.ConvertPixelToFloat(x, y, ref alpha, ref red, ref green, ref blue, ref isDepth, ref format, _IsTexture)) {
        // Textures are checked first, so isDepth is ignored for them.
        if (IsTexture) {
          _PixelValue.Text = "x:" + x + " y:" + y + "    " + GetTextureString(format, alpha, red, green, blue);
        } else if (isDepth) {
          _PixelValue.Text = "x:" + x + " y:" + y + "    " + GetDepthString((GPUEDRAMDEPTHFORMAT)format, alpha, red, green, blue);
        } else {
          _PixelValue.Text = "x:" + x + " y:" + y + "    " + GetPixelString((GPUEDRAMCOLORFORMAT)format, alpha, red, green, blue);
        }
      }        
    }

    /// <summary>
    /// The format is not used; the channels are printed unscaled.
    /// </summary>
    private string GetTextureString(UInt32 format, float alpha, float red, float green, float blue) {
      return "A:" + alpha + " R:" + red + " G:" + green + " B:" + blue;
    }

    /// <summary>
    /// For _24_8, red in 0..1 is scaled to 0..16777215 (2^24−1) and shown as eight hex digits, so
    /// 0.5 gives 007fffff. Alpha is scaled to a 0..255 stencil.
    /// </summary>
    private string GetDepthString(GPUEDRAMDEPTHFORMAT format, float alpha, float red, float green, float blue) {
      if (format == GPUEDRAMDEPTHFORMAT._24_8) {
        return "Depth:0x" + ((int)(red * 16777215.0f)).ToString("x8") + " Stencil:" + ((int)(alpha * 255.0f));
      } else if (format == GPUEDRAMDEPTHFORMAT._24_8_FLOAT) {
        return "Depth:" + red + " Stencil:" + ((int)(alpha * 255.0f));
      } else if (format == (GPUEDRAMDEPTHFORMAT)(-1)) {
        return "Value:" + red;
      } else {
        return String.Empty;
      }
    }

    /// <summary>
    /// Values 0x08, 0x09, 0x0B and 0x0D have no member, so GetPixelString returns an empty string
    /// for them.
    /// </summary>
    [CLSCompliant(false)]
    public enum GPUEDRAMCOLORFORMAT {
      _8_8_8_8      = 0x00,    // GPUEDRAMCOLORFORMAT_8_8_8_8,
      _8_8_8_8_GAMMA = 0x01,    // GPUEDRAMCOLORFORMAT_8_8_8_8_GAMMA,
      _2_10_10_10   = 0x02,    // GPUEDRAMCOLORFORMAT_2_10_10_10,
      _2_10_10_10_FLOAT = 0x03,  // GPUEDRAMCOLORFORMAT_2_10_10_10_FLOAT,
      _16_16        = 0x04,    // GPUEDRAMCOLORFORMAT_16_16,
      _16_16_16_16   = 0x05,    // GPUEDRAMCOLORFORMAT_16_16_16_16,
      _16_16_FLOAT    = 0x06,    // GPUEDRAMCOLORFORMAT_16_16_FLOAT,
      _16_16_16_16_FLOAT = 0x07,  // GPUEDRAMCOLORFORMAT_16_16_16_16_FLOAT,
      _2_10_10_10_AS_10_10_10_10 = 0x0A, // GPUEDRAMCOLORFORMAT_2_10_10_10_AS_10_10_10_10,
      // 16_16_16_16 based shadow maps
      _2_10_10_10_FLOAT_AS_16_16_16_16 = 0x0C, // GPUEDRAMCOLORFORMAT_2_10_10_10_FLOAT_AS_16_16_16_16,
      _32_FLOAT     = 0x0E,    // GPUEDRAMCOLORFORMAT_32_FLOAT,
      _32_32_FLOAT  = 0x0F,    // GPUEDRAMCOLORFORMAT_32_32_FLOAT,
    } ;
    private enum GPUEDRAMDEPTHFORMAT {
      _24_8         = 0,       //GPUEDRAMDEPTHFORMAT_24_8,
      _24_8_FLOAT    = 1,       //GPUEDRAMDEPTHFORMAT_24_8_FLOAT,
    };

    /// <summary>
    /// Unsigned normalized channels are scaled to their bit range and truncated: ×255 for 8 bits
    /// and ×1023 for 10 bits, with the 2-bit alpha ×3. So red 0.5 in _8_8_8_8 shows 127. Float
    /// formats print raw values, and the 16_16 integer formats are multiplied by 32 without
    /// truncation.
    /// </summary>
    [CLSCompliant(false)]
    public static string GetPixelString(GPUEDRAMCOLORFORMAT format, float alpha, float red, float green, float blue) {
      switch (format) {
        case GPUEDRAMCOLORFORMAT._16_16_FLOAT  :
        case GPUEDRAMCOLORFORMAT._32_32_FLOAT  :
          return "R:" + red + " G:" + green;
        case GPUEDRAMCOLORFORMAT._32_FLOAT     :
          return "R:" + red;
        case GPUEDRAMCOLORFORMAT._2_10_10_10   :
        case GPUEDRAMCOLORFORMAT._2_10_10_10_AS_10_10_10_10 :
        case GPUEDRAMCOLORFORMAT._2_10_10_10_FLOAT_AS_16_16_16_16 :
          return "A:" + (int)(alpha * 3) + " R:" + (int)(red * 1023) + " G:" + (int)(green * 1023) + " B:" + (int)(blue * 1023);
        case GPUEDRAMCOLORFORMAT._16_16_16_16_FLOAT:
          return "A:" + alpha + " R:" + red + " G:" + green + " B:" + blue;
        case GPUEDRAMCOLORFORMAT._16_16        :
          return "R:" + (red * 32) + " G:" + (green * 32);
        case GPUEDRAMCOLORFORMAT._16_16_16_16  :
          return "A:" + (alpha * 32) + " R:" + (red * 32) + " G:" + (green * 32) + " B:" + (blue * 32);
        case GPUEDRAMCOLORFORMAT._8_8_8_8       :
        case GPUEDRAMCOLORFORMAT._8_8_8_8_GAMMA :
          return "A:" + (int)(alpha * 255) + " R:" + (int)(red * 255) + " G:" + (int)(green * 255) + " B:" + (int)(blue * 255);
        // Only alpha is scaled here, to 0..3; the colour channels print as raw floats.
        case GPUEDRAMCOLORFORMAT._2_10_10_10_FLOAT :
          return "A:" + (int)(alpha * 3) + " R:" + red + " G:" + green + " B:" + blue;
        default:
          return String.Empty;
      }
    }
  }
}
