/*
 * Gathers warnings, each made of text, event ID and priority, into one sorted list and shows them
 * in two tables. Scene-wide warnings (event ID -1) go in the top list and per-event warnings in
 * the bottom list, filtered by three priority check boxes. The full set is fetched from
 * EmulatorInterface.GetWarnings on the first call to SetPixieWarning, or to ReceiveEvent with a
 * new row while this tab is showing. The fetch callbacks, SetAsciiWarning and SetResourceWarning,
 * only append to the list, and the caller then sorts and redraws it. ReceiveEvent records the
 * current tree-grid row, and UpdateSelection shades that row's event warnings, continuation lines
 * included.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using XDevkit;
using Pix;

namespace PixGpu
{
	public class WarningsView : Label
	{
		private Panel _ControlPanel;
		private CheckBox _ShowPriority1;
		private CheckBox _ShowPriority2;
		private CheckBox _ShowPriority3;
		private ListView _SceneWarnings;
		private ListView _EventWarnings;
		private Label	 _SceneLabel;
		private Label    _EventLabel;
		private Splitter _Splitter;
		/// <summary>
		/// Set by ReceiveEvent; its Event value picks which event warnings are shaded, and while it
		/// is null UpdateSelection does nothing.
		/// </summary>
		private TreeGridRow _CurrentTreeGridRow;
		/// <summary>
		/// Holds WarningItem objects; ArrayList.Sort orders them by WarningItem's own comparison.
		/// </summary>
		private ArrayList _Warnings;
		/// <summary>
		/// Stays true until the first fetch from EmulatorInterface.
		/// </summary>
		private bool _WarningsNeedUpdate;
		
		public WarningsView()
		{
			_Warnings = new ArrayList();
			_WarningsNeedUpdate = true;
			
			_ControlPanel = new Panel();
			_ControlPanel.Height = 60;
			_ControlPanel.Dock = DockStyle.Top;
			_ControlPanel.BackColor = SystemColors.Control;
			
			_ShowPriority1 = new CheckBox();
			_ShowPriority1.Text = Loc.Get("ShowPri1");
			_ShowPriority1.Checked = true;
			_ShowPriority1.Width = 150;
			_ShowPriority1.Location = new Point(20, 20);
			_ShowPriority1.Click += new EventHandler(UpdateWarnings);
			_ControlPanel.Controls.Add(_ShowPriority1);
			
			_ShowPriority2 = new CheckBox();
			_ShowPriority2.Text = Loc.Get("ShowPri2");
			_ShowPriority2.Checked = true;
			_ShowPriority2.Width = 150;
			// Each box sits 20 pixels right of the one before it: x = 20, 190 and 360.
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
			_SceneWarnings.View = View.Details;
			_SceneWarnings.FullRowSelect = true;
			_SceneWarnings.MultiSelect = false;
			_SceneWarnings.Columns.Add(Loc.Get("Priority"), -2, HorizontalAlignment.Center);
			_SceneWarnings.Columns.Add(Loc.Get("Warning"), -2, HorizontalAlignment.Left);
			_SceneWarnings.SelectedIndexChanged += new EventHandler(_SceneWarnings_SelectedIndexChanged);
			
			_EventWarnings = new ListView();
			_EventWarnings.Dock = DockStyle.Bottom;
			_EventWarnings.View = View.Details;
			_EventWarnings.FullRowSelect = true;
			_EventWarnings.MultiSelect = false;
			_EventWarnings.Columns.Add(Loc.Get("Event"), -2, HorizontalAlignment.Center);
			_EventWarnings.Columns.Add(Loc.Get("Priority"), -2, HorizontalAlignment.Center);
			_EventWarnings.Columns.Add(Loc.Get("Warning"), -2, HorizontalAlignment.Left);
			_EventWarnings.SelectedIndexChanged += new EventHandler(_EventWarnings_SelectedIndexChanged);
			
			Font labelFont = new Font("Arial", 16.0f);
			
			_SceneLabel = new Label();
			_SceneLabel.Text = Loc.Get("SceneWarnings");
			_SceneLabel.Dock = DockStyle.Top;
			_SceneLabel.Font = labelFont;
			
			_EventLabel = new Label();
			_EventLabel.Text = Loc.Get("EventWarnings");
			_EventLabel.Dock = DockStyle.Top;
			_EventLabel.Font = labelFont;
			
			// Only a starting value: SetHeight sets this list's height later.
			_EventWarnings.Height = this.ClientRectangle.Height / 2;
			
			_Splitter = new Splitter();
			_Splitter.BackColor = SystemColors.Control;
			_Splitter.BorderStyle = BorderStyle.Fixed3D;
			_Splitter.Dock = DockStyle.Top;
			_Splitter.TabStop = false;
			_Splitter.Height = 6;
			
			this.Dock = DockStyle.Fill;
			// Docking is laid out from the last control added, so from the top the view shows the
			// control panel, scene label, scene list, splitter and event label, with the event
			// list docked at the bottom.
			this.Controls.Add(_EventWarnings);
			this.Controls.Add(_EventLabel);
			this.Controls.Add(_Splitter);
			this.Controls.Add(_SceneWarnings);
			this.Controls.Add(_SceneLabel);
			this.Controls.Add(_ControlPanel);
			this.Resize += new EventHandler(WarningsView_Resize);
		}

		public void SetPixieWarning(string warning, int eventID, int priority)
		{
			// On the first call the callbacks append every fetched warning straight to _Warnings;
			// the sort and display below then cover those warnings as well.
			if (_WarningsNeedUpdate) {
				EmulatorInterface.GetWarnings(new EmulatorInterface.AsciiWarningCallback(SetAsciiWarning), 
					                    new EmulatorInterface.ResourceWarningCallback(SetResourceWarning));
				
				_WarningsNeedUpdate = false;
			}
			
			// An exact match on text, event and priority is ignored, including a copy of a warning
			// the fetch just added.
			foreach (WarningItem warningItem in _Warnings)
				if (warning == warningItem.Text &&
					eventID == warningItem.EventID &&
					priority == warningItem.Priority)
					return;
			
			_Warnings.Add(new WarningItem(warning, eventID, priority));
			// The list is sorted and redrawn after each add, and the shading is applied again,
			// because a redraw rebuilds the items with default colors.
			_Warnings.Sort();
			DisplayWarnings();
			UpdateSelection();
		}
		
		public void SetAsciiWarning(string warningText, int eventID, int priority)
		{
			// Appends without checking for duplicates or redrawing; the caller sorts and displays.
			_Warnings.Add(new WarningItem(warningText, eventID, priority));
		}
		
		public void SetResourceWarning(string warningID, int eventID, int priority, float p0, float p1, float p2, float p3, float p4, float p5)
		{
			// The warning ID is a localization key whose placeholders {0} to {5} take p0 to p5.
			_Warnings.Add(new WarningItem(	String.Format(Loc.Get(warningID), p0, p1, p2, p3, p4, p5),
											eventID,
											priority));
		}

		public void SetHeight(int height)
		{
			// The event list gets half of the given height.
			_EventWarnings.Height = height / 2;
		}
		
		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			// The same tab check as the overview view: the parent must be a TabPage inside a
			// TabControl.
			if (this.Parent == null || 
				this.Parent.Parent == null ||
				((TabControl)this.Parent.Parent).SelectedTab != (TabPage)this.Parent) {
				return;
			}
			
			// Only a new, non-null row does work here; the first such row also triggers the fetch,
			// sort and display.
			if (row != null && _CurrentTreeGridRow != row) {
				
				if (_WarningsNeedUpdate) {
					EmulatorInterface.GetWarnings(new EmulatorInterface.AsciiWarningCallback(SetAsciiWarning), 
											    new EmulatorInterface.ResourceWarningCallback(SetResourceWarning));
					
					_Warnings.Sort();
					DisplayWarnings();
					
					_WarningsNeedUpdate = false;
				}
				
				_CurrentTreeGridRow = row;
			}

			// Runs even when the row is unchanged, so the shading is applied again.
			UpdateSelection();
		}
		
		private void UpdateSelection()
		{
			if (_CurrentTreeGridRow == null)
				return;
			
			// The current event is marked by back color, not by selection, so any user selection
			// is dropped.
			_EventWarnings.SelectedItems.Clear();
			
			bool inEvent = false;
			ListViewItem firstItem = null;
			ListViewItem lastItem = null;
			
			foreach (ListViewItem item in _EventWarnings.Items)	{
				// An empty event cell is a continuation line and keeps the shading of the line
				// that began it; e.g. with event 5 current, rows "5", "", "" are shaded and a
				// following "6" is not.
				if (item.Text == String.Empty) {
					if (inEvent)
						item.BackColor = Color.LightGoldenrodYellow;
					else
						item.BackColor = _EventWarnings.BackColor;
				}
				else if (Int32.Parse(item.Text) == _CurrentTreeGridRow.Event) {
					item.BackColor = Color.LightGoldenrodYellow;
					inEvent = true;
					if (firstItem == null)
						firstItem = item;
					lastItem = item;
				}
				else {
					item.BackColor = _EventWarnings.BackColor;
					inEvent = false;
				}
			}
						
			// Scrolling to the last row and then to the first shows the whole shaded block when it
			// fits, and its start when it does not.
			if (lastItem != null)
				_EventWarnings.EnsureVisible(lastItem.Index);
				
			if (firstItem != null)
				_EventWarnings.EnsureVisible(firstItem.Index);
		}
		
		private void DisplayWarnings()
		{
			_SceneWarnings.BeginUpdate();
			_EventWarnings.BeginUpdate();
			
			_SceneWarnings.Items.Clear();
			_EventWarnings.Items.Clear();
			
			foreach (WarningItem item in _Warnings) {
				if (item.Priority == 1 && !_ShowPriority1.Checked)
					continue;
				
				if (item.Priority == 2 && !_ShowPriority2.Checked)
					continue;
				
				if (item.Priority == 3 && !_ShowPriority3.Checked)
					continue;
				
				// An event ID of -1 marks a warning that applies to the whole scene.
				if (item.EventID == -1) {
					if (item.Text.IndexOf('\n') < 0) {
						_SceneWarnings.Items.Add(new ListViewItem(new string[] { item.Priority.ToString(), item.Text }));	
					} else {
				        // Only the first line carries the priority and event ID; continuation
				        // lines leave those cells empty, which UpdateSelection depends on.
				        String[] lines = item.Text.Split(new Char[] {'\n'});
				        bool first = true;
			            foreach (String line in lines) {
				            if (first) {
				               _SceneWarnings.Items.Add(new ListViewItem(new string[] { item.Priority.ToString(), line }));
				               first = false;
				            } else {
				               _SceneWarnings.Items.Add(new ListViewItem(new string[] { string.Empty, line }));			            	
				            }
				        }
					}
				} else {
					if (item.Text.IndexOf('\n') < 0) {
						_EventWarnings.Items.Add(new ListViewItem(new string[] { item.EventID.ToString(), item.Priority.ToString(), item.Text }));					
					} else {
				        String[] lines = item.Text.Split(new Char[] {'\n'});
				        bool first = true;
			            foreach (String line in lines) {
				            if (first) {
					            _EventWarnings.Items.Add(new ListViewItem(new string[] { item.EventID.ToString(), item.Priority.ToString(), line }));
					            first = false;
				            } else {
				               _EventWarnings.Items.Add(new ListViewItem(new string[] { string.Empty, string.Empty, line }));			            	
				            }
				        }
					}
				}
			}
			
			// A width of -1 fits the last column to its longest item; with no items, -2 fits it to
			// the header.
			if (_SceneWarnings.Items.Count > 0)
				_SceneWarnings.Columns[_SceneWarnings.Columns.Count - 1].Width = -1;
			else
				_SceneWarnings.Columns[_SceneWarnings.Columns.Count - 1].Width = -2;
				
			if (_EventWarnings.Items.Count > 0)
				_EventWarnings.Columns[_EventWarnings.Columns.Count - 1].Width = -1;
			else
				_EventWarnings.Columns[_EventWarnings.Columns.Count - 1].Width = -2;
				
			_SceneWarnings.EndUpdate();
			_EventWarnings.EndUpdate();
		}

		private void WarningsView_Resize(object sender, EventArgs e)
		{
			// The scene list takes half of the height below the control panel.
			_SceneWarnings.Height = (this.ClientRectangle.Height - _ControlPanel.Height) / 2;
		}
		
		private void UpdateWarnings(object sender, EventArgs e)
		{
			// Runs when a priority box is clicked: redisplays with the new filter and restores the
			// shading.
			DisplayWarnings();
			UpdateSelection();
		}

		private void _EventWarnings_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Any selection in the event list is cleared again by UpdateSelection, and the shading
			// is restored.
			UpdateSelection();
		}
		
		private void _SceneWarnings_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clearing every new selection keeps scene rows from staying highlighted.
			_SceneWarnings.SelectedItems.Clear();
		}
	}
}
