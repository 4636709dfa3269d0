using System;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// The slider beside the rotating mesh: how deep the mesh is drawn. ZScale is the slider's factor (0 to 2) times BaseScale,
    /// the mesh's size on screen, so that at 1 the depth range spans about as much as the mesh's width.
    /// </summary>
    public class MeshControl : Panel
    {
        public delegate void MeshControlChangedHandler();
        public event MeshControlChangedHandler MeshControlChanged;

        private TrackBar _DepthTrack;
        private float _BaseScale = 1.0f;

        public float BaseScale
        {
            get { return _BaseScale; }
            set { _BaseScale = value; }
        }

        public float ZScale
        {
            get { return _BaseScale * _DepthTrack.Value / 10.0f; }
        }

        public MeshControl()
        {
            Label label = new Label();
            label.Text = "Depth";
            label.Dock = DockStyle.Top;
            _DepthTrack = new TrackBar();
            _DepthTrack.Orientation = Orientation.Vertical;
            _DepthTrack.Minimum = 0;
            _DepthTrack.Maximum = 20;
            _DepthTrack.Value = 10;
            _DepthTrack.TickFrequency = 5;
            _DepthTrack.Dock = DockStyle.Fill;
            _DepthTrack.ValueChanged += new EventHandler( DepthTrack_ValueChanged );
            Controls.Add( _DepthTrack );
            Controls.Add( label );
            Width = 60;
        }

        private void DepthTrack_ValueChanged( object sender, EventArgs e )
        {
            if ( MeshControlChanged != null )
                MeshControlChanged();
        }
    }
}
