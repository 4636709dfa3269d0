/*
 * Tab control whose pages can be split off into their own view from a right-click menu. A right
 * press records the page whose header is under the cursor and shows a one-item menu. Choosing that
 * item removes the page, hands it to the parent view's document to build a separate tab view, and
 * reselects a nearby page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	public class DetachableTabControl : TabControl
	{
		private ContextMenu _DetachContext;
		private MenuItem _MenuItem1;
		private View   _ParentView;

		private TabPage _DetachSender = null;

		public DetachableTabControl( View parentView )
		{
			_ParentView = parentView;
			_DetachContext = new ContextMenu();
			_MenuItem1 = new MenuItem(Loc.Get("Detach"), new EventHandler(DetachTab) );
			_MenuItem1.Index = 0;
			_DetachContext.MenuItems.Add(_MenuItem1);
			MouseDown += new MouseEventHandler(DetachableTabControl_MouseDown);
		}

		private void DetachableTabControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( (e.Button & MouseButtons.Right) != 0 )
			{
				// Cleared first so a right-click outside every tab header leaves nothing to
				// detach.
				_DetachSender = null;
				for( int i = 0; i < this.TabCount; i++ )
				{
					if( this.GetTabRect( i ).Contains( e.X, e.Y ) )
					{
						_DetachSender = this.TabPages[i];
						break;
					}
				}
				_DetachContext.Show( (Control)sender, new Point( e.X, e.Y ) );
			}
		}

		private void DetachTab(object sender, System.EventArgs e)
		{
			if( _DetachSender != null )
			{
				int selectedIndex = SelectedIndex;
				TabPages.Remove( _DetachSender );
				SelectedIndex = -1;		// Mono keeps the index of a removed selected page and does not show the page now at it
				_ParentView.ViewDocument.CreateTabView( _DetachSender  , this );
				// E.g. three pages with index 2 selected: after the detach two remain, so 2 steps
				// back to 1.
				if( selectedIndex >= TabPages.Count )
					selectedIndex--;
				if( selectedIndex < 0 )
					SelectedIndex =0;
				else
					SelectedIndex = selectedIndex;
				this.Invalidate();
				OnSelectedIndexChanged( new System.EventArgs() );
			}
		}
	}
}
