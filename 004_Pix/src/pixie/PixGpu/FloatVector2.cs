namespace PixGpu
{
	public class FloatVector2
	{
		public float x, y;
		public bool Valid;
		public int Vertex;
		
		public FloatVector2()
		{
		}

	}
}
