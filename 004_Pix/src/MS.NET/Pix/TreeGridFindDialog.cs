/*
 * A small modal dialog asks for the text TreeGrid.Find searches for. The caller sets the prompt
 * through FindLabel, because the label is created here without text, and reads or presets the
 * search through FindText.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Asks for the text TreeGrid.Find looks for
	/// </summary>
	public class TreeGridFindDialog : Form
	{
		private Label _FindLabel;
		private TextBox _FindText;

		public TreeGridFindDialog()
		{
			_FindLabel = new Label();
			_FindLabel.SetBounds(8, 8, 272, 20);
			_FindText = new TextBox();
			_FindText.SetBounds(8, 32, 272, 20);
			Button ok = new Button();
			ok.Text = Loc.Get("OK");
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(124, 64, 75, 23);
			Button cancel = new Button();
			cancel.Text = Loc.Get("&Cancel");
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(205, 64, 75, 23);

			Text = Loc.Get("Find").Replace("&", "").TrimEnd('.');     // the menu's text without its mnemonic and ellipsis
			ClientSize = new Size(288, 95);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			// Enter accepts and Escape cancels, each closing the dialog with that DialogResult.
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.AddRange(new Control[] { _FindLabel, _FindText, ok, cancel });
		}

		/// <summary>
		/// The label is exposed so the caller can write the prompt before showing the dialog.
		/// </summary>
		public Label FindLabel
		{
			get { return _FindLabel; }
		}
		public string FindText
		{
			get { return _FindText.Text; }
			set { _FindText.Text = value; }
		}
	}
}
