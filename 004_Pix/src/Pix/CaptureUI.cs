using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// Asks how many frames File > Record Timing captures (one digit of the "PIX!a" command: 1 to 10).
    /// </summary>
    public class CaptureUI : Form
    {
        NumericUpDown _Frames = new NumericUpDown();

        public int FrameCount
        {
            get { return (int)_Frames.Value; }
        }

        public CaptureUI( int frameCount )
        {
            Text = "Record Timing";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size( 280, 80 );
            Label label = new Label();
            label.Text = "Number of frames to capture:";
            label.SetBounds( 12, 14, 180, 20 );
            _Frames.Minimum = 1;
            _Frames.Maximum = 10;
            _Frames.Value = frameCount;
            _Frames.SetBounds( 200, 12, 68, 20 );
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds( 112, 46, 75, 25 );
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds( 193, 46, 75, 25 );
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange( new Control[] { label, _Frames, ok, cancel } );
        }

        // A script (-script, -timing) asks nothing, as PixMessageBox shows nothing then: it records the frame count set last.
        public new DialogResult ShowDialog()
        {
            if ( PixMessageBox.Owner != null && PixMessageBox.Owner.ScriptEnabled )
                return DialogResult.OK;
            return base.ShowDialog();
        }
    }
}
