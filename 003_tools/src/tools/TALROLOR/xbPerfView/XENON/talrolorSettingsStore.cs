using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace talrolor
{
	/// <summary>
	/// Persists UI and profiling settings under the current user's registry key.
	/// InitializeSettingsStore must run before RefreshSettings or SaveSettings, which use the
	/// opened key and the MRU list.
	/// </summary>
	public class SettingsStore
	{
		/// <summary>
		/// internal helper variables
		/// </summary>
		const int _maxRecentFiles = 10;
		private RegistryKey	_userStore = null;
		private RegistryKey	_machineStore = null;

		/// <summary>
		/// Settings information
		/// </summary>
		private bool		_toolbarVisible = false;
		private bool		_statusBarVisible = false;
		private MruList		_recentFiles = null;

		private uint		_profilingOptions = 0;
		private uint		_profilingBufferSize = 0;

		// mainform sizes
		private int			_mainFormWidth = 0, _mainFormHeight = 0;
		private int			_mainFormLeft = 0, _mainFormTop = 0;
		private FormWindowState _mainFormState;

		private int		 	_PerfCounterSelect = 0;



		/// <summary>
		/// Public properties for the user store settings
		/// </summary>
		public int		PerfCounterSelect { get { return _PerfCounterSelect; } set { _PerfCounterSelect = value; } }
		public bool		ToolbarVisible	{ get { return _toolbarVisible; }	set { _toolbarVisible = value; } }
		public bool		StatusBarVisible{ get { return _statusBarVisible; } set { _statusBarVisible = value; } }
		public uint		ProfilingOptions { get { return _profilingOptions; }	set { _profilingOptions = value; } }
		public uint		ProfilingBufferSize { get { return _profilingBufferSize; }	set { _profilingBufferSize = value; } }

		// mainform sizes
		public int		MainFormWidth {get { return _mainFormWidth; } set { _mainFormWidth = value; } }
		public int		MainFormHeight {get { return _mainFormHeight; } set { _mainFormHeight = value; } }
		public int		MainFormLeft {get { return _mainFormLeft; } set { _mainFormLeft = value; } }
		public int		MainFormTop {get { return _mainFormTop; } set { _mainFormTop = value; } }
		public FormWindowState	MainFormState {get { return _mainFormState; } set { _mainFormState = value; } }

		public MruList	RecentFiles		{ get { return _recentFiles; } }



		/// <summary>
		/// Function to refresh information in the store
		/// </summary>
		public void RefreshSettings()
		{
			// SetValue stores a bool as the text "True" or "False", which Convert.ToBoolean parses
			// back.
			_toolbarVisible = Convert.ToBoolean(_userStore.GetValue("ToolbarVisible", true));
			_statusBarVisible = Convert.ToBoolean(_userStore.GetValue("StatusBarVisible", true));


			_mainFormLeft = (int)_userStore.GetValue("MainFormLeft", _maxRecentFiles);
			_mainFormTop =  (int)_userStore.GetValue("MainFormTop", _maxRecentFiles);
			// A missing size falls back to an 800 by 600 window.
			_mainFormWidth =  (int)_userStore.GetValue("MainFormWidth", 800);
			_mainFormHeight = (int)_userStore.GetValue("MainFormHeight", 600);

			int tmp = (int)_userStore.GetValue("MainFormState",
						Convert.ToInt32(FormWindowState.Normal));
			// Only Maximized is restored. Any other stored state keeps the value set in
			// InitializeSettingsStore.
			if (tmp == Convert.ToInt32(FormWindowState.Maximized))
			{
				_mainFormState = FormWindowState.Maximized;
			}


			// Registry DWORDs come back as int. Casting through int keeps the bit pattern,
			// matching the int cast in SaveSettings.
			_profilingOptions = (uint)(int)_userStore.GetValue(
						"ProfilingOptions",
						21);

			_profilingBufferSize = (uint)(int)_userStore.GetValue(
						"ProfilingBufferSize", 64);

			// Out-of-range or zero sizes fall back to 64.
			if (_profilingBufferSize < 1 || _profilingBufferSize > 128)
			{
				_profilingBufferSize = 64;
			}

			_PerfCounterSelect = (int)(System.Int32)(_userStore.GetValue("PerfCounterSelect", (System.Int32)0));

			// go over all of the MRU values stored in the registry, and add them
			// to the list (in reverse order to preserve order)
			for (int ii = _recentFiles.MaxItems - 1; ii >= 0; ii--)
			{
				string recentFile = (string) _userStore.GetValue("RecentFile" + ii);
				if (recentFile != null)
				{
					_recentFiles.Add(recentFile);
				}
			}
		}

		/// <summary>
		/// Function to save the registry store
		/// </summary>
		public void SaveSettings()
		{
			_userStore.SetValue("StatusBarVisible", StatusBarVisible);
			_userStore.SetValue("ToolbarVisible", ToolbarVisible);
			_userStore.SetValue("MainFormState", Convert.ToInt32(this.MainFormState));
			_userStore.SetValue("MainFormLeft", this.MainFormLeft);
			_userStore.SetValue("MainFormTop", this.MainFormTop);
			_userStore.SetValue("MainFormWidth", this.MainFormWidth);
			_userStore.SetValue("MainFormHeight", this.MainFormHeight);
			_userStore.SetValue("ProfilingOptions", (int)this.ProfilingOptions);
			_userStore.SetValue("ProfilingBufferSize", (int)this.ProfilingBufferSize);
			_userStore.SetValue("PerfCounterSelect", (int)this.PerfCounterSelect);

			// go over all values in the MRU, save them in the registry,
			// or clear out the value if it's empty
			for (int ii = 0; ii < this.RecentFiles.MaxItems; ii++)
			{
				// Slots past the current count are deleted, so entries from a longer earlier list
				// do not come back. Passing false makes deleting an absent value a no-op.
				string recentFile = ii < this.RecentFiles.Count ? (string)this.RecentFiles[ii] : null;

				if (recentFile != null)
				{
					_userStore.SetValue("RecentFile" + ii, recentFile);
				}
				else
				{
					_userStore.DeleteValue("RecentFile" + ii, false);
				}
			}
		}

		/// <summary>
		/// Initialize the settings store
		/// </summary>
		public void InitializeSettingsStore()
		{
			// open the current user store
			_userStore = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\XenonSDK\TALROLOR");
			_machineStore = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\XenonSDK\TALROLOR");

			// crate MRU list
			_recentFiles = new MruList(_maxRecentFiles);

			_mainFormState = FormWindowState.Normal;
		}
	}
}
