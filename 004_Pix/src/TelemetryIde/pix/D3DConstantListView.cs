/*
 * Sets up the StateListView base to show Direct3D constants for the selected event: the state kind
 * to request, a tree column of constant names and a string column of values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Displays D3D constants for the selected Event.
	/// </summary>
    public class D3DConstantListView : StateListView
	{
		public D3DConstantListView(GpuView parentView) : base(parentView)
		{
			StateType = PixCppInterface.GetStateType.D3DConstants;
			AddColumn(0, Loc.Get("D3DConstant"), TreeGridColumnType.Tree, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
			AddColumn(1, Loc.Get("Value"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
		}		
	}
}
