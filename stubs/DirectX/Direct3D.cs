// Stand-in for Managed Direct3D (Microsoft.DirectX.Direct3D): the device, its settings and the coloured vertex that PIX's mesh
// view uses. These machines have no Direct3D: the device keeps the states it is given, Clear fills the window with the clear
// colour, and nothing is rasterized (the draw calls draw nothing).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware = 1, Reference = 2, Software = 3 }

	[Flags]
	public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }

	public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }

	public enum DepthFormat { Unknown = 0, D16 = 80 }

	[Flags]
	public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }

	public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }

	public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }

	[Flags]
	public enum VertexFormats { None = 0, Position = 2, Diffuse = 0x40 }

	public class PresentParameters
	{
		public bool Windowed;
		public SwapEffect SwapEffect;
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat;
	}

	public class Transforms
	{
		public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
	}

	public class RenderStates
	{
		public bool Lighting = true;
		public Cull CullMode = Cull.CounterClockwise;
		public bool ZBufferEnable;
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

			public PositionColored(Vector3 value, int c)
			{
				X = value.X; Y = value.Y; Z = value.Z; Color = c;
			}

			public Vector3 Position
			{
				get { return new Vector3(X, Y, Z); }
				set { X = value.X; Y = value.Y; Z = value.Z; }
			}

			public void SetPosition(Vector3 value)
			{
				Position = value;
			}
		}
	}
}
