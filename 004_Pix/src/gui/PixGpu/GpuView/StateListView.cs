using System.Drawing;
using System.Windows.Forms;
using Pix;
using Microsoft.Win32;

namespace PixGpu
{
	public class StateListView : TreeGrid
	{
		TreeGridRow    m_CurrentTreeGridRow;
		EmulatorInterface.GetStateType	m_StateType;
		TreeGridRow[]  m_Parents;
		bool           m_Rebuild;
		bool           m_HasFrame;
		int            m_SetRowCount;
		GpuView        m_ParentView;

		protected EmulatorInterface.GetStateType StateType
		{
			get { return m_StateType; }
			set { m_StateType = value; }
		}
		
		protected bool Rebuild
		{
			get { return m_Rebuild; }
			set { m_Rebuild = value; }
		}
		
		public StateListView(GpuView parentView) : base()
		{
			m_ParentView = parentView;
			Dock = DockStyle.Fill;
			BackColor = System.Drawing.SystemColors.Window;
			
			// The level is a single digit, so ten slots cover levels 0 through 9.
			m_Parents = new TreeGridRow[10];
			m_Rebuild = false;
			m_HasFrame = false;
		}

		public void SetState(string name, string value, string format)
		{
			uint   parentIndex;
			bool   heading;
		   
			if (format == null)
			{
				parentIndex = 0;
				heading = false;
			}
			else
			{
				// For example "2B" gives level 2 and a bold heading. A non-null format needs at
				// least two characters.
				parentIndex = (uint)(format[0] - '0');
				heading = format[1] == 'B';
			}
		   
			TreeGridRow trow;
		   
			// If we have a valid frame already cached...
			if (m_HasFrame)
				trow = GetRow((int)m_SetRowCount++);
			else
				trow = new TreeGridRow(3, this);	

			trow.SetValue(0, name);
			trow.SetValue(1, value);
			trow.SetValue(2, format);

			// Clears red highlighting left by the previous ColorState pass.
			trow.HighlightBrush = null;
			trow.HighlightSelectBrush = null;

			if(heading)
				trow.Font = BoldFont;
		   
			// If we've already got it, don't need to do much...
			if (!m_HasFrame)
			{
				// Records the newest row at this level so deeper rows attach to it; level n-1 must
				// already hold a row.
				m_Parents[parentIndex] = trow;
				if (parentIndex == 0)
					AddRow(trow);
				else
					m_Parents[parentIndex-1].AddChild (trow);
			}
		}
		   
		// Colorize the state if the value differs from
		// the previous state.
		// Note that this relies on the ROW ORDER OF THE PARENT'S CHILDREN.
		// This shouldn't be a real problem, since we only call this after
		// getting rid of all the frame-specific rows and sub-
		// rows, so they are guaranteed to be in their original, unchanged order.
		public void ColorState(string name, string value, string format)
		{
			TreeGridRow trow;
		   
			// If we have a valid frame already cached...
			if (m_HasFrame)
				trow = GetRow((int)m_SetRowCount++);
			else
				return;
			
			// Runs over the previous event's state, so red marks values that changed since then.
			if ((string)(trow.GetValue(1)) != value)
			{
				trow.HighlightBrush       = Brushes.Red;
				trow.HighlightSelectBrush = Brushes.Pink;
			}
		}

		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			if (Parent == null || Parent.Parent == null || ((TabControl)(Parent.Parent)).SelectedTab != ((TabPage)Parent))
				return;

			if (row != null)
			{
				// If it's different than the current frame
				if (m_CurrentTreeGridRow != row)
				{
					if (!m_HasFrame)
						ClearRows();
					// Restarts the walk over cached rows from the top.
					m_SetRowCount = 0;
					
					EmulatorInterface.StateCallback cb = new EmulatorInterface.StateCallback (SetState);
					if(OverrideText.Length != 0)
						OverrideText = "";

					EmulatorInterface.GetState (row.Event, StateType, cb);
				   
					// Tell SetState to not clear the framebuffer guys
					if (!m_Rebuild)
						m_HasFrame = true;
				   
					// If this is not the first event, get the previous state
					// and colorize state that has changed.
					if (row.Event > 0)
					{
						// Resets the counter so ColorState visits the same rows in the same order.
						m_SetRowCount = 0;
						EmulatorInterface.GetState(row.Event - 1, StateType, new EmulatorInterface.StateCallback (ColorState));
					}
						
						
					ResizeAndRedraw();
						
					m_CurrentTreeGridRow = row;
				}
			}
		}
	}
}
