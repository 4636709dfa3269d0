using System;

namespace Pix
{
	/// <summary>
	/// The link cell that was clicked in a TreeGrid
	/// </summary>
	public class TreeGridLinkEventArgs : EventArgs
	{
		public readonly TreeGridColumn Column;
		public readonly TreeGridRow Row;

		public TreeGridLinkEventArgs(TreeGridColumn column, TreeGridRow row)
		{
			Column = column;
			Row = row;
		}
	}
}
