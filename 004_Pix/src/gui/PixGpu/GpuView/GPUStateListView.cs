/*
 * Shows the GPU state of the selected event as a name tree with a value column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PixGpu
{
	using Pix;

	public class GPUStateListView : StateListView
	{
		public GPUStateListView(GpuView parentView) : base(parentView)
		{
			// Rebuild is left false, so the first event's rows are cached and later reused.
			StateType = EmulatorInterface.GetStateType.GPUState;
			
			AddColumn (0, Loc.Get ("GPUState"), TreeGridColumnType.Tree, ContentAlignment.MiddleLeft, null);
			AddColumn (1, Loc.Get ("Value"), TreeGridColumnType.String, ContentAlignment.MiddleLeft, null);
		}
	}
}
