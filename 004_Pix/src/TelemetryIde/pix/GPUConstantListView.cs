/*
 * Sets up the StateListView base to show GPU constants for the selected event: a tree column of
 * constant names and a string value column, with Rebuild set once the columns exist.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Displays GPU constants for the selected Event.
	/// </summary>
    public class GPUConstantListView : StateListView
	{
		// Construction

		public GPUConstantListView(GpuView parentView) : 
			base(parentView)
		{
			StateType = PixCppInterface.GetStateType.GPUConstants;
			AddColumn(0, Loc.Get("GPUConstant"), TreeGridColumnType.Tree, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
			AddColumn(1, Loc.Get("Value"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
			Rebuild = true;
		}
	}
}
