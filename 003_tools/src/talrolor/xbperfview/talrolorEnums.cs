namespace talrolor
{
	/// <summary>
	/// The panels of the main window's status bar
	/// </summary>
	public enum CPStatusBarPanels
	{
		/// <summary>
		/// Index into the status bar's Panels; the main text is panel 0.
		/// </summary>
		MainTextPanel = 0
	}

	/// <summary>
	/// The console's hardware threads, each with its own record list
	/// </summary>
	public enum CPU
	{
		Cpu0
	}
}
