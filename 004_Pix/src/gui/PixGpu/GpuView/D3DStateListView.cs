/*
 * Shows the selected event's D3D render state as a name tree with a value column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pix;

namespace PixGpu
{
	public class D3DStateListView : StateListView
	{
		public D3DStateListView(GpuView parentView) : base(parentView)
		{
			// Without Rebuild, later events refill the cached rows and highlight changed values.
			StateType = EmulatorInterface.GetStateType.D3DState;
			
			AddColumn (0, Loc.Get ("D3DState"), TreeGridColumnType.Tree, ContentAlignment.MiddleLeft, null);
			AddColumn (1, Loc.Get ("Value"), TreeGridColumnType.String, ContentAlignment.MiddleLeft, null);
		}
	}
}
