/*
 * Sets up the StateListView base to show Direct3D state for the selected event: the D3DState kind,
 * a tree column of state names and a string column of values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Displays D3D state for the selected Event.
	/// </summary>
	public class D3DStateListView : StateListView
	{				
		public D3DStateListView(GpuView parentView) : base(parentView)
		{
			StateType = PixCppInterface.GetStateType.D3DState;
			AddColumn(0, Loc.Get("D3DState"), TreeGridColumnType.Tree, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
			AddColumn(1, Loc.Get("Value"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
		}
	}
}
