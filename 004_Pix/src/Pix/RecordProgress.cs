/*
 * A fixed progress dialog with a bold caption set by the constructor, a progress bar and a Cancel
 * button. The button is set as the form's CancelButton with DialogResult.Cancel, so Escape or a
 * click cancels a modal dialog. PerformStep can be called from any thread: off the UI thread it
 * goes through Invoke, and the bar advances by its Step value.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Pix
{
    public class RecordProgress : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ProgressBar _ProgressBar1;
        public System.Windows.Forms.ProgressBar ProgressBar1
        {
            get { return _ProgressBar1; }
        }

        private System.Windows.Forms.Button _MyCancelButton;
        private System.Windows.Forms.Label _Label1;

        public RecordProgress( string labelText )
        {
            InitializeComponent();

            _Label1.Text = labelText;
        }

        #region Windows Form Designer generated code

        // <summary>
        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        // </summary>
        private void InitializeComponent()
        {
            this._ProgressBar1 = new System.Windows.Forms.ProgressBar();
            this._Label1 = new System.Windows.Forms.Label();
            this._MyCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();

            //
            // progressBar1
            //
            this._ProgressBar1.Location = new System.Drawing.Point( 16, 32 );
            this._ProgressBar1.Name = "ProgressBar1";
            this._ProgressBar1.Size = new System.Drawing.Size( 296, 32 );
            this._ProgressBar1.TabIndex = 0;
            //
            // label1
            //
            this._Label1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
            this._Label1.Location = new System.Drawing.Point( 52, 8 );
            this._Label1.Name = "label1";
            this._Label1.Size = new System.Drawing.Size( 224, 24 );
            this._Label1.TabIndex = 1;
            this._Label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            // MyCancelButton
            //
            this._MyCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._MyCancelButton.Location = new System.Drawing.Point( 124, 72 );
            this._MyCancelButton.Name = "MyCancelButton";
            this._MyCancelButton.Size = new System.Drawing.Size( 80, 24 );
            this._MyCancelButton.TabIndex = 2;
            this._MyCancelButton.Text = Loc.Get( "&Cancel" );
            //
            // RecordProgress
            //
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.CancelButton = this._MyCancelButton;
            this.ClientSize = new System.Drawing.Size( 320, 106 );
            this.ControlBox = false;
            this.Controls.Add( this._MyCancelButton );
            this.Controls.Add( this._Label1 );
            this.Controls.Add( this._ProgressBar1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecordProgress";
            this.ResumeLayout( false );
            this.ShowInTaskbar = false;
        }
        #endregion

        public void PerformStep()
        {
            if ( _ProgressBar1.InvokeRequired )
                Invoke( new MethodInvoker( InvokePerformStep ) );
            else
                _ProgressBar1.PerformStep();
        }

        private void InvokePerformStep()
        {
            _ProgressBar1.PerformStep();
        }

    } // Class
} // Namespace
