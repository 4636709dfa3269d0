/*
 * Two controls, a tree grid and a button, catch the four arrow keys during command-key processing
 * and raise them as KeyDown events instead.
 */
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Tree grid that passes arrow keys on to its KeyDown handling.
	/// </summary>
	public class CmdTreeGrid : TreeGrid
	{
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			switch(keyData)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					this.OnKeyDown(new KeyEventArgs(keyData));
					// Returning true marks the key as handled, so base processing never sees the
					// arrow.
					return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}
	}

	/// <summary>
	/// Button with the same arrow-key redirection as the tree grid above.
	/// </summary>
	public class CmdButton : Button
	{
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			switch(keyData)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					this.OnKeyDown(new KeyEventArgs(keyData));
					return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}
	}
}
