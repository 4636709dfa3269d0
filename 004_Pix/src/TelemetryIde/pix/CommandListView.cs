/*
 * Shows the command-buffer disassembly for the selected event as an opcode tree with a value
 * column, set up on the StateListView base. It also adds a top panel whose button saves to a file
 * the user picks. The save goes through the native SaveAsXML call and runs only when an open
 * document is a GpuDoc.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pix
{
	/// <summary>
	/// Displays the command buffer disassembly for the selected Event.
	/// </summary>
    public class CommandListView : StateListView
	{	
		private Panel _ControlPanel;
		private Button _SaveButton;

		public CommandListView(GpuView parentView) : base(parentView)
		{
			_SaveButton = new Button();
			_SaveButton.FlatStyle = FlatStyle.System;
			
			// The button's Graphics is used only to measure the localized caption, so the button
			// ends up the size of its text plus 10 pixels in each direction.
			Graphics gr = _SaveButton.CreateGraphics();

			_SaveButton.Text = Loc.Get("SaveCommandBuffer");
			SizeF length = gr.MeasureString(_SaveButton.Text, _SaveButton.Font);
			_SaveButton.Size = new Size((int)length.Width+10, (int)length.Height+10);			
			
			_SaveButton.Location = new Point(10, 5);
			_SaveButton.MouseDown += new MouseEventHandler(_SaveButton_MouseDown);		
			_SaveButton.Enabled = true;

			_ControlPanel = new Panel();			                  		
			_ControlPanel.Dock = DockStyle.Top;
            // The panel is the button height plus 10: the button sits at Y 5, which leaves 5
            // pixels above it and 5 below.
            _ControlPanel.Height = _SaveButton.Height + 10;            
			_ControlPanel.BackColor = SystemColors.Control;

			Controls.Add(_ControlPanel);	

			_ControlPanel.Controls.Add(_SaveButton);						

			// Need to offset the view so the header row of the data grid is
			// not covered by the control panel
			VerticalOffset = _ControlPanel.Height;

			StateType = PixCppInterface.GetStateType.CommandDisassembly;
			AddColumn(0, Loc.Get("Opcode"), TreeGridColumnType.Tree, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
			AddColumn(1, Loc.Get("Value"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
			Rebuild = true;
			ColorDeltas = false;
		}	

		private void _SaveButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Get the top-level control of the dialog
			MainWindow mainWindow = (MainWindow)TopLevelControl;

			if (!mainWindow.HasOpenDocument)
				return;

		    PixDoc	doc = mainWindow.CurrentDocument;
		    View	view = (View) mainWindow.ActiveMdiChild;

			SaveFileDialog saveDialog = new SaveFileDialog();

			saveDialog.Filter = Loc.Get("PIXXML");
			saveDialog.DefaultExt = ".pixxml";
			saveDialog.FileName = doc.ShortName;
			
			DialogResult result = saveDialog.ShowDialog(this);
			if(result == DialogResult.OK) 
			{
				// Only an exact GpuDoc type saves. For any other document the dialog closes after
				// OK with nothing written.
				if(doc.GetType() == typeof(GpuDoc))
				{		
					PixCppInterface.SaveAsXML(saveDialog.FileName, doc.ShortName);
				}
			}	
		}			
	}
}
