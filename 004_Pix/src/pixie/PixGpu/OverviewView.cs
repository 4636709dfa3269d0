/*
 * Shows the scene overview as a one-column list of text lines beneath a heading, with each line of
 * a message added as its own item. The first call to SetPixieOverview, or to ReceiveEvent while
 * its tab is showing, clears the update flag and asks PixCppInterface.GetOverview for entries.
 * That call reports each entry through SetResourceOverview, which formats a localized string and
 * passes it back into SetPixieOverview. Any selection is cleared as soon as it is made.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using XDevkit;
using Pix;

namespace Pix
{
	public class OverviewView : Label
	{
		private ListView _SceneOverview;
		private Label	 _SceneLabel;
		private bool _OverviewNeedsUpdate;
		
		public OverviewView()
		{
			_SceneOverview = new ListView();
			_SceneOverview.Dock = DockStyle.Fill;
			_SceneOverview.View = System.Windows.Forms.View.Details;
			_SceneOverview.FullRowSelect = true;
			_SceneOverview.MultiSelect = false;
			// A width of -2 sizes the single column to its header, which stays empty.
			_SceneOverview.Columns.Add(string.Empty, -2, HorizontalAlignment.Left);
			_SceneOverview.SelectedIndexChanged += new EventHandler(_SceneOverview_SelectedIndexChanged);
			
			Font labelFont = new Font("Arial", 16.0f);
			
			_SceneLabel = new Label();
			_SceneLabel.Text = Loc.Get("SceneOverview");
			_SceneLabel.Dock = DockStyle.Top;
			_SceneLabel.Font = labelFont;
			
			this.Dock = DockStyle.Fill;
			this.Controls.Add(_SceneOverview);
			// The label is added after the fill-docked list, so it is laid out first and takes the
			// top strip, leaving the rest to the list.
			this.Controls.Add(_SceneLabel);

			_OverviewNeedsUpdate = true;
		}

		public void SetPixieOverview(string message)
		{
			// The flag is cleared before fetching because the callback re-enters this method;
			// without that, each entry would start another fetch.
			if (_OverviewNeedsUpdate) {
				_OverviewNeedsUpdate = false;

				PixCppInterface.GetOverview(new PixCppInterface.ResourceWarningCallback(SetResourceOverview));
			}

			// Carriage returns are removed so CRLF text splits cleanly, e.g. "a\r\nb" gives the
			// items "a" and "b".
			message = message.Replace("\r", "");
			
			string[] lines = message.Split(new Char[] {'\n'});
        	foreach (string line in lines)
				_SceneOverview.Items.Add(line);
		}
		
		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			// Acts only while this view's TabPage is the selected tab; the casts expect the parent
			// to be a TabPage inside a TabControl.
			if (this.Parent == null || 
				this.Parent.Parent == null ||
				((TabControl)this.Parent.Parent).SelectedTab != (TabPage)this.Parent)
				return;
			
			if (_OverviewNeedsUpdate) {
				_OverviewNeedsUpdate = false;

				PixCppInterface.GetOverview(new PixCppInterface.ResourceWarningCallback(SetResourceOverview));
			}
		}
		
		public void SetResourceOverview(string warningID, int eventID, int priority, float p0, float p1, float p2, float p3, float p4, float p5)
		{
			// The warning ID is a localization key whose placeholders {0} to {5} take p0 to p5;
			// the event ID and priority are not shown here.
			SetPixieOverview(String.Format(Loc.Get(warningID), p0, p1, p2, p3, p4, p5));
		}

		private void _SceneOverview_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clearing every new selection keeps rows from staying highlighted.
			_SceneOverview.SelectedItems.Clear();
		}
	}
}
