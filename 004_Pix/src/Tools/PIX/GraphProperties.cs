/*
 * A modal dialog for editing a SysMonView graph's vertical scale, background and grid colours, and
 * grid visibility. The constructor copies the parent's current colours and grid flag, and shows
 * the min and max it is given. Picked colours stay in private fields until read through the public
 * properties, while the scale is parsed from the text boxes on every read. OK and Apply both
 * validate first: OK keeps the dialog open on bad input, and Apply hands the whole form to the
 * parent's ApplyProperties. A preview panel shows the background colour and paints the grid lines.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Pix
{
	/// <summary>
	/// Summary description for GraphProperties.
	/// </summary>
	public class GraphProperties : System.Windows.Forms.Form
	{
		private Pix.FloatBox _VerticalMax;
		private System.Windows.Forms.Label _VerticalMaxLabel;
		private System.Windows.Forms.Label _VerticalMinLabel;
		private Pix.FloatBox _VerticalMin;
		private System.Windows.Forms.Button _BackColor;
		private System.Windows.Forms.Button _OKButton;
		private System.Windows.Forms.Button _CancelButton;
		private System.Windows.Forms.Button _ApplyButton;

		// Pass accepted values back here to be recorded.
		SysMonView _SysMon;

		private Color _GraphBackColor;
		private Color _GraphGridColor;

		public Color GraphBackColor { get { return _GraphBackColor; } }
		public Color GraphGridColor { get { return _GraphGridColor; } }
		/// <summary>
		/// Exposed as 1 or 0 rather than a bool.
		/// </summary>
		public int GridEnable { get { return (_GridEnable.Checked) ? 1 : 0; } }
		
		/// <summary>
		/// Parsed from the text on every read, so text that is not a float throws here;
		/// VerifyGraphProperties relies on that exception.
		/// </summary>
		public float GraphMax { get { return float.Parse(_VerticalMax.Text); } }
		public float GraphMin { get { return float.Parse(_VerticalMin.Text); } }

		private System.Windows.Forms.Panel _ExampleColor;
		private System.Windows.Forms.Button _GridColor;
		private System.Windows.Forms.CheckBox _GridEnable;
		private System.Windows.Forms.Button _ResetColors;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GraphProperties(SysMonView parent, float min, float max, ArrayList counters, bool showGraph)
		{

			_SysMon = parent;

			// Must run before the lines below, because the controls they assign to are created
			// inside InitializeComponent.
			InitializeComponent();
			
			_GraphBackColor = parent.GraphBackColor;
			_GraphGridColor = parent.GraphGridColor;
			_GridEnable.Checked = parent.GraphGridEnable;
			_ExampleColor.BackColor = _GraphBackColor;
			_VerticalMax.Text = max.ToString();
			_VerticalMin.Text = min.ToString();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._ExampleColor = new System.Windows.Forms.Panel();
			this._BackColor = new System.Windows.Forms.Button();
			this._VerticalMaxLabel = new System.Windows.Forms.Label();
			this._VerticalMinLabel = new System.Windows.Forms.Label();
			this._VerticalMax = new Pix.FloatBox();
			this._VerticalMin = new Pix.FloatBox();
			this._OKButton = new System.Windows.Forms.Button();
			this._CancelButton = new System.Windows.Forms.Button();
			this._ApplyButton = new System.Windows.Forms.Button();
			this._GridColor = new System.Windows.Forms.Button();
			this._GridEnable = new System.Windows.Forms.CheckBox();
			this._ResetColors = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _ExampleColor
			// 
			this._ExampleColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._ExampleColor.Location = new System.Drawing.Point(194, 120);
			this._ExampleColor.Name = "_ExampleColor";
			this._ExampleColor.Size = new System.Drawing.Size(87, 88);
			this._ExampleColor.TabIndex = 5;
			this._ExampleColor.Paint += new System.Windows.Forms.PaintEventHandler(this._ExampleColor_Paint);
			// 
			// _BackColor
			// 
			this._BackColor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._BackColor.Location = new System.Drawing.Point(49, 120);
			this._BackColor.Name = "_BackColor";
			this._BackColor.Size = new System.Drawing.Size(128, 24);
			this._BackColor.TabIndex = 4;
			this._BackColor.Text = "Background Color ...";
			this._BackColor.Click += new System.EventHandler(this._BackColor_Click);
			// 
			// _VerticalMaxLabel
			// 
			this._VerticalMaxLabel.Location = new System.Drawing.Point(85, 32);
			this._VerticalMaxLabel.Name = "_VerticalMaxLabel";
			this._VerticalMaxLabel.Size = new System.Drawing.Size(56, 16);
			this._VerticalMaxLabel.TabIndex = 1;
			this._VerticalMaxLabel.Text = "Maximum";
			this._VerticalMaxLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// _VerticalMinLabel
			// 
			this._VerticalMinLabel.Location = new System.Drawing.Point(85, 64);
			this._VerticalMinLabel.Name = "_VerticalMinLabel";
			this._VerticalMinLabel.Size = new System.Drawing.Size(56, 16);
			this._VerticalMinLabel.TabIndex = 3;
			this._VerticalMinLabel.Text = "Minimum";
			this._VerticalMinLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// _VerticalMax
			// 
			this._VerticalMax.Location = new System.Drawing.Point(149, 32);
			this._VerticalMax.Name = "_VerticalMax";
			this._VerticalMax.Size = new System.Drawing.Size(64, 20);
			this._VerticalMax.TabIndex = 0;
			this._VerticalMax.Text = "";
			// 
			// _VerticalMin
			// 
			this._VerticalMin.Location = new System.Drawing.Point(149, 64);
			this._VerticalMin.Name = "_VerticalMin";
			this._VerticalMin.Size = new System.Drawing.Size(64, 20);
			this._VerticalMin.TabIndex = 2;
			this._VerticalMin.Text = "";
			// 
			// _OKButton
			// 
			this._OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._OKButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._OKButton.Location = new System.Drawing.Point(21, 240);
			this._OKButton.Name = "_OKButton";
			this._OKButton.Size = new System.Drawing.Size(80, 24);
			this._OKButton.TabIndex = 6;
			this._OKButton.Text = "OK";
			this._OKButton.Click += new System.EventHandler(this._OKButton_Click);
			// 
			// _CancelButton
			// 
			this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._CancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._CancelButton.Location = new System.Drawing.Point(109, 240);
			this._CancelButton.Name = "_CancelButton";
			this._CancelButton.Size = new System.Drawing.Size(80, 24);
			this._CancelButton.TabIndex = 7;
			this._CancelButton.Text = "Cancel";
			// 
			// _ApplyButton
			// 
			this._ApplyButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._ApplyButton.Location = new System.Drawing.Point(197, 240);
			this._ApplyButton.Name = "_ApplyButton";
			this._ApplyButton.Size = new System.Drawing.Size(80, 24);
			this._ApplyButton.TabIndex = 8;
			this._ApplyButton.Text = "Apply";
			this._ApplyButton.Click += new System.EventHandler(this._ApplyButton_Click);
			// 
			// _GridColor
			// 
			this._GridColor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._GridColor.Location = new System.Drawing.Point(49, 152);
			this._GridColor.Name = "_GridColor";
			this._GridColor.Size = new System.Drawing.Size(128, 24);
			this._GridColor.TabIndex = 9;
			this._GridColor.Text = "Grid Color ...";
			this._GridColor.Click += new System.EventHandler(this._GridColor_Click);
			// 
			// _GridEnable
			// 
			this._GridEnable.Location = new System.Drawing.Point(18, 152);
			this._GridEnable.Name = "_GridEnable";
			this._GridEnable.Size = new System.Drawing.Size(24, 24);
			this._GridEnable.TabIndex = 10;
			this._GridEnable.CheckedChanged += new System.EventHandler(this._GridEnable_CheckedChanged);
			// 
			// _ResetColors
			// 
			this._ResetColors.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._ResetColors.Location = new System.Drawing.Point(49, 184);
			this._ResetColors.Name = "_ResetColors";
			this._ResetColors.Size = new System.Drawing.Size(128, 24);
			this._ResetColors.TabIndex = 11;
			this._ResetColors.Text = "Reset";
			this._ResetColors.Click += new System.EventHandler(this._ResetColors_Click);
			// 
			// GraphProperties
			// 
			this.AcceptButton = this._OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._CancelButton;
			this.ClientSize = new System.Drawing.Size(298, 288);
			this.ControlBox = false;
			this.Controls.Add(this._ResetColors);
			this.Controls.Add(this._GridEnable);
			this.Controls.Add(this._GridColor);
			this.Controls.Add(this._ExampleColor);
			this.Controls.Add(this._BackColor);
			this.Controls.Add(this._VerticalMinLabel);
			this.Controls.Add(this._VerticalMin);
			this.Controls.Add(this._VerticalMax);
			this.Controls.Add(this._VerticalMaxLabel);
			this.Controls.Add(this._ApplyButton);
			this.Controls.Add(this._CancelButton);
			this.Controls.Add(this._OKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "GraphProperties";
			this.ShowInTaskbar = false;
			this.Text = "System Monitor Properties";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// A parse failure in either box and a range narrower than 0.001 both land in the same
		/// catch. For example, min 0 and max 0.0005 is rejected, while max 0.002 passes.
		/// </summary>
		bool VerifyGraphProperties()
		{
			try
			{
				if (GraphMax - GraphMin < .001)
					throw new Exception();
			}
			catch(Exception)
			{
				PixMessageBox.Error(String.Format(
					"Invalid graph scale.  Both Maximum and Minimum must be numbers larger than {0} and smaller than {1}."
						+ "  Maximum must be more than 0.001 larger than Minimum.", float.MinValue, float.MaxValue), "");
				return false;
			}

			return true;
		}

		private void _OKButton_Click(object sender, System.EventArgs e)
		{
			// The OK button's DialogResult would close the form, so resetting it to None keeps the
			// dialog open after a failed check.
			if (!VerifyGraphProperties())
				DialogResult = DialogResult.None;
		}

		private void _ApplyButton_Click(object sender, System.EventArgs e)
		{
			// The parent reads the values back through this form's public properties.
			if (VerifyGraphProperties())
				_SysMon.ApplyProperties(this);
		}

		public void SetMinMax(float min, float max)
		{
			_VerticalMax.Text = max.ToString();
			_VerticalMin.Text = min.ToString();
		}

		private void _BackColor_Click(object sender, System.EventArgs e)
		{
			ColorDialog cd = new ColorDialog();
			cd.Color = _GraphBackColor;
			if(cd.ShowDialog(this) == DialogResult.OK)
			{
				_GraphBackColor = cd.Color;
				// The background shows at once as the panel's BackColor, but the grid colour is
				// only painted in _ExampleColor_Paint and so needs an Invalidate.
				_ExampleColor.BackColor = _GraphBackColor;
			}
		}

		private void _GridColor_Click(object sender, System.EventArgs e)
		{
			ColorDialog cd = new ColorDialog();
			cd.Color = _GraphGridColor;
			if(cd.ShowDialog(this) == DialogResult.OK)
			{
				_GraphGridColor = cd.Color;
				_ExampleColor.Invalidate();
			}
		}

		private void _ExampleColor_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(_GridEnable.Checked)
			{
				Pen gridPen = new Pen(_GraphGridColor);
				// The panel is split into thirds: at its designer size of 87x88, vertical lines
				// fall at x=29 and 58 and horizontal lines at y=29 and 58.
				int xBuf = _ExampleColor.Width / 3;
				int xCtr = xBuf * 2;
				int yBuf = _ExampleColor.Height / 3;
				int yCtr = yBuf * 2;
				e.Graphics.DrawLine(gridPen, 0, yBuf, _ExampleColor.Width - 1 , yBuf);
				e.Graphics.DrawLine(gridPen, 0, yCtr, _ExampleColor.Width - 1 , yCtr);
				e.Graphics.DrawLine(gridPen, xBuf, 0, xBuf , _ExampleColor.Height - 1);
				e.Graphics.DrawLine(gridPen, xCtr, 0, xCtr , _ExampleColor.Height - 1);
			}
		}

		private void _ResetColors_Click(object sender, System.EventArgs e)
		{
			_GraphBackColor = System.Drawing.Color.FromArgb(222, 222, 220);
			_ExampleColor.BackColor = _GraphBackColor;
			_GraphGridColor = System.Drawing.Color.FromArgb(190, 190, 172);
			_ExampleColor.Invalidate();
			// If this changes the check state, CheckedChanged also invalidates the preview.
			_GridEnable.Checked = true;
		}

		private void _GridEnable_CheckedChanged(object sender, System.EventArgs e)
		{
			_ExampleColor.Invalidate();
		}

	}
}
