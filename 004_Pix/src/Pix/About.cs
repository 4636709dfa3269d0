/*
 * A fixed About dialog with three public labels that the caller fills before showing it, and a
 * single OK button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// Help > About: the version, copyright and warning texts pixcpp reports (MainWindow.AboutHelp fills them).
    /// </summary>
    public class About : Form
    {
        /// <summary>
        /// These are public so the caller can set their text; their heights (20, 40, 60) leave room
        /// for one, two and three lines.
        /// </summary>
        public Label Version = new Label();
        public Label Copyright = new Label();
        public Label Warning = new Label();

        public About()
        {
            Text = "About PIX";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size( 400, 190 );
            Version.SetBounds( 12, 12, 376, 20 );
            Copyright.SetBounds( 12, 40, 376, 40 );
            Warning.SetBounds( 12, 88, 376, 60 );
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds( 313, 155, 75, 25 );
            // The one button serves as both accept and cancel, so Enter and Escape both close the
            // dialog with OK.
            AcceptButton = CancelButton = ok;
            Controls.AddRange( new Control[] { Version, Copyright, Warning, ok } );
        }
    }
}
