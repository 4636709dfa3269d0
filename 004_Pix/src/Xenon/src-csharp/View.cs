/*
 * Document window shown as an MDI child of the main window. Its Closing handler ties it to PixDoc:
 * closing an anchor view closes the whole document, and the close is cancelled if the document
 * refuses. Once closed, the view removes itself from the document's view list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Pix
{
	// class that encapsulates a window displaying _ViewDocument.
	public class View : System.Windows.Forms.Form {
		private PixDoc _ViewDocument;
		private MainWindow _MainWindow;
		private bool _IsAnchorView;
		private string _ViewName;


		public PixDoc ViewDocument{ get{ return _ViewDocument; } }
		public bool IsAnchorView{ get{ return _IsAnchorView; } set{ _IsAnchorView = value; } }
		public string ViewName{ get{ return _ViewName; } set{ _ViewName = value; } }
		protected MainWindow MainWindow{ get{ return _MainWindow; } }

		/// <summary>
		/// Hides Form.Show rather than overriding it, so it runs only when called through a View
		/// reference. A maximized active MDI child is restored while the new form shows, then
		/// maximized again.
		/// </summary>
		public void Show() {
			if (this._MainWindow.ActiveMdiChild != null && this._MainWindow.ActiveMdiChild.WindowState == FormWindowState.Maximized) {
				// first restore the active MDI form window if it's maximized
				_MainWindow.ActiveMdiChild.WindowState = FormWindowState.Normal;
				base.Show();
				// then restore previous state of active form if it had been maximized
				_MainWindow.ActiveMdiChild.WindowState = FormWindowState.Maximized;
			} else {
				base.Show();
			}
		}

		/// <summary>
		/// Leaves the view without a document, MDI parent or event handlers, so SetWindowText needs
		/// the two-argument constructor.
		/// </summary>
		public View() {
			_IsAnchorView = false;
			_ViewName = Loc.Get("View");
		}

		public void SetWindowText() {
			Text = _ViewDocument.ShortName + " " + _ViewName;
		}
		public View(PixDoc doc, MainWindow parent) {
			InitializeComponent();
			
			Closing += new CancelEventHandler(ClosingHandler);
			Closed += new EventHandler(View_Closed);
			Paint += new PaintEventHandler(PaintHandler);

			_ViewDocument = doc;
			MdiParent = parent;
			_MainWindow = parent;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			BackColor = System.Drawing.Color.White;
			ClientSize = new System.Drawing.Size(292, 266);
			this.Name = Loc.Get("View");
			Text = "PixDoc";
			System.Resources.ResourceManager resources = 
				new System.Resources.ResourceManager(typeof(MainWindow));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		}

		void PaintHandler(object sender, PaintEventArgs e)
		{
			e.ClipRectangle.Inflate(1,1);
		}

		void ClosingHandler(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (_IsAnchorView && !_ViewDocument.IsClosing)
			{
				if (!_ViewDocument.CloseDocument(false))
					e.Cancel = true;
			}
		}

		public virtual void GotoEvent(int eventNumber)
		{
		}

		private void View_Closed(object sender, System.EventArgs e)
		{
			_ViewDocument.ViewList.Remove(this);
		}
	}
}
