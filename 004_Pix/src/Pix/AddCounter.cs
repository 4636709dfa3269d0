/*
 * Lets the user pick a counter from a static table by category, then name, then option, and passes
 * the match's ID and default scale back to the object that opened the dialog. Choosing a category
 * refills the name list, and choosing a name refills the option list. Add then searches the table
 * for the row that matches all three choices. The constructor must build the controls before it
 * fills the categories, because selecting the first category is what fills the other two lists.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Pix
{
	public class AddCounter : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ComboBox _Category;
		private System.Windows.Forms.ListBox _CounterList;
		private System.Windows.Forms.ListBox _InstanceList;
		private System.Windows.Forms.Button _ExplainButton;
		private System.Windows.Forms.Button _AddButton;
		private System.Windows.Forms.Button _CloseButton;
		private System.Windows.Forms.Label _CategoryLabel;
		/// <summary>
		/// Expected to be a SysMonView or a GraphProperties. The Add handler casts any type other
		/// than SysMonView to GraphProperties.
		/// </summary>
		private Object _Parent;

		/// <summary>
		/// The fill methods drop only repeats that sit next to each other. Rows of one category
		/// must therefore stay together, and so must the rows for one name within a category. The
		/// last argument is the ID passed to SetCounter, and the same ID can appear under more than
		/// one category.
		/// </summary>
		public static Counter[] Counters = new Counter[]
            {
                new Counter("Common", "Free Pages", "", 1f, 1),
                new Counter("Common", "Contiguous Pages", "", 1f, 7),
                new Counter("Common", "%CPU", "CPU0", 1f, 9),
                new Counter("Common", "%CPU", "CPU1", 1f, 10),
                new Counter("Common", "Frames per Second", "", 1f, 17),

                new Counter("Memory", "Free Pages", "", 1f, 1), 
                new Counter("Memory", "Cache Pages", "", 1f, 2),
                new Counter("Memory", "Image Pages", "", 1f, 3),
                new Counter("Memory", "Pool Pages", "", 1f, 4),
                new Counter("Memory", "Stack Pages", "", 1f, 5),
                new Counter("Memory", "VM Pages", "", 1f, 6),
                new Counter("Memory", "Contiguous Pages", "", 1f, 7),
                new Counter("Memory", "Debugger Pages", "", 1f, 8),

                new Counter("CPU", "%CPU", "CPU0", 1f, 9),
                new Counter("CPU", "%CPU", "CPU1", 1f, 10),
                new Counter("CPU", "%CPU : DPC", "CPU0", 1f, 11),
                new Counter("CPU", "%CPU : DPC", "CPU1", 1f, 12),

                new Counter("Frame", "Frame Count", "", 1f, 15),
                new Counter("Frame", "Frame Time (ms)", "", 1f, 16),
                new Counter("Frame", "Frames per Second", "", 1f, 17)
            };

		private System.Windows.Forms.Label _NameLabel;
		private System.Windows.Forms.Label _OptionsLabel;
				/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AddCounter(Object parent)
		{
			_Parent = parent;
			InitializeComponent();
			FillCategory();
			// Setting the index raises SelectedIndexChanged, which fills the counter list.
			// Selecting the first counter there fills the option list in turn.
			_Category.SelectedIndex = 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._Category = new System.Windows.Forms.ComboBox();
			this._CategoryLabel = new System.Windows.Forms.Label();
			this._CounterList = new System.Windows.Forms.ListBox();
			this._InstanceList = new System.Windows.Forms.ListBox();
			this._ExplainButton = new System.Windows.Forms.Button();
			this._AddButton = new System.Windows.Forms.Button();
			this._CloseButton = new System.Windows.Forms.Button();
			this._NameLabel = new System.Windows.Forms.Label();
			this._OptionsLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _Category
			// 
			this._Category.Location = new System.Drawing.Point(24, 40);
			this._Category.Name = "_Category";
			this._Category.Size = new System.Drawing.Size(128, 21);
			this._Category.TabIndex = 0;
			this._Category.Text = "comboBox1";
			this._Category.SelectedIndexChanged += new System.EventHandler(this._Category_SelectedIndexChanged);
			// 
			// _CategoryLabel
			// 
			this._CategoryLabel.Location = new System.Drawing.Point(24, 24);
			this._CategoryLabel.Name = "_CategoryLabel";
			this._CategoryLabel.Size = new System.Drawing.Size(56, 16);
			this._CategoryLabel.TabIndex = 1;
			this._CategoryLabel.Text = "Category:";
			this._CategoryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _CounterList
			// 
			this._CounterList.Location = new System.Drawing.Point(24, 88);
			this._CounterList.Name = "_CounterList";
			this._CounterList.Size = new System.Drawing.Size(176, 212);
			this._CounterList.TabIndex = 2;
			this._CounterList.SelectedIndexChanged += new System.EventHandler(this._CounterList_SelectedIndexChanged);
			// 
			// _InstanceList
			// 
			this._InstanceList.Location = new System.Drawing.Point(224, 88);
			this._InstanceList.Name = "_InstanceList";
			this._InstanceList.Size = new System.Drawing.Size(176, 212);
			this._InstanceList.TabIndex = 3;
			// 
			// _ExplainButton
			// 
			this._ExplainButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._ExplainButton.Enabled = false;
			this._ExplainButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._ExplainButton.Location = new System.Drawing.Point(120, 320);
			this._ExplainButton.Name = "_ExplainButton";
			this._ExplainButton.Size = new System.Drawing.Size(80, 24);
			this._ExplainButton.TabIndex = 5;
			this._ExplainButton.Text = "Explain";
			// 
			// _AddButton
			// 
			this._AddButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._AddButton.Location = new System.Drawing.Point(24, 320);
			this._AddButton.Name = "_AddButton";
			this._AddButton.Size = new System.Drawing.Size(80, 24);
			this._AddButton.TabIndex = 4;
			this._AddButton.Text = "Add";
			this._AddButton.Click += new System.EventHandler(this._AddButton_Click);
			// 
			// _CloseButton
			// 
			this._CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._CloseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._CloseButton.Location = new System.Drawing.Point(320, 344);
			this._CloseButton.Name = "_CloseButton";
			this._CloseButton.Size = new System.Drawing.Size(80, 24);
			this._CloseButton.TabIndex = 6;
			this._CloseButton.Text = "Close";
			this._CloseButton.Click += new System.EventHandler(this.button1_Click);
			// 
			// _NameLabel
			// 
			this._NameLabel.Location = new System.Drawing.Point(24, 72);
			this._NameLabel.Name = "_NameLabel";
			this._NameLabel.Size = new System.Drawing.Size(96, 16);
			this._NameLabel.TabIndex = 7;
			this._NameLabel.Text = "Counter Name:";
			this._NameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _OptionsLabel
			// 
			this._OptionsLabel.Location = new System.Drawing.Point(224, 72);
			this._OptionsLabel.Name = "_OptionsLabel";
			this._OptionsLabel.Size = new System.Drawing.Size(96, 16);
			this._OptionsLabel.TabIndex = 8;
			this._OptionsLabel.Text = "Options:";
			this._OptionsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// AddCounter
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(418, 382);
			this.ControlBox = false;
			this.Controls.Add(this._OptionsLabel);
			this.Controls.Add(this._NameLabel);
			this.Controls.Add(this._CloseButton);
			this.Controls.Add(this._ExplainButton);
			this.Controls.Add(this._AddButton);
			this.Controls.Add(this._InstanceList);
			this.Controls.Add(this._CounterList);
			this.Controls.Add(this._CategoryLabel);
			this.Controls.Add(this._Category);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "AddCounter";
			this.ShowInTaskbar = false;
			this.Text = "Add Counters";
			this.ResumeLayout(false);

		}
		#endregion

		private void FillCategory()
		{
			String LastCategory = null;
			foreach(Counter c in Counters)
			{
				// Each category is compared only with the one before it, so the table yields four
				// entries: Common, Memory, CPU and Frame.
				if(c.Category != LastCategory)
				{
					_Category.Items.Add(c.Category);
					LastCategory = c.Category;
				}
			}
		}

		private void FillCounters()
		{
			_CounterList.Items.Clear();
			String LastName = null;
			foreach(Counter c in Counters)
			{
				if (c.Category != (String)_Category.SelectedItem)
					continue;
				if(c.Name != LastName)
				{
					_CounterList.Items.Add(c.Name);
					LastName = c.Name;
				}
			}
			// This cannot be out of range, because each listed category comes from at least one
			// row of the same table.
			_CounterList.SelectedIndex = 0;
		}

		private void FillOptions()
		{
			_InstanceList.Items.Clear();
			String LastOption = null;
			foreach(Counter c in Counters)
			{
				if ((c.Category != (String)_Category.SelectedItem)
					||
					(c.Name != (String)_CounterList.SelectedItem))
					continue;
				// An empty option is not null, so it is added. "Free Pages" therefore shows one
				// blank option, and that option is selected.
				if(c.Option != null && c.Option != LastOption)
				{
					_InstanceList.Items.Add(c.Option);
					LastOption = c.Option;
				}
			}
			// Any selection change on this list has no handler, so nothing else reacts to it.
			if(_InstanceList.Items.Count > 0)
				_InstanceList.SelectedIndex = 0;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void _Category_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			FillCounters();
		}

		private void _CounterList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			FillOptions();
		}

		private void _AddButton_Click(object sender, System.EventArgs e)
		{
			foreach(Counter c in Counters)
			{
				if ((c.Category != (String)_Category.SelectedItem)
					||
					(c.Name != (String)_CounterList.SelectedItem)
					||
					(c.Option != (String)_InstanceList.SelectedItem))
					continue;
				// The type check is exact, so a subclass of SysMonView takes the GraphProperties
				// branch.
				if(_Parent.GetType() == typeof(SysMonView))
					((SysMonView)_Parent).SetCounter(c.ID, c.DefaultScale);
				else
					((GraphProperties)_Parent).SetCounter(c.ID, c.DefaultScale);
				// Only the first matching row is used. For example, Memory, Free Pages and the
				// blank option give SetCounter(1, 1f).
				break;
			}
		}
	}
}
