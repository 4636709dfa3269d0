/*
 * A PictureBox that adds a right-click menu for saving the shown image as JPEG or BMP, plus an
 * optional item that raises DebugPixel for the clicked point. DebugScale is the display-to-image
 * factor. ScaleToParentWindow sets it, and so does SetDebugScaleAndEnable, whichever ran last.
 * Both the debug event here and the pixel readout in StdImage divide by it to get image pixels. A
 * left-button drag is reported to a StdImage parent as screen-space deltas, which pans the view.
 * The debug item stays disabled until SetDebugScaleAndEnable turns it on, while saving starts out
 * enabled.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using System.Drawing.Drawing2D;

namespace Pix {
  public class DebugPixelEventArgs : EventArgs {
    public int EventID;
    public int X;
    public int Y;
    public int Surface;

    public DebugPixelEventArgs(int eventID, int x, int y, int surface) {
      EventID = eventID;
      X = x;
      Y = y;
      Surface = surface;
    }
  }

  public class SavePictureBox : PictureBox {
    private MenuItem _MenuItem1;
    private MenuItem _MenuItem2;
    private MenuItem _MenuItem3;
    private MenuItem _MenuItem4;
    private ContextMenu _ImageContext;

    /// <summary>
    /// Set on each right-press in client coordinates and read later by the debug menu handler,
    /// because a menu click carries no mouse position.
    /// </summary>
    private Point      _RightClickLocation;
    /// <summary>
    /// Display pixels per image pixel. Dividing a client point by it gives image pixels, so at 0.5
    /// a click at (100,40) maps to (200,80).
    /// </summary>
    private float      _DebugScale;
    private bool       _DebugEnable;
    private bool       _SaveEnable;
    private int        _DebugCurrentEvent;
    private int        _DebugSurface;
    /// <summary>
    /// Kept in screen coordinates, so the deltas do not change when the box itself moves under the
    /// cursor during a drag.
    /// </summary>
    private Point      _MouseAnchor;
    private RawImage   _RawData;
    private string     _DefaultName = "Image";

    public delegate void DebugPixelHandler(object sender, DebugPixelEventArgs e);
    public event DebugPixelHandler DebugPixel;

    public ContextMenu ImageContext {
      get { return _ImageContext; }
    }
    public string DefaultName {
      get { return _DefaultName; }
      set { _DefaultName = value; }
    }
    public float DebugScale {
      get { return _DebugScale; }
    }
    [CLSCompliant(false)]
    public RawImage RawData {
      get { return _RawData; }
      set { _RawData = value; }
    }


    /// <summary>
    /// With AllowDebug the debug item and a separator take indices 0 and 1, and the save items
    /// follow at 2 and 3; without it the save items are 0 and 1. Both save items share SaveImage,
    /// which tells them apart by sender.
    /// </summary>
    public SavePictureBox(bool AllowDebug) {
      _ImageContext = new ContextMenu();
      int idx = 0;
      if (AllowDebug) {
        _MenuItem3 = new MenuItem(Loc.Get("DebugThisPixel"), new EventHandler(SavePictureBox_DebugPixel));
        _MenuItem4 = new MenuItem("-");
        _MenuItem3.Index = idx++;
        _MenuItem4.Index = idx++;
        _ImageContext.MenuItems.AddRange(new MenuItem[] {_MenuItem3, _MenuItem4});
      }

      _MenuItem1 = new MenuItem(Loc.Get("SaveAsJPG"), new EventHandler(SaveImage));
      _MenuItem2 = new MenuItem(Loc.Get("SaveAsBMP"), new EventHandler(SaveImage));
      _MenuItem1.Index = idx++;
      _MenuItem2.Index = idx++;
      _ImageContext.MenuItems.AddRange(new MenuItem[] {_MenuItem1, _MenuItem2});

      this.MouseDown += new MouseEventHandler(SavePictureBox_MouseDown);
      this.MouseMove += new MouseEventHandler(SavePictureBox_MouseMove);

      _DebugScale = 1.0f;
      _DebugEnable = false;
      _SaveEnable = true;
      _RawData = null;
    }

    protected virtual void OnDebugPixel(DebugPixelEventArgs e) {
      if (DebugPixel != null) DebugPixel(this, e);
    }

    /// <summary>
    /// The surface stored here is the one DebugPixel reports, so a 5 is reported as 4.
    /// </summary>
    public void SetDebugScaleAndEnable(float scale, bool enable, int currentEvent, int surface, bool saveEnable) {
      _DebugSurface = surface;
      // back and front buffer can be used interchangably for debugging purposes
      if (_DebugSurface == 5) _DebugSurface = 4;

      _DebugScale = scale;
      _DebugEnable = enable && !(_DebugSurface == 6); // can't debug aliased surfaces
      _SaveEnable = saveEnable;
      _DebugCurrentEvent = currentEvent;
    }

    /// <summary>
    /// Menu items are re-enabled on every right-click, so the latest SetDebugScaleAndEnable flags
    /// apply. No menu is shown when there is no image.
    /// </summary>
    private void SavePictureBox_MouseDown(object sender, MouseEventArgs mea) {
      if (Image != null && mea.Button == MouseButtons.Right) {
        _RightClickLocation = new Point(mea.X, mea.Y);
        foreach (MenuItem mi in _ImageContext.MenuItems) {
          if (mi == _MenuItem3) mi.Enabled = _DebugEnable;
          else mi.Enabled = _SaveEnable;
        }
        _ImageContext.Show((Control)sender, _RightClickLocation);
      } else if (mea.Button == MouseButtons.Left) {
        _MouseAnchor = Control.MousePosition;
      }
    }

    /// <summary>
    /// Only an exact StdImage parent is notified, because GetType is compared and subclasses are
    /// skipped. Resetting the anchor makes each delta incremental: an anchor of (500,300) with the
    /// cursor at (510,295) sends MouseDelta(10,-5).
    /// </summary>
    private void SavePictureBox_MouseMove(object sender, MouseEventArgs e) {
      if (e.Button == MouseButtons.Left) {
        if (this.Parent.GetType() == typeof(StdImage)) {
          ((StdImage)this.Parent).MouseDelta(Control.MousePosition.X - _MouseAnchor.X, Control.MousePosition.Y - _MouseAnchor.Y);
        }
        _MouseAnchor = Control.MousePosition;
      }
    }

    /// <summary>
    /// Division by _DebugScale truncates toward zero. The event id and surface come from the last
    /// SetDebugScaleAndEnable call.
    /// </summary>
    private void SavePictureBox_DebugPixel(object sender, EventArgs e) {
      OnDebugPixel(new DebugPixelEventArgs(_DebugCurrentEvent, (int)(_RightClickLocation.X / _DebugScale), (int)(_RightClickLocation.Y / _DebugScale), _DebugSurface));
    }

    /// <summary>
    /// A cancelled dialog saves nothing.
    /// </summary>
    private void SaveImage(object sender, EventArgs e) {
      if (this.Image != null) {
        if (sender == _MenuItem1) {
          SaveFileDialog sfd = new SaveFileDialog();
          sfd.Filter = Loc.Get("JPEGFiles");
          sfd.DefaultExt = ".jpg";
          sfd.FileName = _DefaultName + ".jpg";
          DialogResult result = sfd.ShowDialog(this);
          if (result == DialogResult.OK) this.Image.Save(sfd.FileName, ImageFormat.Jpeg);
        } else if (sender == _MenuItem2) {
          SaveFileDialog sfd = new SaveFileDialog();
          sfd.Filter = Loc.Get("WindowsBitmapFiles");
          sfd.DefaultExt = ".bmp";
          sfd.FileName = _DefaultName + ".bmp";
          DialogResult result = sfd.ShowDialog(this);
          if (result == DialogResult.OK) this.Image.Save(sfd.FileName, ImageFormat.Bmp);
        }
      }
    }

    /// <summary>
    /// The space left is the parent's client size minus this box's offset minus one, divided by the
    /// image size. The smaller ratio keeps the aspect. With a client of 801x601, the box at (0,0)
    /// and an image of 1600x600, w=0.5 and h=1.0, so the box becomes 800x300. A ratio above 1
    /// enlarges the image.
    /// </summary>
    public void ScaleToParentWindow() {
      if (Image == null) return;

      float w = (float)(this.Parent.ClientRectangle.Width  - this.Location.X - 1) / (float)Image.Width;
      float h = (float)(this.Parent.ClientRectangle.Height - this.Location.Y - 1) / (float)Image.Height;
      float x = Math.Min(w, h);

      _DebugScale = x;
      this.Width  = (int)(Image.Width  * x);
      this.Height = (int)(Image.Height * x);
    }
  }
}
