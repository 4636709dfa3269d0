/*
 * Shows a small fixed tool window with a progress bar and a Done button; callers update the bar
 * through the public ProgressBar property, and the button's DialogResult of OK closes the dialog
 * when it is shown modally. Caption and button text come from Loc.Get.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using XDevkit;

namespace Pix
{
	/// <summary>
	/// Summary description for PreviewDialog.
	/// </summary>
	public class PreviewDialog : System.Windows.Forms.Form
	{
        private System.Windows.Forms.ProgressBar _ProgressBar;
        private System.Windows.Forms.Button _DoneButton;
        /// <summary>
        /// Exposes the bar read-only so callers can set its range and value while the dialog is
        /// open.
        /// </summary>
        public System.Windows.Forms.ProgressBar ProgressBar { get { return _ProgressBar; } }
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

		public PreviewDialog()
		{
			InitializeComponent();
            // Set after InitializeComponent so it replaces the designer's default border style.
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }

            }

            // Runs whether or not disposing is true; only the components container depends on that
            // flag.
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._ProgressBar = new System.Windows.Forms.ProgressBar();
            this._DoneButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _ProgressBar
            // 
            this._ProgressBar.Location = new System.Drawing.Point(30, 16);
            this._ProgressBar.Name = "_ProgressBar";
            this._ProgressBar.Size = new System.Drawing.Size(232, 32);
            this._ProgressBar.TabIndex = 0;
            // 
            // _DoneButton
            // 
            this._DoneButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._DoneButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._DoneButton.Location = new System.Drawing.Point(102, 72);
            this._DoneButton.Name = "_DoneButton";
            this._DoneButton.Size = new System.Drawing.Size(88, 32);
            this._DoneButton.TabIndex = 2;
            this._DoneButton.Text = Loc.Get("Done");
            // 
            // PreviewDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 126);
            this.Controls.Add(this._DoneButton);
            this.Controls.Add(this._ProgressBar);
            this.Name = "PreviewDialog";
            this.ShowInTaskbar = false;
            this.Text = Loc.Get("ViewFrontbuffer");
            this.ResumeLayout(false);

        }
		#endregion
	}
}
