namespace Pix
{
	/// <summary>
	/// The grid of the OS threads run by one hardware thread in the thread (timing) view
	/// </summary>
	public class ThreadTreeGrid : GpuTreeGrid
	{
		public readonly int ThreadID;

		public ThreadTreeGrid(int threadID)
		{
			ThreadID = threadID;
		}
	}
}
