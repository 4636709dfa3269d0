namespace Pix
{
	/// <summary>
	/// The event grid of the frame view (its context menu, ParentDoc and ReceiveEvent are GpuTreeGrid's)
	/// </summary>
	public class FrameTreeGrid : GpuTreeGrid
	{
	}
}
