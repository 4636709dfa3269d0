namespace Pix
{
	/// <summary>
	/// The event grid of the frame view
	/// </summary>
	public class FrameTreeGrid : TreeGrid
	{
		public PixDoc ParentDoc;

		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			if (row != null)
			{
				MakeVisible(row);
				SelectedItem = row;
			}
		}
	}
}
