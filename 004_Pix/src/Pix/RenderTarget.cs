/*
 * Holds a Direct3D device and a vertex array, both filled lazily on paint. The device is created
 * at the first paint, and the vertices are fetched from MeshViewer whenever they are null, which
 * ClearModel brings about. Mouse handlers change the yaw, pitch and zoom fields and invalidate the
 * control. Each paint rebuilds the world, view and projection matrices from those fields.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Pix
{
    /// <summary>
    /// The "Rotating Mesh" tab: draws MeshViewer's post-transform mesh (its centered mapping) with Direct3D.
    /// Drag with the left button to turn it; the wheel moves the camera (ZoomDistance) nearer or farther.
    /// </summary>
    public class RenderTarget : Control
    {
        private MeshViewer _MeshViewer;
        private Device _Device;
        private CustomVertex.PositionColored[] _Vertices;
        private int _PrimitiveCount;
        private float _ZoomDistance = 2.0f;
        private float _Yaw;
        private float _Pitch;
        private Point _LastMouse;

        public float ZoomDistance
        {
            get { return _ZoomDistance; }
            set { _ZoomDistance = value; Invalidate(); }
        }

        public RenderTarget( MeshViewer meshViewer )
        {
            _MeshViewer = meshViewer;
            // Opaque, together with painting only in WM_PAINT, stops Windows Forms erasing the
            // background, which would flash over the Direct3D frame.
            SetStyle( ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque, true );
            MouseDown += new MouseEventHandler( RenderTarget_MouseDown );
            MouseMove += new MouseEventHandler( RenderTarget_MouseMove );
            MouseWheel += new MouseEventHandler( RenderTarget_MouseWheel );
        }

        // Forget the vertices: the next paint asks the mesh viewer again.
        public void ClearModel()
        {
            _Vertices = null;
            Invalidate();
        }

        public void UpdateVertices()
        {
            ArrayList vertices = new ArrayList();
            _PrimitiveCount = _MeshViewer.DrawMesh( null, _MeshViewer.CenteredViewport, vertices );
            // ToArray with an element type throws InvalidCastException if DrawMesh added anything
            // other than PositionColored.
            _Vertices = (CustomVertex.PositionColored[])vertices.ToArray( typeof( CustomVertex.PositionColored ) );
        }

        public void ResetView()
        {
            _Yaw = 0;
            _Pitch = 0;
            ZoomDistance = 2.0f;
        }

        protected override void OnPaint( PaintEventArgs e )
        {
            if ( _Device == null )
            {
                PresentParameters presentParams = new PresentParameters();
                presentParams.Windowed = true;
                presentParams.SwapEffect = SwapEffect.Discard;
                // The device is created on the first paint, when the control's window handle
                // already exists.
                _Device = new Device( 0, DeviceType.Hardware, this, CreateFlags.SoftwareVertexProcessing, presentParams );
            }
            if ( _Vertices == null )
                UpdateVertices();

            _Device.Clear( ClearFlags.Target, Color.LightGray, 1.0f, 0 );
            _Device.BeginScene();
            // With no primitives the scene is still cleared and presented, so the control shows
            // plain light grey.
            if ( _PrimitiveCount > 0 )
            {
                _Device.RenderState.Lighting = false;
                _Device.RenderState.CullMode = Cull.None;
                // With row-vector matrices, the yaw about Y is applied first and the pitch about X
                // second.
                _Device.Transform.World = Matrix.RotationY( _Yaw ) * Matrix.RotationX( _Pitch );
                _Device.Transform.View = Matrix.LookAtLH( new Vector3( 0, 0, -_ZoomDistance ), new Vector3( 0, 0, 0 ), new Vector3( 0, 1, 0 ) );
                // The field of view is 45 degrees. Math.Max keeps the aspect ratio finite when
                // Height is 0; for example, a 300-by-0 control gets an aspect of 300.
                _Device.Transform.Projection = Matrix.PerspectiveFovLH( (float)Math.PI / 4, (float)Width / Math.Max( Height, 1 ), 0.01f, 100.0f );
                _Device.VertexFormat = CustomVertex.PositionColored.Format;
                // MeshViewer.DrawMesh gives points for point lists, line pairs for line lists and strips, triangles otherwise
                PrimitiveType type = _MeshViewer.MeshType == 1 ? PrimitiveType.PointList
                                   : _MeshViewer.MeshType <= 3 ? PrimitiveType.LineList : PrimitiveType.TriangleList;
                _Device.DrawUserPrimitives( type, _PrimitiveCount, _Vertices );
            }
            _Device.EndScene();
            _Device.Present();
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && _Device != null )
                _Device.Dispose();
            base.Dispose( disposing );
        }

        private void RenderTarget_MouseDown( object sender, MouseEventArgs e )
        {
            _LastMouse = e.Location;
            // Taking focus lets the control receive wheel messages, which go to the focused
            // control.
            Focus();
        }

        private void RenderTarget_MouseMove( object sender, MouseEventArgs e )
        {
            if ( e.Button != MouseButtons.Left )
                return;
            _Yaw += ( e.X - _LastMouse.X ) * 0.01f;
            // The rate is 0.01 radians per pixel, so a 100-pixel drag turns the mesh about one
            // radian.
            _Pitch += ( e.Y - _LastMouse.Y ) * 0.01f;
            _LastMouse = e.Location;
            Invalidate();
        }

        private void RenderTarget_MouseWheel( object sender, MouseEventArgs e )
        {
            // A standard wheel notch has a Delta of 120, so one notch forward moves the camera 0.1
            // nearer, for example from 2.0 to 1.9. The distance never drops below 0.1.
            ZoomDistance = Math.Max( 0.1f, _ZoomDistance - e.Delta / 1200.0f );
        }
    }
}
