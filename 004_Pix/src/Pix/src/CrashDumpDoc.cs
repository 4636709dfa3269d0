using System;
using System.IO.Compression;

namespace Pix
{
	/// <summary>
	/// This document allows the user to convert an XBox crash dump into an RTD.
	/// </summary>
	public class CrashDumpDoc : PixDoc
	{
		// The name of the parent crash dump file.
		public string SourceFilename;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="mainWin">the app object</param>
		/// <returns>no return value</returns>
		public CrashDumpDoc(MainWindow mainWin) : base(mainWin)
		{
		}

		/// <summary>
		/// Opens an existing PixDoc object from disk.
		/// </summary>
		/// <param name="fileName">specifies the name of the file to open</param>
		/// <returns>no return value</returns>
		public override void OpenDocument(string fileName)
		{
			// Any exception from storing the name or creating the view is reported here, so the
			// user sees a message box for every failure.
			try
			{
				// Set before the view is created because the view reads SourceFilename when the
				// process button is clicked.
				SourceFilename = fileName;

				CreateCrashDumpView();
			}
			catch (Exception e)
			{
				PixMessageBox.Error(Loc.Get("Couldn'tOpenFile") + fileName + ".", e.ToString());
				// Only exceptions whose exact type is Exception or SystemException are rethrown.
				// Derived types such as IOException are reported and swallowed, so OpenDocument
				// returns normally.
				if (e.GetType() == typeof(System.Exception) || e.GetType() == typeof(System.SystemException)) // rethrow if generic exception/ system
				{
					throw e;
				}
			}
		}


		/// <summary>
		/// Saves the document to the specified path.
		/// </summary>
		/// <param name="fileName">specifies the file name to save the document to</param>
		/// <returns>no return value</returns>
		public override void SaveDocument(string fileName)
		{
			// Saving is not supported. This always reports an error and writes nothing.
			PixMessageBox.Error(Loc.Get("CantSave"), "");
		}
	}
}
