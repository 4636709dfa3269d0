namespace Pix
{
	/// <summary>
	/// The event grid of one OS thread in the thread (timing) view
	/// </summary>
	public class EventTreeGrid : GpuTreeGrid
	{
		public uint ThreadID;
	}
}
