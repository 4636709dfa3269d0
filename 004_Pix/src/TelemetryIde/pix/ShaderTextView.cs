/*
 * Shows the vertex and pixel shader text for the selected event row in two rich-text boxes divided
 * by a splitter, with a checkbox that switches between raw microcode and source lookup. When a new
 * row arrives on the visible tab, ReceiveEvent asks the native side for shader text, which comes
 * back through the SetShaderText callback with a flag naming the box to fill. Unless microcode is
 * requested, SetShaderText replaces the buffer with the output of FindSourceCode. That method
 * parses the debug-info header, loads the PDB it names and builds an RTF listing of the source
 * with the start line marked.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Text;

namespace Pix
{
	public class ShaderTextView : Label
	{
		private CheckBox _ShowMicrocode;
		private HelpRichTextBox _VertexShader;
		private HelpRichTextBox _PixelShader;

		private Splitter _Splitter;

		private TreeGridRow _CurrentTreeGridRow;
		/// <summary>
		/// Kept in a field so the delegate handed to PixCppInterface.GetShaderText stays reachable
		/// for the garbage collector across calls instead of being a temporary.
		/// </summary>
		private PixCppInterface.ShaderTextCallback _ShaderTextCallback;

		// Error controls
		private Label _ErrorLabel;

		private GpuView _ParentView;
		
		public ShaderTextView(GpuView parentView)
		{
			_ParentView = parentView;

			// Vertex shader
			_VertexShader = new HelpRichTextBox();   
			_VertexShader.Dock = DockStyle.Fill;

			// Pixel shader
			_PixelShader = new HelpRichTextBox();   
			_PixelShader.Dock = DockStyle.Bottom;
			// At construction the client height is whatever the Label starts with;
			// ShaderTextView_Resize and SetHeight later keep the pixel box at half the view
			// height.
			_PixelShader.Height = ClientRectangle.Height / 2;

			// Splitter
			_Splitter = new Splitter();        			
			_Splitter.BackColor = SystemColors.Control;
			_Splitter.BorderStyle = BorderStyle.Fixed3D;
			_Splitter.Dock = DockStyle.Bottom;
			_Splitter.TabStop = false;
			_Splitter.Height = 6;

			Dock = DockStyle.Fill;

			// Callback function
			_ShaderTextCallback = new PixCppInterface.ShaderTextCallback(SetShaderText);

			_ErrorLabel = new Label();
			_ErrorLabel.Dock = DockStyle.Fill;
			_ErrorLabel.TextAlign = ContentAlignment.MiddleCenter;
			_ErrorLabel.Font = new Font("Arial", 16);
			_ErrorLabel.Text = Loc.Get("CantDisplay");
			_ErrorLabel.Visible = false;

			_ShowMicrocode = new CheckBox();
			_ShowMicrocode.Dock = DockStyle.Top;
			_ShowMicrocode.TextAlign = ContentAlignment.MiddleLeft;
			_ShowMicrocode.Checked = false;
			_ShowMicrocode.Text = Loc.Get("ClickMicrocode");
			
			_ShowMicrocode.CheckedChanged += new EventHandler(_ShowMicrocode_CheckedChanged);

			// Docking is laid out from the last-added control backwards. The pixel box takes the
			// bottom first, the splitter goes above it and the checkbox takes the top, then the
			// fill controls share what remains.
			Controls.Add(_ErrorLabel);                
			Controls.Add(_VertexShader);
			Controls.Add(_ShowMicrocode);
			Controls.Add(_Splitter);                
			Controls.Add(_PixelShader);

			Resize += new EventHandler(ShaderTextView_Resize);
		}

		public void SetHeight(int height)
		{
			_PixelShader.Height = height / 2;
		}

		/// <summary>
		/// Undoes the backslash doubling in a path taken from RTF text: two backslashes in a row
		/// become one, so C:\\x becomes C:\x, while a lone backslash is kept.
		/// </summary>
		private string DeRTFEscapePath(string text)
		{
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < text.Length; i++)
			{
				char c = text[i];

				// Convert double backslashes into single backslashes so we can use them in URL paths
				if(c == '\\' && i + 1 < text.Length && text[i+1] == '\\')
				{
					// Convert to single backslash
					i++;
				}

				sb.Append(c);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Escapes the RTF control characters (backslash and both braces) by putting a backslash in
		/// front and turns tabs into spaces. Newlines pass through unchanged, so callers add \line
		/// themselves.
		/// </summary>
		private string RTFEscapeLine(string text)
		{
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch(c)
				{
					case '\\':
						sb.Append(@"\\");
						break;
					case '{':
						sb.Append(@"\{");
						break;
					case '}':
						sb.Append(@"\}");
						break;
					case '\t':
						// The pad is 4 minus the input index modulo 4. A tab at index 5 gives 5 %
						// 4 = 1, so 3 spaces; a tab at index 0 gives 4. The count uses the
						// position in the input string.
						for(int tabOut = i % 4; tabOut < 4; tabOut++)
						{
							sb.Append(" ");
						}
						break;
					default:
						sb.Append(c);
						break;
					}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Wraps one escaped message line in the localized RTF start and end strings so the result
		/// is a whole document rather than a fragment.
		/// </summary>
		private string FormatRTFDocument(string line)
		{
			return Loc.Get("FindSourceCode_RTFStart") + RTFEscapeLine(line) + Loc.Get("FindSourceCode_RTFEnd");
		}

		/// <summary>
		/// Keeps the buffer text up to the debug-info marker unchanged, then appends the source
		/// file name, the entry point, the start line and the whole source file. Any failure
		/// returns a one-line message document instead; the internal-error codes 1 to 4 tell the
		/// missing markers apart.
		/// </summary>
		private string FindSourceCode(string Buffer)
		{
			string notUsedBufferText = "     Not used}\n";
			// A buffer ending in exactly this text, with its five leading spaces and final
			// newline, is reported as having no shader.
			if(Buffer.EndsWith(notUsedBufferText))
			{
				return FormatRTFDocument(Loc.Get("FindSourceCode_NoShader"));
			}

			// [start of line] Debug Info:
			string startString = " Debug Info:";
			int startIndex = Buffer.IndexOf(startString);
			if(startIndex < 0)
			{
				return FormatRTFDocument(Loc.Get("FindSourceCode_NoDebugInfo") + Loc.Get("FindSourceCode_Suffix"));
			}
			StringBuilder sb = new StringBuilder();
			sb.Append(Buffer.Substring(0, startIndex));

			// [start of line] // PDB path: "<path>"\n
			string pathStartString = " path: \"";
			string pathEndString = "\"";
			int pathStartIndex = Buffer.IndexOf(pathStartString, startIndex);
			if(pathStartIndex < 0)
			{
				return FormatRTFDocument(string.Format(Loc.Get("FindSourceCode_InternalError"), 1) + Loc.Get("FindSourceCode_Suffix"));
			}
			// pathStartString itself ends in a quote, so this first quote found is the opening
			// one. For ` path: "C:\a.updb"`, the path runs from just after that quote up to the
			// next quote.
			int pathEndStartIndex = Buffer.IndexOf(pathEndString, pathStartIndex);
			if(pathEndStartIndex < 0)
			{
				return FormatRTFDocument(string.Format(Loc.Get("FindSourceCode_InternalError"), 2) + Loc.Get("FindSourceCode_Suffix"));
			}
			pathEndStartIndex += pathEndString.Length;
			int pathEndEndIndex = Buffer.IndexOf("\"", pathEndStartIndex);
			if(pathEndEndIndex < 0)
			{
				return FormatRTFDocument(string.Format(Loc.Get("FindSourceCode_InternalError"), 3) + Loc.Get("FindSourceCode_Suffix"));
			}

			// [var]// PDB hint <hash>
			string hintStartString = "// PDB hint ";
			// eg "01234567-01234567-01234567"
			// Must have two dashes
			string hintString = "01234567-01234567-01234567";

			// The hint is searched from the start of the buffer. The hash is a fixed-length slice
			// right after the prefix, 26 characters long like the sample pattern.
			int hintIndex = Buffer.IndexOf(hintStartString);
			if(hintIndex < 0)
			{
				return FormatRTFDocument(string.Format(Loc.Get("FindSourceCode_InternalError"), 4) + Loc.Get("FindSourceCode_Suffix"));
			}			
			string sHash = Buffer.Substring(hintIndex + hintStartString.Length, hintString.Length);

			// Get pdb path ("<folder path>\<sln name>.uPDB")
			string pdbPath = Buffer.Substring(pathEndStartIndex, pathEndEndIndex - pathEndStartIndex);
			pdbPath = DeRTFEscapePath(pdbPath);

			// Load pdb
			PDB pdb = new PDB();
			PDB.Shader pdbShader = null;
			// Any exception from loading the PDB or finding the shader by hash becomes a message
			// naming the path instead of propagating.
			try
			{
				pdb.InitFromPath(pdbPath, (MainWindow)TopLevelControl);
				pdbShader = pdb.FindShader(sHash);
			}
			catch
			{
				return FormatRTFDocument(string.Format(Loc.Get("FindSourceCode_CouldNotReadUPDBFile"), pdbPath) + Loc.Get("FindSourceCode_Suffix"));
			}

			// The shader's source location at index 0 gives both the file to list and the line to
			// mark.
			SourceLocation start = pdbShader.SourceLocationOf(0);

			string filename = start.FileName;
			string sourceCode = pdb.GetSource(filename);
			if(sourceCode == null)
			{
				return FormatRTFDocument(string.Format(Loc.Get("FindSourceCode_MissingSourceFile"), filename));
			}			
			
			// Header lines are joined with \line, a line break inside the paragraph, and the
			// header ends with \par before the source listing.
			sb.Append(RTFEscapeLine("Source File: \"" + filename + "\""));
			if(pdbShader.Entrypoint != null)
			{
				sb.Append(@"\line" + "\r\n");
				sb.Append(" Entrypoint: ");
				sb.Append(pdbShader.Entrypoint);
			}
			sb.Append(@"\line" + "\r\n");
			sb.Append("       Line: ");
			sb.Append(start.LineNumber);
			sb.Append(@"\par" + "\r\n");
			TextReader r = new StringReader(sourceCode); 
			String line;
			// Lines are counted from 1 to match LineNumber. With LineNumber 3, the third source
			// line gets the ====> prefix.
			int i = 1;
			while((line = r.ReadLine()) != null)
			{
				if(i == start.LineNumber)
				{
					sb.Append(@"====> ");
				}
				line = RTFEscapeLine(line);
                sb.Append(line);
				sb.Append(@"\line" + "\r\n");
				i++;
			}
			r.Close();
			return sb.ToString();
		}

		/// <summary>
		/// Target of the native callback. The IsRichText flag from the caller decides whether the
		/// buffer goes into Rtf or Text.
		/// </summary>
		private void SetShaderText(string Buffer, bool IsRichText, bool IsVertexShader)
        {
			if(!_ShowMicrocode.Checked)
				Buffer = FindSourceCode(Buffer);

			RichTextBox box;
			if(IsVertexShader)
				box = _VertexShader;
			else
				box = _PixelShader;

			if(IsRichText)
				box.Rtf = Buffer;
			else
				box.Text = Buffer;
		}

		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			// Nothing happens unless this view's parent page is the selected tab of the TabControl
			// two levels up, so hidden tabs fetch no shader text.
			if(Parent == null || Parent.Parent == null || ((TabControl)Parent.Parent).SelectedTab != Parent)
				return;

			if(row == null)
				return;

			// Text is fetched only when the row changes; _CurrentTreeGridRow caches the last row,
			// so repeated events for the same row do nothing.
			if(_CurrentTreeGridRow != row)
			{
				_ErrorLabel.Visible = false;
				PixCppInterface.GetShaderText(row.Event, _ShaderTextCallback, true);
				_CurrentTreeGridRow = row;
				Invalidate();
			}
		}

		private void ShaderTextView_Resize(object sender, System.EventArgs e)
		{
			_PixelShader.Height = ClientRectangle.Height / 2;
		}

		private void _ShowMicrocode_CheckedChanged(object sender, System.EventArgs e)
		{
			if(_ShowMicrocode.Checked)
				_ShowMicrocode.Text = Loc.Get("ClickBlueGreen");
			else
				_ShowMicrocode.Text = Loc.Get("ClickMicrocode");

			// Clearing the cached row before calling ReceiveEvent gets past its same-row check.
			// This forces a refetch, so the boxes switch between microcode and source for the row
			// already shown.
			TreeGridRow row = _CurrentTreeGridRow;
			_CurrentTreeGridRow = null;
			ReceiveEvent(BCEvent.CursorChange, row, 0.0f);
			_PixelShader.Invalidate();
			_VertexShader.Invalidate();
		}
	}
}
