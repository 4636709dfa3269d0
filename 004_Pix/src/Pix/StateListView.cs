/*
 * Shows render state as a tree of name/value rows, filled by PixCppInterface.GetState callbacks
 * for the event of the selected row. The first fill builds the rows. After that, unless Rebuild is
 * set, later fills reuse rows by position through _SetRowCount, so each event must report the same
 * rows in the same order. With ColorDeltas on, a second pass over the previous event's state marks
 * changed rows and their ancestors red.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	public class StateListView : TreeGrid
	{
		TreeGridRow _CurrentTreeGridRow;
		PixCppInterface.GetStateType _StateType;
		/// <summary>
		/// Holds the last row seen at each nesting level, so a row at level n goes under the entry
		/// for level n-1; ten slots allow levels 0 to 9.
		/// </summary>
		TreeGridRow[] _Parents;
		bool _Rebuild;
		bool _HasFrame;
		bool _ColorDeltas;
		int _SetRowCount;
		GpuView _ParentView;
		ContextMenu _ContextMenu;
		private MenuItem _MenuItem1 = null;
		private MenuItem _MenuItem2 = null;


		protected PixCppInterface.GetStateType StateType
		{
			get { return _StateType; }
			set { _StateType = value; }
		}

		protected bool Rebuild
		{
			get { return _Rebuild; }
			set { _Rebuild = value; }
		}

		protected bool ColorDeltas
		{
			get { return _ColorDeltas; }
			set { _ColorDeltas = value; }
		}
		public StateListView(GpuView parentView)
		{
			_ParentView = parentView;
			Dock = DockStyle.Fill;
			BackColor = SystemColors.Window;

			_Parents = new TreeGridRow[10];

			_Rebuild = false;
			_HasFrame = false;
			_ColorDeltas = true;

			MouseDown +=new MouseEventHandler(StateListView_MouseDown);
			_ContextMenu = new ContextMenu();

			_MenuItem1 = new MenuItem(Loc.Get("ExpandAll"), new EventHandler(StateListView_Expand));
			_MenuItem2 = new MenuItem(Loc.Get("CollapseAll"), new EventHandler(StateListView_Collapse));

			_MenuItem1.Index = 0;
			_MenuItem2.Index = 1;

			_ContextMenu.MenuItems.AddRange(new MenuItem[] {_MenuItem1, _MenuItem2});
		}

		private void StateListView_Expand(object sender, System.EventArgs e)
		{
			ExpandAll();
		}

		private void StateListView_Collapse(object sender, System.EventArgs e)
		{
			CollapseAll();
		}

		/// <summary>
		/// format holds the nesting level as its first digit and 'B' as its second character for
		/// bold; "1B" gives a bold row under the latest level-0 row. Highlights are cleared here so
		/// ColorState can set them afresh.
		/// </summary>
		public void SetState(string name, string value, string format)
		{
			int level;
			bool bold;

			if (format == null)
			{
				level = 0;
				bold = false;
			}
			else
			{
				level = format[0] - '0';
				bold = format[1] == 'B';
			}

			TreeGridRow row;
			if (_HasFrame)
				row = GetRow(_SetRowCount++);
			else
				row = new TreeGridRow(3, this);
			row.SetValue(0, name);
			row.SetValue(1, value);
			row.SetValue(2, format);
			row.HighlightBrush = null;
			row.HighlightSelectBrush = null;
			if (bold)
				row.Font = BoldFont;

			if (!_HasFrame)
			{
				_Parents[level] = row;
				if (level == 0)
					AddRow(row);
				else
					_Parents[level - 1].AddChild(row);
			}
		}

		public void ColorState(string name, string value, string format)
		{
			int level;

			if (format == null)
				level = 0;
			else
				level = format[0] - '0';

			TreeGridRow row;
			if (_HasFrame)
				row = GetRow(_SetRowCount++);
			else
				return;

			// Records the row at its level so the loop below can reach each ancestor up to the
			// root.
			_Parents[level] = row;
			// Rows still hold the current event's values, so a mismatch means this state changed
			// since the previous event.
			if ((string)row.GetValue(1) != value)
			{
				for (int i = level; i >= 0; i--)
				{
					_Parents[i].HighlightBrush = Brushes.Red;
					_Parents[i].HighlightSelectBrush = Brushes.Pink;
				}
			}
		}

		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			if ( Parent == null || Parent.Parent == null || ((TabControl)Parent.Parent).SelectedTab != Parent )
				return;

			if (row != null && _CurrentTreeGridRow != row)
			{
				if (!_HasFrame)
					ClearRows();
				_SetRowCount = 0;
				PixCppInterface.StateCallback stateCallback = 
					new PixCppInterface.StateCallback(SetState);
				if( OverrideText.Length != 0 )
				{
					OverrideText = "";
				}
				// Fills with the current event first, because the delta pass below compares
				// against these values.
				PixCppInterface.GetState(row.Event, StateType, stateCallback);

				if (!_Rebuild)
					_HasFrame = true;

				if (_ColorDeltas)
				{
					// Event 0 has no earlier event to compare with.
					if (row.Event > 0)
					{
						_SetRowCount = 0;
						PixCppInterface.GetState(row.Event - 1, StateType, new PixCppInterface.StateCallback(ColorState));
					}
				}

				ResizeAndRedraw();
				_CurrentTreeGridRow = row;
			}
		}

		private void StateListView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				_ContextMenu.Show(Grid, new Point(e.X, e.Y));
		}
	}
}
