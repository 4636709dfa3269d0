namespace Pix
{
	/// <summary>
	/// The grid of the OS threads run by one hardware thread in the thread (timing) view
	/// </summary>
	public class ThreadTreeGrid : TreeGrid
	{
		public PixDoc ParentDoc;
		public readonly int ThreadID;

		public ThreadTreeGrid(int threadID)
		{
			ThreadID = threadID;
		}
	}
}
