/*
 * Sets up the StateListView base to show GPU state for the selected event: the GPUState kind, a
 * tree column of state names and a string column of their values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Displays GPU state for the selected Event.
	/// </summary>
    public class GPUStateListView : StateListView
	{	
		public GPUStateListView(GpuView parentView) : base(parentView)
		{
			StateType = PixCppInterface.GetStateType.GPUState;
			AddColumn(0, Loc.Get("GPUState"), TreeGridColumnType.Tree, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
			AddColumn(1, Loc.Get("Value"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
		}
	}
}
