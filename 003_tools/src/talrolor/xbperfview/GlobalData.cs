/*
 * Holds application-wide static state: the main form, the current document, the string resources,
 * the settings store, find options, and plain public flags such as Verbose and DumpFile. GetString
 * reads from whichever ResourceManager was last assigned to StringResource, so that must be set
 * first. Assigning Settings also sets up and refreshes the new store.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Resources;

namespace talrolor
{
public class GlobalData
{
	static talrolorForm _mainForm;
    static ResourceManager _stringResource;
	static talrolorDoc _currentDocument;
	static SettingsStore _settings;

	private static bool _findDirectionUp = false;
	public static bool FindDirectionUp
	{
		get { return _findDirectionUp; }
		set { _findDirectionUp = value; }
	}

	private static FindDialog _findDialog = null;
	public static FindDialog FindDialog
	{
		get { return _findDialog; }
		set { _findDialog = value; }
	}

	static string _findString = null;
	public static string FindString
	{
		get { return _findString; }
		set { _findString = value; }
	}

	private static bool _findMatchCase = false;
	public static bool FindMatchCase
	{
		get { return _findMatchCase; }
		set { _findMatchCase = value; }
	}

	private static bool _findMatchWholeWord = false;
	public static bool FindMatchWholeWord
	{
		get { return _findMatchWholeWord; }
		set { _findMatchWholeWord = value; }
	}

	public static talrolorForm MainForm
	{
		get { return _mainForm; }
		set {_mainForm = value;}
	}

	public static ResourceManager StringResource
	{
		set { _stringResource = value; }
	}

	public static talrolorDoc CurrentDocument
	{
		set { _currentDocument = value; }
	}

	/// <summary>
	/// Throws ApplicationException naming the id when the id is missing, instead of returning null.
	/// If StringResource was never assigned, the lookup throws NullReferenceException.
	/// </summary>
	public static string GetString(string stringId)
	{
		string resource = _stringResource.GetString(stringId);
		if (resource == null)
		{
			throw new ApplicationException("String resource " + stringId + " not found");
		}
		return resource;
	}

	public static SettingsStore Settings
	{
		get { return _settings; }
		// InitializeSettingsStore runs before RefreshSettings on every assignment, so assigning
		// null throws NullReferenceException.
		set
		{
			_settings = value;
			_settings.InitializeSettingsStore();
			_settings.RefreshSettings();
		}
	}

	public static bool Verbose = false;
	public static bool IncludeOverhead = false;
	public static bool NoFileCompression = false;
    public static bool IncludeBiuCounters = false;
    public static string DumpFile = null;

}

}
