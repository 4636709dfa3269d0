/*
 * Adds a right-click menu to a tree grid with three actions: pick the visible columns, export the
 * grid to CSV, or export its hierarchy to CSV. The constructor builds the menu and hooks the inner
 * Grid's MouseDown, so a right click opens the menu at the pointer. One handler serves all three
 * items and tells them apart by comparing the sender with the stored item fields. Both exports set
 * up the same save dialog and differ only in the flag passed to ExportToCSV. ReceiveEvent scrolls
 * to and selects a given row, and ParentDoc must be set before an export item is used.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using XDevkit;
using Pix;

namespace Pix
{
	public class GpuTreeGrid : TreeGrid
	{
		/// <summary>
		/// The shared handler tells the items apart by reference, so these fields must hold the
		/// exact instances added to the menu.
		/// </summary>
		private MenuItem _MenuItem1, _MenuItem2, _MenuItem3;
		private ContextMenu _GpuTreeGridContext;
		
		private PixDoc _ParentDoc;
		public PixDoc ParentDoc {
			get { return _ParentDoc; }
			set { _ParentDoc = value; }
		}

		public GpuTreeGrid()
		{
			_GpuTreeGridContext = new ContextMenu();
			
			_MenuItem1 = new MenuItem(Loc.Get("SelectColumns"), new EventHandler(GpuTreeGridContextHandler));
			_MenuItem1.Index = 0;
			_MenuItem2 = new MenuItem(Loc.Get("ExportCSV"), new EventHandler(GpuTreeGridContextHandler));
			_MenuItem2.Index = 1;
			_MenuItem3 = new MenuItem(Loc.Get("ExportHierarchy"), new EventHandler(GpuTreeGridContextHandler));
			_MenuItem3.Index = 2;

			_GpuTreeGridContext.MenuItems.Add(_MenuItem1);
			_GpuTreeGridContext.MenuItems.Add(_MenuItem2);
			_GpuTreeGridContext.MenuItems.Add(_MenuItem3);

			// Hooked on the inner Grid, not on this control, so right clicks over the rows open
			// the menu; the sender is then that grid.
			Grid.MouseDown += new MouseEventHandler(_GpuTreeGridContext_MouseDown);
		}
		
		private void _GpuTreeGridContext_MouseDown(object sender, MouseEventArgs mea)
		{
			if (mea.Button == MouseButtons.Right) {
				// The mouse coordinates are relative to the sender, which is also the control the
				// menu is shown against.
				_GpuTreeGridContext.Show((Control)sender, new Point(mea.X, mea.Y));
			}
		}
		
		private void GpuTreeGridContextHandler(object sender, System.EventArgs e)
		{
			if (sender == _MenuItem1) {

				// A null result stores nothing.
				int[] columnOrder = ShowSelectColumnsUI();
				if (columnOrder != null && ParentDoc is GpuDoc)		// the thread and frame grids keep no order
					((GpuDoc)ParentDoc).SetColumnRegistry(columnOrder);

			} else if (sender == _MenuItem2) {

				SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.Title = Loc.Get("ExportCSV");
				saveFileDialog1.Filter = Loc.Get("CSVFiles");
				// The parent document's short name seeds the file name, so ParentDoc must be set
				// before this item is used.
				saveFileDialog1.FileName = ParentDoc.ShortName;
				saveFileDialog1.DefaultExt = ".csv";
				saveFileDialog1.CheckPathExists = true;
				
				DialogResult result = saveFileDialog1.ShowDialog(this);
      			if (result == DialogResult.OK) {
					StreamWriter fileStream = new StreamWriter(saveFileDialog1.FileName);
					// The flag is the only difference between the two export items: true here,
					// false for the hierarchy export below.
					ExportToCSV(fileStream, true);
					fileStream.Close();
				}

			} else if (sender == _MenuItem3) {

				SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.Title = Loc.Get("ExportHierarchy");
				saveFileDialog1.Filter = Loc.Get("CSVFiles");
				saveFileDialog1.FileName = ParentDoc.ShortName;
				saveFileDialog1.DefaultExt = ".csv";
				saveFileDialog1.CheckPathExists = true;
				
				DialogResult result = saveFileDialog1.ShowDialog(this);
      			if (result == DialogResult.OK) {
					StreamWriter fileStream = new StreamWriter(saveFileDialog1.FileName);
					ExportToCSV(fileStream, false);
					fileStream.Close();
				}

			}
		}
		
		/// <summary>
		/// Only the row is used; the event and cursor value are ignored, and a null row leaves the
		/// selection as it is.
		/// </summary>
		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			if (row != null) {
				MakeVisible(row);
				SelectedItem = row;
			}
		}
	}
}
