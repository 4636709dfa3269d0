using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Describes a counter
	/// </summary>
	public struct Counter
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="section">
		/// The group the counter belongs to
		/// </param>
		/// <param name="id">
		/// internal from 0 to 255
		/// </param>
		/// <param name="category">
		/// Display category
		/// </param>
		/// <param name="name"> 
		/// Display name
		/// </param>
		/// <param name="format">
		/// Number of decimals for the display value, like "0.00"
		/// </param>

		public Counter(Sct section, int id, string category, string name, float defaultScale, string format, bool isInternal)
		{
			this.Category = category;
			this.Name = name;
			// Section occupies bits 16 and up, id the low 16 bits: D3D (2) with id 5 gives
			// 0x20005. An id above 0xFFFF would spill into the section bits.
			this.ID = ((int)section << 16) | id;
			this.DefaultScale = defaultScale;
			this.Format = format;
			this.IsInternal = isInternal;
		}
		/// <summary>
		/// Category to display
		/// </summary>
		public string Category;
		/// <summary>
		/// Name to display
		/// </summary>
		public string Name;
		/// <summary>
		/// Id used internaly
		/// </summary>
		public int ID;
		/// <summary>
		/// Scaling multiplier used to get proper graph
		/// </summary>
		public float DefaultScale;
		/// <summary>
		/// Used for displaying large values
		/// </summary>
		public string Format;
		/// <summary>
		/// use internal counters
		/// </summary>
		public bool IsInternal;
		/// <summary>
		/// Group in which the counter belongs to.
		/// </summary>
		public enum Sct
		{
			/// <summary>
			/// User-defined group.
			/// </summary>
			User = 0,
			/// <summary>
			/// XDK group.
			/// </summary>
			XBDM,
			/// <summary>
			/// D3D Group.
			/// </summary>
			D3D,
			/// <summary>
			/// XAM Group.
			/// </summary>
			XAM,
			/// <summary>
			/// XAUD Group.
			/// </summary>
			XAUD
		}
		/// <summary>
		/// The statistics columns of the counter list (column identifiers).
		/// </summary>
		public enum Function
		{
			/// <summary>
			/// Values start at 3, so Maximum is 4, Average 5, Current 6 and LastDisplay 7;
			/// reordering changes every identifier.
			/// </summary>
			Minimum = 3, Maximum, Average, Current, LastDisplay
		}
	}
}
