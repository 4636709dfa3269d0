/*
 * A Panel whose OnPaintBackground override is empty, so it paints no background.
 */
using System.Windows.Forms;

namespace Pix
{
    public class NoBackGroundPanel : System.Windows.Forms.Panel
    {
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
    }
}
