namespace Pix
{
	public class FloatVector2
	{
		public float x, y;
		public float z;
		public bool Valid;
		public int Vertex;
		public bool Reset;	// the vertex is a primitive reset
		
		public FloatVector2()
		{
		}

		/// <summary>
		/// Compares position only, so Valid, Vertex and Reset are ignored.
		/// </summary>
		public bool EqualTo(FloatVector2 other)
		{
			return x == other.x && y == other.y && z == other.z;
		}

	}
}
