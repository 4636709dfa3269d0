/*
 * Shows the vertex and pixel shader text of the selected event in two rich text boxes, with the
 * pixel box docked below a splitter at half the view's height. ReceiveEvent asks the emulator for
 * the text only while this view's tab is selected and the row has changed. The emulator replies
 * through the stored callback, which fills the box for the given shader kind as RTF or plain text.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.InteropServices;
using Pix;
using Microsoft.Win32;

namespace PixGpu
{
	public class ShaderTextView : Label
	{
		Label m_HelpLabel;
		HelpRichTextBox m_VertexShader;
		HelpRichTextBox m_PixelShader;
		Splitter m_Splitter;
		TreeGridRow m_CurrentTreeGridRow;
		EmulatorInterface.ShaderTextCallback m_ShaderTextCallback;
		Label m_ErrorLabel;
		GpuView m_ParentView;

		public ShaderTextView (GpuView parentView) : base ()
		{
			m_ParentView = parentView;
			
			m_VertexShader = new HelpRichTextBox ();
			m_VertexShader.Dock = DockStyle.Fill;

			m_PixelShader = new HelpRichTextBox ();
			m_PixelShader.Dock = DockStyle.Bottom;
			// The resize handler recomputes this half-height once the view is laid out.
			m_PixelShader.Height = (ClientRectangle.Height)/2;

			m_Splitter = new Splitter ();
			m_Splitter.BackColor = System.Drawing.SystemColors.Control;
			m_Splitter.BorderStyle = BorderStyle.Fixed3D;
			m_Splitter.Dock = DockStyle.Bottom;
			m_Splitter.TabStop = false;
			m_Splitter.Height = 6;

			Dock = DockStyle.Fill;
			
			// Kept in a field so one delegate instance serves every shader text request.
			m_ShaderTextCallback = new EmulatorInterface.ShaderTextCallback (SetShaderText);

			//
			//	Error shown when the shaders can't be displayed
			//
			m_ErrorLabel = new Label ();
			m_ErrorLabel.Dock = DockStyle.Fill;
			m_ErrorLabel.TextAlign = ContentAlignment.MiddleCenter;
			m_ErrorLabel.Font = new System.Drawing.Font("Arial", 16);
			m_ErrorLabel.Text = Loc.Get ("CantDisplay");
			m_ErrorLabel.Visible = false;			
			
			//
			//	Help label
			//
			m_HelpLabel = new Label ();
			m_HelpLabel.Dock = DockStyle.Top;
			m_HelpLabel.TextAlign = ContentAlignment.MiddleCenter;
			m_HelpLabel.Text = Loc.Get ("ClickBlueGreen");
			
			
			// Add order drives docking: the pixel box and splitter claim the bottom, the help
			// label the top, and the vertex box fills what remains.
			Controls.Add (m_ErrorLabel);
			Controls.Add (m_VertexShader);
			Controls.Add (m_HelpLabel);
			Controls.Add (m_Splitter);
			Controls.Add (m_PixelShader);
			
			Resize += new EventHandler(ShaderTextView_Resize);
		}

		public void SetHeight (int height)
		{
			m_PixelShader.Height = (height)/2;
		}
		   
		private void SetShaderText (string Buffer, bool IsRichText, bool IsVertexShader)
		{
			RichTextBox TheTextBox;
			if (IsVertexShader)
				TheTextBox = m_VertexShader;
			else
				TheTextBox = m_PixelShader;
			
			// Rich text goes through Rtf so its formatting is parsed; anything else is set
			// verbatim.
			if (IsRichText)
				TheTextBox.Rtf = Buffer;
			else
				TheTextBox.Text = Buffer;			
		}

		public void ReceiveEvent(BCEvent thisEvent, TreeGridRow row, float cursorValue)
		{
			// Skip work unless this control sits in the currently selected tab page; the casts
			// assume that parent chain.
			if (Parent == null || Parent.Parent == null || ((TabControl)(Parent.Parent)).SelectedTab != ((TabPage)Parent))
				return;

			if (row != null)
			{
				// If it's different than the current draw
				if (m_CurrentTreeGridRow != row)
				{
					// Hide the error label before requesting the new row's text.
					m_ErrorLabel.Visible = false;
					           
					EmulatorInterface.GetShaderText(row.Event, m_ShaderTextCallback, true);

					m_CurrentTreeGridRow = row;
					
					Invalidate();
				}
			}
		}

		private void ShaderTextView_Resize(object sender, EventArgs e)
		{
			m_PixelShader.Height = (ClientRectangle.Height)/2;
		}
	}

}
