/*
 * Lists the selected event's command disassembly as opcode and size columns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pix;

namespace PixGpu
{
	public class CommandListView : StateListView
	{
		public CommandListView(GpuView parentView) : base(parentView)
		{
			StateType = EmulatorInterface.GetStateType.CommandDisassembly;
			AddColumn (0, Loc.Get ("Opcode"), TreeGridColumnType.String, ContentAlignment.MiddleLeft, null);
			AddColumn (1, Loc.Get ("Size"), TreeGridColumnType.String, ContentAlignment.MiddleLeft, null);

			// With Rebuild set, the base view recreates its rows for each event rather than
			// reusing them.
			Rebuild = true;
		}
	}
}
