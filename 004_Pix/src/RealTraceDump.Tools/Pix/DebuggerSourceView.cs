/*
 * A read-only, non-wrapping rich text view that shows one source file as RTF from a code
 * formatter. It scrolls so a given line is on screen and, while the model is debugging, shows a
 * tooltip with the evaluated value of the identifier under the mouse. Initialize must run before
 * anything else, because it sets the model, tooltip and preferences that the mouse handler reads.
 * Scrolling and hit-testing use raw edit-control messages sent through SendMessage.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace Pix {
	internal class DebuggerSourceView : RichTextBox {
		const int WM_VSCROLL = 0x115;
		const int WM_HSCROLL = 0x114;
		
		const int EM_GETRECT = 0xB2;
		const int EM_LINESCROLL = 0xB6;
		const int EM_LINEINDEX = 0xBB;
		const int EM_LINEFROMCHAR = 0xC9;
		const int EM_GETFIRSTVISIBLELINE = 0xCE;
		const int EM_CHARFROMPOS = 0xD7;
		const int EM_SETBKGNDCOLOR = 0x443;
		const int WM_USER = 0x0400;
		const int EM_SETSCROLLPOS = (WM_USER + 222);

		const int SBS_HORIZ                    =  0,
				  SBS_VERT                     =  1;
		/// <summary>
		/// Declared as classes, so the marshaller passes POINT and RECT to SendMessage as pointers
		/// in lParam; EM_GETRECT fills the RECT in place.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class POINT {
			public POINT() {
			}
			public POINT(int x, int y) {
				this.x = x;
				this.y = y;
			}
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class RECT {
			public int left;
			public int top;
			public int right;
			public int bottom;
		}
		
		private Model model;
		private ToolTip toolTip;
		private IDebuggerPreferences ParentDebugger;

		private struct SCROLLINFO {
			public int cbSize;
			public int fMask;
			public int nMin;
			public int nMax;
			public int nPage;
			public int nPos;
			public int nTrackPos;
		}
		
		const int SIF_RANGE                    =  0x0001,
				  SIF_PAGE                     =  0x0002,
				  SIF_POS                      =  0x0004,
				  SIF_DISABLENOSCROLL          =  0x0008,
				  SIF_TRACKPOS                 =  0x0010,
				  SIF_ALL                      =  (SIF_RANGE + SIF_PAGE + SIF_POS + SIF_TRACKPOS);
		

		const int SB_LINEUP                    =  0,
				  SB_LINELEFT                  =  0,
				  SB_LINEDOWN                  =  1,
				  SB_LINERIGHT                 =  1,
				  SB_PAGEUP                    =  2,
				  SB_PAGELEFT                  =  2,
				  SB_PAGEDOWN                  =  3,
				  SB_PAGERIGHT                 =  3,
				  SB_THUMBPOSITION             =  4,
				  SB_THUMBTRACK                =  5,
				  SB_TOP                       =  6,
				  SB_LEFT                      =  6,
				  SB_BOTTOM                    =  7,
				  SB_RIGHT                     =  7,
				  SB_ENDSCROLL                 =  8;

		[DllImport("user32",EntryPoint="GetScrollInfo", CharSet=CharSet.Auto)]
		static extern int GetScrollInfo(IntPtr hWnd, int nBar,ref SCROLLINFO info);

		[DllImport("user32", EntryPoint="SendMessage", CharSet=CharSet.Auto)]
		static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, POINT lParam);

		[DllImport("user32", EntryPoint="SendMessage", CharSet=CharSet.Auto)]
		static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, RECT lParam);

		[DllImport("user32", EntryPoint="SendMessage", CharSet=CharSet.Auto)]
		static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		
		public DebuggerSourceView() {
		}
		
		/// <summary>
		/// The text comes from the model's Pdb source for the path and is formatted to RTF with the
		/// Pdb's HLSL flag. The background is forced back to the system window colour after
		/// loading, and again whenever system colours change.
		/// </summary>
		public void Initialize(string path, Model m, ToolTip tt, IDebuggerPreferences parentDebugger) {
			Multiline = true;
			WordWrap = false;
			ReadOnly = true;
			toolTip = tt;
			model = m;
			ParentDebugger = parentDebugger;

			string text;
			
			text = model.Pdb.GetSource(path);
			CodeFormatter codeFormatter = new CodeFormatter(m.Pdb.IsHLSL);
			Rtf = codeFormatter.Format(text, path);

			SetBackColor();
			
			MouseMove += new System.Windows.Forms.MouseEventHandler(OnSourceViewMouseMove);
			SystemColorsChanged += new EventHandler(DebuggerSourceView_SystemColorsChanged);
		}

		/// <summary>
		/// Returning false for F1 through F24 keeps the control from taking those keys as its own
		/// input, so they go through normal command-key processing instead.
		/// </summary>
		protected override bool IsInputKey(Keys keyData) {
			if (keyData >= Keys.F1 && keyData <= Keys.F24)
				return false;
			else
				return base.IsInputKey(keyData);
		}

		void DebuggerSourceView_SystemColorsChanged(object obj,EventArgs args)
		{
			SetBackColor();
		}

		private void SetBackColor() {
			BackColor = System.Drawing.SystemColors.Window;
		}

		/// <summary>
		/// Requests every field of the vertical scrollbar info and returns only nTrackPos, the
		/// thumb position during a drag. cbSize must be set first. The call's result is ignored, so
		/// a failure returns 0 from the zeroed struct.
		/// </summary>
		public int VTrackPos {
			get {
				SCROLLINFO info = new SCROLLINFO();
				info.cbSize = Marshal.SizeOf(info);
				info.fMask = SIF_ALL;
				GetScrollInfo(Handle, SBS_VERT,ref info);
				return info.nTrackPos;
			}
		}

		public void EnsureVisible(int sourceLine) {
			int sourceItem = sourceLine - 1;
			int firstVisibleLine = GetFirstVisibleLine();
			int lastVisibleLine = GetLastVisibleLine();
			int visibleLineCount = Math.Max(1, (lastVisibleLine + 1) - firstVisibleLine);
			int visibleLineDelta = sourceItem - firstVisibleLine;
			if (visibleLineDelta < 0) {
				ScrollByLines(visibleLineDelta);
			} else if (visibleLineDelta >= visibleLineCount) {
				visibleLineDelta -= visibleLineCount;
				ScrollByLines(visibleLineDelta + 1);
			}
		}

		/// <summary>
		/// A negative delta scrolls up. wParam 0 means no horizontal scroll.
		/// </summary>
		void ScrollByLines(int lineDelta) {
			SendMessage(Handle, EM_LINESCROLL, 
					new IntPtr(0), new IntPtr(lineDelta));
		}

		int GetFirstVisibleLine() {
			int ret = (int) SendMessage(Handle, EM_GETFIRSTVISIBLELINE, 
					new IntPtr(0), new IntPtr(0));
			return ret;
		}

		/// <summary>
		/// Hit-tests a point just inside the bottom-left corner of the formatting rectangle, then
		/// maps the resulting character to its line.
		/// </summary>
		int GetLastVisibleLine() {
			RECT r = new RECT();
			SendMessage(Handle, EM_GETRECT, 
					new IntPtr(0), r);
			POINT p = new POINT(r.left + 1, r.bottom - 2);
			int charIndex = (int)SendMessage(Handle, EM_CHARFROMPOS, 
					new IntPtr(0), p);
			int lineIndex = (int)SendMessage(Handle, EM_LINEFROMCHAR, 
					new IntPtr(charIndex), new IntPtr(0));
			return lineIndex;
		}
		
		static bool IsExpressionChar(char c) {
			return char.IsLetterOrDigit(c) || c == '_';
		}

		/// <summary>
		/// Grows left and right from charIndex over letters, digits and underscores. Example: in "a
		/// = foo_1;" an index of 5 gives the span 4 to 8, so "foo_1". Returns null when the index
		/// is past the end or is not on such a character.
		/// </summary>
		static string GetExpression(string text, int charIndex) {
			if (charIndex < text.Length && IsExpressionChar(text[charIndex])) {
				int firstIdx = charIndex;
				while (firstIdx > 0 && IsExpressionChar(text[firstIdx - 1]))
					--firstIdx;
				int lastIdx = charIndex;
				while (lastIdx < text.Length - 1 && IsExpressionChar(text[lastIdx + 1]))
					++lastIdx;
				return text.Substring(firstIdx, lastIdx - firstIdx + 1);
			}
			return null;
		}

		/// <summary>
		/// Only a successful evaluation builds tip text. The tooltip is set only when that text
		/// differs from the current one, and a failed lookup leaves the old tip in place.
		/// </summary>
		private void OnSourceViewMouseMove(object sender, MouseEventArgs e) {
			if (model.Debugging) {
				StringBuilder exprText = new StringBuilder();
				int charIndex = (int)SendMessage(Handle, EM_CHARFROMPOS, 
					new IntPtr(0), new POINT(e.X, e.Y));
				string expr = GetExpression(Text, charIndex);
				if (expr != null) {
					RegisterName registerName;
					Register register;
					
					if (model.Evaluate(expr, out registerName, out register)) {
						exprText.AppendFormat("{0}: {1}", expr, register.ToString(ParentDebugger.FloatFormat, registerName.Format));
					}
				}
				
				if (exprText.Length > 0) {
					string newTip = exprText.ToString();
					bool newTooltipText = !toolTip.GetToolTip(this).Equals(newTip);
					if (newTooltipText) {
						toolTip.SetToolTip(this, newTip);
					}
				}
			}
		}
	}
}
