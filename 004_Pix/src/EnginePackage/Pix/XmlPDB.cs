/*
 * Builds two lookup tables for a shader: one from instruction pc to source location, and one from
 * a source file and line to a pc. The tables are filled from an XML debug file read from disk,
 * from an older fixed-size binary format, or from XML produced by native code that reassembles a
 * disassembly string. InitFromTrace reads a trace document and picks which of these sources to
 * try. Each loader first clears the shared tables and sorts them once all entries are added,
 * because both lookups rely on binary search. A failed load clears the tables again before the
 * exception leaves.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics;
using XDevkit;

namespace Pix
{
    // This converter table maps from byte pc's in machine instructions back
    // to origins: original shader source file, starting at a particular line.
    public class XmlPDB
    {
        public XmlPDB()
        {
        }

        /// <summary>
        /// Scans the whole trace, keeping the text of the last disassembly element and the
        /// pdbPathHint attribute of the last shaderDebugPackage element. Both are used only after
        /// the scan ends.
        /// </summary>
        public void InitFromTrace(string trace)
        {
            Clear();

            TextReader reader = new StringReader(trace);
            var xmlReader = XmlReader.Create(reader);

            string disassembly = null;
            string pdbPathHint = null;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType != XmlNodeType.Element)
                    continue;

                switch (xmlReader.Name)
                {
                    case "disassembly":
                        disassembly = xmlReader.ReadElementContentAsString();
                        break;

                    case "shaderDebugPackage":
                        if (xmlReader.MoveToAttribute("pdbPathHint"))
                        {
                            pdbPathHint = xmlReader.Value;
                        }

                        break;
                }
            }

            // Use PDB path hint first.
            if (pdbPathHint != null)
            {
                try
                {
                    // If this load succeeds and the shader counts as HLSL, the method stops here.
                    // A non-HLSL result, or any exception (which is swallowed), falls through and
                    // rebuilds the tables from the disassembly.
                    InitFromPath(pdbPathHint);

                    if (!IsHLSLShader)
                        return;
                }
                catch (Exception) { }
            }

            InitFromDisassembly(disassembly);
        }

        // language is only set from the updb
        internal bool IsHLSLShader
        {
            // True when the language field is "hlsl", or when any registered file path ends in
            // .fx, .hlsl or .cg, ignoring case. Files loaded from XML never set language, so for
            // them only the extensions decide.
            get
            {
                if (language != null && language.Equals("hlsl"))
                    return true;

                foreach (FileRecord file in files.Values)
                {
                    string ext = Path.GetExtension(file.Path);

                    if (ext.Equals(".fx", StringComparison.InvariantCultureIgnoreCase) ||
                        ext.Equals(".hlsl", StringComparison.InvariantCultureIgnoreCase) ||
                        ext.Equals(".cg", StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }

                return false;
            }

        }


        /// <summary>
        /// Clear runs before the disassembly is stored, and Clear does not reset that field. The
        /// stored text is what GetSource returns for an empty path.
        /// </summary>
        private void InitFromDisassembly(string disassembly)
        {
            try
            {
                Clear();
                this.disassembly = disassembly;

                int err;

                // This must be scoped for the callback function to use.
                PdbBuffer Dummy = new PdbBuffer();
                // The generated bytes exist only if the native call invokes the callback, which
                // stores them on this holder.
                Dummy.pdbBytes = null;

                err = PixCppInterface.GeneratePDBFromDisassembly(delegate(int bufferSize, byte[] result)
                {
                    Dummy.pdbBytes = result;
                }, disassembly);

                // A negative return code is treated as failure, and the exception message includes
                // the whole disassembly text.
                if (err < 0)
                {
                    throw new ApplicationException(String.Format("could not reassemble disassembly: {0}",disassembly));
                }

                // Open Stream to parse PDB
                Stream fileStream = new MemoryStream(Dummy.pdbBytes);
                XmlReader xmlReader =  XmlReader.Create(fileStream);

                // Process the PDB settings
                InitFromReader(xmlReader);
            }
            catch
            {
                Clear();
                throw;
            }
        }

        // Read compiled .pdb:
        public void InitFromPath(string path)
        {
            try
            {
                // The legacy check runs first on the same stream. Its finally block seeks back to
                // offset 0, so the XML reader then starts at the beginning of the file.
                using (Stream input = File.OpenRead(path))
                {
                    if (InitFromOldStyleUPDBFile(input))
                        return;

                    XmlReader xmlReader = XmlReader.Create(input);
                    InitFromReader(xmlReader);
                }
            }
            catch
            {
                Clear();
                throw;
            }
        }

        // The old UPDB format contains a file name
        // followed by zero padding in a 528 byte block.
        private bool InitFromOldStyleUPDBFile(Stream input)
        {
            try
            {
                if (!input.CanSeek)
                    return false;

                const int magicLength = 528;
                if (input.Length != magicLength)
                    return false;

                byte[] buffer = new byte[magicLength];
                input.Read(buffer, 0, magicLength);
                if (buffer[0] != 0 || buffer[1] != 0x5c || buffer[2] != 0xa8 || buffer[3] != 0x34)
                    return false;

                language = "hlsl";
                StringBuilder builder = new StringBuilder();
                // The path is read from bytes 8 through 267 and stops at the first zero byte. Each
                // byte is cast straight to a char, so no text encoding is applied.
                const int start = 8;
                const int end = start + 260;
                for (int i = start; i < end; i++)
                {
                    byte b = buffer[i];
                    if (b == 0)
                    {
                        break;
                    }
                    builder.Append((char)b);
                }

                FileRecord record = new FileRecord();
                record.Path = builder.ToString();
                files.Add(0, record);

                const int lineNumber = 1;
                const int pc = 0;
                SourceLocation sourceLocation = new SourceLocation(record.Path, lineNumber);
                pcToSource.Add(new PCToSourceItem(pc, sourceLocation));
                sourceToPC.Add(sourceLocation, pc);

                pcToSource.Sort();
                sourceToPC.Sort();

                return true;
            }
            catch
            {
                // Because of this catch, a malformed legacy file returns false, and the caller
                // then tries to parse it as XML.
                Clear();
                return false;
            }
            finally
            {
                if (input.CanSeek)
                    input.Seek(0L, SeekOrigin.Begin);
            }

        }

        /// <summary>
        /// A file element adds an id-to-path record; an id attribute that is absent defaults to 0.
        /// A statement element adds a pc, line and file mapping to both tables. A statement must
        /// come after the file element it refers to, or the files lookup throws. A repeated file id
        /// makes Dictionary.Add throw. In both cases the catch clears everything.
        /// </summary>
        private void InitFromReader(XmlReader reader)
        {
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    switch (reader.Name)
                    {
                        case "file":
                            {
                                int id = 0;
                                string path = null;
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.Name)
                                    {
                                        case "id":
                                            id = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                                            break;
                                        case "path":
                                            path = reader.Value;
                                            break;
                                    }
                                }

                                FileRecord record = new FileRecord();
                                record.Path = path;
                                files.Add(id, record);
                            }
                            break;
                        case "statement":
                            {
                                int pc = 0;
                                string path = null;
                                int lineNumber = 0;
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.Name)
                                    {
                                        case "pc":
                                            {
                                                // The pc attribute is parsed as a float with the
                                                // invariant culture, then converted to the integer
                                                // pc used as the key in both tables.
                                                float instructionPC = float.Parse(reader.Value, CultureInfo.InvariantCulture);
                                                pc = Gpu.FixedPointPCToIntegerPC(instructionPC);
                                            }
                                            break;
                                        case "file":
                                            {
                                                int fileId = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                                                path = files[fileId].Path;
                                            }
                                            break;
                                        case "line":
                                            lineNumber = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                                            break;
                                    }
                                }

                                SourceLocation sourceLocation = new SourceLocation(path, lineNumber);
                                pcToSource.Add(new PCToSourceItem(pc, sourceLocation));
                                sourceToPC.Add(sourceLocation, pc);
                            }
                            break;
                    }
                }

                // Sorting happens once, after every entry has been added. Both PCOf and
                // SourceLocationOf use BinarySearch, which gives wrong answers on an unsorted
                // list.
                pcToSource.Sort();
                sourceToPC.Sort();
            }
            catch
            {
                Clear();
                throw;
            }
        }

        public string GetSource(string path)
        {
            string source;
            // An empty path stands for the disassembly, but only when one was stored. Otherwise
            // the file is read with the system default encoding. A read failure returns a message
            // string instead of throwing, so callers cannot tell it apart from real source by
            // type.
            if (path.Length == 0 && disassembly != null)
            {
                source = disassembly;
            }
            else
            {
                try
                {
                    source = File.ReadAllText(path, Encoding.Default);
                }
                catch (Exception)
                {
                    source = "no source found for \"" + path + "\"";
                }
            }

            return source;
        }

        /// <summary>
        /// Ordering uses only the line number and ignores the PC. The one-argument constructor
        /// builds a search key for BinarySearch.
        /// </summary>
        public class SourceToPCItem : IComparable<SourceToPCItem>
        {
            public SourceToPCItem(SourceLocation sourceLocation)
            {
                this.SourceLineNumber = sourceLocation.LineNumber;
            }

            public SourceToPCItem(SourceLocation sourceLocation, int pc)
            {
                this.SourceLineNumber = sourceLocation.LineNumber;
                this.PC = pc;
            }

            public int CompareTo(SourceToPCItem other)
            {
                return this.SourceLineNumber.CompareTo(other.SourceLineNumber);
            }
            public int SourceLineNumber;
            public int PC;
        }

        public class SourceToPC
        {
            public SourceToPC()
            { }

            /// <summary>
            /// Keeps a separate list per file name. The dictionary uses the default string
            /// comparer, so paths that differ only in case go into different lists.
            /// </summary>
            public void Add(SourceLocation sourceLoc, int pc)
            {
                List<SourceToPCItem> items;
                string fileName = sourceLoc.FileName;
                if (!dictionary.TryGetValue(fileName, out items))
                {
                    items = new List<SourceToPCItem>();
                    dictionary.Add(fileName, items);
                }

                items.Add(new SourceToPCItem(sourceLoc, pc));
            }

            public void Sort()
            {
                foreach (var items in dictionary.Values)
                {
                    items.Sort();
                }
            }

            public bool PCOf(SourceLocation sl, out int pc)
            {
                List<SourceToPCItem> items;
                var fileName = sl.FileName;
                if (dictionary.TryGetValue(fileName, out items))
                {
                    int i = items.BinarySearch(new SourceToPCItem(sl));
                    if (i < 0)
                    {
                        i = -i - 1;
                        if (i >= items.Count)
                            i = items.Count - 1;
                    }

                    pc = items[i].PC;
                    return true;
                }

                // A file name with no entries reports false and a pc of 0.
                pc = 0;
                return false;

            }

            public void Clear()
            {
                dictionary.Clear();
            }
            private Dictionary<string, List<SourceToPCItem>> dictionary = new Dictionary<string, List<SourceToPCItem>>();
        }

        /// <summary>
        /// Ordered by PC only. The one-argument form is a search key with no location.
        /// </summary>
        public class PCToSourceItem : IComparable<PCToSourceItem>
        {
            public PCToSourceItem(int pc)
            {
                this.PC = pc;
            }
            public PCToSourceItem(int pc, SourceLocation sourceLocation)
            {
                this.PC = pc;
                this.SourceLocation = sourceLocation;
            }

            public int CompareTo(PCToSourceItem other)
            {
                return this.PC.CompareTo(other.PC);
            }

            public int PC;
            public SourceLocation SourceLocation;
        }

        /// <summary>
        /// Holds the bytes handed to the native callback, so the enclosing method can read them
        /// after the call returns.
        /// </summary>
        private sealed class PdbBuffer
        {
            public byte[] pdbBytes;
        }

        private List<string> sourceFiles;
        private string disassembly;
        public struct FileRecord
        {
            public string Path;
        }
        private SourceToPC sourceToPC = new SourceToPC();
        private List<PCToSourceItem> pcToSource = new List<PCToSourceItem>();
        private Dictionary<int, FileRecord> files = new Dictionary<int, FileRecord>();
        private string language;

        /// <summary>
        /// Empties both tables and the file records and resets language. The disassembly text is
        /// left as it is.
        /// </summary>
        private void Clear()
        {
            this.sourceToPC.Clear();
            this.pcToSource.Clear();
            this.files.Clear();
            this.language = null;
        }

        // Given a PC, return the source line:
        public SourceLocation SourceLocationOf(int pc)
        {
            // Uses the same rule as line lookup: an exact pc match returns its own entry, and
            // otherwise the next higher pc is used, clamped to the last. With entries at pcs 0, 4
            // and 8, pc 5 gives ~2 and so the location at pc 8, while pc 10 gives ~3 and is
            // clamped to index 2.
            int index = this.pcToSource.BinarySearch(new PCToSourceItem(pc));

            if (index < 0)
            {
                index = -index - 1;
                if (index >= this.pcToSource.Count)
                    index = this.pcToSource.Count - 1;
            }

            return this.pcToSource[index].SourceLocation;
        }

        // Given a source line, return a PC:
        public bool PCOf(SourceLocation sl, out int pc)
        {
            return this.sourceToPC.PCOf(sl, out pc);
        }

        /// <summary>
        /// Built once, on first access, from the file records and sorted by path. Later calls
        /// return that same list.
        /// </summary>
        public ICollection<string> SourceFiles
        {
            get
            {
                if (this.sourceFiles == null)
                {
                    this.sourceFiles = new List<string>();
                    foreach (var file in this.files.Values)
                    {
                        this.sourceFiles.Add(file.Path);
                    }

                    this.sourceFiles.Sort();
                }

                return this.sourceFiles;
            }
        }

    }
}
