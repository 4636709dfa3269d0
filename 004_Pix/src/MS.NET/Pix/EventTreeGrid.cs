namespace Pix
{
	/// <summary>
	/// The event grid of one OS thread in the thread (timing) view
	/// </summary>
	public class EventTreeGrid : TreeGrid
	{
		public PixDoc ParentDoc;
		public uint ThreadID;
	}
}
