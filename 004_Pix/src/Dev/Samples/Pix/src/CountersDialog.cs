/*
 * Lets the user choose which counters a SysMonView shows, and edit each one's scale and line
 * color. Counters from the view's catalogue appear in an inactive list, filtered by category and
 * by the internal flag. They move to or from the active list by button or double-click. The active
 * list's items, _Scales and _Colors are parallel lists that the add, remove and swap handlers keep
 * index-aligned. Apply hands the dialog to SysMonView.ApplyCounters, and the three public
 * properties expose the edited state. FloatBox filters keystrokes for the scale box,
 * GetDefaultColor picks an unused line color, and CounterEntryClass holds one counter's settings,
 * pens and sample buffer.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Dialog for System Monitor Counters
	/// </summary>
	public class CountersDialog : Form
	{
		/// <summary>
		/// The active counters list
		/// </summary>
		public ListBox ActiveCounters
		{
			get { return _ActiveCounterList; }
		}

		/// <summary>
		/// Scale per active counter, index-aligned with the ActiveCounters items.
		/// </summary>
		public ArrayList ActiveScales
		{
			get { return _Scales; }
		}

		/// <summary>
		/// Line color per active counter, stored as Color values and index-aligned with
		/// ActiveCounters.
		/// </summary>
		public ArrayList ActiveColors
		{
			get { return _Colors; }
		}

		#region Controls
		private GroupBox _InactiveGroup;
		private ComboBox _CategoryComboBox;
		private ListBox _InactiveCounterList;
		private GroupBox _ActiveGroupBox;
		private Button _AddButton;
		private Button _RemoveButton;
		private Button _UpButton;
		private Button _DownButton;
		private Button _Colorbutton;
		private Panel _ColorPanel;
		private FloatBox _Scale;
		private Label _ScaleLabel;
		private Button _CancelButton;
		private Button _ApplyButton;
		private Button _OKButton;
		private Label _CategoryLabel;
		private ListBox _ActiveCounterList;
		#endregion

		/// <summary>
		/// Entry i of _Scales and of _Colors belongs to item i of _ActiveCounterList, so every
		/// insert, removal or swap must touch all three lists.
		/// </summary>
		private ArrayList _Scales;
		private ArrayList _Colors;
		private SysMonView _SysMonView;

		/// <summary>
		/// Builds the layout only; the handlers for Up, Down, the scale box and the double-clicks
		/// are attached later, in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this._InactiveGroup = new GroupBox();
			this._CategoryLabel = new Label();
			this._InactiveCounterList = new ListBox();
			this._CategoryComboBox = new ComboBox();
			this._ActiveGroupBox = new GroupBox();
			this._ScaleLabel = new Label();
			this._Scale = new FloatBox();
			this._ColorPanel = new Panel();
			this._Colorbutton = new Button();
			this._DownButton = new Button();
			this._UpButton = new Button();
			this._ActiveCounterList = new ListBox();
			this._AddButton = new Button();
			this._RemoveButton = new Button();
			this._CancelButton = new Button();
			this._ApplyButton = new Button();
			this._OKButton = new Button();
			this._InactiveGroup.SuspendLayout();
			this._ActiveGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _InactiveGroup
			// 
			this._InactiveGroup.Controls.AddRange(new Control[] {
															  this._CategoryLabel,
															  this._InactiveCounterList,
															  this._CategoryComboBox});
			this._InactiveGroup.Location = new Point(8, 16);
			this._InactiveGroup.Name = "_InactiveGroup";
			this._InactiveGroup.Size = new Size(224, 392);
			this._InactiveGroup.TabIndex = 0;
			this._InactiveGroup.TabStop = false;
			this._InactiveGroup.Text = "Inactive Counters";
			// 
			// _CategoryLabel
			// 
			this._CategoryLabel.Location = new Point(8, 24);
			this._CategoryLabel.Name = "_CategoryLabel";
			this._CategoryLabel.Size = new Size(88, 16);
			this._CategoryLabel.TabIndex = 13;
			this._CategoryLabel.Text = "Category:";
			// 
			// _InactiveCounterList
			// 
			this._InactiveCounterList.Location = new Point(8, 72);
			this._InactiveCounterList.Name = "_InactiveCounterList";
			this._InactiveCounterList.SelectionMode = SelectionMode.MultiExtended;
			this._InactiveCounterList.Size = new Size(200, 303);
			this._InactiveCounterList.TabIndex = 1;
			this._InactiveCounterList.HorizontalScrollbar = true;    
			this._InactiveCounterList.SelectedIndexChanged += new EventHandler(_InactiveCounterList_SelectedIndexChanged);
			// 
			// _CategoryComboBox
			// 
			this._CategoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this._CategoryComboBox.Location = new Point(8, 40);
			this._CategoryComboBox.Name = "_CategoryComboBox";
			this._CategoryComboBox.Size = new Size(200, 21);
			this._CategoryComboBox.TabIndex = 0;
			// 
			// _ActiveGroupBox
			// 
			this._ActiveGroupBox.Controls.AddRange(new Control[] {
															   this._ScaleLabel,
															   this._Scale,
															   this._ColorPanel,
															   this._Colorbutton,
															   this._DownButton,
															   this._UpButton,
															   this._ActiveCounterList});
			this._ActiveGroupBox.Location = new Point(320, 16);
			this._ActiveGroupBox.Name = "_ActiveGroupBox";
			this._ActiveGroupBox.Size = new Size(344, 392);
			this._ActiveGroupBox.TabIndex = 1;
			this._ActiveGroupBox.TabStop = false;
			this._ActiveGroupBox.Text = "Active Counters";
			// 
			// _ScaleLabel
			// 
			this._ScaleLabel.Location = new Point(240, 256);
			this._ScaleLabel.Name = "_ScaleLabel";
			this._ScaleLabel.Size = new Size(88, 16);
			this._ScaleLabel.TabIndex = 12;
			this._ScaleLabel.Text = "Scale:";
			// 
			// _Scale
			// 
			this._Scale.Location = new Point(240, 272);
			this._Scale.Name = "_Scale";
			this._Scale.Size = new Size(84, 20);
			this._Scale.TabIndex = 11;
			this._Scale.Text = "";
			this._Scale.TextAlign = HorizontalAlignment.Right;
			// 
			// _ColorPanel
			// 
			this._ColorPanel.BackColor = Color.FromArgb(((Byte)(128)), ((Byte)(64)), ((Byte)(64)));
			this._ColorPanel.BorderStyle = BorderStyle.Fixed3D;
			this._ColorPanel.Location = new Point(240, 336);
			this._ColorPanel.Name = "_ColorPanel";
			this._ColorPanel.Size = new Size(84, 24);
			this._ColorPanel.TabIndex = 10;
			// 
			// _Colorbutton
			// 
			this._Colorbutton.FlatStyle = FlatStyle.System;
			this._Colorbutton.Location = new Point(240, 304);
			this._Colorbutton.Name = "_Colorbutton";
			this._Colorbutton.Size = new Size(84, 24);
			this._Colorbutton.TabIndex = 9;
			this._Colorbutton.Text = "Color ...";
			this._Colorbutton.Click += new EventHandler(_Colorbutton_Click);
			// 
			// _DownButton
			// 
			this._DownButton.FlatStyle = FlatStyle.System;
			this._DownButton.Location = new Point(240, 152);
			this._DownButton.Name = "_DownButton";
			this._DownButton.Size = new Size(84, 24);
			this._DownButton.TabIndex = 8;
			this._DownButton.Text = "Move Down";
			// 
			// _UpButton
			// 
			this._UpButton.FlatStyle = FlatStyle.System;
			this._UpButton.Location = new Point(240, 112);
			this._UpButton.Name = "_UpButton";
			this._UpButton.Size = new Size(84, 24);
			this._UpButton.TabIndex = 7;
			this._UpButton.Text = "Move Up";
			// 
			// _ActiveCounterList
			// 
			this._ActiveCounterList.Location = new Point(24, 72);
			this._ActiveCounterList.Name = "_ActiveCounterList";
			this._ActiveCounterList.SelectionMode = SelectionMode.MultiExtended;
			this._ActiveCounterList.Size = new Size(200, 303);
			this._ActiveCounterList.TabIndex = 1;
			this._ActiveCounterList.HorizontalScrollbar = true;
			this._ActiveCounterList.SelectedIndexChanged += new EventHandler(_ActiveCounterList_SelectedIndexChanged);
			// 
			// _AddButton
			// 
			this._AddButton.FlatStyle = FlatStyle.System;
			this._AddButton.Location = new Point(240, 128);
			this._AddButton.Name = "_AddButton";
			this._AddButton.Size = new Size(72, 24);
			this._AddButton.TabIndex = 6;
			this._AddButton.Text = "Add -->";
			this._AddButton.Click += new EventHandler(_AddButton_Click);
			// 
			// _RemoveButton
			// 
			this._RemoveButton.FlatStyle = FlatStyle.System;
			this._RemoveButton.Location = new Point(240, 168);
			this._RemoveButton.Name = "_RemoveButton";
			this._RemoveButton.Size = new Size(72, 24);
			this._RemoveButton.TabIndex = 7;
			this._RemoveButton.Text = "<-- Remove";
			this._RemoveButton.Click += new EventHandler(_RemoveButton_Click);
			// 
			// _CancelButton
			// 
			this._CancelButton.DialogResult = DialogResult.Cancel;
			this._CancelButton.FlatStyle = FlatStyle.System;
			this._CancelButton.Location = new Point(472, 424);
			this._CancelButton.Name = "_CancelButton";
			this._CancelButton.Size = new Size(84, 24);
			this._CancelButton.TabIndex = 8;
			this._CancelButton.Text = "Cancel";
			// 
			// _ApplyButton
			// 
			this._ApplyButton.FlatStyle = FlatStyle.System;
			this._ApplyButton.Location = new Point(568, 424);
			this._ApplyButton.Name = "_ApplyButton";
			this._ApplyButton.Size = new Size(84, 24);
			this._ApplyButton.TabIndex = 9;
			this._ApplyButton.Text = "Apply";
			this._ApplyButton.Click += new EventHandler(_ApplyButton_Click);
			// 
			// _OKButton
			// 
			this._OKButton.DialogResult = DialogResult.OK;
			this._OKButton.FlatStyle = FlatStyle.System;
			this._OKButton.Location = new Point(376, 424);
			this._OKButton.Name = "_OKButton";
			this._OKButton.Size = new Size(84, 24);
			this._OKButton.TabIndex = 10;
			this._OKButton.Text = "OK";
			// 
			// CountersDialog
			// 
			this.AcceptButton = this._OKButton;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.CancelButton = this._CancelButton;
			this.ClientSize = new Size(682, 462);
			this.Controls.AddRange(new Control[] {
												this._OKButton,
												this._ApplyButton,
												this._CancelButton,
												this._RemoveButton,
												this._AddButton,
												this._ActiveGroupBox,
												this._InactiveGroup});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "CountersDialog";
			this.ShowInTaskbar = false;
			this.Text = "System Monitor Counters";
			this._InactiveGroup.ResumeLayout(false);
			this._ActiveGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="activeCounters">The active counters</param>
		public CountersDialog(ArrayList activeCounters, SysMonView sysMonView)
		{
			// The parallel lists are created before any fill, because FillActiveCounters appends
			// to them.
			_SysMonView = sysMonView;
			_Scales = new ArrayList();
			_Colors = new ArrayList();
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
			#region Events
			// Both move buttons share one handler, which tells them apart by sender;
			// double-clicking a list item acts like Add or Remove.
			this._DownButton.Click += new EventHandler(MoveUpOrDown);
			this._UpButton.Click += new EventHandler(MoveUpOrDown);
			this._Scale.TextChanged += new EventHandler(_Scale_TextChanged);
			this._ActiveCounterList.DoubleClick += new EventHandler(_RemoveButton_Click);
			this._InactiveCounterList.DoubleClick += new EventHandler(_AddButton_Click);
			#endregion

			// Order matters: categories must exist before FillInactiveCounters reads the
			// selection, and the active list must be filled first so that its names are excluded
			// from the inactive list.
			this.FillCategory();
			this.FillActiveCounters(activeCounters);
			this.FillInactiveCounters();
			if (this._InactiveCounterList.Items.Count > 0)
				this._InactiveCounterList.SelectedIndex = 0;
			// Attached only after the initial fill, so FillCategory setting SelectedIndex does not
			// trigger an extra refill.
			this._CategoryComboBox.SelectedIndexChanged += new EventHandler(_CategoryComboBox_SelectedIndexChanged);
		}
		#endregion

		#region Initialization Methods
		/// <summary>
		/// Fills the list of active counters
		/// </summary>
		/// <param name="activeCounters">The active counters</param>
		private void FillActiveCounters(ArrayList activeCounters)
		{
			this._ActiveCounterList.Items.Clear();
			foreach(CounterEntryClass entry in activeCounters)
			{
				// Each entry adds one item to each of the three parallel lists, keeping their
				// indices in step.
				this._ActiveCounterList.Items.Add(entry.Name);
				this._Scales.Add(entry.Scale);
				this._Colors.Add(entry.LineColor);
			}
			// With no entries the selection event never fires, so the handler is called directly
			// to disable the scale and color controls.
			if (this._ActiveCounterList.Items.Count > 0)
				this._ActiveCounterList.SelectedIndex = 0;
			else
				this._ActiveCounterList_SelectedIndexChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Fills the category list.
		/// </summary>
		private void FillCategory()
		{
			// A category is added only when it differs from the previous entry's, so duplicates
			// are dropped only when they are adjacent; e.g. entries in categories A, A, B, A yield
			// A, B, A.
			string category = null;
			foreach (Counter entry in this._SysMonView.CounterEntries)
			{
				if (entry.Category != category)
				{
					this._CategoryComboBox.Items.Add(entry.Category);
					category = entry.Category;
				}
			}
			// FillInactiveCounters treats index 0 as show-all, so selecting 1 starts on the second
			// listed category; this needs at least two categories.
			this._CategoryComboBox.SelectedIndex = 1;
		}

		/// <summary>
		/// Fills the inactive counter list.
		/// </summary>
		private void FillInactiveCounters()
		{
			this._InactiveCounterList.Items.Clear();
			// The first combo entry acts as a show-all filter, whatever its text.
			bool showAll = this._CategoryComboBox.SelectedIndex == 0;
			foreach (Counter entry in this._SysMonView.CounterEntries)
			{
				// Internal counters are hidden unless the parent window runs in internal mode.
				if (entry.IsInternal && !_SysMonView.ParentWindow.Internal)
					continue;
				if (!showAll && entry.Category != (string)this._CategoryComboBox.SelectedItem)
					continue;
				// A name is skipped if it is already listed as inactive or is active, so each name
				// appears in at most one of the two lists.
				bool found = false;
				foreach (object item in this._InactiveCounterList.Items)
				{
					string name = (string)item;
					if (entry.Name == name)
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					foreach (object item in this._ActiveCounterList.Items)
					{
						string name = (string)item;
						if (entry.Name == name)
						{
							found = true;
							break;
						}
					}
				}
				if (!found)
					this._InactiveCounterList.Items.Add(entry.Name);
			}
		}
		#endregion
		#region Events
		/// <summary>
		/// Change categories
		/// </summary>
		private void _CategoryComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.FillInactiveCounters();
			if (this._InactiveCounterList.Items.Count > 0)
				this._InactiveCounterList.SelectedIndex = 0;
		}		

		private void _ActiveCounterList_SelectedIndexChanged(object sender, EventArgs e)
		{
			this._RemoveButton.Enabled = this._ActiveCounterList.SelectedItems.Count > 0;
			// Scale and color are editable only with exactly one selection, since they index the
			// parallel lists by SelectedIndex; with none or several, they are cleared and
			// disabled.
			if (this._ActiveCounterList.SelectedItems.Count == 1)
			{
				// Up is disabled on the first item and Down on the last, which keeps
				// MoveUpOrDown's target in range; e.g. with 3 items, selecting index 2 disables
				// Down.
				this._UpButton.Enabled = this._ActiveCounterList.SelectedIndex != 0;
				this._DownButton.Enabled = this._ActiveCounterList.SelectedIndex < this._ActiveCounterList.Items.Count - 1;
				// Setting the text raises _Scale_TextChanged, which parses it back into _Scales at
				// the same index.
				this._Scale.Text = this._Scales[this._ActiveCounterList.SelectedIndex].ToString();
				this._ColorPanel.BackColor = (Color)this._Colors[this._ActiveCounterList.SelectedIndex];
				this._Colorbutton.Enabled = true;
				this._Scale.Enabled = true;
				this._ScaleLabel.Enabled = true;
			}
			else
			{
				this._UpButton.Enabled = false;
				this._DownButton.Enabled = false;
				this._Scale.Text = "";
				this._ColorPanel.BackColor = SystemColors.Control;
				this._Colorbutton.Enabled = false;
				this._Scale.Enabled = false;
				this._ScaleLabel.Enabled = false;
			}
		}

		private void _Colorbutton_Click(object sender, EventArgs e)
		{
			ColorDialog d = new ColorDialog();
			// The button is enabled only when exactly one item is selected, so SelectedIndex is a
			// valid index into _Colors here.
			d.Color = (Color)this._Colors[this._ActiveCounterList.SelectedIndex];
			if (d.ShowDialog(this) == DialogResult.OK)
			{
				// The stored color and the preview panel change only when the color dialog is
				// accepted.
				this._Colors[this._ActiveCounterList.SelectedIndex] = d.Color;
				this._ColorPanel.BackColor = d.Color;
			}
		}

		private void MoveUpOrDown(object sender, EventArgs e)
		{
			// The button enabling in _ActiveCounterList_SelectedIndexChanged keeps the target
			// within 0 to Count-1.
			int from = this._ActiveCounterList.SelectedIndex;
			int to;
			if ((Button)sender == this._UpButton)
				to = from - 1;
			else
				to = from + 1;
			// Name, scale and color at from and to are swapped together, preserving the alignment;
			// e.g. moving index 2 up swaps entries 2 and 1.
			object obj = this._ActiveCounterList.Items[from];
			this._ActiveCounterList.Items[from] = this._ActiveCounterList.Items[to];
			this._ActiveCounterList.Items[to] = obj;
			obj = this._Scales[from];
			this._Scales[from] = this._Scales[to];
			this._Scales[to] = obj;
			obj = this._Colors[from];
			this._Colors[from] = this._Colors[to];
			this._Colors[to] = obj;
			// Clearing first matters in a multi-select list: afterwards only the moved item is
			// selected, at its new position.
			this._ActiveCounterList.ClearSelected();
			this._ActiveCounterList.SelectedIndex = to;
		}

		private void _RemoveButton_Click(object sender, EventArgs e)
		{
			if (this._ActiveCounterList.SelectedItems.Count > 0)
			{
				// Remembers the first selected position, so the selection can stay near the
				// removed block.
				int index = this._ActiveCounterList.SelectedIndices[0];
				// Each pass removes the lowest selected item: its scale and color go first, at
				// SelectedIndex, then the item itself, so all three lists shrink at the same
				// position.
				while (this._ActiveCounterList.SelectedItems.Count > 0)
				{
					this._Scales.RemoveAt(this._ActiveCounterList.SelectedIndex);
					this._Colors.RemoveAt(this._ActiveCounterList.SelectedIndex);
					this._ActiveCounterList.Items.Remove(this._ActiveCounterList.SelectedItems[0]);
				}
				// E.g. with 5 items and indices 3 and 4 removed, index 3 is now past the end, so
				// the new last item, index 2, is selected.
				if (index < this._ActiveCounterList.Items.Count)
					this._ActiveCounterList.SelectedIndex = index;
				else if (this._ActiveCounterList.Items.Count > 0)
					this._ActiveCounterList.SelectedIndex = this._ActiveCounterList.Items.Count - 1;
				// Removed names become eligible again, so the inactive list is rebuilt.
				this.FillInactiveCounters();
				if (this._InactiveCounterList.Items.Count > 0)
					this._InactiveCounterList.SelectedIndex = 0;
			}
		}

		private void _AddButton_Click(object sender, EventArgs e)
		{
			if (this._InactiveCounterList.SelectedItems.Count > 0)
			{
				int index = this._InactiveCounterList.SelectedIndices[0];
				this._ActiveCounterList.ClearSelected();
				// Each added counter starts with scale 1 and the first default color not yet used
				// in _Colors.
				foreach (object item in this._InactiveCounterList.SelectedItems)
				{
					this._ActiveCounterList.Items.Add(item);
					this._Scales.Add(1f);
					this._Colors.Add(GetDefaultColor.GetColor(this._Colors));
					// Selecting each added item leaves the whole added block selected in the
					// active list.
					this._ActiveCounterList.SelectedItem = item;
				}
				// The rebuild drops the added names from the inactive list; the old position is
				// then reselected, or clamped to the last item.
				this.FillInactiveCounters();
				if (index < this._InactiveCounterList.Items.Count)
					this._InactiveCounterList.SelectedIndex = index;
				else if (this._InactiveCounterList.Items.Count > 0)
					this._InactiveCounterList.SelectedIndex = this._InactiveCounterList.Items.Count - 1;
				// Disables Add when the inactive list ends up empty.
				this._AddButton.Enabled = this._InactiveCounterList.SelectedItems.Count > 0;
			}
		}

		private void _InactiveCounterList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this._AddButton.Enabled = this._InactiveCounterList.SelectedItems.Count > 0;
		}

		private void _Scale_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				// The text is stored only when it parses; on a format error, such as an empty box
				// or a lone minus sign, the previous scale is kept.
				this._Scales[this._ActiveCounterList.SelectedIndex] = float.Parse(this._Scale.Text);
			}
			catch(FormatException) {}
			catch(OverflowException)
			{
				// An out-of-range value resets both the box and the stored scale to 1.
				this._Scale.Text = "1";
				this._Scales[this._ActiveCounterList.SelectedIndex] = 1f;
			}
		}

		private void _ApplyButton_Click(object sender, System.EventArgs e)
		{
			// The dialog itself is passed, and the Apply button sets no DialogResult, so the
			// dialog stays open.
			this._SysMonView.ApplyCounters(this);
		}

		#endregion
	}

	/// <summary>
	/// Box for floatingpoint values
	/// </summary>
	public class FloatBox : TextBox
	{
		/// <summary>
		/// The current culture's decimal separator and minus sign, read once in the constructor,
		/// decide which non-digit keys are accepted.
		/// </summary>
		private char _DecimalChar;
		private char _MinusChar;

		/// <summary>
		/// Constructor
		/// </summary>
		public FloatBox()
		{
			string decimalSep = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			_DecimalChar = Convert.ToChar(decimalSep);
			string negativeSign = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign;
			_MinusChar = Convert.ToChar(negativeSign);
			this.KeyPress += new KeyPressEventHandler(FloatBox_KeyPress);
		}

		private void FloatBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Digits and control keys such as Backspace always pass; a separator passes only if
			// the text has none yet.
			if (Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar)) return;
			if (e.KeyChar == this._DecimalChar && this.Text.IndexOf(_DecimalChar) == -1) return;
			// Minus passes only into an empty box or when it replaces the whole text, so it can
			// only lead the number; e.g. typing a minus after 12 is rejected.
			if (e.KeyChar == this._MinusChar && (this.SelectedText == this.Text || (this.Text.IndexOf(_MinusChar) == -1 && this.Text.Length == 0))) return;
			// Any other key is swallowed by marking it handled.
			e.Handled = true;
		}
	}

	/// <summary>
	/// Provide an unused color
	/// </summary>
	public class GetDefaultColor
	{
		#region Default colors and counter
		/// <summary>
		/// A rotating index used only when every default color is taken; being static, it is shared
		/// by all callers.
		/// </summary>
		static int Index = 0;
		static Color[] DefaultColors = {
										   Color.Firebrick,
										   Color.ForestGreen,
										   Color.Yellow,
										   Color.DodgerBlue,
										   Color.White,
										   Color.Goldenrod,
										   Color.Violet,
										   Color.Sienna,
										   Color.Indigo,
										   Color.PaleTurquoise,
										   Color.Azure,
										   Color.Beige,
										   Color.Black,
										   Color.Blue,
										   Color.Brown,
										   Color.Coral,
										   Color.GreenYellow,
										   Color.HotPink,
										   Color.Lavender,
										   Color.Magenta,
										   Color.MintCream,
										   Color.Olive,
										   Color.OrangeRed,
										   Color.RoyalBlue,
										   Color.Silver,
										   Color.Wheat,
										   Color.Teal
									   };
		#endregion

		/// <summary>
		/// Fetches the default color
		/// </summary>
		/// <param name="usedColors">Both System.Drawing.Color and CounterEntryClass can be used</param>
		public static Color GetColor(ArrayList usedColors)
		{
			// Returns the first default color whose ARGB value matches none of the used entries;
			// e.g. if only Firebrick is in use, ForestGreen is returned.
			foreach(Color testColor in DefaultColors)
			{
				bool isOk = true;
				foreach(object testObj in usedColors)
				{
					Color color;
					// Entries may be Color values or CounterEntryClass objects; anything else
					// fails the cast.
					if (testObj.GetType() == typeof(Color))
						color = (Color)testObj;
					else
						color = ((CounterEntryClass)testObj).LineColor;
					if (testColor.ToArgb() == color.ToArgb())
					{
						isOk = false;
						break;
					}
				}
				if (isOk)
					return testColor;
			}
			// With all defaults in use, colors repeat in round-robin order across calls.
			return DefaultColors[Index++ % DefaultColors.Length];
		}
	}

	/// <summary>
	/// Holds information about a counter
	/// </summary>
	public class CounterEntryClass
	{
		/// <summary>
		/// Creates a new instance
		/// </summary>
		/// <param name="id">Counter ID</param>
		/// <param name="scale">Multiplier</param>
		/// <param name="colorOrColors">Pen color or a colorarray of used colors, if defaultColor is true</param>
		/// <param name="defaultColor">Boolean value that indicates what kind of pen color is stored in colorOrColors</param>
		/// <param name="name">Display name of counter</param>
		/// <param name="format">Formatting styles of counter</param>

		public CounterEntryClass(int id, float scale, object colorOrColors, bool defaultColor, string name, string format)
		{
			ID = id;
			Scale = scale;
			Format = format;
			// When defaultColor is true, colorOrColors must be an ArrayList of used colors or
			// entries and an unused default is picked; otherwise it must be a Color.
			if (defaultColor)
				LineColor = GetDefaultColor.GetColor((ArrayList)colorOrColors);
			else
				LineColor = (Color)colorOrColors;
			// Color is a value type, so the pens keep this color even if LineColor is changed
			// later.
			CounterPen = new Pen(LineColor);
			HighlightPen = new Pen(LineColor, 3);
			Name = name;
			// Holds 100 samples, which start as NaN rather than zero.
			Data = new float[100];
			for(int i = 0; i <100; i++)
				Data[i] = float.NaN;
			Minimum = Maximum = Last = Average = 0;
		}

		/// <summary>
		/// Counter ID
		/// </summary>
		public int ID;
		/// <summary>
		/// Scaling value
		/// </summary>
		public float Scale;
		/// <summary>
		/// Last
		/// </summary>
		public float Last;
		/// <summary>
		/// Average
		/// </summary>
		public float Average;
		/// <summary>
		/// Min
		/// </summary>
		public float Minimum;
		/// <summary>
		/// Max
		/// </summary>
		public float Maximum;
		/// <summary>
		/// LineColor
		/// </summary>
		public System.Drawing.Color LineColor;
		/// <summary>
		/// Name displayed in display
		/// </summary>
		public string Name;
		/// <summary>
		/// Array containing all counter data
		/// </summary>
		public float[] Data;
		/// <summary>
		/// This is displayed as min when detailed graph is displayed
		/// </summary>
		public float Value0;
		/// <summary>
		/// This is displayed as min when detailed graph is displayed
		/// </summary>
		public float Value1;
		/// <summary>
		/// This is displayed as Count when detailed graph is displayed
		/// </summary>
		public int Count0;
		/// <summary>
		/// This is displayed as Count when detailed graph is displayed
		/// </summary>
		public int Count1;
		/// <summary>
		/// Counter Pen
		/// </summary>
		public Pen CounterPen;
		/// <summary>
		/// Highlight Pen
		/// </summary>
		public Pen HighlightPen;
		/// <summary>
		/// Formatting styles
		/// </summary>
		public string Format;
	}
}
