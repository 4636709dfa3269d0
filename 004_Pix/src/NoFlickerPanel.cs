/*
 * A control that never erases its background and hands copying to a FullPagePanel parent, plus a
 * rectangle paired with any target object.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Pix
{
	public class NoFlickerPanel : System.Windows.Forms.Control
	{
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pEvent)
		{
		}
		/// <summary>
		/// Silently does nothing unless the immediate parent is a FullPagePanel.
		/// </summary>
		internal void Copy()
		{
			Control p = Parent;
			FullPagePanel fpp = p as FullPagePanel;
			if (fpp != null)
			{
				fpp.Copy();
			}
		}
	}
	public class LinkTarget
	{
		public Rectangle Bounds;
		public object Target;
		public LinkTarget(int x, int y, int width, int height, object target)
		{
			Bounds = new Rectangle(x, y, width, height);
			Target = target;
		}
	}
}
