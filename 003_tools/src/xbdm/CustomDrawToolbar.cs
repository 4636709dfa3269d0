/*
 * Draws a Windows Forms toolbar entirely by hand: the constructor turns on user painting, and each
 * paint pass walks the buttons and draws every one from the live cursor position and mouse-button
 * state. A separator becomes a thin vertical line. Other buttons get their background, an optional
 * drop-down arrow, the image and the text, in that order. Clicks and mouse-up only invalidate the
 * control, so pressed and hot looks are always worked out again at the next repaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace talrolor
{
	/// <summary>
	/// Summary description for CustomDrawToolbar.
	/// </summary>
	public class CustomDrawToolbar : ToolBar
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CustomDrawToolbar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
						
			// UserPaint hands all drawing to OnPaint, and the other two flags draw it through a
			// buffer in one WM_PAINT pass, so the custom look doesn't flicker against the native
			// one.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			
			Appearance = ToolBarAppearance.Flat;			
			BorderStyle = BorderStyle.None;
			Divider = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		protected override void OnButtonClick(ToolBarButtonClickEventArgs e)
		{
			base.OnButtonClick (e);
			// Hot and pressed state is never stored, only read from the mouse at paint time, so a
			// repaint here is what clears the pressed look.
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			// The cursor position is read once per pass, and a button counts as hot when its full
			// rectangle contains that point.
			Point mousePos = PointToClient(Control.MousePosition);
			
			foreach(ToolBarButton tb in Buttons) 
			{
				bool hot = tb.Rectangle.Contains(mousePos);
				
				if(tb.Style == ToolBarButtonStyle.Separator) 
				{
					DrawSeparator(e.Graphics, tb);
				} 
				else 
				{
					DrawButton(e.Graphics, hot, tb.Rectangle, tb);
				}
			}
		}

		private void DrawButton(Graphics g, bool hot, Rectangle buttonRect, ToolBarButton btn)
		{
			// The rectangle shrinks by one pixel because DrawRectangle paints Width+1 by Height+1
			// pixels; for a 24x22 button the outline then spans exactly 24x22.
			buttonRect = new Rectangle(buttonRect.X, buttonRect.Y, buttonRect.Width - 1, buttonRect.Height - 1);

			Point mousePos = PointToClient(Control.MousePosition);
			bool overArrow = false;
			// Counts as pressed only while the left button is held and the cursor is still inside
			// the full, unshrunk rectangle.
			bool caughtInButton = MouseButtons == MouseButtons.Left && btn.Rectangle.Contains(mousePos);

			if(btn.Style == ToolBarButtonStyle.DropDownButton) 
			{
				// The right-most 12 pixels form the drop-down arrow zone; DrawArrow later uses the
				// same zone.
				Rectangle arrowRect = new Rectangle(buttonRect.X + buttonRect.Width - 12, buttonRect.Y, 12, buttonRect.Height);
				overArrow = arrowRect.Contains(mousePos);
			}
			
			if((hot == true) && (btn.Enabled == true)) 
			{
				DrawBackground(g, XpSystemColors.SelectionColor, true, buttonRect);

				if(caughtInButton) 
				{
					if(overArrow) 
					{
						// Pressing on the arrow repaints the body in the plain control colour with
						// a border, so only the arrow part looks engaged.
						DrawBackground(g, SystemColors.Control, true, buttonRect);
					} 
					else 
					{
						DrawBackground(g, XpSystemColors.PressedColor, true, buttonRect);
					}
				}

				if((btn.Style == ToolBarButtonStyle.DropDownButton) && !(overArrow && caughtInButton)) 
				{
					// Splits the body from the arrow one pixel left of the 12-pixel zone; it is
					// left out while the arrow itself is pressed.
					g.DrawLine(new Pen(XpSystemColors.SelectionBorderColor), buttonRect.Right - 13, buttonRect.Top, buttonRect.Right - 13, buttonRect.Bottom);
				}
			} 
			else 
			{
				DrawBackground(g, SystemColors.Control, false, buttonRect);
				
				if(btn.Style == ToolBarButtonStyle.ToggleButton) 
				{
					if(btn.Pushed == true) 
					{
						DrawBackground(g, XpSystemColors.SelectionColor, true, buttonRect);
					} 
					// PartialPush is drawn after Pushed, so its colour wins when both are set.
					if(btn.PartialPush == true) 
					{
						DrawBackground(g, XpSystemColors.CheckedColor, true, buttonRect);
					} 
				}
			}

			Rectangle imageRect, textRect;
			if(TextAlign == ToolBarTextAlign.Right) 
			{
				// With text on the right, the image sits 3 px from the left and is centred
				// vertically: a 22 px tall rect and a 16 px image give a Y offset of (22-16)/2 =
				// 3.
				imageRect = new Rectangle(buttonRect.X + 3, buttonRect.Y + (buttonRect.Height - ImageSize.Height)/2, ImageSize.Width, ImageSize.Height);
				textRect = new Rectangle(buttonRect.X + ImageSize.Width + 6, buttonRect.Y, buttonRect.Width - ImageSize.Width - 6, buttonRect.Height);								
			} 
			else 
			{
				imageRect = new Rectangle(buttonRect.X + (buttonRect.Width - ImageSize.Width)/2, buttonRect.Y + 3, ImageSize.Width, ImageSize.Height);
				textRect = new Rectangle(buttonRect.X, buttonRect.Y + ImageSize.Height + 6, buttonRect.Width, buttonRect.Height - ImageSize.Height - 6);
			}
			
			if(btn.Style == ToolBarButtonStyle.DropDownButton) 
			{
				if(TextAlign == ToolBarTextAlign.Right) 
				{
					// Right-aligned text gives up the arrow's 12 px; with text underneath, image
					// and text move left by half the arrow width to stay centred in the body.
					textRect.Width -= 12;
				} 
				else 
				{
					imageRect.X -= 6;
					textRect.X -= 6;
				}
				Rectangle arrowRect = new Rectangle(buttonRect.X + buttonRect.Width - 12, buttonRect.Y, 12, buttonRect.Height);
				DrawArrow(g, btn, arrowRect);				
			}

			DrawImage(g, btn.ImageIndex, caughtInButton, btn.Enabled, imageRect);
			
			// Buttons with empty text get no text pass, so nothing is drawn under or beside their
			// image.
			if(btn.Text.Length != 0) 
			{
				DrawText(g, btn.Text, caughtInButton, btn.Enabled, textRect);
			}
		}

		private void DrawBackground(Graphics g, Color color, bool border, Rectangle rect) 
		{
			g.FillRectangle(new SolidBrush(color), rect);
			
			if(border == true) 
			{
				g.DrawRectangle(new Pen(XpSystemColors.SelectionBorderColor), rect);
			}
		}

		private void DrawImage(Graphics g, int index, bool pressed, bool enabled, Rectangle rect) 
		{
			// Draws nothing when the index is -1, there is no ImageList, or the index falls past
			// its end.
			if((index > -1) && (ImageList != null) && (ImageList.Images.Count > index)) 
			{
				Image img = ImageList.Images[index];
				
				if(pressed == true) 
				{
					// Pressed content moves one pixel down and right; DrawText does the same, so
					// image and text shift together.
					rect = new Rectangle(rect.X + 1, rect.Y + 1, rect.Width, rect.Height);
				}

				if(enabled) 
				{
					g.DrawImageUnscaled(img, rect);
				} 
				else 
				{
					// Disabled images are drawn greyed at the rectangle's top-left with a
					// transparent background colour.
					ControlPaint.DrawImageDisabled(g, img, rect.X, rect.Y, Color.Transparent);
				}
			}
		}

		private void DrawText(Graphics g, string text, bool pressed, bool enabled, Rectangle rect) 
		{
			if(pressed == true) 
			{
				rect = new Rectangle(rect.X + 1, rect.Y + 1, rect.Width, rect.Height);
			}

			StringFormat fmt = new StringFormat();
			if(TextAlign == ToolBarTextAlign.Right) 
			{
				fmt.Alignment = StringAlignment.Near;
				fmt.LineAlignment = StringAlignment.Center;
			} 
			else 
			{
				fmt.Alignment = StringAlignment.Center;
				fmt.LineAlignment = StringAlignment.Far;
			}

			if(enabled) 
			{
				g.DrawString(text, this.Font, SystemBrushes.ControlText, rect, fmt);
			} 
			else 
			{
				ControlPaint.DrawStringDisabled(g, text, this.Font, SystemColors.GrayText, rect, fmt);
			}
		}

		private void DrawArrow(Graphics g, ToolBarButton btn, Rectangle rect) 
		{
			// A 12x22 arrow zone at the origin gives the triangle (3,9), (9,9), (6,13): a downward
			// triangle 4 px tall, centred vertically.
			Point top = new Point(rect.X + 3, rect.Y + rect.Height / 2 - 2);
			Point right = new Point(rect.X + rect.Width - 3, rect.Y + rect.Height / 2 - 2);
			Point bottom = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2 + 2);

			if(btn.Enabled) 
			{
				g.FillPolygon(new SolidBrush(SystemColors.ControlText), new Point[] {top, right, bottom});
			} 
			else 
			{
				g.FillPolygon(new SolidBrush(XpSystemColors.ControlColor), new Point[] {top, right, bottom});
			}
		}

		private void DrawSeparator(Graphics g, ToolBarButton btn) 
		{
			// The line runs down the middle of the separator's slot, 2 px in from its top and
			// bottom.
			g.DrawLine(new Pen(SystemColors.ControlDark), btn.Rectangle.X + btn.Rectangle.Width / 2, btn.Rectangle.Y + 2, btn.Rectangle.X + btn.Rectangle.Width / 2, btn.Rectangle.Bottom - 2);
		}
	}
}
