namespace Pix
{
	/// <summary>
	/// Used to hold values from one frame
	/// </summary>
	public class Frame
	{
		/// <summary>
		/// Frame number.
		/// </summary>
		public float ID;
		/// <summary>
		/// Holds all the counter values from a frame.
		/// </summary>
		public float[] Counters;
	}
}
