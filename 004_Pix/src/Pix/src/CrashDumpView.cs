/*
 * Provides a fixed-size dialog that converts the crash dump named by its CrashDumpDoc into output
 * files. Clicking the button asks for a target path. It then passes the source file, the chosen
 * directory and the base name to PixCppInterface.ProcessCrashDump, which reports progress back
 * through UpdateProgressBar and fills two buffers with the output path and file name. A message
 * box reports success or failure, and the dialog closes either way. Cancelling the file dialog
 * leaves the view unchanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Resources;

namespace Pix
{
	/// <summary>
	/// Dialog for getting information for conversion of crash dump from XBox.
	/// </summary>
	public class CrashDumpView : View
	{
		private System.Windows.Forms.Button _ProcessButton;
		private CrashDumpDoc _ParentDoc;
		private System.Windows.Forms.ProgressBar _ProgressBar;

		private System.ComponentModel.Container components = null;
		
		public CrashDumpView(PixDoc doc, MainWindow parent) : base(doc, parent)
		{
			// The cast throws InvalidCastException for any other PixDoc type; SourceFilename is
			// read from this document when processing starts.
			_ParentDoc = (CrashDumpDoc)doc;

			InitializeComponent();

			_ProcessButton.Text = Loc.Get("ProcessCrashDumpShortcut");
			_ProcessButton.Enabled = true;
			_ProcessButton.Click += new EventHandler(_ProcessButton_Click);

			Text = Loc.Get("ProcessCrashDump");
			BackColor = System.Drawing.SystemColors.Control;

			_ProgressBar.Value = 0;
			_ProgressBar.Maximum = 100;

			// Stays hidden until the first progress callback shows it.
			_ProgressBar.Visible = false;
		}

		/// <summary>
		/// Passed to the native processing as its progress callback. ProgressBar throws
		/// ArgumentOutOfRangeException for values outside the 0..100 range set in the constructor.
		/// </summary>
		public void UpdateProgressBar(int value)
		{
			_ProgressBar.Visible = true;

			_ProgressBar.Value = value;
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
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CrashDumpView));
			this._ProcessButton = new System.Windows.Forms.Button();
			this._ProgressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// _ProcessButton
			// 
			this._ProcessButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._ProcessButton.Location = new System.Drawing.Point(16, 24);
			this._ProcessButton.Name = "_ProcessButton";
			this._ProcessButton.Size = new System.Drawing.Size(144, 32);
			this._ProcessButton.TabIndex = 0;
			this._ProcessButton.Text = "Process Crash Dump";
			// 
			// _ProgressBar
			// 
			this._ProgressBar.Location = new System.Drawing.Point(16, 80);
			this._ProgressBar.Name = "_ProgressBar";
			this._ProgressBar.Size = new System.Drawing.Size(256, 32);
			this._ProgressBar.TabIndex = 1;
			// 
			// CrashDumpView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 144);
			this.Controls.Add(this._ProgressBar);
			this.Controls.Add(this._ProcessButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CrashDumpView";
			this.Text = "Process Crash Dump";
			this.ResumeLayout(false);

		}
		#endregion

		private void _ProcessButton_Click(object sender, EventArgs e)
		{
			// Dump filename dialog:
			SaveFileDialog dialog = new SaveFileDialog();

			// Set filter for file extension and default file extension
			dialog.Filter = "(All Files)|*.*";
			dialog.DefaultExt = string.Empty;

			// Display SaveFileDialog by calling ShowDialog method
			dialog.FileName = "CrashDump";
			dialog.InitialDirectory = string.Empty;
			// With no extension added, the name is kept exactly as typed, so the default
			// "CrashDump" has no extension.
			dialog.AddExtension = false;
			DialogResult result = dialog.ShowDialog(this);

			if (result == DialogResult.OK)
			{
				// Start processing
				_ProcessButton.Enabled = false;
				_ProcessButton.Text = Loc.Get("Processing");
				Cursor = Cursors.WaitCursor;

				string directory = System.IO.Path.GetDirectoryName(dialog.FileName);
				// Any extension the user typed is dropped here, so "C:\dumps\out.bin" passes
				// directory "C:\dumps" and name "out".
				string filename = System.IO.Path.GetFileNameWithoutExtension(dialog.FileName);

				// Buffers receiving the output path and filename.
				StringBuilder outPathString = new StringBuilder(4096);
				// Capacity 4096 sizes the buffers that the native call writes the resulting path
				// and file name into; both are shown in the success message.
				StringBuilder outFilenameString = new StringBuilder(4096);
				if(PixCppInterface.ProcessCrashDump(
					new PixCppInterface.ProgressCallback(UpdateProgressBar),
					_ParentDoc.SourceFilename,
					directory,
					filename,
					outPathString,
					outFilenameString))
				{
					PixMessageBox.OK(String.Format(Loc.Get("ProcessCrashDumpOK"), outPathString, outFilenameString));
				}
				else
				{
					PixMessageBox.Error(String.Format(Loc.Get("ProcessCrashDumpError"), _ParentDoc.SourceFilename), "");
				}

				// Reached after success and failure alike, so the dialog closes once processing
				// has started, and the disabled button is never re-enabled.
				Cursor = Cursors.Default;

				// Close dialog.
				Close();
			}
				
		}
	}
}
