using System.ComponentModel;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// A tab detached from a view's DetachableTabControl into a window of its own; closing the window puts the tab back.
    /// The page stays in a tab control of the window's own: the panels on it look for the tab control that shows their page.
    /// </summary>
    public class TabView : View
    {
        private TabPage _TabPage;
        private DetachableTabControl _TabControl;
        private TabControl _Tabs = new TabControl();

        public TabView( TabPage tabPage, DetachableTabControl tabControl, PixDoc doc, MainWindow parent ) : base( doc, parent )
        {
            _TabPage = tabPage;
            _TabControl = tabControl;
            _Tabs.Dock = DockStyle.Fill;
            Load += delegate { _Tabs.TabPages.Add( tabPage ); };   // Mono leaves the window of a page shown before off the view unless the tab control has one by then
            Controls.Add( _Tabs );
            ViewName = tabPage.Text;
            SetWindowText();
            Closing += new CancelEventHandler( TabView_Closing );
        }

        private void TabView_Closing( object sender, CancelEventArgs e )
        {
            if ( ViewDocument.IsClosing )
                return;
            _Tabs.SelectedIndex = -1;      // Mono keeps the index of a removed selected page, and reads it when the focus leaves the page
            _Tabs.TabPages.Remove( _TabPage );
            _TabControl.TabPages.Add( _TabPage );
            _TabControl.SelectedTab = _TabPage;
        }
    }
}
