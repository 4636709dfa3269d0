namespace Pix
{
	/// <summary>
	/// What a view broadcasts to the panels of its document (ReceiveEvent)
	/// </summary>
	public enum BCEvent
	{
		CursorChange,
		HierarchyChange,
		RedrawAll
	}
}
