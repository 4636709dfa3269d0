using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// The view of a timing capture (ThreadDoc): the GPU and six hardware-thread timelines (ThreadsPanel) on top; below, the OS
    /// threads the hardware thread under the cursor ran (HWTreeGridPanel) and the events of the OS thread under the cursor
    /// (TreeGridPanel). ThreadsPanel makes both grids and picks which one shows.
    /// </summary>
    public class ThreadView : View
    {
        private ThreadsPanel _ThreadsPanel;
        private Panel _GridPanel;
        private EventTreeGrid _TreeGridPanel;
        private ThreadTreeGrid _HWTreeGridPanel;

        public EventTreeGrid TreeGridPanel
        {
            get { return _TreeGridPanel; }
            set { _TreeGridPanel = value; }
        }

        public ThreadTreeGrid HWTreeGridPanel
        {
            get { return _HWTreeGridPanel; }
            set { _HWTreeGridPanel = value; }
        }

        public ThreadView( PixDoc doc, MainWindow parent ) : base( doc, parent )
        {
            _ThreadsPanel = new ThreadsPanel( (ThreadDoc)doc, this );
            _ThreadsPanel.Dock = DockStyle.Top;
            Splitter splitter = new Splitter();
            splitter.Dock = DockStyle.Top;
            _GridPanel = new Panel();
            _GridPanel.Dock = DockStyle.Fill;

            ClientSize = new Size( 1024, 768 );
            Controls.Add( _GridPanel );
            Controls.Add( splitter );
            Controls.Add( _ThreadsPanel );

            // Read the capture before the timelines are shown: they take their width at their first paint.
            _ThreadsPanel.ProcessCapture();
            foreach ( ThreadTreeGrid grid in _ThreadsPanel.HWGridList )
                _GridPanel.Controls.Add( grid );
            Splitter gridSplitter = new Splitter();
            gridSplitter.Dock = DockStyle.Right;
            _GridPanel.Controls.Add( gridSplitter );
            foreach ( EventTreeGrid grid in _ThreadsPanel.GridList )
            {
                grid.ResizeAndRedraw();     // lays out the rows the timelines draw
                _GridPanel.Controls.Add( grid );
            }

            ViewName = "Timing View";
            SetWindowText();
            IsAnchorView = true;
        }

        // Once shown, put the cursor at the start of hardware thread 0: its grids show.
        public void AfterShow()
        {
            _ThreadsPanel.SetDefaultCursor();
        }
    }
}
