/*
 * Tree grid for emulator results, with a right-click menu that offers column selection and two CSV
 * exports. A right-button mouse-down on the inner Grid opens the menu at the cursor. One shared
 * handler tells the items apart by their sender. Both exports ask for a file whose name starts as
 * ParentDoc.ShortName, so ParentDoc must be set before the menu is used. The two exports differ
 * only in the flag they pass to ExportToCSV. ReceiveEvent scrolls to a given row and selects it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Pix
{	
	public class EmulatorTreeGrid : TreeGrid
	{
		#region Members
		private MenuItem _MenuItem1;
		private MenuItem _MenuItem2;
        private MenuItem _MenuItem3;
		private ContextMenu _EmulatorTreeGridContext;
		private PixDoc	_ParentDoc;

		public PixDoc ParentDoc { 
			set { _ParentDoc = value; } 
			get { return _ParentDoc; }
		}
		#endregion
		
		public EmulatorTreeGrid()
		{
            _EmulatorTreeGridContext = new ContextMenu();
			// Context menu creation
            _MenuItem1 = new MenuItem(Loc.Get("SelectColumns"), new EventHandler(EmulatorTreeGridContextHandler));
			// These indexes fix the menu order: column selection first, then CSV export, then
			// hierarchy export.
			_MenuItem1.Index = 0;
            _MenuItem2 = new MenuItem(Loc.Get("ExportCSV"), new EventHandler(EmulatorTreeGridContextHandler));
            _MenuItem2.Index = 1;
            _MenuItem3 = new MenuItem(Loc.Get("ExportHierarchy"), new EventHandler(EmulatorTreeGridContextHandler));
            _MenuItem3.Index = 2;

            _EmulatorTreeGridContext.MenuItems.Add(_MenuItem1);
            _EmulatorTreeGridContext.MenuItems.Add(_MenuItem2);
            _EmulatorTreeGridContext.MenuItems.Add(_MenuItem3);

            // The menu listens to mouse-down on the inner Grid, not on this control itself.
            Grid.MouseDown += new MouseEventHandler(_EmulatorTreeGridContext_MouseDown);
		}

		// Context
		private void _EmulatorTreeGridContext_MouseDown(object sender, MouseEventArgs mea)
		{
			if (mea.Button == MouseButtons.Right)
				_EmulatorTreeGridContext.Show((Control)sender, new Point(mea.X, mea.Y));
		}

		private void EmulatorTreeGridContextHandler(Object sender, EventArgs e)
		{
            // Items are compared by reference, so each MenuItem field must stay the same instance
            // that was added to the menu.
            if (sender == _MenuItem1)
            {
                ShowSelectColumnsUI();
            }
            else if (sender == _MenuItem2)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.Title = Loc.Get("ExportCSV");
                saveFileDialog.Filter = Loc.Get("CSVFiles");
                saveFileDialog.FileName = ParentDoc.ShortName;
                saveFileDialog.DefaultExt = ".csv";
                saveFileDialog.CheckPathExists = true;
                DialogResult result = saveFileDialog.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    // Opening a StreamWriter with only a path replaces any existing file, and
                    // Close flushes the buffered text to disk.
                    StreamWriter writer = new StreamWriter(saveFileDialog.FileName);
                    ExportToCSV(writer, true);
                    writer.Close();
                }
            }
            else if (sender == _MenuItem3)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.Title = Loc.Get("ExportHierarchy");
                saveFileDialog.Filter = Loc.Get("CSVFiles");
                saveFileDialog.FileName = ParentDoc.ShortName;
                saveFileDialog.DefaultExt = ".csv";
                saveFileDialog.CheckPathExists = true;
                DialogResult result = saveFileDialog.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    StreamWriter writer = new StreamWriter(saveFileDialog.FileName );
                    // This passes false where the CSV export above passes true; otherwise the two
                    // branches are identical.
                    ExportToCSV(writer, false);
                    writer.Close();
                }
            }
		}
		
		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
            // A null row leaves the scroll position and selection unchanged. thisEvent and
            // cursorValue are not read.
            if (row != null)
            {
                MakeVisible(row);
                SelectedItem = row;
            }
		}
	}
}
