/*
 * Shows hierarchical rows under a header of column buttons: a header panel holds one button per
 * visible column, a grid panel below it is painted by hand, and scroll bars and an override panel
 * with a centred message share the control. Callers register columns with AddColumn, which maps
 * each column identifier to its index in the column list, then add top-level rows with AddRow.
 * ResizeAndRedraw is the layout pass: it measures headers and cells, sets tree-line flags,
 * positions column buttons and chains the displayed rows into a NextItem/PreviousItem list.
 * Painting, hit-testing, keyboard moves and MakeVisible read the row positions and that chain, so
 * any change to rows, columns or expansion must be followed by ResizeAndRedraw before they are
 * right. Separate paths export rows as CSV or padded text, search the rows, and compute column
 * statistics bottom-up through the tree.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices;

namespace Pix
{
	/// <summary>
	/// Child controls are added in this order in the constructor: vertical bar, horizontal bar,
	/// header, grid, override. The override panel is docked to fill and is added after the grid.
	/// </summary>
	public class TreeGrid : System.Windows.Forms.Control
	{
        #region vars
        //* members

        private ArrayList /*TreeGridColumn*/   _Columns;
        /// <summary>
        /// Columns that are displayed, in display order. AddColumn appends to it and SetColumnOrder
        /// rebuilds it; measuring, painting, searching and exporting all walk this list, not
        /// _Columns.
        /// </summary>
        private ArrayList /*TreeGridColumn*/   _OrderedColumns;
        /// <summary>
        /// Indexed by column identifier, holding the index of that column in _Columns, or -1 where
        /// no column has that identifier. Row cells are indexed by this ordinal, so every cell
        /// lookup goes identifier, then ordinal, then row.Cell.
        /// </summary>
        private ArrayList /*number*/           _IDToOrdinal;
        /// <summary>
        /// Holds only top-level rows; deeper rows live in each row's Items list and are reached by
        /// recursion.
        /// </summary>
        private ArrayList /*TreeGridRow*/      _Rows; // Toplevel rows
        // Linear rows: Views are allowed to make
        //   arbitrary changes to the _Rows, calling
        //   the dirty flag, the Linear table
        //   is rebuilt when anyone wants to get at it.
        //   In this way, we don't have to be so
        //   careful to call the dirty flag when
        //   we change the structure of the table
        private ArrayList /*TreeGridRow*/      _LinearRows;
        /// <summary>
        /// Set by AddRow, ClearRows and the RowCount setter; GetRow rebuilds _LinearRows when it is
        /// set. ResizeAndRedraw also refills _LinearRows itself, through SetTreeFlags.
        /// </summary>
        private bool                _LinearRowsDirty;

        // Pieces
        private Panel               _Header;
        /// <summary>
        /// Receives all row painting and mouse input. Its Top is the header height plus
        /// _VerticalOffset, and row bounds are drawn into it shifted by the scroll bar values.
        /// </summary>
        private Panel               _Grid;           // The grid holds the panel itself

        // The selection object (if there is one)

        private TreeGridRow         _SelectedItem = null;

        // The Override object
        private Panel               _Override;
        /// <summary>
        /// When this text is non-empty, TreeGrid_Paint hides the grid, header and both scroll bars
        /// and shows the override panel instead.
        /// </summary>
        private Label               _OverrideLabel;
        
        // The looks
        private static int _HeaderPadWidth = 10;
        /// <summary>
        /// The height pad is added to the tallest header text; the width pad (10) is added to each
        /// header's measured text width.
        /// </summary>
        private static int _HeaderPadHeight = 6;
        /// <summary>
        /// Set in ResizeAndRedraw as the measured header text height plus the 6 px pad.
        /// </summary>
        private int                 _HeaderHeight;
        /// <summary>
        /// Sum of the widths of all displayed column buttons, which is the full width the rows are
        /// laid out to.
        /// </summary>
        private int                 _HeaderWidth;
        /// <summary>
        /// Running total of the heights of the rows placed by PlaceRow, compared with the space
        /// under the header to decide whether the vertical bar is needed.
        /// </summary>
        private int                 _GridHeight;

        /// <summary>
        /// Scroll bar values are pixel offsets: row bounds and column positions are shifted by
        /// minus these values before drawing or hit-testing.
        /// </summary>
        private HScrollBar          _HBar;
        private VScrollBar          _VBar;
        /// <summary>
        /// Chosen by AdjustScrollBars; TreeGrid_Paint restores bar visibility from these flags
        /// whenever the override message is off.
        /// </summary>
        private bool                _HBarEnabled;
        private bool                _VBarEnabled;

        /// <summary>
        /// Expand and collapse icons loaded from the control's resources and drawn at 4 px up and
        /// left of the point where a row's tree line meets its stub.
        /// </summary>
        private Bitmap              _Plus;
        private Bitmap              _Minus;
        /// <summary>
        /// Dotted gray pen used for every tree line.
        /// </summary>
        private Pen                 _TreePen;
        /// <summary>
        /// Created once from the grid panel in the constructor and used only by MeasureItem for
        /// text measurement.
        /// </summary>
        private Graphics            _GridGraphics;
        private static float        _CellPadWidth = 6;
        /// <summary>
        /// Half of the 6 px cell pad, that is 3 px, used to shift text away from the cell edge it
        /// is aligned to.
        /// </summary>
        private static int          _HalfCellPadWidth = (int)(_CellPadWidth/2);
        private static float        _CellPadHeight = 2;
        private static int          _PadFirstLevel = 13;
        private static int          _PadLevel = 19;
        /// <summary>
        /// TreeFlags packs the tree-line x offset into the low 16 bits and two flags above it. For
        /// example a row at offset 32 that connects both up and down holds 32 | 0x10000 | 0x20000 =
        /// 0x30020.
        /// </summary>
        private static int          _OffsetMask = 0xFFFF;
        private static int          _ConnectsAbove = 0x10000;
        private static int          _ConnectsBelow = 0x20000;
        /// <summary>
        /// Length of the horizontal stub from the tree line; the text starts after the stub plus
        /// the 2 px pad.
        /// </summary>
        private static int          _StubWidth = 9;
        private static int          _StubPad = 2;

        /// <summary>
        /// All three formats centre text vertically in the row and differ only in horizontal
        /// alignment.
        /// </summary>
        private StringFormat        _CenterFormat;
        private StringFormat        _LeftFormat;
        private StringFormat        _RightFormat;
        /// <summary>
        /// Taken from the control's Font at construction; the bold and link fonts are derived from
        /// it there and do not follow later font changes.
        /// </summary>
        private Font                _NormalFont;
        private Font                _BoldFont;
        private Font                _LinkFont;
        /// <summary>
        /// When false, rows that have children are neither placed nor painted, and every row is
        /// expanded, so only leaf rows appear and no tree lines are drawn.
        /// </summary>
        private bool                _ShowHierarchy = true;

        // The traversal code
        private int                 _RowCount;
        /// <summary>
        /// Cursor used by PlaceRow to link each placed row to the one before it.
        /// </summary>
        private TreeGridRow         _PreviousRow;
        /// <summary>
        /// Head and tail of the linked list of displayed rows built by PlaceRow; mouse hit-testing
        /// walks from _FirstRow.
        /// </summary>
        private TreeGridRow         _FirstRow;
        private TreeGridRow         _LastRow;

        // The Link Routines
        private bool                _HasLinkColumn;

        // The Event Handling
        public  delegate void SelectionChangedHandler(
            object sender,
            EventArgs e);
        public  delegate void HierarchyChangedHandler(
            object sender,
            EventArgs e);
        public  delegate void LinkClickedHandler(
            object sender,
            TreeGridLinkEventArgs e);

        // The Fill button, used to fill in the Header Region
        // after the Grid Region is used up
        private Button              _FillButton;

        // Used by Splitter to push the TreeGrid down to make room for Test List
        private int                 _VerticalOffset = 0;

        // The ubiquitous HighPriority row, if there is one
        private TreeGridRow         _SummaryRow = null;

        // The Unit Scale for the current grid
        private float               _UnitScale = 1f;

        // We can save this to search for again
        private string              _PreviousFind = String.Empty;

        /// <summary>
        /// Win32 ScrollWindow shifts the grid window's existing pixels so that the scroll handlers
        /// only need to invalidate the newly exposed strip.
        /// </summary>
        [DllImport("user32.dll",EntryPoint="ScrollWindow")]
		public static extern int ScrollWindow(
			IntPtr hwnd,                 // Window handle
			int cx,                      // Horizontal scroll amount
			int cy,                      // Vertical scroll amount
			ref Pix.TreeGrid.RECT rectScroll,  // Client coordinates of scroll rectangle
			ref Pix.TreeGrid.RECT rectClip     // Client coordinates of clip rectangle
			);
        /// <summary>
        /// Field order left, top, right, bottom must stay as it is, because the struct is passed by
        /// reference to the native ScrollWindow call as a Win32 RECT.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        };

        public StringFormat CenterFormat
        {
            get { return _CenterFormat; }
        }
        public StringFormat LeftFormat
        {
            get { return _LeftFormat; }
        }
        public StringFormat RightFormat
        {
            get { return _RightFormat; }
        }
        /// <summary>
        /// Width of all displayed columns side by side, as computed by the last ResizeAndRedraw.
        /// </summary>
        public int NativeWidth
        {
            get { return _HeaderWidth; }
        }
        public System.Drawing.Font NormalFont
        {
            get { return _NormalFont; }
        }
        public System.Drawing.Font BoldFont
        {
            get { return _BoldFont; }
        }
        public System.Drawing.Font LinkFont
        {
            get { return _LinkFont; }
        }

        /// <summary>
        /// Called when the grid wants to inform of a selection change
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;

        /// <summary>
        /// Called when something is expanded or collapsed, but not when rows are
        /// deleted from the tree.
        /// </summary>
        public event HierarchyChangedHandler HierarchyChanged;

        /// <summary>
        /// Called when a link is clicked.
        /// </summary>
        public event LinkClickedHandler LinkClicked;

        /// <summary>
        /// First displayed row of the chain built by ResizeAndRedraw; null until a layout has
        /// placed a row.
        /// </summary>
        public TreeGridRow FirstItem
        {
            get { return _FirstRow; }
        }
        public TreeGridRow LastItem
        {
            get { return _LastRow; }
        }
        /// <summary>
        /// Returns the live identifier-to-ordinal list, not a copy, so changes by callers affect
        /// every cell lookup.
        /// </summary>
        public ArrayList IDToOrdinal
        {
            get { return _IDToOrdinal; }
        }
        /// <summary>
        /// Returns the grid panel itself, so callers can attach handlers or invalidate it directly.
        /// </summary>
        public Panel Grid
        {
            get { return _Grid; }
        }
        /// <summary>
        /// Read only by ResizeAndRedraw, HandleTreeGrid_Resize and AdjustScrollBars, so a new value
        /// takes effect at the next layout or resize.
        /// </summary>
        public int VerticalOffset
        {
            get { return _VerticalOffset; }
            set { _VerticalOffset = value; }
        }
        /// <summary>
        /// The live top-level list. Editing it directly does not mark the linear row cache dirty
        /// and does not relayout.
        /// </summary>
        public ArrayList Rows
        {
            get { return _Rows; }
        }
        /// <summary>
        /// A row that Down and End navigation never move onto and that CalculateColumn uses to hold
        /// totals across all other top-level rows.
        /// </summary>
        public TreeGridRow SummaryRow
        {
            get { return _SummaryRow; }
            set { _SummaryRow = value; }
        }
        /// <summary>
        /// Counts rows added through AddRow; Find uses it only to skip an empty grid. Setting it
        /// also marks the linear row cache for rebuilding.
        /// </summary>
        public int RowCount
        {
            get { return _RowCount; }
            set 
            {
                _RowCount = value;
                _LinearRowsDirty = true;
            }
        }
        public ArrayList Columns
        {
            get { return _Columns; }
        }
        public ArrayList VisibleColumns
        {
            get { return _OrderedColumns; }
        }
        public int ColumnCount
        {
            get { return _Columns.Count; }
        }
        /// <summary>
        /// Assigning goes through SetSelectedItem, so the old and new rows repaint and
        /// SelectionChanged fires.
        /// </summary>
        public TreeGridRow SelectedItem
        {
            get { return _SelectedItem; }
            set { SetSelectedItem(value); }
        }
        /// <summary>
        /// Setting a non-empty string switches the control to the centred message at the next
        /// paint; an empty string switches back to the grid.
        /// </summary>
        public string OverrideText
        {
            get { return _OverrideLabel.Text; }
            set
            {
                _OverrideLabel.Text = value;
                Invalidate();
            }
        }
        #endregion

        /// <summary>
        /// Builds the child controls, hooks their events, loads the icons and creates the fonts and
        /// formats; no columns or rows exist yet and no layout has run.
        /// </summary>
        public TreeGrid()
        {
            //* General setup 
            _IDToOrdinal = new ArrayList();
            // Fills 99 entries with -1, so identifiers 0 to 98 can be used at once; only the first
            // AddColumn overload grows the list for larger identifiers.
            _IDToOrdinal.Capacity = 100;
            for (int i=0; i<99; i++)
                _IDToOrdinal.Add(-1);
            _OrderedColumns = new ArrayList();
            _Columns = new ArrayList();
            _Rows = new ArrayList();
            _RowCount = 0;
            _LinearRows = new ArrayList();
            _LinearRowsDirty = false;
            _SummaryRow = null;

            //* Piece setup
            _VBar = new VScrollBar();
            _VBar.Minimum = 0;
            _VBar.Value = 0;
            _VBar.Dock = DockStyle.Right;
            // Scroll, not ValueChanged, drives the grid, so the pixels can be shifted using the
            // old and new positions before the bar stores the new value.
            _VBar.Scroll += new ScrollEventHandler(_VBar_Scroll);
            Controls.Add(_VBar);

            _HBar = new HScrollBar();
            _HBar.Minimum = 0;
            _HBar.Value = 0;
            _HBar.Dock = DockStyle.Bottom;
            _HBar.Scroll += new ScrollEventHandler(_HBar_Scroll);
            // ValueChanged moves the header panel with the horizontal position, keeping column
            // buttons over their cells.
            _HBar.ValueChanged += new EventHandler(_HBar_ValueChanged);
            Controls.Add(_HBar);

            _Header = new Panel();
            _Header.Top = 0;
            // Header starts at the top; ResizeAndRedraw later moves it down by _VerticalOffset.
            Controls.Add(_Header);

            _Grid = new Panel();
            Controls.Add(_Grid);
            _Grid.Paint += new PaintEventHandler(_Grid_Paint);
            _Grid.MouseDown += new MouseEventHandler(_Grid_MouseDown);
            _Grid.DoubleClick += new EventHandler(_Grid_DoubleClick);
            _Grid.MouseMove += new MouseEventHandler(_Grid_MouseMove);
            // The measuring Graphics is taken from the grid panel, so measured sizes use the
            // grid's device context.
            _GridGraphics = _Grid.CreateGraphics();

            _Override = new Panel();
            _Override.Dock = DockStyle.Fill;
            Controls.Add(_Override); // Always order Grid first,
            // because we don't want to "raise" it
            // as it will screw up the Grid and Header
            // layout.
            _Override.Visible = false;
            _OverrideLabel = new Label();
            _OverrideLabel.Dock = DockStyle.Fill;
            _OverrideLabel.TextAlign = ContentAlignment.MiddleCenter;
            _OverrideLabel.Font = new Font("Arial", 16);
            _Override.Controls.Add(_OverrideLabel);

            // Any resize recomputes panel sizes and scroll bars but does not re-measure rows.
            Resize += new EventHandler(TreeGrid_Resize);

            //* Visual setup
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(
                "Pix.TreeGrid",
                this.GetType().Assembly);
            // Both images come from the "Pix.TreeGrid" resource set in this assembly and must be
            // bitmaps, or the casts fail.
            _Plus = (Bitmap)resources.GetObject("Plus");
            _Minus = (Bitmap)resources.GetObject("Minus");

            // Gaining or losing focus repaints the selected row, since its background is the
            // highlight colour only while focused.
            GotFocus += new EventHandler(TreeGrid_FocusChanged);
            LostFocus += new EventHandler(TreeGrid_FocusChanged);

            // Keys are handled in KeyDown; arrow keys arrive there through ProcessCmdKey.
            KeyPress += new KeyPressEventHandler(TreeGrid_KeyPress);
            KeyDown += new KeyEventHandler(TreeGrid_KeyDown);
            MouseWheel += new MouseEventHandler(TreeGrid_MouseWheel);
            Paint += new PaintEventHandler(TreeGrid_Paint);

            // Pen and formats are built once here and reused by every paint.
            _TreePen = new Pen(Color.Gray);
            _TreePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            _CenterFormat = new StringFormat();
            _CenterFormat.LineAlignment = StringAlignment.Center;
            _CenterFormat.Alignment = StringAlignment.Center;
            _LeftFormat = new StringFormat();
            _LeftFormat.LineAlignment = StringAlignment.Center;
            _LeftFormat.Alignment = StringAlignment.Near;
            _RightFormat = new StringFormat();
            _RightFormat.LineAlignment = StringAlignment.Center;
            _RightFormat.Alignment = StringAlignment.Far;
            // Bold and link fonts are variants of the control's font at construction time.
            _NormalFont = Font;
            _BoldFont = new Font(_NormalFont, FontStyle.Bold);
            _LinkFont = new Font(_NormalFont, FontStyle.Underline);

            // Setup FillButton
            _FillButton = new Button();
            // The fill button is a blank, disabled header button placed right of the last column
            // when the control is wider than the columns; HandleTreeGrid_Resize sizes and shows
            // it.
            _FillButton.Visible = false;
            _FillButton.Text = "";
            _FillButton.BackColor = SystemColors.Control;
            _FillButton.Enabled = false;
            _Header.Controls.Add(_FillButton);
        }


        //**************************
        //* Finding
        //**************************

        public void Find()
        {
            // It is a grid of 0 rows, don't bother looking
            if (0 >= RowCount) return;

            // The dialog runs in a loop: each OK runs one search from the selection and returns on
            // a hit; a miss relabels the dialog and shows it again, and Cancel ends the loop.
            TreeGridFindDialog box = new TreeGridFindDialog();
            box.FindLabel.Text = Loc.Get("EnterText");
            // Pre-fills the box with the previous search text so repeated Find calls continue the
            // same search.
            box.FindText = _PreviousFind;
            
            
            DialogResult result = box.ShowDialog();
            while (result == DialogResult.OK)
            {
                // Remembered before searching, so the next Find offers the same text.
                _PreviousFind = box.FindText;

                // Get the current location
                TreeGridRow start_point = SelectedItem;
                // With nothing selected, the search starts from the first displayed row.
                if (start_point == null)
                    start_point = _FirstRow;

                // Ensure that we have the linear rows
                GetRow(0);

                // GetRow(0) is called only for its side effect of rebuilding _LinearRows when
                // dirty. That list holds every row depth-first, collapsed children included, so
                // the search reaches rows that are not displayed.
                int i_start;
                for (i_start=0; i_start<_LinearRows.Count; i_start++)
                {
                    if (_LinearRows[i_start] == start_point)
                        break;
                }
                // If the start row is not in the list, Find leaves without showing the dialog
                // again.
                if (i_start == _LinearRows.Count)
                    // Something is wrong; we couldn't find the current selected item in the row list
                    return;

                // Now count through the rows to find the next that matches the text
                for (int i=i_start+1; i<_LinearRows.Count; i++)
                {
                    // Searches rows after the start row, then wraps from the top. The start row
                    // itself is never tested: with 5 rows and the start at index 2, the order is
                    // 3, 4, 0, 1.
                    if (FindTextInRow((TreeGridRow)_LinearRows[i], box.FindText))
                    {
                        // MakeVisible expands any collapsed ancestors of the found row and scrolls
                        // it into view.
                        SetSelectedItem((TreeGridRow)_LinearRows[i]);
                        MakeVisible((TreeGridRow)_LinearRows[i]);
                        return;
                    }
                }

                // If we didn't find it beyond our current position, loop around
                for (int i=0; i<i_start; i++)
                {
                    if (FindTextInRow((TreeGridRow)_LinearRows[i], box.FindText))
                    {
                        SetSelectedItem((TreeGridRow)_LinearRows[i]);
                        MakeVisible((TreeGridRow)_LinearRows[i]);
                        return;
                    }
                }

                // We never found it, not in anything beyond our current location or before
                box.FindLabel.Text = Loc.Get("NotFound");
                // The loop keeps the NotFound label until the user either cancels or a later
                // search succeeds.
                result = box.ShowDialog();
            }
        }

        /// <summary>
        /// Takes a row and determines if given text is found in that row
        /// Used by Find command.
        /// </summary>
        /// <param name="row">TreeGridRow in which to search</param>
        /// <param name="text">string to be matched in the row</param>
        /// <returns>True if string found in a column of that row, False otherwise</returns>
        private bool FindTextInRow(TreeGridRow row, string text)
        {
            // Matching is case-insensitive, by lowering both sides with the current culture. Only
            // displayed columns are searched, and each cell is compared through its own ToString,
            // not its on-screen format: a float 1234.5 is matched as "1234.5", not as "1,235".
            string search_lower = text.ToLower();

            foreach (TreeGridColumn column in _OrderedColumns)
            {
                // Column identifiers are turned into cell ordinals through _IDToOrdinal, as
                // everywhere in this control.
                int Column = (int)_IDToOrdinal[column.Identifier];

                if (row.Cell[Column] != null)
                {
                    if (row.Cell[Column].ToString().ToLower().Contains(search_lower))
                        return true;
                }
            }

            return false;
        }


        //**************************
        //* General Routines
        //**************************

        public void MakeVisible(TreeGridRow row)
        {
            // If the row is inside a collapsed hierarchy, we must expand the hierarchy
            if (ExpandRow(row))
                ResizeAndRedraw();

            // Row bounds are in grid coordinates; subtracting the scroll values gives panel
            // coordinates, and adding the grid's Y gives control coordinates for the bottom test.
            Rectangle rowbounds = row.Bounds;
            rowbounds.Offset(-_HBar.Value, -_VBar.Value);
            int bottom = rowbounds.Bottom + _Grid.Location.Y;
            // A visible horizontal bar covers the bottom of the control, so it counts toward the
            // row's bottom.
            if (_HBarEnabled)
                bottom += _HBar.Height;

            // See we need to scroll it upward
            int value;
            // When the row ends below the visible area, the view is scrolled so the row lands
            // about four row heights above the grid's bottom edge.
            if (bottom > ClientRectangle.Bottom)
            {
                // Example: a row with bottom 500 and height 20, grid bottom 300 and no vertical
                // offset gives 500 - 300 + 80 = 280, before adding the horizontal bar height and
                // clamping.
                value = row.Bounds.Bottom - _Grid.Bottom + 4*row.Bounds.Height + _VerticalOffset;
                if (_HBarEnabled)
                    value += _HBar.Height; // Adjust for hbar
                value = Math.Max(value, _VBar.Minimum);
                // The largest value the user can reach is Maximum - LargeChange + 1, as
                // AdjustScrollBars sets things up, so clamping here keeps the value inside that
                // range.
                value = Math.Min(value, _VBar.Maximum - _VBar.LargeChange);
                _VBar.Value = value;
                // The whole grid is invalidated because setting Value directly does not shift the
                // pixels the way the Scroll handler does.
                _Grid.Invalidate();
            }
            // See if we need to scroll it downward
            else if (rowbounds.Top < 0)
            {
                // When the row is above the view, it is placed about three rows below the top: a
                // row at top 400 with height 20 scrolls to 340.
                value = row.Bounds.Top - 3*row.Bounds.Height;
                value = Math.Max(value, _VBar.Minimum);
                value = Math.Min(value, _VBar.Maximum - _VBar.LargeChange);
                _VBar.Value = value;
                _Grid.Invalidate();
            }
            // Otherwise we are already visible
        }

        /// <summary>
        /// Expands all rows between the top of the grid on down
        /// to reach the specified row.
        /// </summary>
        /// <param name="target">The last row to be expanded in the chain</param>
        /// <returns>True if the hierarchy was changed, False otherwise</returns>
        public bool ExpandRow(TreeGridRow target)
        {
            // Walks the top-level rows and returns true only if some ancestor of the target had to
            // be expanded. A target that is itself top-level, or that is not found, changes
            // nothing and returns false.
            bool ChangedHierarchy = false;

            // Traverse the visible rows to find the one we are looking for
            // Once there, the target is always visible, so return immediately
            foreach (TreeGridRow row in _Rows)
            {
                if (row == target)
                    return ChangedHierarchy;

                // If the row is found, expand its target and othe targets
                if (ExpandRowHelper(row, target, ref ChangedHierarchy))
                {
                    // The top-level ancestor is expanded here because ExpandRowHelper only expands
                    // the children it recurses through.
                    if (!row.IsExpanded)
                    {
                        ChangedHierarchy = true;
                        row.IsExpanded = true;
                    }

                    return ChangedHierarchy;
                }
            }

            return ChangedHierarchy;
        }
        /// <summary>
        /// Recursively called by ExpandRow, calls itself depth-first
        /// Simultaneously checks for target and expands higher level rows
        /// </summary>
        /// <param name="row">The current row we are examining</param>
        /// <param name="target">Target we are pursuing to expand</param>
        /// <param name="ChangedHierarchy">Bool to signal that we changed the tree (Requires re-layout)</param>
        /// <returns>True if the target is in this row's hierarchy</returns>
        private bool ExpandRowHelper(TreeGridRow row, TreeGridRow target, ref bool ChangedHierarchy)
        {
            // Depth-first search that returns true when the target lies in this row's subtree,
            // expanding the ancestors on the way back up.
            if (row == target)
                return true;

            if (row.Items != null)
            {
                // Count through the children to find the one we want to expand
                foreach (TreeGridRow child in row.Items)
                {
                    // If one of the children is in the hierarchy, expand this one also
                    if (ExpandRowHelper(child, target, ref ChangedHierarchy))
                    {
                        // Each ancestor on the path is expanded, but not the target itself. For A
                        // > B > C with C as the target, B is expanded in A's loop and A in
                        // ExpandRow, while C keeps its own state.
                        if (child.Items != null && !child.IsExpanded && child != target)
                        {
                            child.IsExpanded = true;
                            ChangedHierarchy = true;
                        }
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Copies nothing and checks for subscribers before raising, so raising with no handlers is
        /// a no-op.
        /// </summary>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }
        protected virtual void OnHierarchyChanged(EventArgs e)
        {
            if (HierarchyChanged != null)
                HierarchyChanged(this, e);
        }
        /// <summary>
        /// Builds the event argument from the clicked column and row.
        /// </summary>
        protected virtual void OnLinkClicked(TreeGridRow row, TreeGridColumn column)
        {
            if (LinkClicked != null)
                LinkClicked(this, new TreeGridLinkEventArgs(column, row));
        }
        /// <summary>
        /// Only the old and the new rows are invalidated, each shifted by the scroll values.
        /// SelectionChanged fires on every call, including when the row is unchanged or null.
        /// </summary>
        private void SetSelectedItem(TreeGridRow nextSelected)
        {
            TreeGridRow PreviousSelected = _SelectedItem;
            _SelectedItem = nextSelected;
            // When the old and new rows are the same, only the second invalidation runs.
            if (PreviousSelected != null && PreviousSelected != nextSelected)
            {
                Rectangle prevRect = PreviousSelected.Bounds;
                prevRect.Offset(-_HBar.Value, -_VBar.Value);
                _Grid.Invalidate(prevRect);
            }
            if (_SelectedItem != null)
            {
                Rectangle bounds = SelectedItem.Bounds;
                bounds.Offset(-_HBar.Value, -_VBar.Value);
                _Grid.Invalidate(bounds);
            }
            OnSelectionChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Rebuilds the displayed column list from identifiers in the given order, then relayouts.
        /// Identifiers mapped to -1 are skipped, as are Never columns, and Internal columns unless
        /// the top-level MainWindow reports Internal. The top-level control must be a MainWindow,
        /// and every identifier must be below _IDToOrdinal.Count.
        /// </summary>
        public void SetColumnOrder(int[] columnIDs)
        {
            MainWindow parent = (MainWindow)TopLevelControl;
            _OrderedColumns.Clear();
            int id;
            int ordinal;
            TreeGridColumn.VisibilityType visible;
            foreach(int columnID in columnIDs)
            {
                id = columnID;
                ordinal = (int)_IDToOrdinal[id];
                if (ordinal >= 0)
                {
                    // Visibility is read from the column registered under that identifier.
                    visible = ((TreeGridColumn)Columns[ordinal]).Visibility;
                    if (visible == TreeGridColumn.VisibilityType.Never)
                        continue;
                    if (visible == TreeGridColumn.VisibilityType.Internal && !parent.Internal)
                        continue;
                    _OrderedColumns.Add(_Columns[ordinal]);
                }
            }
            // Column widths and positions depend on the displayed set, so a full layout follows.
            ResizeAndRedraw();
        }
        /// <summary>
        /// Only the button fonts change; header widths and heights follow at the next
        /// ResizeAndRedraw.
        /// </summary>
        public void SetHeaderFont(Font newFont)
        {
            foreach(TreeGridColumn column in _Columns)
                column.Button.Font = newFont;
        }
        /// <summary>
        /// The new column goes to the end of both lists, so it is displayed at once in creation
        /// order. The identifier map grows with -1 entries until the identifier fits, then points
        /// at the new index. Nothing is measured until ResizeAndRedraw.
        /// </summary>
        public void AddColumn(int identifier, string label, TreeGridColumnType type,
            TreeGridColumn.VisibilityType vis, ContentAlignment align, string reference, 
            TreeGridCalcType sumMethod, object column1, int column2)
        {
            TreeGridColumn column = new TreeGridColumn(identifier, label, type, vis,
                align, reference, sumMethod, column1, column2);
            _Columns.Add(column);
            _OrderedColumns.Add(column);
            while (_IDToOrdinal.Count <= identifier) _IDToOrdinal.Add(-1);
            _IDToOrdinal[identifier] = _Columns.Count-1;
            _Header.Controls.Add(column.Button);
        }
        /// <summary>
        /// Registers a column with no statistic. This overload does not grow the identifier map, so
        /// the identifier must already be within it (0 to 98 by default).
        /// </summary>
        public void AddColumn(int identifier, string label, TreeGridColumnType type,
            TreeGridColumn.VisibilityType vis, ContentAlignment align, string reference)
        {
            TreeGridColumn column = new TreeGridColumn(identifier, label, type, vis,
                align, reference, TreeGridCalcType.None, 0, 0);
            _Columns.Add(column);
            _OrderedColumns.Add(column);
            _IDToOrdinal[identifier] = _Columns.Count-1;
            _Header.Controls.Add(column.Button);
        }
        /// <summary>
        /// The first row added to a grid with no selection becomes selected. Only top-level rows go
        /// in here; children belong to each row's Items.
        /// </summary>
        public void AddRow(TreeGridRow row)
        {
            if (_SelectedItem == null)
                SetSelectedItem(row);
            _Rows.Add(row);
            _RowCount++;
            _LinearRowsDirty = true;
        }
        /// <summary>
        /// Returns a row by its position in the depth-first list of all rows, collapsed ones
        /// included, rebuilding the list first if it is marked dirty.
        /// </summary>
        public TreeGridRow GetRow(int rowIndex)
        {
            if (_LinearRowsDirty)
            {
                _LinearRows.Clear();
                foreach(TreeGridRow row in _Rows)
                    DoBuildLinearRows(row);
                _LinearRowsDirty = false;
            }
            return (TreeGridRow)_LinearRows[rowIndex];
        }
        /// <summary>
        /// Pre-order, parent before children: top-level rows A (with children B, C) and D give A,
        /// B, C, D.
        /// </summary>
        private void DoBuildLinearRows(TreeGridRow row)
        {
            _LinearRows.Add(row);
            if (row.Items != null)
                foreach (TreeGridRow child in row.Items)
                    DoBuildLinearRows(child);
        }
        /// <summary>
        /// The full layout pass. Order matters: buttons are hidden, header text is measured, tree
        /// flags are set (a tree cell's width includes its indentation), cell sizes widen the
        /// buttons, buttons are positioned, rows are placed, and finally the panels and scroll bars
        /// are resized.
        /// </summary>
        public void ResizeAndRedraw()
        {
	        // Painting can trigger layout, so a disposed control is left untouched.
	        if (IsDisposed)
		        return;
	        foreach(object item in _Columns)
	        {
                TreeGridColumn column = (TreeGridColumn)item;
		        // Every column is hidden first and only displayed ones are shown again below, so
		        // columns dropped from the order disappear from the header.
		        column.Button.Visible = false;
                // The label of a units column is rebuilt from its template on each layout, so it
                // follows the current unit scale.
                if (column.Type == TreeGridColumnType.Units)
                    column.Label = column.UnitsLabel.Replace("(units)", UnitScale.CurrentString);
	        }

	        // Set up the headers
            _HasLinkColumn = false;
	        // Tallest header text, used to set a common header height.
	        float maxHeight = 0;
            Graphics g = null;
            SizeF size = new SizeF();
	        foreach(object item in _OrderedColumns)
	        {
                TreeGridColumn column = (TreeGridColumn)item;
		        // One Graphics from the first displayed button is reused to measure every header.
		        if (g == null)
			        g = column.Button.CreateGraphics();
		        size = g.MeasureString(column.Button.Text, column.Button.Font);
		        maxHeight = Math.Max(maxHeight, size.Height);
		        // Starting width is the rounded text width plus the 10 px pad: 57.3 gives 57 + 10
		        // = 67. Cell measurements may widen it later.
		        column.Button.Width = (int)(size.Width + 0.5) + _HeaderPadWidth; 
		        column.Button.Visible = true;
                // Chars is reset here and rebuilt from the cells by FindRowAndColumnSizes;
                // ExportToString uses it for padding.
                column.Chars = 0;
                if (column.Type == TreeGridColumnType.Link)
                    _HasLinkColumn = true;
	        }

	        // Find the sizes of the rows and columns
            _LinearRows.Clear();
            // Top-level rows connect upward unless first and downward unless last, so the
            // top-level tree line runs from the middle of the first row to the middle of the last.
            bool first_row = true;
            foreach(object item in _Rows)
            {
                // Last is detected by reference against the final element of _Rows.
                bool IsLastRow = (item == _Rows[_Rows.Count-1]);
                ((TreeGridRow)item).RowParent = null;
                // Clearing RowParent marks the row as top-level; SetTreeFlags sets RowParent on
                // every child.
                SetTreeFlags((TreeGridRow)item, _PadFirstLevel, !first_row, !IsLastRow);
                first_row = false;
            }
	        foreach(object item in _Rows)
	        {
                TreeGridRow row = (TreeGridRow)item;
		        // Must run after SetTreeFlags, because tree-cell widths include the indentation
		        // stored in TreeFlags.
		        FindRowAndColumnSizes(row);
	        }

	        // Set up the headers
	        _HeaderWidth = 0;
	        // Header height is the tallest text plus the 6 px pad, shared by every button.
	        _HeaderHeight = (int)maxHeight + _HeaderPadHeight;
            // The header moves down by _VerticalOffset to leave room above it.
            _Header.Top = _VerticalOffset;
	        foreach(object item in _OrderedColumns)
	        {
                TreeGridColumn column = (TreeGridColumn)item;
                if (column.Visibility == TreeGridColumn.VisibilityType.Internal)
                    column.Button.ForeColor = Color.Salmon;
		        column.Button.Left = _HeaderWidth;
		        column.Button.Top = 0;
		        column.Button.Height = _HeaderHeight;
                // A non-negative FixedWidth overrides whatever width was measured.
                if (column.FixedWidth >= 0)
                    column.Button.Width = column.FixedWidth;
		        // Buttons are laid side by side: widths 67 and 120 give lefts 0 and 67 and a
		        // header width of 187.
		        _HeaderWidth += column.Button.Width;
	        }
	        _Header.Width = _HeaderWidth;
	        _Header.Height = _HeaderHeight;

	        // Traverse the items again to find the places where
	        // we will draw the boxes
	        _GridHeight = 0;
	        // The linked-list cursors are reset before PlaceRow rebuilds the chain from scratch.
	        _PreviousRow = null;
	        _FirstRow = null;
	        foreach(object item in _Rows)
	        {
                TreeGridRow row = (TreeGridRow)item;
		        // Top-level rows are always candidates; PlaceRow decides visibility for children.
		        PlaceRow(row, true);
	        }

            // Resize the grid panel
            _Grid.Top = _HeaderHeight + _VerticalOffset;
	        // Panel sizes and scroll bars are worked out from the new header and grid sizes before
	        // the full repaint.
	        HandleTreeGrid_Resize();
            _Grid.Invalidate();
        }

        /// <summary>
        /// Row height becomes the tallest measured cell, so a row with no cells in displayed
        /// columns gets height 0. Buttons are widened to fit the widest cell, and only expanded
        /// subtrees (or everything when the hierarchy is hidden) are visited, so collapsed rows do
        /// not affect widths.
        /// </summary>
        private void FindRowAndColumnSizes(TreeGridRow row)
        {
	        row.Height = 0;
	        int Column = 0;
	        SizeF size;
            foreach(TreeGridColumn column in _OrderedColumns)
            {
                Column = (int)_IDToOrdinal[column.Identifier];
                if (row.Cell[Column] != null)
                {
                    size = MeasureItem(row, column.Identifier);
                    row.Height = Math.Max(row.Height, (int)(size.Height+0.5));
                    column.Button.Width = Math.Max(column.Button.Width, (int)(size.Width+0.5));
                    // Chars tracks the longest text per column for the padded text export.
                    column.Chars = Math.Max(column.Chars, CountChars(row, column.Identifier));
                }
            }
	        // With the hierarchy hidden, all subtrees count, matching how PlaceRow displays them.
	        if (row.Items != null && (row.IsExpanded || !_ShowHierarchy))
            {
                foreach(object item in row.Items)
		            FindRowAndColumnSizes((TreeGridRow)item);
	        }

        }

        /// <summary>
        /// Finds the width of a certain column by examining all the cells
        /// It is very slow, and it is recursive:
        ///  There are probably much better ways to accomplish this
        /// </summary>
        /// <param name="column">Column for which we want its max width</param>
        /// <param name="row">Row (used recursively to check rows hierarchically)</param>
        /// <returns>The widest cell width in the column</returns>
        private int FindColumnWidth(TreeGridColumn column, TreeGridRow row)
        {
            // Unlike FindRowAndColumnSizes, this visits collapsed children too, so
            // InvalidateColumn sees every cell.
            int maxWidth = 0;
            int Column = (int)_IDToOrdinal[column.Identifier];
            if (row.Cell[Column] != null)
            {
                SizeF size = MeasureItem(row, column.Identifier);
                maxWidth = Math.Max(maxWidth, (int)(size.Width + 0.5));
            }

            if (row.Items != null)
            {
                foreach(TreeGridRow child in row.Items)
                    maxWidth = Math.Max(maxWidth, FindColumnWidth(column, child));
            }
            
            return maxWidth;
        }
        /// <summary>
        /// Besides setting TreeFlags, this refills _LinearRows in pre-order and points each child's
        /// RowParent at its parent. Children sit 19 px further in, always connect upward to the
        /// parent's stub, and connect downward unless they are the last sibling.
        /// </summary>
        private void SetTreeFlags(TreeGridRow row, int offset,
            bool connectsAbove, bool connectsBelow)
        {
            _LinearRows.Add(row);
            if (_ShowHierarchy)
            {
	            // Offsets are masked to 16 bits so they cannot overwrite the connect flags.
	            row.TreeFlags = offset & _OffsetMask;
                if (connectsAbove) row.TreeFlags |= _ConnectsAbove;
                if (connectsBelow) row.TreeFlags |= _ConnectsBelow;
            }
	        else
		        row.TreeFlags = 0;
            if (row.Items != null)
            {
                foreach(object item in row.Items)
		        {
                    ((TreeGridRow)item).RowParent = row;
                    // Last sibling is detected by reference against the last element of Items.
                    bool lastSibling = item == row.Items[row.Items.Count-1];
		            SetTreeFlags((TreeGridRow)item, offset + _PadLevel, true, !lastSibling);
                }
	        }
        }
        /// <summary>
        /// Draws one cell into a rectangle already shifted by the scroll values. Most types draw
        /// the cell's left and bottom gray grid lines before checking for a null cell, so empty
        /// cells still show the grid; color cells are filled with no lines.
        /// </summary>
        private void DrawItem(TreeGridRow row, int columnID, Rectangle rectangle,
            Graphics graphics, Brush textBrush)
        {
	        int Column = (int)_IDToOrdinal[columnID];
	        TreeGridColumn column = (TreeGridColumn)_Columns[Column];

	        switch (column.Type)
	        {
	        // A tree cell draws its own vertical line, a stub, an expand icon for rows with
	        // children, continuation lines for ancestors, then the text after the stub.
	        case TreeGridColumnType.Tree:
                // First draw the hierarchy items
                if (row.Cell[Column] == null)
                    break;
		        // Calculate the middle
	            int middle;
                // Vertical centre of the row, where the stub and icon sit.
                middle = (rectangle.Top + rectangle.Bottom)/2;
		        // X of this row's vertical line: the cell's left plus the indentation held in the
		        // low bits of TreeFlags.
		        int offset = rectangle.X + (row.TreeFlags & _OffsetMask);

                int top, bottom;
                // A row that does not connect upward starts its line at the middle, and one that
                // does not connect downward ends there, forming the corner for first and last
                // siblings.
                if ((row.TreeFlags & _ConnectsAbove) != 0)
                    top = rectangle.Top;
                else
                    top = middle;
                if ((row.TreeFlags & _ConnectsBelow) != 0)
                    bottom = rectangle.Bottom;
                else
                    bottom = middle;
                graphics.DrawLine(_TreePen, offset, top, offset, bottom);
		        graphics.DrawLine(_TreePen, offset, middle, offset + _StubWidth, middle);

		        // If we have children draw the +/-
		        if (row.Items != null)
		        {
			        // Icon choice follows the expanded state; rows without children get no icon.
			        if (row.IsExpanded)
				        graphics.DrawImage(_Minus, offset-4, middle-4);
			        else 
				        graphics.DrawImage(_Plus, offset-4, middle-4);
		        }

                // For each ancestor that still has later siblings, a full-height vertical line is
                // drawn through this row, so that ancestor's sibling line continues past its
                // descendants.
                TreeGridRow parent = row.RowParent;
                while(parent != null)
                {
                    int lineX = rectangle.X + (parent.TreeFlags & _OffsetMask);
                    if ((parent.TreeFlags & _ConnectsBelow) != 0)
                        graphics.DrawLine(_TreePen, lineX, rectangle.Top, lineX, rectangle.Bottom);
                    parent = parent.RowParent;
                }

                // Text starts after the stub and its 2 px pad.
                rectangle.X = offset + _StubWidth + _StubPad;
                graphics.DrawString((string)row.Cell[Column], row.Font, textBrush, rectangle, _LeftFormat);
		        break;
	        case TreeGridColumnType.String:
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom - 1);
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Bottom - 1, rectangle.Right, rectangle.Bottom - 1);
                if (row.Cell[Column] == null)
                    break;
		        // Left-aligned text is pushed 3 px right of the grid line.
		        rectangle.Offset(_HalfCellPadWidth, 0);
		        graphics.DrawString((string)row.Cell[Column], row.Font, textBrush, rectangle, _LeftFormat);
		        break;
            case TreeGridColumnType.RightString:
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom - 1);
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Bottom - 1, rectangle.Right, rectangle.Bottom - 1);
                if (row.Cell[Column] == null)
                    break;
                // Right-aligned text is pulled 3 px left of the cell's right edge.
                rectangle.Offset(-_HalfCellPadWidth, 0);
                graphics.DrawString((string)row.Cell[Column], row.Font, textBrush, rectangle, _RightFormat);
                break;
	        // Integer cells must hold boxed ints.
	        case TreeGridColumnType.Integer:
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom - 1);
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Bottom - 1, rectangle.Right, rectangle.Bottom - 1);
                if (row.Cell[Column] == null)
                    break;
                rectangle.Offset(-_HalfCellPadWidth, 0);
		        graphics.DrawString(((int)row.Cell[Column]).ToString(), row.Font, textBrush,
			        rectangle, _RightFormat);
		        break;
	        // NaN cells are left blank; others are formatted through FormatUtil with "n0".
	        case TreeGridColumnType.Float0:
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom - 1);
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Bottom - 1, rectangle.Right, rectangle.Bottom - 1);
                if (row.Cell[Column] == null)
                    break;
                rectangle.Offset(-_HalfCellPadWidth, 0);
                if (!float.IsNaN((float)row.Cell[Column]))
                {
                    graphics.DrawString(FormatUtil.ToString((float)row.Cell[Column], "n0"), row.Font,
                        textBrush, rectangle, _RightFormat);
                }
                break;
	        // Color cells hold a Brush that fills the whole cell.
	        case TreeGridColumnType.Color:
		        Brush color = (Brush)row.Cell[Column];
                // Skip the lines for color
		        graphics.FillRectangle(color, rectangle.Left, rectangle.Top,
			        rectangle.Width, rectangle.Height);
		        break;
            // Units cells are multiplied by the current unit scale before formatting with "n0",
            // the same conversion MeasureItem and CountChars use, so the drawn text fits the
            // measured width.
            case TreeGridColumnType.Units:
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom - 1);
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Bottom - 1, rectangle.Right, rectangle.Bottom - 1);
                if (row.Cell[Column] == null)
                    break;
                rectangle.Offset(-_HalfCellPadWidth, 0);
                if (!float.IsNaN((float)row.Cell[Column]))
                {
                    graphics.DrawString(((float)row.Cell[Column] * UnitScale.CurrentScale).ToString("n0"),
                        row.Font, textBrush, rectangle, _RightFormat);
                }
                break;
	        case TreeGridColumnType.Float:
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom - 1);
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Bottom - 1, rectangle.Right, rectangle.Bottom - 1);
                if (row.Cell[Column] == null)
                    break;
                rectangle.Offset(-_HalfCellPadWidth, 0);
                float value = (float)row.Cell[Column];
                bool isNotNaN = float.IsNaN(value);
                bool isNaN = !isNotNaN;
                if (!isNaN)
                {
                    byte[] bytes1 = System.BitConverter.GetBytes(value);
                    byte[] bytes2 = System.BitConverter.GetBytes(float.NaN);
                    if ((bytes1[0] != bytes2[0]) ||
                        (bytes1[1] != bytes2[1]) ||
                        (bytes1[2] != bytes2[2]) ||
                        (bytes1[3] != bytes2[3]))
                    {
                        isNaN = true;
                    }
                }
                if (isNaN)
                {
                    graphics.DrawString(
                    FormatUtil.ToString((float)row.Cell[Column]), row.Font, textBrush,
                    rectangle, _RightFormat);
                }
                break;
            // Link text uses the underlined link font in dark blue, except on the selected row,
            // where the highlight text brush is kept.
            case TreeGridColumnType.Link:
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom - 1);
                graphics.DrawLine(Pens.Gray, rectangle.Left, rectangle.Bottom - 1, rectangle.Right, rectangle.Bottom - 1);
                if (row.Cell[Column] == null)
                    break;
                rectangle.Offset(_HalfCellPadWidth, 0);
                if (textBrush != SystemBrushes.HighlightText)
                    textBrush = Brushes.DarkBlue;
                graphics.DrawString((string)row.Cell[Column], _LinkFont, textBrush,
                                    rectangle, _LeftFormat);
                break;
        }
        }
        /// <summary>
        /// Returns the padded size of one cell as DrawItem will draw it; row heights and column
        /// widths in ResizeAndRedraw come from these sizes. Every type adds 2 px to the height.
        /// </summary>
        private SizeF MeasureItem(TreeGridRow row, int columnID)
        {
	        SizeF result;
	        int Column = (int)_IDToOrdinal[columnID];
	        TreeGridColumn column = (TreeGridColumn)_Columns[Column];
	        switch (column.Type)
	        {
	        // Tree width also includes the indentation, stub, stub pad and half the cell pad: text
	        // 40 px wide at offset 32 gives 40 + 32 + 9 + 2 + 3 = 86.
	        case TreeGridColumnType.Tree:
		        // Just size for the string, and add flags and image
		        result = _GridGraphics.MeasureString((string)row.Cell[Column], row.Font);
		        result.Width += row.TreeFlags & _OffsetMask;
		        result.Width += _StubWidth + _StubPad;
		        result.Width += _CellPadWidth/2;
		        result.Height += _CellPadHeight;
		        break;
	        case TreeGridColumnType.String:
            case TreeGridColumnType.RightString:
		        result = _GridGraphics.MeasureString((string)row.Cell[Column], row.Font);
		        result.Width += _CellPadWidth;
		        result.Height += _CellPadHeight;
		        break;
	        case TreeGridColumnType.Integer:
		        result = _GridGraphics.MeasureString(((int)row.Cell[Column]).ToString(), row.Font);
		        result.Width += _CellPadWidth;
		        result.Height += _CellPadHeight;
		        break;
	        case TreeGridColumnType.Float0:
		        result = _GridGraphics.MeasureString(((float)row.Cell[Column]).ToString("n0"), row.Font);
		        result.Width += _CellPadWidth;
		        result.Height += _CellPadHeight;
		        break;
	        case TreeGridColumnType.Color:
		        // A color cell has no text, so a fixed placeholder string gives every color cell
		        // the same width.
		        result = _GridGraphics.MeasureString("###########", row.Font);
		        result.Width += _CellPadWidth;
		        result.Height += _CellPadHeight;
		        break;
            case TreeGridColumnType.Units:
                // Measured after applying the unit scale, matching what DrawItem draws.
                result = _GridGraphics.MeasureString(((float)row.Cell[Column] * UnitScale.CurrentScale).ToString("n0"),
                    row.Font);
                result.Width += _CellPadWidth;
                result.Height += _CellPadHeight;
                break;
            case TreeGridColumnType.Float:
                result = _GridGraphics.MeasureString(((float)row.Cell[Column]).ToString("G"), row.Font);
                result.Width += _CellPadWidth;
                result.Height += _CellPadHeight;
                break;
            case TreeGridColumnType.Link:
                result = _GridGraphics.MeasureString((string)row.Cell[Column], _LinkFont);
                result.Width += _CellPadWidth;
                result.Height += _CellPadHeight;
                break;
	        default:
		        // Unknown column types measure as zero and so never widen a column.
		        result = new SizeF(0, 0);
		        break;
	        }
	        return result;
        }
        /// <summary>
        /// Counts the characters a cell shows, for padding in ExportToString. Callers check for a
        /// null cell first, since every branch casts or unboxes the cell.
        /// </summary>
        private int CountChars(TreeGridRow row, int columnID)
        {
            int Column = (int)_IDToOrdinal[columnID];
            TreeGridColumn column = (TreeGridColumn)_Columns[Column];
            switch (column.Type)
            {
            case TreeGridColumnType.Tree:
                return ((string)row.Cell[Column]).Length;
            case TreeGridColumnType.String:
            case TreeGridColumnType.Link:
            case TreeGridColumnType.RightString:
                return ((string)row.Cell[Column]).Length;
            case TreeGridColumnType.Integer:
                return ((int)row.Cell[Column]).ToString().Length;
            case TreeGridColumnType.Float0:
                return ((float)row.Cell[Column]).ToString("n0").Length;
            case TreeGridColumnType.Units:
                return ((float)row.Cell[Column] * UnitScale.CurrentScale).ToString("n0").Length;
            case TreeGridColumnType.Float:
                return ((float)row.Cell[Column]).ToString("G").Length;
	        // Color cells and other types count as zero characters.
	        default:
		        return 0;
	        }
        }
        /// <summary>
        /// Decides which bars are needed and sets their ranges so that the largest value the user
        /// can reach equals the overflow. WinForms scroll bars stop at Maximum - LargeChange + 1,
        /// which is why each range adds jump - 1 to the overflow.
        /// </summary>
        private void AdjustScrollBars()
        {
            // A negative width means the control has not been laid out yet.
            if (Width < 0)
                // The grid isn't setup yet so return
                return;

            // Adjust the scroll bars;
            _HBarEnabled = _HeaderWidth > Width;
            // The horizontal bar's height is taken out of the space available to rows.
            int hbar = _HBarEnabled ? _HBar.Height : 0;
            // Rows need the vertical bar when they are taller than the space below the header and
            // offset.
            _VBarEnabled = _GridHeight > Height - _HeaderHeight - hbar - _VerticalOffset;
            int vbar = _VBarEnabled ? _VBar.Width : 0;

            // The controls have to be drawn on an different area
            if (_HBarEnabled != _HBar.Visible || _VBarEnabled != _VBar.Visible)
                Invalidate();

            // Ajust the HBar to perfectly fit
            int jump;
            // Example: header width 900, control width 600, vertical bar 17: overflow 900 - 583 =
            // 317, Maximum 317 + 599 = 916, LargeChange 600, so the top reachable value is 917 -
            // 600 = 317.
            if (_HBarEnabled)
            {
                _HBar.Visible = true;
                _HBar.Maximum = _HeaderWidth - (Width - vbar);
                jump = Width;
                // A small step is a twentieth of the control width.
                _HBar.SmallChange = jump/20;
                _HBar.Maximum += jump - 1;
                _HBar.LargeChange = jump;
            }
            else
            {
                _HBar.Visible = false;
                // A hidden bar is reset to 0 so the content is not left shifted.
                _HBar.Value = 0;
            }

            // Adjust the VBar to perfectly fit
            if (_VBarEnabled)
            {
                _VBar.Visible = true;
                _VBar.Maximum = _GridHeight - (Height - _HeaderHeight - hbar - _VerticalOffset);
                // With rows present, a small step is the first row's height and a page is 20 of
                // them: height 16 gives 16 and 320. An overflow of 500 then gives Maximum 819 and
                // a top reachable value of 819 - 320 + 1 = 500.
                if (_LinearRows.Count > 0)
                {
                    _VBar.SmallChange = ((TreeGridRow)_LinearRows[0]).Height;
                    jump = 20*_VBar.SmallChange;
                }
                else
                {
                    // With no rows listed, a page is a tenth and a small step a twentieth of the
                    // overflow.
                    jump = _VBar.Maximum/10;
                    _VBar.SmallChange = _VBar.Maximum/20;
                }
                _VBar.Maximum += jump - 1;
                _VBar.LargeChange = jump;
            }
            else
            {
                _VBar.Visible = false;
                _VBar.Value = 0;
            }
        }
        /// <summary>
        /// Gives each displayed row its Top as the running grid height and its width as the header
        /// width, and links it into the NextItem/PreviousItem chain. Heights 18, 18 and 20 give
        /// tops 0, 18, 36 and a grid height of 56. Rows that are not displayed keep their previous
        /// Top and links.
        /// </summary>
        private void PlaceRow(TreeGridRow row, bool isVisible)
        {
	        // Parents are skipped when the hierarchy is hidden, but their children are still
	        // placed.
	        if (isVisible && (_ShowHierarchy || row.Items == null))
	        {
		        row.Top = _GridHeight;
		        row.Width = _HeaderWidth;
		        _GridHeight += row.Height;
		        row.NextItem = null;
		        row.PreviousItem = _PreviousRow;
		        if (_PreviousRow != null)
			        _PreviousRow.NextItem = row;
		        _PreviousRow = row;
		        if (_FirstRow == null)
			        _FirstRow = row;
		        _LastRow = row;
	        }
            // Children stay visible only while every ancestor is expanded, unless the hierarchy is
            // hidden.
            if (row.Items != null)
            {
                foreach(TreeGridRow child in row.Items)
			        PlaceRow(child, isVisible && (row.IsExpanded || !_ShowHierarchy));
	        }
        }

        //**************************
        //* Events
        //**************************

        private void _VBar_Scroll(object sender, ScrollEventArgs e)
        {
            // _VBar.Value still holds the old position here; the bar, or the wheel handler, stores
            // the new value afterwards. Moving down shifts the pixels up by the difference and
            // repaints the exposed bottom strip.
            if (e.NewValue > _VBar.Value)
            {
                int value = e.NewValue - _VBar.Value;
                RECT rect;
                rect.left = 0;
                rect.top = 0;
                rect.right = _Grid.ClientSize.Width;
                rect.bottom = _Grid.ClientSize.Height;
                ScrollWindow(_Grid.Handle, 0, -value, ref rect, ref rect);

                // Now invalidate the rectangle
                _Grid.Invalidate(new Rectangle(0, _Grid.ClientSize.Height - value,
                    _Grid.ClientSize.Width, _Grid.ClientSize.Height));
            }
            else if (e.NewValue < _VBar.Value)
            {
                // Moving up shifts the pixels down and repaints a strip at the top one pixel
                // taller than the shift.
                int value = _VBar.Value - e.NewValue;
                RECT rect;
                rect.left = 0;
                rect.top = 0;
                rect.right = _Grid.ClientSize.Width;
                rect.bottom = _Grid.ClientSize.Height;
                ScrollWindow(_Grid.Handle, 0, value, ref rect, ref rect);

                // Now invalidate the rectangle
                _Grid.Invalidate(new Rectangle(0, 0, _Grid.ClientSize.Width, value+1));
            }
        }
        private void _HBar_Scroll(object sender, ScrollEventArgs e)
        {
	        // Same scheme as the vertical handler, along the x axis, with the old position still
	        // in _HBar.Value.
	        if (e.NewValue > _HBar.Value)
            {
                int value = e.NewValue - _HBar.Value;
                RECT rect;
                rect.left = 0;
                rect.top = 0;
                rect.right = _Grid.ClientSize.Width;
                rect.bottom = _Grid.ClientSize.Height;
                ScrollWindow(_Grid.Handle, -value, 0, ref rect, ref rect);

                // Now invalidate the rectangle
                _Grid.Invalidate(new Rectangle(_Grid.ClientSize.Width - value, 0,
                    _Grid.ClientSize.Width, _Grid.ClientSize.Height));
            }
	        else if (e.NewValue < _HBar.Value)
            {
                int value = _HBar.Value - e.NewValue;
                RECT rect;
                rect.left = 0;
                rect.top = 0;
                rect.right = _Grid.ClientSize.Width;
                rect.bottom = _Grid.ClientSize.Height;
                // Moving left shifts the pixels right and repaints the exposed left strip.
                ScrollWindow(_Grid.Handle, value, 0, ref rect, ref rect);

                // Now invalidate the rectangle
                _Grid.Invalidate(new Rectangle(0, 0, value+1, _Grid.ClientSize.Height));
            }
        }
        private void TreeGrid_Resize(object sender, EventArgs e)
        {
            HandleTreeGrid_Resize();
        }
        /// <summary>
        /// When docked fill, left or right, the grid spans the control and the fill button covers
        /// any header space right of the columns. Otherwise the grid is only as wide as the
        /// columns. In both cases the grid height is what remains under the header and offset.
        /// </summary>
        private void HandleTreeGrid_Resize()
        {
	        if (Dock == DockStyle.Fill ||
		        Dock == DockStyle.Right ||
		        Dock == DockStyle.Left)
	        {
                // The header is at least as wide as the control so the fill button has room.
                _Header.Width = Math.Max(Width, _HeaderWidth);
		        _Grid.Width = Width;
		        _Grid.Height = Height - _HeaderHeight - _VerticalOffset;
                if (Width > _HeaderWidth)
                {
                    _FillButton.Location = new Point(_HeaderWidth, 0);
                    _FillButton.Height = _HeaderHeight;
                    _FillButton.Width = Width - _HeaderWidth;
                    _FillButton.Visible = true;
                }
                else
                    _FillButton.Visible = false;
	        }
	        else
	        {
		        _Grid.Width = _HeaderWidth;
		        _Grid.Height = Height - _HeaderHeight - _VerticalOffset;
	        }
	        // Scroll bars depend on the new panel sizes, so they are adjusted last.
	        AdjustScrollBars();
	        _Grid.Invalidate();
        }
        /// <summary>
        /// Repaints the selected row's area, since its fill switches between highlight and gray
        /// with focus.
        /// </summary>
        private void TreeGrid_FocusChanged(object sender, EventArgs e)
        {
	        if (_SelectedItem != null)
		        _Grid.Invalidate(_SelectedItem.Bounds);
        }

        private void TreeGrid_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// The unit scale is global state; when it changes, this paint runs a full layout, since
        /// units columns change their text and widths. Otherwise it only switches between the
        /// override message and the grid.
        /// </summary>
        private void TreeGrid_Paint(object sender, PaintEventArgs e)
        {
            if (UnitScale.CurrentScale != _UnitScale)
            {
                _UnitScale = UnitScale.CurrentScale;
                ResizeAndRedraw();
            } 
            else
            {
                try
                {
                    // The override is active whenever the label holds any text.
                    bool isOverridden = _OverrideLabel.Text != null && _OverrideLabel.Text.Length > 0;
                    _Grid.Visible = !isOverridden;
                    _Header.Visible = !isOverridden;
                    _Override.Visible = isOverridden;
                    if (isOverridden)
                    {
                        _HBar.Visible = !isOverridden;
                        _VBar.Visible = !isOverridden;
                    }
                    else
                    {
                        // With the grid shown, bars follow the flags from the last
                        // AdjustScrollBars.
                        _HBar.Visible = _HBarEnabled;
                        _VBar.Visible = _VBarEnabled;
                    }
                } catch (Exception)
                {
                    // Just continue, the main window was not initializled exception
                }
            }
        }

        /// <summary>
        /// Clears the tree grid of all Rows
        /// </summary>
        public void ClearRows()
        {
            // Clearing the selection raises SelectionChanged with a null row, and the relayout
            // empties the display.
            _Rows.Clear();
            _RowCount = 0;
            _LinearRowsDirty = true;
            SetSelectedItem(null);
            ResizeAndRedraw();
        }

        /// <summary>
        /// Clears the tree grid of all Columns
        /// </summary>
        public void ClearColumns()
        {
            // The fill button is re-added because clearing the header removed it with the column
            // buttons. The identifier map is left as it is; AddColumn overwrites an entry when its
            // identifier is reused.
            _Header.Controls.Clear();
            _Header.Controls.Add(_FillButton);
            _OrderedColumns.Clear();
            _Columns.Clear();
        }

        /// <summary>
        /// Works out which displayed columns touch the clip area, then paints every top-level
        /// subtree. firstColumn counts columns ending left of the clip; lastColumn counts those
        /// ending left of the clip's right edge, which is the index of the column containing that
        /// edge.
        /// </summary>
        private void _Grid_Paint(object sender, PaintEventArgs e)
        {
	        Point offset = new Point(-_HBar.Value, -_VBar.Value);
	        int firstColumn = 0;
            int lastColumn = 0;

            // Example: right edges 67, 187, 267 and a clip from 100 to 200 give firstColumn 1 and
            // lastColumn 2, so only columns 1 and 2 are drawn.
            foreach(TreeGridColumn column in _OrderedColumns)
            {
                if (column.Button.Right + offset.X < e.ClipRectangle.Left)
                    firstColumn++;
                if (column.Button.Right + offset.X < e.ClipRectangle.Right)
                    lastColumn++;
            }

            // PaintRow skips rows outside the clip but still recurses into their children.
            foreach(TreeGridRow row in _Rows)
                PaintRow(row, e, firstColumn, lastColumn, offset);

            if (_Rows.Count > 0)
            {
                // Top and right border lines of the grid, drawn only when there are rows.
                e.Graphics.DrawLine(Pens.Gray, 0, 0, _HeaderWidth - _HBar.Value - 0, 0);
                e.Graphics.DrawLine(Pens.Gray, _HeaderWidth - 1, 0, _HeaderWidth - 1 - _HBar.Value, _GridHeight - _VBar.Value - 1);
            }
        }
        /// <summary>
        /// Paints one row and then its displayed children. Rows outside the clip, and parents while
        /// the hierarchy is hidden, are skipped but their children are still visited.
        /// </summary>
        private void PaintRow(TreeGridRow row, PaintEventArgs e, int firstColumn, int lastColumn,
            Point offset)
        {
            // lastColumn can equal the column count when the clip reaches past the last column, so
            // it is clamped to the last index.
            if (lastColumn >= _OrderedColumns.Count)
                lastColumn = _OrderedColumns.Count - 1;
	        Brush textBrush;
	        Rectangle bounds = row.Bounds;
            bounds.Offset(offset);
	        if (e.ClipRectangle.IntersectsWith(bounds) && (_ShowHierarchy || row.Items == null))
	        {
	        // Draw the rectangle
		        if (_SelectedItem == row)
		        {
			        // Selected rows use the system highlight while the control has focus and gray
			        // otherwise; a row may supply its own text brush for either state.
			        if (Focused)
				        e.Graphics.FillRectangle(SystemBrushes.Highlight, bounds);
			        else
				        e.Graphics.FillRectangle(Brushes.Gray, bounds);
			        if (row.HighlightSelectBrush != null)
				        textBrush = row.HighlightSelectBrush;
			        else
				        textBrush = SystemBrushes.HighlightText;
		        }
		        else
		        {
			        e.Graphics.FillRectangle(SystemBrushes.Window, bounds);
			        if (row.HighlightBrush != null)
				        textBrush = row.HighlightBrush;
			        else
				        textBrush = SystemBrushes.ControlText;
		        }

		        // Draw the items
		        Rectangle rectangle = new Rectangle();
		        // Each cell rectangle takes its left and width from the column's header button and
		        // its top and height from the row, then is shifted by the scroll values.
		        for (int columnIndex=firstColumn; columnIndex<=lastColumn; columnIndex++)
		        {
			        rectangle.X = ((TreeGridColumn)_OrderedColumns[columnIndex]).Button.Left;
			        rectangle.Y = row.Top;
			        rectangle.Width = ((TreeGridColumn)_OrderedColumns[columnIndex]).Button.Width;
			        rectangle.Height = row.Height;
                    rectangle.Offset(offset);
			        DrawItem(row, ((TreeGridColumn)_OrderedColumns[columnIndex]).Identifier,
				        rectangle, e.Graphics, textBrush);
		        }
	        }

	        // Go through the children
	        if (row.Items != null && (row.IsExpanded || !_ShowHierarchy))
            {
                foreach(TreeGridRow child in row.Items)
			        PaintRow(child, e, firstColumn, lastColumn, offset);
	        }
        }
        /// <summary>
        /// Expands every row with children and relayouts. Unlike user toggles, this does not raise
        /// HierarchyChanged.
        /// </summary>
        public void ExpandAll()
        {
	        // Now go through the rows and expand them all
	        foreach(TreeGridRow row in _Rows)
		        ExpandAllHelper(row, true);
            ResizeAndRedraw();
        }
        /// <summary>
        /// Only rows with children get their expanded state set, and the recursion stops at leaves.
        /// </summary>
        private void ExpandAllHelper(TreeGridRow row, bool expand)
        {
	        if (row.Items != null)
	        {
		        row.IsExpanded = expand;
                foreach(TreeGridRow child in row.Items)
			        ExpandAllHelper(child, expand);
	        }
        }
        /// <summary>
        /// Collapses every row with children and relayouts, again without raising HierarchyChanged.
        /// </summary>
        public void CollapseAll()
        {
	        // Now go through the rows and collapse them all
	        foreach(TreeGridRow row in _Rows)
		        ExpandAllHelper(row, false);
            ResizeAndRedraw();
        }

        /// <summary>
        /// The grid's mouse-down is passed on as the control's own MouseDown, so handlers on the
        /// control see grid clicks.
        /// </summary>
        private void _Grid_MouseDown(object sender, MouseEventArgs e)
        {
	        OnMouseDown(e);

	        // Only the left button selects, toggles or follows links.
	        if (e.Button == MouseButtons.Left)
	        {
		        // We have to select the window, since we aren't autoselecting this window
		        this.Focus();

		        // Traverse the entire grid to find the row that fits the point
		        for (TreeGridRow row = _FirstRow; row != null; row = row.NextItem)
		        {
                    // Only rows in the displayed chain are tested, with bounds shifted into panel
                    // coordinates.
                    Rectangle bounds = row.Bounds;
                    bounds.Offset(-_HBar.Value, -_VBar.Value);
			        if (bounds.Contains(e.X, e.Y))
			        {
				        SetSelectedItem(row);

                        if (row.Items != null)
                        {
					        // See if the point is somewhere near the +/- icon
                            int x = (row.TreeFlags & _OffsetMask) - _HBar.Value;
                            // The icon hit area is the 9 by 9 square within 4 px of the tree line
                            // and the row's middle.
                            int middle = (bounds.Top + bounds.Bottom) / 2;
					        if (Math.Abs(e.X - x) <= 4 && Math.Abs(e.Y-middle) <= 4)
					        {
						        // Toggle the item
						        row.IsExpanded = !row.IsExpanded;

						        // Redo all the sizes
                                ResizeAndRedraw();
						        // The toggle must be followed by a relayout, since row positions
						        // and the displayed chain change.
						        OnHierarchyChanged(EventArgs.Empty);
					        }
				        }


                        // See if they clicked a link column
                        if (_HasLinkColumn)
                        {
                            // The pointer is moved back into unscrolled header coordinates and
                            // matched against button spans; the first column found decides, and
                            // only a link column raises LinkClicked.
                            int column = e.X + _HBar.Value;
                            foreach(TreeGridColumn item in _Columns)
                                if (item.Button.Left <= column && item.Button.Right > column)
                                {
                                    if (item.Type == TreeGridColumnType.Link)
                                    {
                                        OnLinkClicked(row, item);
                                    }
                                    break;
                                }
                        }
				        // Only the first row containing the point is handled.
				        break;
			        }
		        }
	        }
        }
        /// <summary>
        /// After a displayed column's values change, measures its widest cell across all rows,
        /// collapsed ones included. If that no longer fits the button, everything is relaid out;
        /// otherwise only the column's strip is repainted. An identifier not among the displayed
        /// columns does nothing.
        /// </summary>
        public void InvalidateColumn(int ID)
        {
            int maxWidth;
            Rectangle clip;
            foreach(TreeGridColumn column in _OrderedColumns)
            {
                if (column.Identifier == ID)
                {
                    maxWidth = 0;
                    foreach(TreeGridRow row in _Rows)
                        maxWidth = Math.Max(FindColumnWidth(column, row), maxWidth);
                    if (maxWidth > column.Button.Width)
                    {
                        // we have to resize everything
                        ResizeAndRedraw();
                    }
                    else
                    {
                        clip = new Rectangle();
                        clip.X = column.Button.Location.X - _HBar.Value;
                        clip.Y = 0;
                        // One extra pixel covers the grid line drawn at the column's right edge.
                        clip.Width = column.Button.Width + 1;
                        clip.Height = _Grid.Height;
                        _Grid.Invalidate(clip);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the hand cursor over a link column and the default cursor elsewhere. Nothing
        /// happens unless the last layout found a link column.
        /// </summary>
        private void _Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_HasLinkColumn)
                return;

            int x = e.X + _HBar.Value;
            foreach(TreeGridColumn column in _Columns)
            {
                // Button spans are in unscrolled coordinates, so the pointer's x has the
                // horizontal scroll added first.
                if (column.Button.Left <= x && column.Button.Right > x)
                {
                    if (column.Type == TreeGridColumnType.Link &&
                        _LastRow != null && _LastRow.Bounds.Bottom > e.Y - _VBar.Value)
                        _Grid.Cursor = Cursors.Hand;
                    else
                        _Grid.Cursor = Cursors.Default;
                    return;
                }
            }

            _Grid.Cursor = Cursors.Default;
        }

        private void TreeGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down move along the displayed chain, and Down never moves onto the summary
            // row. Right and Left expand or collapse the selected row. Home and End jump to the
            // chain's ends, End stopping before the summary row. PageDown and PageUp move up to 10
            // rows.
            switch (e.KeyData)
            {
                case Keys.Up:
                    if (SelectedItem != null && SelectedItem.PreviousItem != null)
                    {
                        SetSelectedItem(SelectedItem.PreviousItem);
                        MakeVisible(SelectedItem);
                    }
                    break;
                case Keys.Down:
                    if (SelectedItem != null && SelectedItem.NextItem != null &&
                        SelectedItem.NextItem != _SummaryRow)
                    {
                        SetSelectedItem(SelectedItem.NextItem);
                        MakeVisible(SelectedItem);
                    }
                    break;
                case Keys.Right:
                    if (SelectedItem != null && SelectedItem.Items != null &&
                        !SelectedItem.IsExpanded)
                    {
                        // After expanding, layout must run before MakeVisible, because MakeVisible
                        // reads the row's new bounds.
                        SelectedItem.IsExpanded = true;
                        ResizeAndRedraw();
                        MakeVisible(SelectedItem);
                        OnHierarchyChanged(EventArgs.Empty);
                    }
                    break;
                case Keys.Left:
                    if (SelectedItem != null && SelectedItem.Items != null &&
                        SelectedItem.IsExpanded)
                    {
                        SelectedItem.IsExpanded = false;
                        ResizeAndRedraw();
                        MakeVisible(SelectedItem);
                        OnHierarchyChanged(EventArgs.Empty);
                    }
                    break;
                case Keys.Home:
                    if (SelectedItem != null)
                    {
                        TreeGridRow row = SelectedItem;
                        while (row.PreviousItem != null)
                            row = row.PreviousItem;
                        // Assigning SelectedItem goes through SetSelectedItem, so the rows repaint
                        // and SelectionChanged fires.
                        SelectedItem = row;
                        MakeVisible(SelectedItem);
                    }
                    break;
                case Keys.End:
                    if (SelectedItem != null)
                    {
                        TreeGridRow row = SelectedItem;
                        while (row.NextItem != null && row.NextItem != _SummaryRow)
                            row = row.NextItem;
                        SelectedItem = row;
                        MakeVisible(SelectedItem);
                    }
                    break;
                case Keys.PageDown:
                    if (SelectedItem != null)
                    {
                        TreeGridRow row = SelectedItem;
                        // Stops early at either end of the chain; 10 rows is the page size here
                        // regardless of the view height.
                        for (int i=0; i<10; i++)
                            if (row.NextItem != null)
                                row = row.NextItem;
                        SelectedItem = row;
                        MakeVisible(SelectedItem);
                   }
                    break;
                case Keys.PageUp:
                    if (SelectedItem != null)
                    {
                        TreeGridRow row = SelectedItem;
                        for (int i = 0; i < 10; i++)
                            if (row.PreviousItem != null)
                                row = row.PreviousItem;
                        SelectedItem = row;
                        MakeVisible(SelectedItem);
                   }
                    break;
            }
        }

        /// <summary>
        /// Arrow keys are taken as command keys and would not reach KeyDown, so they are routed to
        /// the KeyDown handler here and reported as handled. Other keys reach KeyDown normally.
        /// </summary>
        protected override bool ProcessCmdKey( ref Message msg, Keys keyData )
        {
            switch (keyData)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    TreeGrid_KeyDown( null, new KeyEventArgs( keyData ) );
                    return true;
            }

            return base.ProcessCmdKey( ref msg, keyData );
        }
        /// <summary>
        /// The preceding mouse-down has already selected the row, so a double-click toggles that
        /// row when it has children.
        /// </summary>
        private void _Grid_DoubleClick(object sender, EventArgs e)
        {
            if (SelectedItem != null && SelectedItem.Items != null)
            {
                SelectedItem.IsExpanded = !SelectedItem.IsExpanded;
                ResizeAndRedraw();
                OnHierarchyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turning the hierarchy off expands every row, so all leaves get placed; turning it back
        /// on leaves them expanded. The relayout runs in both cases, and the selection is brought
        /// into view only after turning it on.
        /// </summary>
        public void ShowHierarchy(bool showHierarchy)
        {
	        if (_ShowHierarchy != showHierarchy)
	        {
		        _ShowHierarchy = showHierarchy;
		        if (!_ShowHierarchy)
		        {
			        // Expand all the rows
			        foreach(TreeGridRow row in _Rows)
				        ExpandAllHelper(row, true);
		        }
		        ResizeAndRedraw();
                OnHierarchyChanged(EventArgs.Empty);
                if (_ShowHierarchy && SelectedItem != null)
                    MakeVisible(SelectedItem);
	        }
        }

        private void TreeGrid_MouseWheel(object sender, MouseEventArgs e)
        {
            if (_VBar.Visible)
            {
                // A standard notch has a delta of 120: with 3 scroll lines one notch gives 3
                // lines, and a positive delta scrolls up.
                int lines = ((SystemInformation.MouseWheelScrollLines * e.Delta) / 120);
                // Each line is the first displayed row's height: value 200, height 16 and 3 lines
                // give 200 - 48 = 152 before clamping.
                int value = _VBar.Value - lines*_FirstRow.Height;
                value = Math.Min(value, _VBar.Maximum - _VBar.LargeChange);
                value = Math.Max(value, _VBar.Minimum);
                ScrollEventArgs change = new ScrollEventArgs(ScrollEventType.ThumbTrack, value);
                // The scroll handler runs before Value is set, because it shifts the pixels by the
                // difference from the old value.
                _VBar_Scroll(sender, change);
                _VBar.Value = value;
            }
        }

        /// <summary>
        /// Shows the UI that lets the user change the columns being shown
        /// </summary>
        /// <returns>The array containing column order and visibility</returns>
        public int[] ShowSelectColumnsUI(int[] defaultColumns)
        {
            // We are given default columns to show; put a button on the tree that can get these columns back
            ColumnSelect select = new ColumnSelect(this, defaultColumns);
            // On OK the chosen order is applied and returned; on cancel nothing changes and null
            // is returned.
            if (select.ShowDialog(this) == DialogResult.OK)
            {
                SetColumnOrder(select.ColumnOrder);
                return (select.ColumnOrder);
            }
            else
                return null;
        }
        public int[] ShowSelectColumnsUI()
        {
            return ShowSelectColumnsUI(null);
        }

        /// <summary>
        /// Puts the entire grid into a stream in comma-delimited format.
        /// </summary>
        /// <param name="outStream">TextWriter to which we will write.</param>
        /// <param name="exportLeavesOnly">True if only leaves are exported.</param>
        public void ExportToCSV(TextWriter outStream, bool exportLeavesOnly)
        {
            // Put the headers in
            foreach (TreeGridColumn column in _OrderedColumns)
                outStream.Write(column.Label.Replace("\r\n", " ").Replace("\n", " ") + ",");
            // Each header label has its line breaks replaced with spaces and is followed by a
            // comma, so every line ends with a trailing comma.
            outStream.Write("\n");

            // Export each row; we expect that we can, at any time,
            // get a path to this row.
            foreach (TreeGridRow row in _Rows)
                ExportToCSVHelper(row, "", outStream, exportLeavesOnly);
        }
        /// <summary>
        /// Traverses the tree depth first, collecting a path to each
        /// node on its way down.
        /// </summary>
        /// <param name="root">Root to traverse</param>
        /// <param name="path">The path to the current level of the tree.</param>
        /// <param name="outStream">The TextWriter to export to.</param>
        /// <param name="exportLeavesOnly">Flag to export only the leaves (no high levels)</param>
        private void ExportToCSVHelper(TreeGridRow root, string path, TextWriter outStream,
            bool exportLeavesOnly)
        {
            // The path is the parent's path plus "/" and the row's value from column identifier 0,
            // which must be a string: A containing B gives "/A/B". Children are written before
            // their parent, and all rows are exported whether expanded or not.
            string name = path + "/" + (string)root.GetValue(0);
            if (root.Items != null)
            {
                // Stream this guy down
                foreach (TreeGridRow child in root.Items)
                    ExportToCSVHelper(child, name, outStream, exportLeavesOnly);
                // With exportLeavesOnly, rows that have children add only to the paths of their
                // descendants.
                if (!exportLeavesOnly)
                    ExportRowToCSV(root, name, outStream);
            }
            else
            {
                ExportRowToCSV(root, name, outStream);
            }
        }

        /// <summary>
        /// Exports a row in csv; looks at the _OrderedColumns for the order information
        /// </summary>
        /// <param name="row">The row to export</param>
        /// <param name="name">The path to the TreeGridRow item</param>
        /// <param name="outStream">The stream to which we export</param>
        private void ExportRowToCSV(TreeGridRow row, string name, TextWriter outStream)
        {
            // Writes the displayed columns in order, each followed by a comma. Null cells and NaN
            // floats leave the field empty. The tree column writes the path instead of the cell
            // text, and color cells write the brush's ToString.
            object value;
            float fvalue;
            Brush fColor;
            foreach (TreeGridColumn column in _OrderedColumns)
            {
                value = row.GetValue(column.Identifier);
                if (value != null)
                {
                    switch (column.Type)
                    {
                        case TreeGridColumnType.Tree:
                            outStream.Write(CsvField(name));
                            break;
                        case TreeGridColumnType.String:
                        case TreeGridColumnType.Link:
                        case TreeGridColumnType.RightString:
                            outStream.Write(CsvField((string)value)); break;
                        case TreeGridColumnType.Integer:
                            outStream.Write(((int)value).ToString()); break;
                        case TreeGridColumnType.Float0:
                            fvalue = (float)value;
                            // "f0" has no thousands separators, so the numbers need no quoting.
                            if (!float.IsNaN(fvalue)) outStream.Write(fvalue.ToString("f0")); break;
                        case TreeGridColumnType.Color:
                            fColor = (Brush)value;
                            outStream.Write(fColor.ToString());
                            break;
                        case TreeGridColumnType.Units:
                            fvalue = (float)value * UnitScale.CurrentScale;
                             if (!float.IsNaN(fvalue)) outStream.Write(fvalue.ToString("f0")); break;
                        case TreeGridColumnType.Float:
                            fvalue = (float)value;
                            if (!float.IsNaN(fvalue)) outStream.Write(fvalue.ToString("G")); break;
                    }
                }
                outStream.Write(",");
            }
            outStream.Write("\n");
        }

        /// <summary>
        /// Quotes a field that holds a comma, a quote or a line break, doubling its quotes
        /// </summary>
        private static string CsvField(string text)
        {
            // Text without a comma, quote or line break is written as is. Otherwise it is quoted
            // and its quotes doubled: say "hi" becomes "say ""hi""".
            if (text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0)
                return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Scrolls the header when the scrollbar is scrolled
        /// </summary>
        private void _HBar_ValueChanged(object sender, EventArgs e)
        {
            // Moves the header panel left by the scroll amount so the column buttons stay over
            // their cells.
            _Header.Left = -_HBar.Value;
        }

        /// <summary>
        /// Copies all the data to windows clipboard, in text format for reading elsewhere
        /// </summary>
        public void CopyGrid()
        {
            // The whole tree goes to the clipboard as padded text; true keeps it there after the
            // application exits.
            StringWriter stream = new StringWriter();
            ExportToString(stream);
            Clipboard.SetDataObject(stream.ToString(), true);
        }

        /// <summary>
        /// Exports the entire tree to string format, in columns that attempt to
        /// match the column sizes on screen.
        /// </summary>
        /// <param name="outStream">The stream to which we write string data</param>
        public void ExportToString(TextWriter outStream)
        {
            // Put the headers in
            int[] Widths = new int[_OrderedColumns.Count];
            // Each column's width is its longest cell text or its label, whichever is longer, plus
            // 1: Chars 12 and label "Name" give 13. Chars comes from the last layout, which
            // counted only displayed rows.
            int i = 0;
            foreach (TreeGridColumn column in _OrderedColumns)
            {
                string s = column.Label.Replace("\r\n", " ").Replace("\n", " ");
                Widths[i] = Math.Max(column.Chars, s.Length) + 1;
                outStream.Write(s.PadRight(Widths[i++]) + "\t");
            }
            outStream.Write("\n");

            // Export each row; we expect that we can, at any time,
            // get a path to this row.
            foreach (TreeGridRow row in _Rows)
                ExportToStringHelper(row, outStream, Widths);
        }
        /// <summary>
        /// Traverses the tree depth first, writing each row
        /// on its way down.
        /// </summary>
        /// <param name="root">Root to traverse</param>
        /// <param name="outStream">The TextWriter to export to.</param>
        /// <param name="Widths">The array containing the widths for each column.</param>
        private void ExportToStringHelper(TreeGridRow root, TextWriter outStream, int[] Widths)
        {
            // Pre-order, parent before children, including collapsed rows.
            ExportRowToString(root, outStream, Widths);
            if (root.Items != null)
            {
                // Stream this guy down
                foreach (TreeGridRow child in root.Items)
                    ExportToStringHelper(child, outStream, Widths);
            }
        }

        /// <summary>
        /// Exports a row as text; looks at the _OrderedColumns for the order information
        /// </summary>
        /// <param name="row">The row to export</param>
        /// <param name="outStream">The stream to which we export</param>
        /// <param name="Widths">The array containing the widths for each column.</param>
        private void ExportRowToString(TreeGridRow row, TextWriter outStream, int[] Widths)
        {
            outStream.Write(GetRowString(row, Widths));
        }

        /// <summary>
        /// Copies the selected row to the systems copy buffer, in text format
        /// </summary>
        public void Copy()
        {
            // With no selection this does nothing.
            if (_SelectedItem == null)
                return;
            // Null widths select the compact form: values separated by spaces, with "- " for empty
            // cells.
            string stream = GetRowString(_SelectedItem, null);
            Clipboard.SetDataObject(stream, true);
        }
        /// <summary>
        /// Converts a given row to a string, back containing the padding widths
        /// for that row.
        /// </summary>
        /// <param name="row">Row to convert</param>
        /// <param name="Widths">An array of columncount widths required for padding</param>
        /// <returns>The text of the row</returns>
        public string GetRowString(TreeGridRow row, int[] Widths)
        {
            // With widths, each value is padded to its column width and followed by a tab;
            // without, values are space-separated. Number cells must not be null, since they are
            // unboxed before the NaN test; color cells and NaN values produce no text.
            StringBuilder result = new StringBuilder();
            int i = 0;
            foreach (TreeGridColumn column in _OrderedColumns)
            {
                int Column = (int)_IDToOrdinal[column.Identifier];
                string str = null;
                switch (column.Type)
                {
                    case TreeGridColumnType.Tree:
                    case TreeGridColumnType.String:
                    case TreeGridColumnType.Link:
                    case TreeGridColumnType.RightString:
                        // String cells are cast directly, so a null cell gives null text and is
                        // treated as empty below.
                        str = (string)row.Cell[Column];
                        break;
                    case TreeGridColumnType.Integer:
                        if (row.Cell[Column] != null)
                            str = ((int)row.Cell[Column]).ToString();
                        break;
                    case TreeGridColumnType.Float0:
                        if (!float.IsNaN((float)row.Cell[Column]))
                            str = ((float)row.Cell[Column]).ToString("n0");
                        break;
                    case TreeGridColumnType.Units:
                        if (!float.IsNaN((float)row.Cell[Column]))
                            str = ((float)row.Cell[Column] * UnitScale.CurrentScale).ToString("n0");
                        break;
                    case TreeGridColumnType.Float:
                        if (!float.IsNaN((float)row.Cell[Column]))
                            str = ((float)row.Cell[Column]).ToString("G");
                        break;
                }
                // The widths array must have one entry per displayed column, in the same order.
                if (Widths != null)
                {
                    if (str == null)
                        result.Append(String.Empty.PadRight(Widths[i++]));
                    else
                        result.Append(str.PadRight(Widths[i++]));
                    result.Append("\t");
                }
                else
                {
                    if (str == null)
                        result.Append("- ");
                    else
                    {
                        result.Append(str);
                        result.Append(" ");
                    }
                }
            }
            result.Append("\n");
            return result.ToString();
        }

        /// <summary>
        /// Recalculates Statistics for a certain column
        /// Takes into account the SummaryRow, which can avoid a lot of computation
        /// This method is the proper entry point: It sets up summary row, and
        /// calls recursively.
        /// </summary>
        /// <param name="columnID">The Column To Calculate</param>
        public void CalculateColumn(int columnID)
        {
            // The identifier must be registered, or the ordinal lookup fails. Columns with no
            // statistic return at once.
            int Column = (int)_IDToOrdinal[columnID];
            TreeGridColumn column = (TreeGridColumn)_Columns[Column];
            
            if (column.CalcType == TreeGridCalcType.None)
                return;

            // With a summary row, every other top-level row is made its child for the duration of
            // the calculation, so the summary row receives the statistic over the whole grid; the
            // children are then removed and RowCount put back to its value from before.
            if (_SummaryRow != null)
            {
                // Save the row count, then calculate the stats in the last row
                int count = _RowCount;
                foreach (TreeGridRow row in _Rows)
                {
                    if (row != _SummaryRow)
                        _SummaryRow.AddChild(row);
                }

                CalculateColumnRow(_SummaryRow, column);
                _SummaryRow.RemoveChildren();
                _RowCount = count;
                
            }
            else
            {
                // Without a summary row, each top-level subtree is computed separately.
                foreach (TreeGridRow row in _Rows)
                {
                    CalculateColumnRow(row, column);
                }
            }
        }

        /// <summary>
        /// Recursively calculated the stats for each column
        /// </summary>
        /// <param name="row">Row for which to calculate stats</param>
        /// <param name="column">Column for which to calculate stats</param>
        private void CalculateColumnRow(TreeGridRow row, TreeGridColumn column)
        {
            // Children are computed before their parent, so a parent's minimum, maximum or sum is
            // taken from its children's updated values.
            if (row.Items != null)
            {
                foreach (TreeGridRow child in row.Items)
                {
                    CalculateColumnRow(child, column);
                }
            }

            switch (column.CalcType)
            {
                case TreeGridCalcType.Custom:
                    if (column.CustomCalc != null)
                        column.CustomCalc(row);
                    break;
                // Fills the parent with the smallest non-NaN child value, but only when the
                // parent's own value is NaN.
                case TreeGridCalcType.MinNoOverwrite:
                    if (row.Items != null)
                    {
                        float value, min = float.MaxValue;
                        foreach (TreeGridRow child in row.Items)
                        {
                            value = (float)child.GetValue(column.Identifier);
                            if (!float.IsNaN(value)) min = Math.Min(min, value);
                        }
                        // A minimum still at float.MaxValue means every child was NaN, so the row
                        // is left unchanged.
                        if (min != float.MaxValue && float.IsNaN((float)row.GetValue(column.Identifier)))
                            row.SetValue(column.Identifier, min); 
                    }
                    break;
                case TreeGridCalcType.MaxNoOverwrite:
                    if (row.Items != null)
                    {
                        float value, max = float.MinValue;
                        foreach (TreeGridRow child in row.Items)
                        {
                            value = (float)child.GetValue(column.Identifier);
                            if (!float.IsNaN(value)) max = Math.Max(max, value);
                        }
                        if (max != float.MinValue && float.IsNaN((float)row.GetValue(column.Identifier)))
                            row.SetValue(column.Identifier, max);
                    }
                    break;
                // Replaces the parent's value whenever at least one child value is not NaN.
                case TreeGridCalcType.Min:
                    if (row.Items != null)
                    {
                        float value, min = float.MaxValue;
                        foreach (TreeGridRow child in row.Items)
                        {
                            value = (float)child.GetValue(column.Identifier);
                            if (!float.IsNaN(value)) min = Math.Min(min, value);
                        }
                        if (min != float.MaxValue)
                            row.SetValue(column.Identifier, min);
                    }
                    break;
                case TreeGridCalcType.Max:
                    if (row.Items != null)
                    {
                        float value, max = float.MinValue;
                        foreach (TreeGridRow child in row.Items)
                        {
                            value = (float)child.GetValue(column.Identifier);
                            if (!float.IsNaN(value)) max = Math.Max(max, value);
                        }
                        if (max != float.MinValue)
                            row.SetValue(column.Identifier, max);
                    }
                    break;
                // Each row, leaf or parent, gets the value of Column2 minus the value of Column1;
                // both must be floats.
                case TreeGridCalcType.Duration:
                    row.SetValue(column.Identifier, ((float)row.GetValue(column.Column2) -
                        (float)row.GetValue(column.Column1)));
                    break;
                case TreeGridCalcType.Sum:
                    if (row.Items != null)
                    {
                        // NaN children are skipped, and a parent whose children are all NaN gets
                        // 0: children 2, NaN and 5 give 7.
                        float sum = 0;
                        foreach (TreeGridRow child in row.Items)
                        {
                            float value = (float)child.GetValue(column.Identifier);
                            if (!float.IsNaN(value)) sum += value;
                        }
                        row.SetValue(column.Identifier, sum);
                    }
                    break;
            }
        }

        /// <summary>
        /// Recalculates any columns that have been marked dirty.  Main recalculate entry point
        /// while the application is running.
        /// </summary>
        public void UpdateDirtyColumns()
        {
            // Columns are recomputed in the order they were added, so a statistic that reads
            // another calculated column sees it up to date only if that column was added earlier.
            foreach (TreeGridColumn column in _Columns)
                if (column.Dirty)
                {
                    CalculateColumn(column.Identifier);
                    column.Dirty = false;
                }
        }

        /// <summary>
        /// Deletes a row from the tree.
        /// </summary>
        /// <param name="row">Tree row to delete</param>
        public void DeleteRow(TreeGridRow row)
        {
            // RowParent is set by the layout pass, so a child row is found in its parent only
            // after a ResizeAndRedraw. RowCount, the linear row cache, the selection and the
            // layout are not updated here; the caller must relayout before the change shows.
            if (row.RowParent != null)
                row.RowParent.Items.Remove(row);
            else
                _Rows.Remove(row);
        }
	}
}
