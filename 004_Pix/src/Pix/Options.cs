/*
 * Builds the Options dialog in code, placing controls at fixed pixel positions in a 420 by 230
 * client area. The controls are public: the caller fills them before showing the dialog and reads
 * them after it returns OK. The form itself stores nothing and checks no input.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// Tools > Options: MainWindow.ShowOptionsDialog fills the controls and keeps the values in the registry.
    /// </summary>
    public class Options : Form
    {
        /// <summary>
        /// This is a plain text box, and nothing here checks that the timeout is a number; parsing
        /// it falls to the caller.
        /// </summary>
        public TextBox CaptureTimeoutText = new TextBox();
        public CheckBox StartSysMon = new CheckBox();
        public CheckBox DisableSaveWarning = new CheckBox();
        public CheckBox DisableAnalysisWarning = new CheckBox();
        public TextBox UPDBSearchPaths = new TextBox();

        public Options()
        {
            Text = "Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size( 420, 230 );
            Label timeout = new Label();
            timeout.Text = "Capture timeout (seconds):";
            timeout.SetBounds( 12, 15, 200, 20 );
            CaptureTimeoutText.SetBounds( 220, 12, 60, 20 );
            StartSysMon.Text = "Start the System Monitor when PIX starts";
            StartSysMon.SetBounds( 12, 42, 396, 20 );
            DisableSaveWarning.Text = "Don't ask to save modified captures";
            DisableSaveWarning.SetBounds( 12, 66, 396, 20 );
            DisableAnalysisWarning.Text = "Don't warn before starting analysis";
            DisableAnalysisWarning.SetBounds( 12, 90, 396, 20 );
            Label paths = new Label();
            paths.Text = "UPDB search paths (separated by ';'):";
            paths.SetBounds( 12, 120, 396, 20 );
            UPDBSearchPaths.SetBounds( 12, 142, 396, 20 );
            Button ok = new Button();
            ok.Text = "OK";
            // Setting DialogResult on the buttons makes a click close a modal ShowDialog with that
            // result, so no click handler is needed.
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds( 252, 192, 75, 25 );
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            // Cancel's right edge at 333 + 75 = 408 leaves the same 12-pixel margin on the right
            // of the 420-wide area as on the left.
            cancel.SetBounds( 333, 192, 75, 25 );
            // Enter presses OK and Escape presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange( new Control[] { timeout, CaptureTimeoutText, StartSysMon, DisableSaveWarning,
                                               DisableAnalysisWarning, paths, UPDBSearchPaths, ok, cancel } );
        }
    }
}
