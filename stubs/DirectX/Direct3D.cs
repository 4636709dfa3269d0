// Stand-in for Managed Direct3D (Microsoft.DirectX.Direct3D): the device, its settings and the coloured vertex that PIX's mesh
// view uses. These machines have no Direct3D: the device keeps the states it is given, Clear fills the window with the clear
// colour, and nothing is rasterized (the draw calls draw nothing).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware = 1 }

	[Flags]
	public enum CreateFlags { SoftwareVertexProcessing = 0x20 }

	public enum SwapEffect { Discard = 1 }

	[Flags]
	public enum ClearFlags { Target = 1 }

	public enum PrimitiveType { PointList = 1, LineList = 2, TriangleList = 4 }

	public enum Cull { None = 1, CounterClockwise = 3 }

	[Flags]
	public enum VertexFormats { Position = 2, Diffuse = 0x40 }

	public class PresentParameters
	{
		public bool Windowed;
		public SwapEffect SwapEffect;
	}

	public class Transforms
	{
		public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
	}

	public class RenderStates
	{
		public bool Lighting = true;
		public Cull CullMode = Cull.CounterClockwise;
	}

	public class Device : IDisposable
	{
		private Control _Window;
		public readonly Transforms Transform = new Transforms();
		public readonly RenderStates RenderState = new RenderStates();
		public VertexFormats VertexFormat;

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			_Window = renderWindow;
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
			if ((flags & ClearFlags.Target) != 0)
				using (Graphics g = _Window.CreateGraphics())
					g.Clear(color);
		}

		public void BeginScene() { }
		public void EndScene() { }
		public void Present() { }
		public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData) { }
		public void Dispose() { }
	}

	public class CustomVertex
	{
		public struct PositionColored
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
			public float X, Y, Z;
			public int Color;

			public void SetPosition(Vector3 value)
			{
				X = value.X; Y = value.Y; Z = value.Z;
			}
		}
	}
}
