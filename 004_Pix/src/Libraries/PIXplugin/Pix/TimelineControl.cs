/*
 * Holds the label and the start and duration column indices that the parent TimelinePanel reads
 * when painting this strip. It also holds a virtual width and a reset flag, which the panel keeps
 * on its first strip. Copy and focus changes cast Parent to TimelinePanel.
 */
using System;
using System.Windows.Forms;

namespace Pix
{
	public class TimelineControl : System.Windows.Forms.UserControl
	{
		private int _TimelineWidth;
		/// <summary>
		/// Set on reset by AdjustSize; the next strip paint copies the panel width into
		/// TimelineWidth and clears it.
		/// </summary>
		private bool _WasReset = false;
		private string _Label;
		private int _StartColumn;
		private int _DurationColumn;

		public int TimelineWidth
		{
			get
			{
				return _TimelineWidth;
			}
			set
			{
				_TimelineWidth = value;
			}
		}

		public bool WasReset
		{
			get
			{
				return _WasReset;
			}
			set
			{
				_WasReset = value;
			}
		}

		public string Label
		{
			get
			{
				return _Label;
			}
		}


		public int StartColumn
		{
			get
			{
				return _StartColumn;
			}
		}

		public int DurationColumn
		{
			get
			{
				return _DurationColumn;
			}
		}

		public TimelineControl(string label, int startColumn, int durationColumn)
		{
			_Label = label;
			_StartColumn = startColumn;
			_DurationColumn = durationColumn;

			// Both focus events repaint the parent's cursor panel, which draws black when focused
			// and grey when not.
			this.GotFocus += new EventHandler(TL_ChangeFocus);
			this.LostFocus += new EventHandler(TL_ChangeFocus);
		}

		public void Copy()
		{
			if (Parent != null)
				Clipboard.SetDataObject(((TimelinePanel)Parent).CursorLabel);
		}

		private void TL_ChangeFocus(object sender, EventArgs ea)
		{
			((TimelinePanel)Parent).InvalidateCursorPanel();
		}
	}
}
