/*
 * Shows the selected event's GPU constants as a tree of names beside their values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pix;

namespace PixGpu
{
	public class GPUConstantListView : StateListView
	{
		public GPUConstantListView(GpuView parentView) : base(parentView)
		{
			StateType = EmulatorInterface.GetStateType.GPUConstants;
			
			AddColumn (0, Loc.Get ("GPUConstant"), TreeGridColumnType.Tree, ContentAlignment.MiddleLeft, null);
			AddColumn (1, Loc.Get ("Value"), TreeGridColumnType.String, ContentAlignment.MiddleLeft, null);

			// Rebuild makes the base view clear and recreate rows for every event instead of
			// caching them.
			Rebuild = true;
		}
	}
}
