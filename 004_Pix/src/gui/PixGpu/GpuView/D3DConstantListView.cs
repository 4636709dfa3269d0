/*
 * Shows the selected event's D3D constants as a tree of names, each with a value column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pix;

namespace PixGpu
{
	public class D3DConstantListView : StateListView
	{
		public D3DConstantListView(GpuView parentView) : base(parentView)
		{
			// Rebuild stays false, so rows from the first event are reused and changed values
			// highlighted.
			StateType = EmulatorInterface.GetStateType.D3DConstants;
			
			AddColumn (0, Loc.Get ("D3DConstant"), TreeGridColumnType.Tree, ContentAlignment.MiddleLeft, null);
			AddColumn (1, Loc.Get ("Value"), TreeGridColumnType.String, ContentAlignment.MiddleLeft, null);
		}
	}
}
