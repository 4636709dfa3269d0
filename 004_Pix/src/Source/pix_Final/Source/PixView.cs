/*
 * Shows a small fixed-size dialog for entering an item number to jump to. The constructor builds
 * the controls, replaces the designer captions with localized strings and hooks a key filter on
 * the text box. Pressing Enter or the OK button closes the dialog with DialogResult.OK, and the
 * caller then reads the typed text through Value.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Pix
{
    //////////////////////////////////////////////////////////////////////////
    ///////////  GotoDialog
    //////////////////////////////////////////////////////////////////////////
    public class GotoDialog : System.Windows.Forms.Form
    {
        TextBox      _Item;
        Button       _OKButton;
        Label        _ItemLabel;


        // Accessor Section
        public string    Value         { get { return _Item.Text; } }


        public GotoDialog()
        {
            InitializeComponent();

            _Item.Text = string.Empty;

            _OKButton.Text = Loc.Get("OK");
            _ItemLabel.Text = Loc.Get("GotoItem:");
            this.Text = Loc.Get("GotoItem");

            // only digits allowed
            _Item.KeyPress += new KeyPressEventHandler(this._Item_KeyPress);
        }

        private void _Item_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ( char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar))
            {
                return;
            }
            
            // Marking the key as handled stops the character from reaching the text box, so
            // letters and punctuation typed from the keyboard never appear while digits and keys
            // such as Backspace pass through.
            e.Handled = true;

        }

        private void InitializeComponent()
        {
            _Item = new TextBox();
            _ItemLabel = new Label();
            _OKButton = new Button();
            this.SuspendLayout();
            _Item.Location = new System.Drawing.Point(80, 16);
            _Item.Name = "_Item";
            _Item.Size = new System.Drawing.Size(64, 20);
            _Item.TabIndex = 0;
            _Item.Text = "";
            _Item.TextAlign = HorizontalAlignment.Right;
            _ItemLabel.Location = new System.Drawing.Point(8, 18);
            _ItemLabel.Name = "_ItemLabel";
            _ItemLabel.Size = new System.Drawing.Size(64, 16);
            _ItemLabel.TabIndex = 1;
            _ItemLabel.Text = "Goto Item:";
            _ItemLabel.TextAlign = ContentAlignment.MiddleRight;
            _OKButton.DialogResult = DialogResult.OK;
            _OKButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            _OKButton.Location = new System.Drawing.Point(48, 48);
            _OKButton.Name = "_OKButton";
            _OKButton.Size = new System.Drawing.Size(80, 24);
            _OKButton.TabIndex = 2;
            _OKButton.Text = "OK";
            this.AcceptButton = _OKButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(176, 86);
            this.Controls.Add(_OKButton);
            this.Controls.Add(_ItemLabel);
            this.Controls.Add(_Item);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GotoDialog";
            this.Text = "Goto Item";
            this.ResumeLayout(false);
        }
    }
}
