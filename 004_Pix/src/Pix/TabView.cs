using System.ComponentModel;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// A tab detached from a view's DetachableTabControl into a window of its own; closing the window puts the tab back.
    /// </summary>
    public class TabView : View
    {
        private TabPage _TabPage;
        private DetachableTabControl _TabControl;

        public TabView( TabPage tabPage, DetachableTabControl tabControl, PixDoc doc, MainWindow parent ) : base( doc, parent )
        {
            _TabPage = tabPage;
            _TabControl = tabControl;
            while ( tabPage.Controls.Count > 0 )
                Controls.Add( tabPage.Controls[0] );
            ViewName = tabPage.Text;
            SetWindowText();
            Closing += new CancelEventHandler( TabView_Closing );
        }

        private void TabView_Closing( object sender, CancelEventArgs e )
        {
            if ( ViewDocument.IsClosing )
                return;
            while ( Controls.Count > 0 )
                _TabPage.Controls.Add( Controls[0] );
            _TabControl.TabPages.Add( _TabPage );
            _TabControl.SelectedTab = _TabPage;
        }
    }
}
