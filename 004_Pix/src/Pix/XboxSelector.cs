/*
 * Lets the user read and replace the XDevkit default console through a small fixed-layout dialog.
 * The constructor reads the current default once. Only the OK handler writes it back, after which
 * it drops MainWindow's connection and closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using XDevkit;

namespace Pix
{
    /// <summary>
    /// Select Development Kit (menu and status bar): shows the default console and, on OK, makes the
    /// name typed the default console; the current connection is dropped so the next command goes there.
    /// </summary>
    public class XboxSelector : Form
    {
        MainWindow _Parent;
        XboxManager _XboxManager = new XboxManagerClass();
        public TextBox ConsoleName = new TextBox();

        public XboxSelector( MainWindow parent )
        {
            _Parent = parent;
            Text = "Select Development Kit";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size( 320, 90 );
            Label label = new Label();
            label.Text = "Default development kit (name or IP address):";
            label.SetBounds( 12, 10, 296, 20 );
            try {
                // Any failure reading the default leaves the box empty instead of stopping the
                // dialog from opening.
                ConsoleName.Text = _XboxManager.DefaultConsole;
            }
            catch( Exception ) {
                ConsoleName.Text = string.Empty;
            }
            ConsoleName.SetBounds( 12, 30, 296, 20 );
            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds( 152, 58, 75, 25 );
            // OK has no DialogResult of its own, so the dialog closes only after OK_Click has
            // finished its work.
            ok.Click += new EventHandler( OK_Click );
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds( 233, 58, 75, 25 );
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange( new Control[] { label, ConsoleName, ok, cancel } );
        }

        private void OK_Click( object sender, EventArgs e )
        {
            // Surrounding spaces are trimmed, so "  name " is stored as "name". If this assignment
            // throws, the connection is kept and the dialog stays open.
            _XboxManager.DefaultConsole = ConsoleName.Text.Trim();
            _Parent.XDKConnection.Disconnect();
            DialogResult = DialogResult.OK;
        }
    }
}
