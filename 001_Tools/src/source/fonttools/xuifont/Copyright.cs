/*
 * Command-line entry point that loads a font, optionally restricts it with an XML code set,
 * optimizes it, and writes the result. Main parses the arguments into input, output, dump and
 * code-set file names plus a set of optimizer flags, and rejects any option that is given twice.
 * It loads the code set into the Optimizations object and then passes everything to Process.
 * Process reads the font, optimizes it, dumps it and writes it, in that order. Exceptions from any
 * of these steps reach Main, which prints them and returns -1.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Microsoft.TV.Tools.FontOptimizer
{
  public class FontOptimizer
  {
    /// <summary>
    /// Shared by every GetString call and so by Error; Main assigns it before printing anything,
    /// because GetString dereferences it with no check.
    /// </summary>
    public static ResourceManager resourceManager;

    public static string GetString(string name)
    {
      return FontOptimizer.resourceManager.GetString(name);
    }

    /// <summary>
    /// Runs the pipeline read, optimize, dump, write on one FontFile. The dump comes after
    /// Optimize, so it shows the font as it will be written. A null dumpName or outName skips that
    /// step, so a run with neither option only reads and optimizes.
    /// </summary>
    public static int Process(string inName, string outName, string dumpName, 
                              FontParser.Optimizations opts)
    {
      //
      // Read input file
      //
      FontParser.FontFile font = new FontParser.FontFile();
      // The input stream is closed straight after Read, so the FontFile must hold everything it
      // needs from it in memory.
      FileStream inStream = new FileStream(inName, FileMode.Open, FileAccess.Read);
      font.Read(inStream);
      inStream.Close();

      //
      // Optimize based on settings and command-line args
      //
      if (opts.Enabled) 
        font.Optimize(opts);

      //
      // Dump?
      //
      if (dumpName != null) 
      {
        StreamWriter dumpStream = new StreamWriter(dumpName);
        font.Dump(dumpStream);
        dumpStream.Close();
      }

      //
      // Write it out
      //
      if (outName != null) 
      {
        // FileMode.Create truncates an existing output file.
        FileStream outStream = new FileStream(outName, FileMode.Create);
        font.Write(outStream);
        outStream.Close();
      }

      // Always 0; failures surface as exceptions, which Main catches.
      return 0;
    }

    /// <summary>
    /// Both overloads put the localized "Error" prefix before the message; the params form treats
    /// format as a composite format string.
    /// </summary>
    private static void Error(string format)
    {
      Console.Error.WriteLine(GetString("Error")+format);
    }

    private static void Error(string format, params object[] arg)
    {
      Console.Error.WriteLine(GetString("Error")+format, arg);
    }

    [STAThread]
    static int Main(string[] args)
    {
      // Command line arguments
      string   inName   = null;
      string   outName  = null;
      string   dumpName = null;
      string   csetName = null;
      FontParser.Optimizations opts = new FontParser.Optimizations();
      int      result   = 0;

      resourceManager = new ResourceManager("xuifont.Strings", Assembly.GetExecutingAssembly());

      //
      // Show copyright
      //
      string vVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(
                          System.Reflection.Assembly.GetEntryAssembly().Location).FileVersion;
      Console.WriteLine(GetString("Copyright"), vVersion);
    
      //
      // Show help if requested or no inputs
      //
      if ((args.Length == 0)
      || (string.Compare(args[0], "-help", true) == 0)
      ||  (string.Compare(args[0], "/help", true) == 0)
      ||  (string.Compare(args[0], "-?", true) == 0)
      ||  (string.Compare(args[0], "/?", true) == 0))
      {
        // The help text is printed instead of processing, and the program exits with success.
        Console.WriteLine(GetString("Usage"));
        Console.WriteLine(GetString("Options"));
        return 0;
      }
    
      //
      // Parse command line args
      //
      opts.Settings = FontParser.Optimizations.SettingFlags.All;
      // With no /opts: argument, every flag bit is set and optimization runs.
      opts.Enabled  = true;
  
      for (int i = 0; i < args.Length; i++) 
      {
        // Arguments starting with "/" are options; anything else is taken as the input file. A
        // slash argument matching none of the four prefixes below is passed over without an error.
        if (args[i].StartsWith("/")) 
        {
          // The prefix match ignores case, so "/OUT:x.ttf" works; the text after the colon becomes
          // the name, and a repeated option is an error.
          if (string.Compare(args[i], 0, "/out:", 0, 5, true) == 0) 
          {
            if (outName != null) 
            {
              Error(GetString("OptionOut"));
              return -1;
            }
            outName = args[i].Substring(5);
          } 
          else if (string.Compare(args[i], 0, "/dump:", 0, 6, true) == 0) 
          {
            if (dumpName != null) 
            {
              Error(GetString("OptionDump"));
              return -1;
            }
            dumpName = args[i].Substring(6);
          } 
          else if (string.Compare(args[i], 0, "/codeset:", 0, 9, true) == 0) 
          {
            if (csetName != null) 
            {
              Error(GetString("OptionCodeset"));
              return -1;
            }
            csetName = args[i].Substring(9);
          } 
          else if (string.Compare(args[i], 0, "/opts:", 0, 6, true) == 0) 
          {
            //
            // Generate flags from optimizer setting names
            //
            opts.Settings = FontParser.Optimizations.SettingFlags.None;
            // Each /opts: starts again from no flags, so a later /opts: replaces an earlier one
            // instead of adding to it.
            opts.Enabled  = false;

            // For example, "/opts:Default,DesktopCompatible" gives the names "Default" and
            // "DesktopCompatible". A bare "/opts:" gives one empty name, which matches no flag and
            // is reported.
            string[] names = args[i].Substring(6).Split(new char[] { ',' });

            foreach (string name in names)
            {
              bool matched = false;
              
              foreach (FontParser.Optimizations.SettingFlags flag in 
                       Enum.GetValues(typeof(FontParser.Optimizations.SettingFlags))) 
              {
                // Names are compared to the enum member names, ignoring case. "none" matches None,
                // which adds no bits but still sets Enabled.
                if (string.Compare(flag.ToString(), name, true) == 0) 
                {
                  opts.Settings |= flag;
                  matched = true;
                  break;
                }
              }

              if (!matched) 
              {
                Error(GetString("OptionOpt"), name);
                return -1;
              }
              else
                opts.Enabled = true;
            }
          }
        } 
        else 
        {
          // Only one input file is accepted.
          if (inName != null) 
          {
            Error(GetString("TooManyInputFiles"));
            return -1;
          }
          inName = args[i];
        }
      }

      if (inName == null) 
      {
        Error(GetString("NoInputFile"));
        return -1;
      } 
      else if (!File.Exists(inName)) 
      {
        Error(GetString("InputFileNotFound"));
        return -1;
      }

      //
      // Load codeset
      //
      try 
      {
        // The code set is loaded inside the try block, so XML or parse errors are reported the
        // same way as processing errors.
        if (csetName != null) 
        {
          if (!File.Exists(csetName)) 
          {
            Error(GetString("CodesetFileNotFound"));
            return -1;
          }
          opts.LoadCodeSet(csetName);
        }

        //
        // Do the processing
        //
        result = Process(inName, outName, dumpName, opts);
      } 
      catch (Exception e) 
      {
        // Only the exception message is shown, with no stack trace.
        Error(e.Message);
        result = -1;
      }
      return result;
    }
  }
}
