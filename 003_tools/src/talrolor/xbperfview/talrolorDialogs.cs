/*
 * Builds the application's dialogs on one base class that makes a fixed-size dialog, places each
 * control at absolute coordinates and adds the buttons. The dialogs read their starting values
 * from GlobalData and from the debug manager calls in DmAPIs, and they write the user's choices
 * back to GlobalData settings or to the console. Debug manager results are HRESULT-style integers
 * checked through Failed, which shows the error text and leaves the dialog open. Dialogs that need
 * the main window to act, by importing a capture or running a search, post it a WMX_ message so
 * the work runs after the button handler returns.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace talrolor
{
	/// <summary>
	/// Common layout of xbPerfView's dialogs: fixed border, controls placed in rows, OK/Cancel buttons.
	/// </summary>
	public class talrolorDialog : Form
	{
		public talrolorDialog(string caption, int width, int height)
		{
			Text = caption;
			// A fixed border with no maximize or minimize box keeps the absolute layout from being
			// stretched out of place.
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			// ClientSize excludes the border and caption, so the coordinates given to Add are
			// measured inside the frame. For example, a button at y 65 in a client area 100 high
			// ends at 88, given a button's default height of 23.
			ClientSize = new Size(width, height);
		}

		// hands a message to the main window (the WMX_ messages of talrolorForm) as PostMessage does: its WndProc gets it
		// from the message loop once this handler has returned (Mono's queue can't be posted to from outside)
		protected static void PostMessage(Control target, int msg, IntPtr wParam, IntPtr lParam)
		{
			target.BeginInvoke(new MethodInvoker(delegate
			{
				Message m = Message.Create(target.Handle, msg, wParam, lParam);
				ReflectMessage(target.Handle, ref m);
			}));
		}

		// shows a failed debug manager call's error; true when hr is a failure
		protected bool Failed(int hr)
		{
			// A negative value is a failure under the HRESULT sign convention. The message box is
			// owned by this dialog and takes its caption as the title.
			if (hr < 0)
			{
				MessageBox.Show(this, DmAPIs.TranslateError(hr), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// Returning the test lets callers write if (!Failed(hr)) and run their success path
			// only.
			return hr < 0;
		}

		/// <summary>
		/// Sets only the text, position and width; the height stays the control's default, and
		/// callers raise it by hand for multi-line labels. Returns the same control typed as T, so
		/// a caller can keep it in a field or set a property on the result, as About does with
		/// Height. Null text is passed for controls whose text is filled in later.
		/// </summary>
		protected T Add<T>(T control, string text, int x, int y, int width) where T : Control
		{
			control.Text = text;
			control.Location = new Point(x, y);
			control.Width = width;
			Controls.Add(control);
			return control;
		}

		/// <summary>
		/// Every button is 75 wide. With DialogResult.None, clicking a button does not end a modal
		/// dialog, so its Click handler can decide whether to close.
		/// </summary>
		protected Button AddButton(string text, DialogResult result, int x, int y)
		{
			Button button = Add(new Button(), text, x, y, 75);
			button.DialogResult = result;
			return button;
		}
	}

	/// <summary>
	/// Help > About
	/// </summary>
	public class About : talrolorDialog
	{
		public About() : base("About " + GlobalData.GetString("strIdAppName"), 300, 100)
		{
			// The height of 40 fits the two lines split at the newline. The version number comes
			// from the assembly's metadata.
			Add(new Label(), GlobalData.GetString("strIdAppName") + ", the Xbox 360 profile viewer\nVersion "
				+ typeof(About).Assembly.GetName().Version, 12, 12, 276).Height = 40;
			// One button serves as both the accept and the cancel button, so Enter and Escape both
			// close the dialog with OK.
			AcceptButton = CancelButton = AddButton("OK", DialogResult.OK, 213, 65);
		}
	}

	/// <summary>
	/// Tools > Set Current Xbox: the name of the console that the debug manager talks to.
	/// </summary>
	public class XboxSelector : talrolorDialog
	{
		private TextBox _name;

		public XboxSelector() : base("Set Current Xbox", 300, 90)
		{
			Add(new Label(), "Xbox name or IP address:", 12, 12, 276);
			_name = Add(new TextBox(), DmAPIs.GetXboxName(), 12, 32, 276);
			// OK carries no dialog result, so a rejected name keeps the dialog open for
			// correction; OnOK sets OK only after the call succeeds.
			AcceptButton = AddButton("OK", DialogResult.None, 132, 60);
			CancelButton = AddButton("Cancel", DialogResult.Cancel, 213, 60);
			((Button)AcceptButton).Click += new EventHandler(OnOK);
		}

		private void OnOK(object sender, EventArgs e)
		{
			// Leading and trailing spaces are trimmed before the name is passed on. A negative
			// result is shown through Failed and leaves the dialog open.
			if (!Failed(DmAPIs.SetXboxName(_name.Text.Trim(), true)))
			{
				DialogResult = DialogResult.OK;
			}
		}
	}

	/// <summary>
	/// Tools > Options: profiling options, buffer size and the performance counter to record.
	/// </summary>
	public class OptionDialog : talrolorDialog
	{
		/// <summary>
		/// The order matters: entry i is bit i of ProfilingOptions, so the first box is bit 0 (0x1)
		/// and the sixth is bit 5 (0x20).
		/// </summary>
		static readonly string[] _flagNames = { "Capture L2 cache misses", "Hardware thread 1", "Hardware thread 2",
			"Hardware thread 3", "Hardware thread 4", "Hardware thread 5" };
		private CheckBox[] _flags = new CheckBox[_flagNames.Length];
		private NumericUpDown _bufferSize;
		private ComboBox _counter;
		private Label _description;

		public OptionDialog() : base("Options", 360, 300)
		{
			uint options = GlobalData.Settings.ProfilingOptions;
			for (int i = 0; i < _flags.Length; i++)
			{
				// The rows are 24 pixels apart starting at y 12, so the six boxes take y 12 to 132
				// and the buffer row sits below them at 158.
				_flags[i] = Add(new CheckBox(), _flagNames[i], 12, 12 + i * 24, 336);
				_flags[i].Checked = (options & (1u << i)) != 0;
			}
			Add(new Label(), "Buffer size (MB):", 12, 161, 110);
			_bufferSize = Add(new NumericUpDown(), null, 130, 158, 60);
			// Minimum and Maximum are set before Value because NumericUpDown throws when Value is
			// assigned outside its range. A stored size outside 1..128 fails here.
			_bufferSize.Minimum = 1;
			_bufferSize.Maximum = 128;
			_bufferSize.Value = GlobalData.Settings.ProfilingBufferSize;

			Add(new Label(), "Performance counter:", 12, 191, 120);
			_counter = Add(new ComboBox(), null, 140, 188, 208);
			_counter.DropDownStyle = ComboBoxStyle.DropDownList;
			// The length of the list depends on IncludeBiuCounters. An item's index is the counter
			// number passed to GetCounterName.
			uint last = GlobalData.IncludeBiuCounters ? DmAPIs.XProfConstants.XPROF_BIU_LAST : DmAPIs.XProfConstants.XPROF_PMC_LAST;
			for (int i = 0; i < last; i++)
			{
				_counter.Items.Add(DmAPIs.GetCounterName(i));
			}
			_description = Add(new Label(), null, 12, 218, 336);
			_description.Height = 36;
			// The handler is attached before SelectedIndex is assigned, so the initial selection
			// also fills in the description.
			_counter.SelectedIndexChanged += new EventHandler(OnCounterChanged);
			// The stored index is clamped to the last item, so an index saved from the longer list
			// still selects something. An empty list gives -1, which leaves nothing selected.
			_counter.SelectedIndex = Math.Min(GlobalData.Settings.PerfCounterSelect, _counter.Items.Count - 1);

			AcceptButton = AddButton("OK", DialogResult.OK, 192, 265);
			CancelButton = AddButton("Cancel", DialogResult.Cancel, 273, 265);
			((Button)AcceptButton).Click += new EventHandler(OnOK);
		}

		private void OnCounterChanged(object sender, EventArgs e)
		{
			_description.Text = DmAPIs.GetCounterDescription(_counter.SelectedIndex);
		}

		private void OnOK(object sender, EventArgs e)
		{
			// Clears the counter field and the six flag bits ((1 << 6) - 1 = 0x3F) but keeps any
			// other bits of the stored options. For example, checking boxes 0 and 2 then adds 0x5.
			uint options = GlobalData.Settings.ProfilingOptions & ~(DmAPIs.XProfConstants.XPROF_PMC_MASK | ((1u << _flags.Length) - 1));
			for (int i = 0; i < _flags.Length; i++)
			{
				if (_flags[i].Checked)
				{
					options |= 1u << i;
				}
			}
			// The counter index is shifted into its field and masked, so the bits of an index too
			// large for the field are dropped instead of reaching the other options.
			options |= ((uint)_counter.SelectedIndex << (int)DmAPIs.XProfConstants.XPROF_PMC_SHIFT) & DmAPIs.XProfConstants.XPROF_PMC_MASK;
			GlobalData.Settings.ProfilingOptions = options;
			// Stored in megabytes; RecordDialog.OnStart multiplies by 1024 * 1024 when it starts
			// recording.
			GlobalData.Settings.ProfilingBufferSize = (uint)_bufferSize.Value;
			GlobalData.Settings.PerfCounterSelect = _counter.SelectedIndex;
		}
	}

	/// <summary>
	/// Tools > Continuous Record: start profiling on the console, stop it, and hand the capture to the main window.
	/// </summary>
	public class RecordDialog : talrolorDialog
	{
		const string CapFile = "xe:\\xbperfview.cap";
		private Button _start;
		private Button _stop;
		private Label _status;

		public RecordDialog() : base("Continuous Record", 320, 100)
		{
			Add(new Label(), "Title: " + DmAPIs.GetRunningTitleName(), 12, 12, 296);
			_status = Add(new Label(), "FastCAP " + (DmAPIs.IsFastCAPEnabled() ? "enabled" : "disabled")
				+ ", CallCAP " + (DmAPIs.IsCallCAPEnabled() ? "enabled" : "disabled"), 12, 36, 296);
			_start = AddButton("Start", DialogResult.None, 72, 66);
			_stop = AddButton("Stop", DialogResult.None, 153, 66);
			CancelButton = AddButton("Close", DialogResult.Cancel, 234, 66);
			_stop.Enabled = false;
			_start.Click += new EventHandler(OnStart);
			_stop.Click += new EventHandler(OnStop);
		}

		private void OnStart(object sender, EventArgs e)
		{
			// Removes the previous capture so the file fetched after Stop holds only this run. Its
			// result is not checked.
			DmAPIs.DmDeleteFile(CapFile, false);
			int hr = DmAPIs.DmSetProfilingOptions(GlobalData.Settings.ProfilingOptions);
			// An undefined result from setting the options is turned into XBDM_INVALIDCMD, so
			// Failed reports that error.
			if (hr == DmAPIs.DmConstants.XBDM_UNDEFINED)
			{
				hr = DmAPIs.DmConstants.XBDM_INVALIDCMD;
			}
			if (hr >= 0)
			{
				// Runs only after the options were accepted. The size is passed in bytes, for
				// example 16 MB gives 16,777,216; the maximum of 128 gives 134,217,728, which fits
				// in a uint.
				hr = DmAPIs.StartProfiling(CapFile, GlobalData.Settings.ProfilingBufferSize * 1024U * 1024U);
			}
			if (!Failed(hr))
			{
				// Start is disabled and Stop enabled only on success, so Stop can't be pressed
				// before recording has begun.
				_status.Text = "Recording...";
				_start.Enabled = false;
				_stop.Enabled = true;
			}
		}

		private void OnStop(object sender, EventArgs e)
		{
			// GetTempFileName creates an empty file with a unique name, which the receive step
			// then fills with the capture copied from the console.
			string tempName = Path.GetTempFileName();
			int hr = DmAPIs.DmStopProfiling();
			if (hr >= 0)
			{
				hr = DmAPIs.DmReceiveFileA(tempName, CapFile);
			}
			// The dialog closes only when both stopping and copying succeed. The path travels as
			// an unmanaged string in lParam because a message carries only pointer-sized values.
			if (!Failed(hr))
			{
				// the main window imports the capture and deletes the temp file
				PostMessage(GlobalData.MainForm, talrolorForm.WMX_IMPORT_CAP_FILE, IntPtr.Zero, Marshal.StringToHGlobalAuto(tempName));
				DialogResult = DialogResult.OK;
			}
		}
	}

	/// <summary>
	/// Edit > Find: modeless; each Find Next asks the main window to search its current list.
	/// </summary>
	public class FindDialog : talrolorDialog
	{
		private talrolorForm _owner;
		private TextBox _text;
		private CheckBox _matchCase;
		private CheckBox _wholeWord;
		private RadioButton _up;

		public FindDialog(talrolorForm owner) : base("Find", 340, 110)
		{
			_owner = owner;
			// Setting Owner keeps the modeless window above the main window. _owner keeps the
			// typed reference used as the target of PostMessage.
			Owner = owner;
			Add(new Label(), "Find what:", 12, 15, 70);
			_text = Add(new TextBox(), GlobalData.FindString, 84, 12, 160);
			_matchCase = Add(new CheckBox(), "Match case", 12, 44, 110);
			_wholeWord = Add(new CheckBox(), "Match whole word", 12, 68, 130);
			_up = Add(new RadioButton(), "Up", 150, 44, 60);
			// Both radio buttons share a container, so they exclude each other. Down is set first
			// and Up second, which leaves exactly one of them checked according to
			// FindDirectionUp.
			Add(new RadioButton(), "Down", 150, 68, 60).Checked = !GlobalData.FindDirectionUp;
			_up.Checked = GlobalData.FindDirectionUp;
			_matchCase.Checked = GlobalData.FindMatchCase;
			_wholeWord.Checked = GlobalData.FindMatchWholeWord;
			AcceptButton = AddButton("Find Next", DialogResult.None, 253, 10);
			// Cancel carries no dialog result; its Click handler below closes the form itself.
			CancelButton = AddButton("Cancel", DialogResult.None, 253, 40);
			((Button)AcceptButton).Click += new EventHandler(OnFindNext);
			((Button)CancelButton).Click += delegate { Close(); };
			// Clears the shared reference once the window has closed, so GlobalData no longer
			// points at it.
			Closed += delegate { GlobalData.FindDialog = null; };
		}

		private void OnFindNext(object sender, EventArgs e)
		{
			// The posted message carries no arguments, so the search criteria travel through
			// GlobalData and must be stored before posting.
			GlobalData.FindString = _text.Text;
			GlobalData.FindMatchCase = _matchCase.Checked;
			GlobalData.FindMatchWholeWord = _wholeWord.Checked;
			GlobalData.FindDirectionUp = _up.Checked;
			PostMessage(_owner, talrolorForm.WMX_FIND_STRING, IntPtr.Zero, IntPtr.Zero);
		}
	}
}
