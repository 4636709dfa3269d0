using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix {
	/// <summary>
	/// Hosts the source view beside a fixed-width breakpoint gutter on its left and keeps the
	/// gutter's rows aligned with the scrolled text.
	/// </summary>
	public class SourceViewFrame : System.Windows.Forms.UserControl {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private const int kBreakpointViewWidth = 16;
		private DebuggerSourceView sourceView;
		private BreakpointView breakpointView;
		private string _path;
		private Model Model;
		private ToolTip ToolTip;
		private IDebuggerPreferences ParentDebugger;

		public SourceViewFrame() {
			// required for Visual Studio Designer Support
			InitializeComponent();
		}

		/// <summary>
		/// Call this immediately after instantiating this type.
		/// </summary>
		public void Initialize(string path, Model model, ToolTip toolTip, IDebuggerPreferences parentDebugger) {
			_path = path;
			Model = model;
			ToolTip = toolTip;
			// The ToolTip may be shared, so tips registered for earlier controls are cleared.
			toolTip.RemoveAll();
			ParentDebugger = parentDebugger;

			sourceView = new DebuggerSourceView();
			breakpointView = new BreakpointView();
			// Layout stays suspended while children are created and placed. ResumeLayout(false)
			// skips an immediate layout because all bounds are set by hand.
			SuspendLayout();
			
			// Subclass other events and let the embedded views be responsible for the
			// fine-grained details
			sourceView.Initialize(path, model, ToolTip, parentDebugger);
			Resize += new EventHandler(SourceViewFrame_Resize);
			sourceView.VScroll += new EventHandler(SourceViewFrame_SV_VScroll);
			// NOTE: these should change when the format of the code display totally
			// changes (due to switching fonts most likely)
			breakpointView.TextFontHeight = sourceView.SelectionFont.Height;
			breakpointView.Breakpoints = Model.GetBreakpointsFor(_path);
			breakpointView.Model = model;
			breakpointView.Path = path;

			DoCustomContentLayout();

			Controls.AddRange(new Control[] { sourceView, breakpointView });
			ResumeLayout(false);
			
			model.OnShaderStartStop += new EventHandler<ShaderStartStopEventArgs>(model_OnShaderStartStop);
			model.OnSourceLocationChange += new EventHandler<SourceLocationChangeEventArgs>(SourceViewFrame_SourceLocChange);
			model.OnDebuggingStartStop += new EventHandler<DebuggerStartStopEventArgs>(SourceViewFrame_DebuggerStartStop);
			model.OnBreakpointChange += new EventHandler<BreakpointChangeEventArgs>(SourceViewFrame_BreakpointChange);
		}

		void model_OnShaderStartStop(object sender, ShaderStartStopEventArgs e) {
			if (!e.Started)
				breakpointView.Refresh();
		}

		private void SourceViewFrame_Resize(object sender, EventArgs e) {
			DoCustomContentLayout();
			breakpointView.Refresh();
		}
		private void SourceViewFrame_SV_VScroll(object sender, EventArgs e) {
			DoCustomBreakpointViewLayout();
			breakpointView.Refresh();
		}

		public void SourceViewFrame_SourceLocChange(object sender, SourceLocationChangeEventArgs eventArgs) {
			// If the PC changed to a location outside of this file, turn off the arrow.
			int oldPCLine = breakpointView.PCLine;
			// 0 means the PC is not in this file, which hides the arrow. The match is exact string
			// equality on the path.
			int newPCLine = ( eventArgs.SourceLocation != null &&
							eventArgs.SourceLocation.Value.FileName.Equals(_path) ) ?
							eventArgs.SourceLocation.Value.LineNumber : 0;
			SetBreakpointViewPC(newPCLine);
		}

		public void EnsureVisible(int sourceLine) {
			sourceView.EnsureVisible(sourceLine);
		}
		private void SetBreakpointViewPC(int newPCLine) {
			breakpointView.PCLine = newPCLine;
			breakpointView.Refresh();
			if (newPCLine != 0) {
				sourceView.EnsureVisible(newPCLine);
			}
		}

		private void SourceViewFrame_BreakpointChange(object sender, BreakpointChangeEventArgs eventArgs) {
			// The list is fetched again on any breakpoint change, even for other files.
			breakpointView.Breakpoints = Model.GetBreakpointsFor(_path);
			breakpointView.Refresh();
		}

		private void SourceViewFrame_DebuggerStartStop(object sender, DebuggerStartStopEventArgs eventArgs) {
			if (!eventArgs.Started) {
				breakpointView.PCLine = 0;
				breakpointView.Refresh();
			}
		}

		private void DoCustomContentLayout() {
			sourceView.SetBounds(kBreakpointViewWidth, 0,
				  Math.Max(0, Width - kBreakpointViewWidth), Height);
			DoCustomBreakpointViewLayout();
		}

		private void DoCustomBreakpointViewLayout() {
			// Find out the top of the first displayed line
			int firstVisibleY = sourceView.GetPositionFromCharIndex(0).Y;

			// Get the overall size of the source view. The height is what gives us
			// problems due to the horizontal scrollbar presence or nonpresence.
			int newHeight = Height;
			int breakpointViewHeight = newHeight - firstVisibleY;
			breakpointView.SetBounds(0, firstVisibleY, kBreakpointViewWidth, breakpointViewHeight);
		}

		public string Path {
			get { return _path; }
			set { _path = value; }
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && (components != null) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// SourceViewFrame
			// 
			this.Name = "SourceViewFrame";
			this.Size = new System.Drawing.Size(416, 286);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
