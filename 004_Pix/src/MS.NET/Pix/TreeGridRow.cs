using System;
using System.Drawing;
using System.Collections;

namespace Pix
{
	/// <summary>
	/// One row of a TreeGrid: a cell per column (by ordinal), the children
	/// below it, and the layout the grid gives it.
	/// </summary>
	public class TreeGridRow
	{
		private TreeGrid _Owner;
		private object[] _Cell;
		private ArrayList /*TreeGridRow*/ _Items = null;	// null while the row has no children

		public int Event = -1;
		public TreeGridRow RowParent;
		public TreeGridRow NextItem;
		public TreeGridRow PreviousItem;
		public bool IsExpanded = false;
		public int Top;
		public int Width;
		public int Height;
		public int TreeFlags;
		public Font Font;
		public Brush HighlightBrush;
		public Brush HighlightSelectBrush;

		// cells: how many values the row holds, -1 for one per column of the grid
		// (the state lists keep a third value, the format, beside their two columns)
		public TreeGridRow(int cells, TreeGrid owner)
		{
			_Owner = owner;
			_Cell = new object[cells >= 0 ? cells : owner.ColumnCount];
			Font = owner.NormalFont;
		}

		public TreeGrid Owner
		{
			get { return _Owner; }
		}
		public object[] Cell
		{
			get { return _Cell; }
		}
		public ArrayList Items
		{
			get { return _Items; }
		}
		public Rectangle Bounds
		{
			get { return new Rectangle(0, Top, Width, Height); }
		}

		// Values are addressed by column identifier; a value without a column
		// is kept in the cell of its identifier
		private int CellIndex(int columnID)
		{
			// An identifier without a column maps to -1. The identifier itself then indexes _Cell,
			// so the row must have been made with enough cells. For example, with 3 cells,
			// identifier 2 lands in _Cell[2].
			int ordinal = (int)_Owner.IDToOrdinal[columnID];
			return ordinal >= 0 ? ordinal : columnID;
		}
		public object GetValue(int columnID)
		{
			return _Cell[CellIndex(columnID)];
		}
		public void SetValue(int columnID, object value)
		{
			_Cell[CellIndex(columnID)] = value;
		}

		public void AddChild(TreeGridRow child)
		{
			if (_Items == null)
				_Items = new ArrayList();
			_Items.Add(child);
			child.RowParent = this;
			_Owner.RowCount++;
		}
		public void RemoveChildren()
		{
			if (_Items == null)
				return;
			foreach (TreeGridRow child in _Items)
				child.RowParent = null;
			_Owner.RowCount -= _Items.Count;
			_Items = null;
		}

		/// <summary>
		/// A detached copy of this row and the rows below it
		/// </summary>
		public TreeGridRow Clone()
		{
			// The copy shares Owner, Font, the brushes, the sibling links and the cell objects
			// themselves. Only the cell array and the child list are new.
			TreeGridRow copy = (TreeGridRow)MemberwiseClone();
			copy._Cell = (object[])_Cell.Clone();
			copy.RowParent = null;
			copy._Items = null;
			if (_Items != null)
			{
				copy._Items = new ArrayList();
				foreach (TreeGridRow child in _Items)
				{
					TreeGridRow childCopy = child.Clone();
					childCopy.RowParent = copy;
					copy._Items.Add(childCopy);
				}
			}
			return copy;
		}
		/// <summary>
		/// Adds a copy of each of the rows (with their children) below this row
		/// </summary>
		public void CopyTree(ArrayList rows)
		{
			CopyTreeExcept(rows, null);
		}
		/// <summary>
		/// As CopyTree, leaving out the rows named (first column) exceptName
		/// </summary>
		public void CopyTreeExcept(ArrayList rows, string exceptName)
		{
			foreach (TreeGridRow row in rows)
			{
				// Compares column identifier 0.
				if (exceptName == null || (row.GetValue(0) as string) != exceptName)
				{
					TreeGridRow copy = row.Clone();
					AddChild(copy);
					// AddChild counts only the copy itself. The rows beneath it are added here so
					// that RowCount covers the whole copied subtree. A row with two children and
					// one grandchild adds 1 + 3 = 4.
					_Owner.RowCount += CountBelow(copy);
				}
			}
		}
		private static int CountBelow(TreeGridRow row)
		{
			int count = 0;
			if (row._Items != null)
				foreach (TreeGridRow child in row._Items)
					count += 1 + CountBelow(child);
			return count;
		}
	}
}
