using System;
using System.Windows.Forms;

namespace Pix
{
	//
	// Summary:
	//      A class for testing Pix without going through the 
	//      "open file" dlg.  Right now this is just exercising the Debugger.
	//
	internal static class DebuggerTest
	{
        //
        // Summary:
        //      Opens the debug view.
        // Parameters:
        //      parent --
        //          The main window
        //      traceFile --
        //          The name of the trace file to open
        //
        public static void Test(MainWindow parent, string traceFile)
        {
            // Any failure, including in view creation, is swallowed and reported only as an
            // unopenable trace file.
            try
            {      
                PixDoc pd = new PixDoc(parent);
                pd.CreateDebuggerView(traceFile, new TestDebuggerPreferences());
            }
	        catch
	        {
		        MessageBox.Show(String.Format("Could not open trace file {0}", traceFile));
	        }
        }
	
        /// <summary>
        /// Fixed preferences so a test run needs no user settings. Floats always use the default
        /// format.
        /// </summary>
        private class TestDebuggerPreferences : IDebuggerPreferences
        {
            public TestDebuggerPreferences()
	        {
	        }


            public Debugger.FloatFormatEnum FloatFormat
            {
                get { return Debugger.FloatFormatEnum.Default; }
            }
        }
	}
}
