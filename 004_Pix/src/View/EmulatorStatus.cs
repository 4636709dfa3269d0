/*
 * Window that shows emulator rendering progress. Its progress bar, render picture box and
 * elapsed-time label are exposed so outside code can update them. Its cancel button hands the
 * click to the owning EmulatorView's AbortEmulatorRender.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Pix
{
	//
	// Emulator GPU progress window
	//
	public class EmulatorStatus : View
	{		
		private EmulatorView _EmulatorView;
		private Button _Abortbutton;
		private ProgressBar _EmulatorProgress;
		private PictureBox _CurrentRender;
		private Label _ElapsedTime;

		public ProgressBar EmulatorProgress {
			get { return _EmulatorProgress; }
		}

		public PictureBox CurrentRender {
			get { return _CurrentRender; }
		}

		public Label ElapsedTime {
			get { return _ElapsedTime; }
		}
		
		private System.ComponentModel.Container components = null;

		public EmulatorStatus(EmulatorView emulatorView, PixDoc document, MainWindow parent):
			base(document, parent)
		{
			// This has to run before the Click handler is attached, because it is what creates
			// _Abortbutton.
			InitializeComponent();

			_EmulatorView = emulatorView;
			Icon = parent.Icon;

			//event handlers
			_Abortbutton.Click += new System.EventHandler(_AbortbuttonClick);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EmulatorStatus));
			this._Abortbutton = new System.Windows.Forms.Button();
			this._EmulatorProgress = new System.Windows.Forms.ProgressBar();
			this._CurrentRender = new System.Windows.Forms.PictureBox();
			this._ElapsedTime = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _Abortbutton
			// 
			this._Abortbutton.Location = new System.Drawing.Point(16, 16);
			this._Abortbutton.Name = "_Abortbutton";
			this._Abortbutton.Size = new System.Drawing.Size(120, 32);
			this._Abortbutton.TabIndex = 0;
			this._Abortbutton.Text = Loc.Get("CancelRendering");
			this._Abortbutton.FlatStyle = FlatStyle.System;
			// 
			// _EmulatorProgress
			// 
			this._EmulatorProgress.Location = new System.Drawing.Point(152, 16);
			this._EmulatorProgress.Name = "_EmulatorProgress";
			this._EmulatorProgress.Size = new System.Drawing.Size(256, 24);
			this._EmulatorProgress.TabIndex = 1;
			// 
			// _CurrentRender
			// 
			this._CurrentRender.Location = new System.Drawing.Point(5, 70);
			this._CurrentRender.Name = "_CurrentRender";
			this._CurrentRender.Size = new System.Drawing.Size(642, 480);
			this._CurrentRender.TabIndex = 2;
			this._CurrentRender.TabStop = false;
			// 
			// _ElapsedTime
			// 
			this._ElapsedTime.Location = new System.Drawing.Point(440, 12);
			this._ElapsedTime.Name = "_ElapsedTime";
			this._ElapsedTime.Size = new System.Drawing.Size(144, 28);
			this._ElapsedTime.TabIndex = 4;
			this._ElapsedTime.Text = "";
			this._ElapsedTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// EmulatorStatus
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(650, 550);
			this.Controls.Add(this._ElapsedTime);
			this.Controls.Add(this._CurrentRender);
			this.Controls.Add(this._EmulatorProgress);
			this.Controls.Add(this._Abortbutton);
			this.Name = "EmulatorStatus";
			this.ShowInTaskbar = false;
			this.Text = Loc.Get("C-ModelRendering");
			this.ResumeLayout(false);
			this.BackColor = SystemColors.Control;
		}

		//
		// Scenarios
		// 
		private void _AbortbuttonClick(object sender, EventArgs e) {
			_EmulatorView.AbortEmulatorRender();
		}
	}
}
