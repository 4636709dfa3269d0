/*
 * A modal dialog lists a TreeGrid's columns in a CheckedListBox, with the shown columns checked
 * and first. The user reorders them with Move Up and Move Down, and the caller reads the checked
 * columns' identifiers, in list order, from ColumnOrder after OK. The list items are the
 * TreeGridColumn objects themselves, so each is displayed through its ToString.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Lets the user choose which columns of a TreeGrid are shown, and in what order
	/// </summary>
	public class ColumnSelect : Form
	{
		private TreeGrid _Grid;
		private CheckedListBox _List;
		private Button _Up, _Down;

		// defaultColumns: every caller (ShowSelectColumnsUI()) passes none
		public ColumnSelect(TreeGrid grid, int[] defaultColumns)
		{
			_Grid = grid;

			_List = new CheckedListBox();
			_List.SetBounds(8, 8, 220, 300);
			_List.CheckOnClick = true;
			_Up = AddButton("Move Up", 8);
			_Down = AddButton("Move Down", 38);
			Button ok = AddButton(Loc.Get("OK"), 254);
			ok.DialogResult = DialogResult.OK;
			Button cancel = AddButton(Loc.Get("&Cancel"), 284);
			cancel.DialogResult = DialogResult.Cancel;

			Text = Loc.Get("SelectColumns");
			ClientSize = new Size(324, 316);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.Add(_List);

			Fill(grid.VisibleColumns);
		}

		/// <summary>
		/// Every button, OK and Cancel included, shares Button_Click, which ignores all but the two
		/// move buttons.
		/// </summary>
		private Button AddButton(string text, int top)
		{
			Button button = new Button();
			button.Text = text;
			button.SetBounds(236, top, 80, 23);
			button.Click += new EventHandler(Button_Click);
			Controls.Add(button);
			return button;
		}

		// The shown columns checked and in order, then the others
		private void Fill(ArrayList shown)
		{
			foreach (TreeGridColumn column in shown)
				_List.Items.Add(column, true);
			// Columns of Never visibility are offered only if they are already shown.
			foreach (TreeGridColumn column in _Grid.Columns)
				if (!shown.Contains(column) && column.Visibility != TreeGridColumn.VisibilityType.Never)
					_List.Items.Add(column, false);
		}

		private void Button_Click(object sender, EventArgs e)
		{
			// OK and Cancel close the dialog through their DialogResult, so no handling is needed
			// here.
			if (sender != _Up && sender != _Down)
				return;
			int index = _List.SelectedIndex;
			int target = sender == _Up ? index - 1 : index + 1;
			// Nothing moves with no selection or at an edge: for example, Up at index 0 gives
			// target -1.
			if (index < 0 || target < 0 || target >= _List.Items.Count)
				return;
			object item = _List.Items[index];
			// Removing the item loses its check state, so the state is saved and put back after
			// the insert.
			bool isChecked = _List.GetItemChecked(index);
			_List.Items.RemoveAt(index);
			_List.Items.Insert(target, item);
			_List.SetItemChecked(target, isChecked);
			// Reselecting the moved item lets repeated clicks keep moving the same column.
			_List.SelectedIndex = target;
		}

		/// <summary>
		/// The identifiers of the checked columns, in list order
		/// </summary>
		public int[] ColumnOrder
		{
			get
			{
				ArrayList ids = new ArrayList();
				foreach (TreeGridColumn column in _List.CheckedItems)
					ids.Add(column.Identifier);
				// If no column is checked, this returns an empty array.
				return (int[])ids.ToArray(typeof(int));
			}
		}
	}
}
