/*
 * Collects warnings from the native analysis into one list and shows them in two list views:
 * scene-wide warnings (event -1) on top and per-event warnings below, both filtered by three
 * priority checkboxes. Warnings arrive through SetPixieWarning and through the SetAsciiWarning and
 * SetResourceWarning callbacks that are handed to PixCppInterface.GetWarnings on the first fetch,
 * while the WarningsNeedUpdate flag is set. DisplayWarnings rebuilds both lists from the stored
 * array and splits multi-line texts into continuation rows. UpdateSelection highlights the event
 * rows that match the current tree-grid row. Selecting an event warning moves the parent view to
 * that event.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace Pix
{
	public class WarningsView : Label
	{
		private Panel _ControlPanel;
		private CheckBox _ShowPriority1;
		private CheckBox _ShowPriority2;
		private CheckBox _ShowPriority3;


		private ListView _SceneWarnings;
		private ListView _EventWarnings;

		private Label _SceneLabel;
		private Label _EventLabel;

		private Splitter _Splitter;

		private TreeGridRow _CurrentTreeGridRow;
		/// <summary>
		/// Holds WarningItem objects and is sorted in place before display. Both list views are
		/// rebuilt only from this list.
		/// </summary>
		private ArrayList _Warnings;
		/// <summary>
		/// True until the first native fetch. SetPixieWarning and ReceiveEvent each fetch once and
		/// clear it, and outside code can set it through the property to force another fetch.
		/// </summary>
		private bool _WarningsNeedUpdate;

		private GpuView _ParentView;

		public bool WarningsNeedUpdate
		{
			get
			{
				return _WarningsNeedUpdate;
			}
			set
			{
				_WarningsNeedUpdate = value;
			}
		}

		public WarningsView(GpuView parentView)
		{
			_ParentView = parentView;
			_Warnings = new ArrayList();
			_WarningsNeedUpdate = true;

			_ControlPanel = new Panel();			                
            // 60 pixels leaves room for the checkboxes at Y 20; the resize handler subtracts this
            // height before splitting the rest.
            _ControlPanel.Height = 60;           
			_ControlPanel.Dock = DockStyle.Top;
			_ControlPanel.BackColor = SystemColors.Control;

			_ShowPriority1 = new CheckBox();
			_ShowPriority1.Text = Loc.Get("ShowPri1");
			_ShowPriority1.Checked = true;
			_ShowPriority1.Width = 150;
			_ShowPriority1.Location = new Point(20, 20);
			// Clicking any checkbox rebuilds both lists with the new filter and reapplies the
			// highlight.
			_ShowPriority1.Click += new EventHandler(UpdateWarnings);
			_ControlPanel.Controls.Add(_ShowPriority1);

			_ShowPriority2 = new CheckBox();
			_ShowPriority2.Text = Loc.Get("ShowPri2");
			_ShowPriority2.Checked = true;
			_ShowPriority2.Width = 150;
			// The checkboxes run left to right, each 150 wide with a 20-pixel gap, at X positions
			// 20, 190 and 360.
			_ShowPriority2.Location = new Point(_ShowPriority1.Location.X + _ShowPriority1.Width + 20, 20);
			_ShowPriority2.Click += new EventHandler(UpdateWarnings);
			_ControlPanel.Controls.Add(_ShowPriority2);

			_ShowPriority3 = new CheckBox();
			_ShowPriority3.Text = Loc.Get("ShowPri3");
			_ShowPriority3.Checked = true;
			_ShowPriority3.Width = 150;
			_ShowPriority3.Location = new Point(_ShowPriority2.Location.X + _ShowPriority2.Width + 20, 20);
			_ShowPriority3.Click += new EventHandler(UpdateWarnings);
			_ControlPanel.Controls.Add(_ShowPriority3);

			_SceneWarnings = new ListView();			
			_SceneWarnings.Dock = DockStyle.Top;
			_SceneWarnings.View = System.Windows.Forms.View.Details;
			_SceneWarnings.FullRowSelect = true;
			_SceneWarnings.MultiSelect = false;
			// A width of -2 sizes a column to its header text. DisplayWarnings later switches the
			// last column to -1, fit to contents, once it has rows.
			_SceneWarnings.Columns.Add(Loc.Get("Priority"), -2, HorizontalAlignment.Center);
			_SceneWarnings.Columns.Add(Loc.Get("Warning"), -2, HorizontalAlignment.Left);
			_SceneWarnings.SelectedIndexChanged += new EventHandler(_SceneWarnings_SelectedIndexChanged);

			_EventWarnings = new ListView();			
			_EventWarnings.Dock = DockStyle.Fill;
			_EventWarnings.View = System.Windows.Forms.View.Details;
			_EventWarnings.FullRowSelect = true;
			_EventWarnings.MultiSelect = false;
			_EventWarnings.Columns.Add(Loc.Get("Item"), -2, HorizontalAlignment.Center);
			_EventWarnings.Columns.Add(Loc.Get("Priority"), -2, HorizontalAlignment.Center);
			_EventWarnings.Columns.Add(Loc.Get("Warning"), -2, HorizontalAlignment.Left);
			_EventWarnings.SelectedIndexChanged += new EventHandler(_EventWarnings_SelectedIndexChanged);

			Font font = new Font("Arial", 16);

			_SceneLabel = new Label();
			_SceneLabel.Text = Loc.Get("SceneWarnings");
			_SceneLabel.Dock = DockStyle.Top;
			_SceneLabel.Font = font;
			
			_EventLabel = new Label();
			_EventLabel.Text = Loc.Get("EventWarnings");
			_EventLabel.Dock = DockStyle.Top;
			_EventLabel.Font = font;

			_EventWarnings.Height = ClientRectangle.Height / 2;
			
			// Splitter
			_Splitter = new Splitter();        			
			_Splitter.BackColor = SystemColors.Control;
			_Splitter.BorderStyle = BorderStyle.Fixed3D;
			_Splitter.Dock = DockStyle.Top;
			_Splitter.TabStop = false;
			_Splitter.Height = 6;

			Dock = DockStyle.Fill;

			// Dock layout starts from the last-added control: the control panel takes the top
			// first, then below it come the scene label, scene list, splitter and event label, and
			// the event list fills the rest.
			Controls.Add(_EventWarnings);
			Controls.Add(_EventLabel);
			Controls.Add(_Splitter);
			Controls.Add(_SceneWarnings);
			Controls.Add(_SceneLabel);
			Controls.Add(_ControlPanel);

			Resize += new EventHandler(WarningsView_Resize);
		}

		/// <summary>
		/// Stores a warning unless the same text, event and priority are already stored. The event
		/// ID is kept as given, without ItemFromEventID. An empty text is never stored: it sorts,
		/// redisplays and reapplies the selection. A stored count that is a multiple of 100 also
		/// triggers a sort and redisplay.
		/// </summary>
		public void SetPixieWarning(string warning, int eventID, int priority)
		{
			// The first call fetches the native warnings before the duplicate check, so a pushed
			// warning that matches a fetched one is dropped.
			if(_WarningsNeedUpdate)
			{
				_ParentView._ParentDoc.HasViewedWarnings = true;
				PixCppInterface.GetWarnings(new PixCppInterface.AsciiWarningCallback(SetAsciiWarning), new PixCppInterface.ResourceWarningCallback(SetResourceWarning));
				_WarningsNeedUpdate = false;
			}

			// Check if the warning is already there
			foreach(WarningItem item in _Warnings)
			{
				if(warning == item.Text && eventID == item.EventID && priority == item.Priority)
				{
					return;
				}
			}

			// Sort the array periodically, and display in case of a loss of functionality
			if(warning == string.Empty || _Warnings.Count % 100 == 0)
			{
				// The array list should already be sorted, since all warnings are sent via this interface
				// and all new warnings go to the end of the list.
				// We can copy the warnings from the ListView to the array to keep them all in order, but
				// that seems like too much effort.
				_Warnings.Sort();
				DisplayWarnings();
			}
			
			// Empty warning means update and exit
			if(warning == string.Empty)
			{
				UpdateSelection();
			}
			else
			{
				_Warnings.Add(new WarningItem(warning, eventID, priority, false));
			}
		}

		public void SetAsciiWarning(string warningText, int eventID, int priority, bool fatalForAnalysis)
		{
			// The native event ID is turned into the item number that is stored and shown. A
			// result of -1 passes the check and puts the warning in the scene list.
			int item = _ParentView.ItemFromEventID(eventID);
			if(item < -1)
			{
				// Not found
				return;
			}

			if(fatalForAnalysis)
			{
				// Fatal warnings get an ERROR prefix, are drawn in red later and mark the parent
				// document as fatal for analysis.
				_Warnings.Add(new WarningItem("ERROR: " + warningText, item, priority, fatalForAnalysis));
				_ParentView._ParentDoc.FatalForAnalysis = true;
			}
			else
			{
				_Warnings.Add(new WarningItem(warningText, item, priority, fatalForAnalysis));
			}
		}

		public void SetResourceWarning(string warningID, int eventID, int priority, float p0, float p1, float p2, float p3, float p4, float p5)	
		{
			int item = _ParentView.ItemFromEventID(eventID);
			if(item < -1)
			{
				// Not found
				return;
			}
			// warningID is a localization key whose format string receives the six floats as {0}
			// to {5}; string.Format ignores any arguments the format doesn't use.
			_Warnings.Add(new WarningItem(string.Format(Loc.Get(warningID), 
				p0, p1, p2, p3, p4, p5), item, 
				priority, false));
		}

		public void SetHeight(int height)
		{
			_EventWarnings.Height = height / 2;
		}

		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			// Work is skipped unless this view's page is the selected tab, so the native fetch
			// waits until the warnings tab is first shown.
			if(Parent == null || Parent.Parent == null || ((TabControl)Parent.Parent).SelectedTab != Parent)
				return;

			if(_WarningsNeedUpdate)
			{
				_ParentView._ParentDoc.HasViewedWarnings = true;
				PixCppInterface.GetWarnings(new PixCppInterface.AsciiWarningCallback(SetAsciiWarning), new PixCppInterface.ResourceWarningCallback(SetResourceWarning));
				// The array list should already be sorted, since all warnings are sent via this interface
				// and all new warnings go to the end of the list.
				// We can copy the warnings from the ListView to the array to keep them all in order, but
				// that seems like too much effort.
				_Warnings.Sort();
				DisplayWarnings();				
				_WarningsNeedUpdate = false;
			}

			// The row is stored even when null, and UpdateSelection then returns without changing
			// the highlight.
			_CurrentTreeGridRow = row;
			UpdateSelection();
		}

		private void UpdateSelection()
		{
			if(_CurrentTreeGridRow == null)
				return;

			_EventWarnings.SelectedItems.Clear();

			// Highlight the current event
			bool setBackground = false;
			ListViewItem first = null;
			ListViewItem last = null;
			// Column 6 holds a boxed float, so it is unboxed to float before being cut to int;
			// unboxing a float straight to int would throw.
			int eventID = (int)(float)_CurrentTreeGridRow.GetValue(6);
			foreach(ListViewItem item in _EventWarnings.Items)
			{
				// Empty first-column rows are continuation lines and copy the shading of the row
				// above through setBackground. With event 12 selected, rows 12, empty, empty are
				// all shaded.
				if(item.Text == string.Empty)
				{
					if(setBackground)
						item.BackColor = Color.LightGoldenrodYellow;
					else
						item.BackColor = _EventWarnings.BackColor;
					continue;
				}
				// Non-empty first columns come from EventID.ToString() in DisplayWarnings, which
				// is what int.Parse relies on here.
				if(int.Parse(item.Text) == eventID)
				{	
					item.BackColor = Color.LightGoldenrodYellow;
					setBackground = true;
					if(first == null)
						first = item;
					last = item;
				}
				else
				{
					item.BackColor = _EventWarnings.BackColor;
					setBackground = false;
				}					
			}
			// The last match is scrolled into view before the first, so when the matches span more
			// than a screen, the first match ends up visible.
			if(last != null)
				_EventWarnings.EnsureVisible(last.Index);
			if(first != null)
				_EventWarnings.EnsureVisible(first.Index);
		}

		/// <summary>
		/// Rebuilds both lists from scratch between BeginUpdate and EndUpdate, so each control
		/// repaints once. Priorities other than 1, 2 and 3 match no case and are always shown.
		/// </summary>
		private void DisplayWarnings()
		{
			_SceneWarnings.BeginUpdate();
			_EventWarnings.BeginUpdate();
			
			_SceneWarnings.Items.Clear();
			_EventWarnings.Items.Clear();
			foreach(WarningItem item in _Warnings)
			{
				switch(item.Priority)
				{
				case 1:
					if(!_ShowPriority1.Checked)
						continue;
					break;
				case 2:
					if(!_ShowPriority2.Checked)
						continue;
					break;
				case 3:
					if(!_ShowPriority3.Checked)
						continue;
					break;
				}
				// Event -1 marks a scene-wide warning; any other value goes to the event list
				// under that number.
				if(item.EventID == -1)
				{
					if(item.Text.IndexOf('\n') < 0)
					{
						_SceneWarnings.Items.Add(new ListViewItem(new string[]{item.Priority.ToString(), item.Text}));
						if(item.FatalForAnalysis)
							_SceneWarnings.Items[_SceneWarnings.Items.Count-1].ForeColor = Color.Red;
					}
					else
					{
						// Each line becomes its own row. Only the first row carries the priority,
						// later blank lines are dropped, and red marks every row of a fatal
						// warning. Text A, blank line, B gives rows A and B.
						string[] lines = item.Text.Split('\n');
						bool first = true;
						foreach(string subItem in lines)
						{
							string line = subItem;
							if(first)
							{
								_SceneWarnings.Items.Add(new ListViewItem(new string[]{item.Priority.ToString(), line}));
								first = false;
								if(item.FatalForAnalysis)
									_SceneWarnings.Items[_SceneWarnings.Items.Count-1].ForeColor = Color.Red;
							}
							else
							{					
								// Strip empty lines
								if(line == string.Empty)
									continue;
								_SceneWarnings.Items.Add(new ListViewItem(new string[]{string.Empty, line}));
								if(item.FatalForAnalysis)
									_SceneWarnings.Items[_SceneWarnings.Items.Count-1].ForeColor = Color.Red;
							}
						}
					}
				}
				else
				{
					if(item.Text.IndexOf('\n') < 0)
					{
						_EventWarnings.Items.Add(new ListViewItem(new string[]{item.EventID.ToString(), item.Priority.ToString(), item.Text}));
						if(item.FatalForAnalysis)
							_EventWarnings.Items[_EventWarnings.Items.Count-1].ForeColor = Color.Red;
					}
					else
					{
						// Same splitting as the scene branch; here the empty first column of the
						// follow-on rows is what UpdateSelection reads as a continuation.
						string[] lines = item.Text.Split('\n');
						bool first = true;
						foreach(string subItem in lines)
						{
							string line = subItem;
							if(first)
							{
								_EventWarnings.Items.Add(new ListViewItem(new string[]{item.EventID.ToString(), item.Priority.ToString(), line}));
								first = false;
								if(item.FatalForAnalysis)
									_EventWarnings.Items[_EventWarnings.Items.Count-1].ForeColor = Color.Red;
							}
							else
							{					
								// Strip empty lines
								if(line == string.Empty)
									continue;
								_EventWarnings.Items.Add(new ListViewItem(new string[]{string.Empty, string.Empty, line}));
								if(item.FatalForAnalysis)
									_EventWarnings.Items[_EventWarnings.Items.Count-1].ForeColor = Color.Red;
							}
						}
					}
				}
			}
			// -1 fits the last column to its longest entry when there are rows; an empty list uses
			// -2, fitting it to the header.
			if(_SceneWarnings.Items.Count > 0)
				_SceneWarnings.Columns[_SceneWarnings.Columns.Count-1].Width = -1;
			else
				_SceneWarnings.Columns[_SceneWarnings.Columns.Count-1].Width = -2;
			if(_EventWarnings.Items.Count > 0)
				_EventWarnings.Columns[_EventWarnings.Columns.Count-1].Width = -1;
			else
				_EventWarnings.Columns[_EventWarnings.Columns.Count-1].Width = -2;
			_SceneWarnings.EndUpdate();
			_EventWarnings.EndUpdate();
		}

		private void WarningsView_Resize(object sender, System.EventArgs e)
		{
			// The scene list takes half of the height left below the control panel, and the event
			// list fills the space below it.
			_SceneWarnings.Height = (ClientRectangle.Height - _ControlPanel.Height) / 2;
		}

		private void UpdateWarnings(object sender, System.EventArgs e)
		{  
			DisplayWarnings();
			UpdateSelection();
		}

		private void _EventWarnings_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Continuation rows have empty text and don't navigate. A numbered row asks the parent
			// view to switch to that item, then the highlight is refreshed.
			if(_EventWarnings.SelectedItems.Count > 0 && _EventWarnings.SelectedItems[0].Text != string.Empty)			
			{
				_ParentView.SwitchToEvent(_EventWarnings, int.Parse(_EventWarnings.SelectedItems[0].Text));				
			}
			UpdateSelection();
		}

		private void _SceneWarnings_SelectedIndexChanged(object sender, System.EventArgs e)
		{	
			// Scene warnings carry no event to move to, so any selection is cleared at once.
			_SceneWarnings.SelectedItems.Clear();
		}
	}
}
