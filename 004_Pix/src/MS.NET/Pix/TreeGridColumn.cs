using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// A column of a TreeGrid: its header button, how its cells are drawn
	/// and how a parent row's value is calculated from its children.
	/// </summary>
	public class TreeGridColumn
	{
		public enum VisibilityType
		{
			Always,
			Never,
			Internal	// shown only in internal mode
		}
		public delegate void ColumnCalc(TreeGridRow row);

		// The header: a label drawn as a button (Mono draws no text on a
		// Button less than its font height plus 8 pixels high)
		private class HeaderButton : Label
		{
			protected override void OnPaint(PaintEventArgs e)
			{
				ControlPaint.DrawButton(e.Graphics, ClientRectangle, ButtonState.Normal);
				base.OnPaint(e);
			}
			// The grid sizes its headers from their text: a form's Load scaling (Mono's comes after the grid's layout) leaves them
			protected override void ScaleCore(float dx, float dy)
			{
			}
		}

		private int _Identifier;
		private string _UnitsLabel;
		private TreeGridColumnType _Type;
		private VisibilityType _Visibility;
		private Label _Button;
		private TreeGridCalcType _CalcType;
		private ColumnCalc _CustomCalc;
		private int _Column1;
		private int _Column2;

		public int Chars;				// widest cell, in characters
		public int FixedWidth = -1;		// header width when >= 0
		public bool Calculated;
		public bool Dirty;

		// column1 is the first operand column, or the ColumnCalc of a Custom column
		public TreeGridColumn(int identifier, string label, TreeGridColumnType type,
			VisibilityType vis, ContentAlignment align, string reference,
			TreeGridCalcType calcType, object column1, int column2)
		{
			_Identifier = identifier;
			_UnitsLabel = label;
			_Type = type;
			_Visibility = vis;
			_CalcType = calcType;
			_CustomCalc = column1 as ColumnCalc;
			if (column1 is int)
				_Column1 = (int)column1;
			_Column2 = column2;
			Dirty = calcType == TreeGridCalcType.Custom;	// calculated from the other columns once they are filled

			_Button = new HeaderButton();
			_Button.Text = label;
			_Button.TextAlign = align;
			_Button.Visible = false;
		}

		public int Identifier { get { return _Identifier; } }
		public string Label
		{
			get { return _Button.Text; }
			set { _Button.Text = value; }
		}
		public string UnitsLabel { get { return _UnitsLabel; } }
		public TreeGridColumnType Type { get { return _Type; } }
		public VisibilityType Visibility { get { return _Visibility; } }
		public Label Button { get { return _Button; } }
		public TreeGridCalcType CalcType { get { return _CalcType; } }
		public ColumnCalc CustomCalc { get { return _CustomCalc; } }
		public int Column1 { get { return _Column1; } }
		public int Column2 { get { return _Column2; } }

		public override string ToString()
		{
			return Label.Replace("\r\n", " ").Replace("\n", " ");
		}
	}
}
