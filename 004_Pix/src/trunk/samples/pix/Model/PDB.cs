/*
 * Loads a shader debug database from XML and answers debugger queries about it: which source line
 * a program counter maps to, which program counter a source line maps to, and which registers hold
 * each variable's components. InitFromTrace first tries the trace's path hint through
 * InitFromPath. If that fails, it falls back to InitFromDisassembly, where a native call rebuilds
 * the XML from disassembly text. Both paths feed InitFromReader, which descends through
 * ParseShaderPDB into the files, tool and shaders sections; each Shader then fills its constant
 * table, variables, source maps and per-pc variable deltas. Statements resolve file ids through
 * the owning PDB's files dictionary, so the files section must come before the shaders section.
 * VariableMap later replays the per-pc deltas as the program counter moves, tracking which
 * register each variable component lives in.
 */
using System.Xml;
using System.IO;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

namespace Pix
{

    /// <summary>
    /// Holds one loaded database: the embedded source files keyed by id, the compiling tool's name
    /// and arguments, and the shaders keyed by their hint string. Every load path calls Clear on
    /// failure, so a failed load leaves the instance empty rather than half filled.
    /// </summary>
    public class PDB
    {
        /// <summary>
        /// Sorted path list built lazily by SourceFiles from files; Clear sets it back to null so
        /// the next read rebuilds it from the new contents.
        /// </summary>
        private List<string> sourceFiles;
        /// <summary>
        /// Set only by InitFromDisassembly and returned by GetSource for an empty path; Clear does
        /// not reset it.
        /// </summary>
        private string disassembly;
        private string toolName;
        /// <summary>
        /// Version attribute of the shader-pdb element; parsing rejects anything below 2712, and a
        /// missing attribute leaves it at 0, which is rejected too.
        /// </summary>
        private int version;
        /// <summary>
        /// Hint taken from the shader-pdb element; InitFromDisassembly uses it to pick which parsed
        /// shader to return.
        /// </summary>
        private string pdbHint;
        /// <summary>
        /// Embedded source files keyed by their id attribute; ParseStatement resolves statement
        /// file ids here, and duplicate ids make Dictionary.Add throw during parsing.
        /// </summary>
        private Dictionary<int, FileRecord> files = new Dictionary<int, FileRecord>();
        /// <summary>
        /// Tool arguments from the tool section, name to value; a repeated name makes
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, string> toolArguments = new Dictionary<string, string>();
        /// <summary>
        /// Parsed shaders keyed by Shader.PdbHint; FindShader looks them up by exact key.
        /// </summary>
        private Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public PDB()
        {
            
        }

        /// <summary>
        /// Clears first, then tries the path hint; any exception from loading the file or from
        /// FindShader is swallowed, and the disassembly path runs instead, starting again from an
        /// empty state because InitFromDisassembly clears again. Only failures on the disassembly
        /// path reach the caller.
        /// </summary>
        public void InitFromTrace(XmlTrace trace, MainWindow mainWindow, out Shader shader)
        {
            Clear();

            // With no path hint the file route is skipped entirely and the shader comes from the
            // disassembly.
            if (trace.PdbPathHint != null)
            {
                try
                {
                    InitFromPath(trace.PdbPathHint, mainWindow);

                    // The shader is chosen by the trace's own PdbHint, not by the pdbHint
                    // attribute read from the file; an unknown hint throws KeyNotFoundException
                    // and sends control to the fallback.
                    shader = FindShader(trace.PdbHint);
                    return;
                }
                catch (Exception)
                {
                    // fall through if can't find .pdb file
                }
            }

            {
                // Exceptions from this call propagate, and on that path the out parameter has
                // already been set to null by the callee.
                InitFromDisassembly(trace.Disassembly, out shader);
                return;
            }
        }

        /// <summary>
        /// Hands the disassembly text to the native GeneratePDBFromDisassembly, which delivers the
        /// generated XML bytes through a callback; those bytes are then parsed like a file and the
        /// shader named by the parsed pdbHint is returned. On any failure the state is cleared,
        /// shader is set to null and the exception is rethrown.
        /// </summary>
        void InitFromDisassembly(string disassembly, out Shader shader)
        {
            try
            {
                Clear();

                this.disassembly = disassembly;

                byte[] data = null;
                // The callback only captures the byte array into data; bufferSize is not used, so
                // the whole array is treated as the XML document.
                PixCppInterface.GeneratePDBCallback callback = delegate(int bufferSize, byte[] result)
                {
                    data = result;
                };

                // The parsing below relies on the callback having run during this native call and
                // filled data.
                int hresult = PixCppInterface.GeneratePDBFromDisassembly(callback, disassembly);
                // A negative result follows the HRESULT convention for failure, and the
                // disassembly text is put in the exception message.
                if (hresult < 0)
                {
                    throw new ApplicationException(string.Format("could not reassemble disassembly: {0}", disassembly));
                }
                Stream stringStream = new MemoryStream(data);
                XmlReader reader = XmlReader.Create(stringStream);

                InitFromReader(reader);
                // Uses the pdbHint field just set by ParseShaderPDB, so it must run after
                // InitFromReader; a hint with no matching shader throws and is handled by the
                // catch below.
                shader = FindShader(pdbHint);
            }
            catch
            {
                Clear();
                shader = null;
                throw;
            }
        }

        /// <summary>
        /// Gets the XML text either straight from disk or, when the current document is a GpuDoc,
        /// from that document's GetUpdbFile with the same path. It parses the text into the
        /// existing collections without calling Clear first, so callers that reuse an instance
        /// clear it beforehand, as InitFromTrace does. On failure it clears and rethrows.
        /// </summary>
        public void InitFromPath(string path, MainWindow mainWindow)
        {
            try
            {
                string text;
                if (!(mainWindow.CurrentDocument is GpuDoc))
                {
                    text = File.ReadAllText(path);
                }
                else
                {
                    // Read the pdb xml from the document
                    text = ((GpuDoc)mainWindow.CurrentDocument).GetUpdbFile(path);
                }
                // Parsing goes through a StringReader over the text already fetched, so both
                // sources share one parse path.
                XmlReader reader = XmlReader.Create(new StringReader(text));
                InitFromReader(reader);
            }
            catch
            {
                Clear();
                throw;
            }
        }

        /// <summary>
        /// Walks the top-level elements and sends each shader-pdb element to ParseShaderPDB; any
        /// other element is skipped along with its subtree. Any exception clears the partial state
        /// and is rethrown.
        /// </summary>
        void InitFromReader(XmlReader reader)
        {
            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "shader-pdb":
                                    ParseShaderPDB(reader);
                                    break;

                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                    }
                }
            }
            catch
            {
                Clear();
                throw;
            }
        }

        /// <summary>
        /// Reads the version and pdbHint attributes, refuses versions below 2712, then handles the
        /// files, tool and shaders children. The child loop runs on the same reader rather than on
        /// a subtree, so it keeps reading to the end of the document, and any later elements named
        /// files, tool or shaders are also handled here.
        /// </summary>
        void ParseShaderPDB(XmlReader reader)
        {
            version = 0;

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "version":
                        version = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                        break;

                    case "pdbHint":
                        pdbHint = reader.Value;
                        break;
                }
            }

            // This check comes after all attributes are read, so attribute order does not matter;
            // for example, version="2700" fails here, while "2712" passes.
            if (version < 2712)
            {
                throw new ApplicationException("Need newer version.");
            }

            // Each handled child gets its own ReadSubtree reader, so a child parser cannot read
            // past its element's end; once it finishes, this reader sits on that element's end tag
            // and the loop continues with the next sibling.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "files":
                                ParseFiles(reader.ReadSubtree());
                                break;

                            case "tool":
                                ParseTool(reader.ReadSubtree());
                                break;

                            case "shaders":
                                ParseShaders(reader.ReadSubtree());
                                break;

                            default:
                                reader.Skip();
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// ReadStartElement consumes the shaders start tag so the loop only sees its children; each
        /// shader child is parsed through its own subtree and any other child is skipped.
        /// </summary>
        void ParseShaders(XmlReader reader)
        {
            reader.ReadStartElement("shaders");
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "shader":
                                ParseShader(reader.ReadSubtree());
                                break;

                            default:
                                reader.Skip();
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a Shader from its subtree, passing this PDB so statement file ids can be
        /// resolved, then stores it under its PdbHint; a repeated hint throws from Dictionary.Add.
        /// </summary>
        void ParseShader(XmlReader reader)
        {
            Shader shader = new Shader();
            shader.Parse(reader, this);
            shaders.Add(shader.PdbHint, shader);
        }

        /// <summary>
        /// Stores one FileRecord per file child, taking id and path from attributes and the file's
        /// text from the element content. A missing id falls back to 0 and a missing path to null.
        /// </summary>
        void ParseFiles(XmlReader reader)
        {
            reader.ReadStartElement("files");
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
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

                                    // FileRecord is a struct, so the dictionary holds its own copy
                                    // of Path and Text.
                                    FileRecord record = new FileRecord();
                                    record.Path = path;
                                    // Steps from the file element onto its content so
                                    // ReadContentAsString returns the embedded source text.
                                    reader.Read();
                                    record.Text = reader.ReadContentAsString();
                                    files.Add(id, record);
                                }
                                break;

                            default:
                                reader.Skip();
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The first Read moves the fresh subtree reader onto the tool element itself, so the name
        /// attribute can be read; if the attribute is absent, toolName stays null.
        /// </summary>
        void ParseTool(XmlReader reader)
        {
            reader.Read();

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "name":
                        toolName = reader.Value;
                        break;
                }
            }

            // After the attributes, only arguments children are parsed; everything else inside
            // tool is skipped.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "arguments":
                                ParseToolArguments(reader.ReadSubtree());
                                break;

                            default:
                                reader.Skip();
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Collects name and value pairs from argument children; both attributes are required, and
        /// a repeated name throws from Dictionary.Add.
        /// </summary>
        void ParseToolArguments(XmlReader reader)
        {
            reader.ReadStartElement("arguments");
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "argument":
                                {
                                    string name = null;
                                    string value = null;
                                    for (int i = 0; i < reader.AttributeCount; i++)
                                    {
                                        reader.MoveToAttribute(i);

                                        switch (reader.Name)
                                        {
                                            case "name":
                                                name = reader.Value;
                                                break;

                                            case "value":
                                                value = reader.Value;
                                                break;
                                        }
                                    }

                                    // Checked before the insert so that a missing attribute is
                                    // reported by its name instead of failing inside the
                                    // dictionary.
                                    CheckNonNull("name", name);
                                    CheckNonNull("value", value);
                                    toolArguments.Add(name, value);
                                }
                                break;

                            default:
                                reader.Skip();
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Throws ApplicationException naming the attribute when value is null; an empty string
        /// passes.
        /// </summary>
        void CheckNonNull(string attribute, string value)
        {
            if (value == null)
            {
                throw new ApplicationException(string.Format("Required attribute {0} missing.", attribute));
            }
        }

        /// <summary>
        /// Resolves source text in three steps: first an embedded file whose path matches
        /// case-insensitively (for example a request for "A.HLSL" finds a record stored as
        /// "a.hlsl"), then the stored disassembly when the path is empty, then the file on disk
        /// read with Encoding.Default. Any exception from the disk read gives null.
        /// </summary>
        public string GetSource(string path)
        {
            // Linear scan over all records, since files is keyed by id and not by path.
            foreach (var file in files.Values)
            {
                if (file.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                {
                    return file.Text;
                }
            }

            // An empty path can only reach this point when no embedded file has an empty path;
            // with no disassembly loaded it goes on to the disk read, which fails and returns
            // null.
            if (path.Length == 0 && disassembly != null)
            {
                return disassembly;
            }

            try
            {
                return File.ReadAllText(path, Encoding.Default);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resets every parsed collection and field to its unloaded value; disassembly is left as
        /// is. Nulling sourceFiles forces SourceFiles to rebuild from the new files.
        /// </summary>
        void Clear()
        {
            this.shaders.Clear();
            this.files.Clear();

            toolName = null;
            toolArguments.Clear();
            version = 0;
            pdbHint = null;
            sourceFiles = null;
        }

        /// <summary>
        /// Built on first read from the paths of all embedded files, sorted with the default string
        /// comparer, and cached. The same list instance is returned until Clear runs.
        /// </summary>
        public ICollection<string> SourceFiles
        {
            get
            {
                if (sourceFiles == null)
                {
                    sourceFiles = new List<string>();
                    foreach (var info in files.Values)
                    {
                        sourceFiles.Add(info.Path);
                    }
                    sourceFiles.Sort();
                }
                return sourceFiles;
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown hint throws KeyNotFoundException;
        /// InitFromTrace relies on that to fall back to the disassembly.
        /// </summary>
        internal Shader FindShader(string pdbHint)
        {
            return shaders[pdbHint];
        }

        /// <summary>
        /// True only when the tool name is exactly "Compiler", compared case-sensitively; it reads
        /// toolName, so a tool name must have been parsed first.
        /// </summary>
        internal bool IsHLSL
        {
            get
            {
                return toolName.Equals("Compiler");
            }
        }

        /// <summary>
        /// Debug data for one shader: entry point, target, constant table, variable types, per-pc
        /// variable deltas, and two source maps. pcToSource is sorted by pc, and sourceToPC holds
        /// one list per file sorted by line. Both are sorted once at the end of ParseSourceMap, and
        /// the lookup methods depend on that order for their binary searches.
        /// </summary>
        public class Shader
        {
            private string entrypoint;
            private string target;
            private string pdbHint;
            private List<ConstantInfo> constantTable = new List<ConstantInfo>();
            private Variables variables = new Variables();
            private SourceToPC sourceToPC = new SourceToPC();
            private List<PCToSourceItem> pcToSource = new List<PCToSourceItem>();
            /// <summary>
            /// Per-pc deltas saying which variable components become live or dead in which
            /// register; VariableMap consumes it through Init and SetPC.
            /// </summary>
            public VariableDebugInfo variableDebugInfo = new VariableDebugInfo();

            public Shader()
            {
            }

            /// <summary>
            /// Receives a subtree reader positioned before the shader element; the first Read moves
            /// onto it so its attributes can be read. Child sections are then parsed by name, and
            /// pdb is handed to the source map because statements refer to file ids held by the
            /// PDB.
            /// </summary>
            public void Parse(XmlReader reader, PDB pdb)
            {
                reader.Read(); // position on first node

                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);

                    switch (reader.Name)
                    {
                        case "entrypoint":
                            entrypoint = reader.Value;
                            break;

                        case "target":
                            target = reader.Value;
                            break;

                        case "pdbHint":
                            pdbHint = reader.Value;
                            break;
                    }
                }

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "constanttable":
                                    ParseConstantTable(reader.ReadSubtree());
                                    break;

                                case "sourcemap":
                                    ParseSourceMap(reader.ReadSubtree(), pdb);
                                    break;

                                case "variables":
                                    ParseVariables(reader.ReadSubtree());
                                    break;

                                case "variableDebugInfo":
                                    ParseVariableDebugInfo(reader.ReadSubtree());
                                    break;

                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Parses each variable child through its own subtree into the variables dictionary;
            /// other children are skipped.
            /// </summary>
            void ParseVariables(XmlReader reader)
            {
                reader.ReadStartElement("variables");
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "variable":
                                    ParseVariable(reader.ReadSubtree());
                                    break;

                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// A variable needs an id attribute and exactly one type child; a missing id, a second
            /// type or no type throws ApplicationException, and a repeated id throws from
            /// Dictionary.Add.
            /// </summary>
            void ParseVariable(XmlReader reader)
            {
                Variable variable = new Variable();
                bool foundId = false;

                // Moves the subtree reader onto the variable element so its attributes become
                // readable.
                reader.Read();
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);

                    switch (reader.Name)
                    {
                        case "id":
                            variable.id = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            foundId = true;
                            break;
                    }
                }
                if (!foundId)
                {
                    throw new ApplicationException("Expected 'id' attribute");
                }

                // The flag makes a second type child throw instead of replacing the first, and
                // lets the check after the loop reject a variable with no type.
                bool foundType = false;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "type":
                                    if (foundType)
                                    {
                                        throw new ApplicationException("Already seen one type child.");
                                    }
                                    foundType = true;
                                    variable.TypeInfo = ParseTypeInfo(reader.ReadSubtree());
                                    break;

                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                    }
                }

                if (!foundType)
                {
                    throw new ApplicationException("Expected one type child.");
                }

                variables.Add(variable.id, variable);
            }

            /// <summary>
            /// Parses each info child through its own subtree into variableDebugInfo; other
            /// children are skipped.
            /// </summary>
            void ParseVariableDebugInfo(XmlReader reader)
            {
                reader.ReadStartElement("variableDebugInfo");
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "info":
                                    ParseVariableDebugInfo_Info(reader.ReadSubtree());
                                    break;

                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Each of the six attributes varID, component, live, reg, at and pc is required.
            /// Nullable locals tell an absent attribute apart from a parsed zero or false, and any
            /// missing one throws ApplicationException before anything is stored.
            /// </summary>
            void ParseVariableDebugInfo_Info(XmlReader reader)
            {
                int? varID = null;
                int? component = null;
                bool? live = null;
                RegisterName reg = null;
                bool? at = null;
                int? pc = null;

                reader.Read();
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);

                    switch (reader.Name)
                    {
                        case "varID":
                            varID = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            break;

                        case "component":
                            component = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            break;

                        case "live":
                            // bool.Parse accepts "true" or "false" in any letter case and throws
                            // on anything else, such as "1".
                            live = bool.Parse(reader.Value);
                            break;

                        case "reg":
                            reg = RegisterName.ParseWithComponent(reader.Value);
                            break;

                        case "at":
                            at = bool.Parse(reader.Value);
                            break;

                        case "pc":
                            // The pc attribute goes through the same fixed-point conversion as
                            // statement pcs, so deltas and source map entries share one pc scale.
                            pc = ParsePC(reader.Value);
                            break;
                    }
                }

                if (!varID.HasValue)
                {
                    throw new ApplicationException("Expected 'id' attribute");
                }
                if (!component.HasValue)
                {
                    throw new ApplicationException("Expected 'id' attribute");
                }
                if (!live.HasValue)
                {
                    throw new ApplicationException("Expected 'id' attribute");
                }
                if (reg == null)
                {
                    throw new ApplicationException("Expected 'id' attribute");
                }
                if (!at.HasValue)
                {
                    throw new ApplicationException("Expected 'id' attribute");
                }
                if (!pc.HasValue)
                {
                    throw new ApplicationException("Expected 'id' attribute");
                }

                // Reads to the end of the subtree so any child content is consumed and ignored,
                // leaving the outer reader ready for the next sibling.
                while (reader.Read())
                {
                }

                // Stored by pc first, then by variable id, so VariableMap can fetch all deltas for
                // one pc in a single lookup.
                variableDebugInfo.Insert(varID.Value, component.Value, live.Value, reg, at.Value, pc.Value);
            }

            /// <summary>
            /// Parses each constant child through its own subtree into constantTable, keeping
            /// document order; other children are skipped.
            /// </summary>
            void ParseConstantTable(XmlReader reader)
            {
                reader.ReadStartElement("constanttable");
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "constant":
                                    ParseConstant(reader.ReadSubtree());
                                    break;

                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Count defaults to 1 when the count attribute is absent. The register attribute is
            /// required and must convert through ConvertHLSLToGPU, and exactly one type child is
            /// required; each of these failures throws ApplicationException.
            /// </summary>
            void ParseConstant(XmlReader reader)
            {
                ConstantInfo info = new ConstantInfo();
                bool foundRegister = false;
                // Placeholder value only; because a constant without a register attribute throws,
                // this value never reaches constantTable.
                info.Register = new RegisterName(RegisterType.a);
                info.Count = 1;
                info.TypeInfo = null;

                reader.Read();
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);

                    switch (reader.Name)
                    {
                        case "register":
                            if (!ConvertHLSLToGPU(reader.Value, out info.Register))
                            {
                                throw new ApplicationException(string.Format("Couldn't parse register name {0}", reader.Value));
                            }
                            foundRegister = true;
                            break;

                        case "count":
                            info.Count = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            break;
                    }
                }
                if (!foundRegister)
                {
                    throw new ApplicationException("Expected 'register' attribute");
                }

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "type":
                                    {
                                        // A second type child is rejected because TypeInfo is
                                        // already set by the first.
                                        if (info.TypeInfo != null)
                                        {
                                            throw new ApplicationException("Expected only one <type> sub-element.");
                                        }
                                        info.TypeInfo = ParseTypeInfo(reader.ReadSubtree());
                                    }
                                    break;

                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                    }
                }

                if (info.TypeInfo == null)
                {
                    throw new ApplicationException("Expected <type> sub-element.");
                }

                constantTable.Add(info);
            }

            /// <summary>
            /// Splits the name into a non-digit prefix and optional trailing digits; for example
            /// "c12" gives type c and index 12, and "s" alone gives index 0. Only c, i, b and s are
            /// mapped; any other prefix, a name with no match such as "c1a", or digits too large
            /// for int.TryParse return false with a null register. The index shifts depend on the
            /// shader target, so target must already have been read.
            /// </summary>
            bool ConvertHLSLToGPU(string hlslConstantName, out RegisterName registerName)
            {
                Regex regex = new Regex(@"^(\D+)(\d+)?$");
                Match match = regex.Match(hlslConstantName);
                if (match.Success)
                {
                    string hlslRegisterType = match.Groups[1].Captures[0].Value;
                    int index = 0;
                    if (match.Groups.Count > 1)
                    {
                        CaptureCollection captures = match.Groups[2].Captures;
                        if (captures.Count > 0)
                        {
                            string registerIndex = captures[0].Value;
                            if (!int.TryParse(registerIndex, out index))
                            {
                                registerName = null;
                                return false;
                            }
                        }
                    }
                    // A target starting with "p" switches the offsets below; StartsWith is
                    // culture-sensitive here and target must not be null.
                    const string hullShaderTargetPrefix = "p";
                    bool hullShader = target.StartsWith(hullShaderTargetPrefix);
                    switch (hlslRegisterType)
                    {
                        case "c":
                            registerName = new RegisterName(RegisterType.c, index);
                            return true;

                        case "i":
                            // Example: "i2" becomes i18 when the target starts with "p", and stays
                            // i2 otherwise.
                            if (hullShader)
                            {
                                index += 16;
                            }
                            registerName = new RegisterName(RegisterType.i, index);
                            return true;

                        case "b":
                            // Example: "b3" becomes b131 (3 + 128) when the target starts with
                            // "p", and stays b3 otherwise.
                            if (hullShader)
                            {
                                index += 16 * 8;
                            }
                            registerName = new RegisterName(RegisterType.b, index);
                            return true;

                        case "s":
                            // The fetch numbers are different for hull shaders than for
                            // everything else.
                            if (!hullShader)
                            {
                                // Samplers map to tf registers; for example "s1" becomes tf17 for
                                // targets not starting with "p", and tf1 for those that do.
                                index += 16;
                            }
                            registerName = new RegisterName(RegisterType.tf, index);
                            return true;
                    }
                }

                registerName = null;
                return false;
            }

            /// <summary>
            /// Starts from a scalar void 1x1 type with 1 element, overrides from attributes, and
            /// turns nested type children into StructMembers in document order by recursing. Enum
            /// attributes are matched case-insensitively, so class="matrix_rows" yields
            /// Matrix_rows, and an unknown name throws ArgumentException.
            /// </summary>
            TypeInfo ParseTypeInfo(XmlReader reader)
            {
                TypeInfo info = new TypeInfo();

                info.Class = Class.Scalar;
                info.Columns = 1;
                info.Rows = 1;
                info.Elements = 1;
                info.Name = null;
                info.ParameterType = ParameterType.Void;
                info.StructMembers = null;

                reader.Read(); // position on first node

                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);

                    switch (reader.Name)
                    {
                        case "name":
                            info.Name = reader.Value;
                            break;

                        case "class":
                            info.Class = (Class)Enum.Parse(typeof(Class), reader.Value, true);
                            break;

                        case "type":
                            info.ParameterType = (ParameterType)Enum.Parse(typeof(ParameterType), reader.Value, true);
                            break;

                        case "rows":
                            info.Rows = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            break;

                        case "columns":
                            info.Columns = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            break;

                        case "elements":
                            info.Elements = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            break;
                    }
                }

                List<TypeInfo> structList = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "type":
                                    {
                                        // Each nested type is parsed through its own subtree, so
                                        // struct members can nest to any depth.
                                        TypeInfo nextType = ParseTypeInfo(reader.ReadSubtree());
                                        if (structList == null)
                                        {
                                            structList = new List<TypeInfo>();
                                        }
                                        structList.Add(nextType);
                                    }
                                    break;

                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                    }
                }
                // StructMembers stays null for a type with no children; the size properties use
                // that null to tell leaf types from structs.
                if (structList != null)
                {
                    info.StructMembers = new TypeInfo[structList.Count];
                    structList.CopyTo(info.StructMembers);
                }

                return info;
            }

            /// <summary>
            /// Adds one entry per statement to both maps, then sorts them. The sorting must stay
            /// after the loop: SourceLocationOf, PossiblyUndefinedSourceLocation and PCOf
            /// binary-search these lists and give wrong answers on unsorted data.
            /// </summary>
            void ParseSourceMap(XmlReader reader, PDB pdb)
            {
                reader.ReadStartElement("sourcemap");
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "statement":
                                    ParseStatement(reader.ReadSubtree(), pdb);
                                    break;

                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                    }
                }

                pcToSource.Sort();
                sourceToPC.Sort();
            }

            void ParseStatement(XmlReader reader, PDB pdb)
            {
                int pc = 0;
                string file = null;
                int line = 0;

                reader.Read();
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    switch (reader.Name)
                    {
                        case "pc":
                            pc = ParsePC(reader.Value);
                            break;

                        case "file":
                            int fileId = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            file = pdb.files[fileId].Path;
                            break;

                        case "line":
                            line = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            break;
                    }
                }

                var newLocation = new SourceLocation(file, line);
                pcToSource.Add(new PCToSourceItem(pc, newLocation));
                sourceToPC.Add(newLocation, pc);
            }

            /// <summary>
            /// Reads the value as an invariant-culture float and hands it to
            /// Gpu.FixedPointPCToIntegerPC to get the integer pc used as a key everywhere else.
            /// </summary>
            static int ParsePC(string value)
            {
                float pc = float.Parse(value, CultureInfo.InvariantCulture);
                return Gpu.FixedPointPCToIntegerPC(pc);
            }

            /// <summary>
            /// Like SourceLocationOf but returns null when BinarySearch gives -1, which happens
            /// when pc is below the first entry's pc or the map is empty; for example, with entries
            /// at pcs 4 and 8, pc 2 gives null.
            /// </summary>
            public SourceLocation? PossiblyUndefinedSourceLocation(int pc)
            {
                int index = pcToSource.BinarySearch(new PCToSourceItem(pc));
                if (index == -1 || index >= pcToSource.Count)
                {
                    return null;
                }
                return SourceLocationOfImp(index);
            }

            /// <summary>
            /// Never returns null. An exact pc match returns its statement, and a pc between
            /// entries returns the next entry after it; if several statements share one pc, which
            /// one is found is not fixed, because both the sort and BinarySearch leave that open.
            /// </summary>
            public SourceLocation SourceLocationOf(int pc)
            {
                int index = pcToSource.BinarySearch(new PCToSourceItem(pc));
                return SourceLocationOfImp(index);
            }

            /// <summary>
            /// A negative BinarySearch result is turned into the insertion index, the first entry
            /// with a larger pc, and clamped to the last entry. Example with pcs 0, 4, 8: pc 5
            /// gives -3, then 2, so pc 8's location; pc 9 gives -4, then 3, clamped to 2.
            /// </summary>
            SourceLocation SourceLocationOfImp(int location)
            {
                if (location < 0)
                {
                    location = -location - 1;
                    if (location >= pcToSource.Count)
                    {
                        location = pcToSource.Count - 1;
                    }
                }
                return pcToSource[location].SourceLocation;
            }

            /// <summary>
            /// Delegates to the per-file line search in sourceToPC; it returns false only when the
            /// file has no statements.
            /// </summary>
            public bool PCOf(SourceLocation sl, out int pc)
            {
                return sourceToPC.PCOf(sl, out pc);
            }

            public bool TryEffectiveSourceLocation(SourceLocation inSourceLocation, out SourceLocation? effectiveSourcelocation)
            {
                int pc;
                if (PCOf(inSourceLocation, out pc))
                {
                    effectiveSourcelocation = SourceLocationOf(pc);
                    return true;
                }

                effectiveSourcelocation = null;
                return false;
            }

            public string Entrypoint
            {
                get
                {
                    return entrypoint;
                }
            }

            public string Target
            {
                get
                {
                    return target;
                }
            }

            public string PdbHint
            {
                get
                {
                    return pdbHint;
                }
            }

            public List<ConstantInfo> ConstantTable
            {
                get
                {
                    return constantTable;
                }
            }

            public Variables Variables
            {
                get
                {
                    return variables;
                }
            }
        }

        /// <summary>
        /// Names matched case-insensitively against the class attribute in ParseTypeInfo;
        /// TypeInfo.ElementSize treats only the two matrix members specially.
        /// </summary>
        public enum Class
        {
            Scalar,
            Vector,
            Matrix_rows,
            Matrix_columns,
            Object,
            Struct
        }

        /// <summary>
        /// Names matched case-insensitively against the type attribute in ParseTypeInfo; Void is
        /// the default when the attribute is absent.
        /// </summary>
        public enum ParameterType
        {
            Void,
            Bool,
            Int,
            Float,
            String,
            Texture,
            Texture1d,
            Texture2d,
            Texture3d,
            Texturecube,
            Sampler,
            Sampler1d,
            Sampler2d,
            Sampler3d,
            Samplercube,
            Pixelshader,
            Vertexshader,
            Pixelfragment,
            Vertexfragment
        }

        /// <summary>
        /// One embedded source file: its path as written in the database and its full text.
        /// </summary>
        public struct FileRecord
        {
            public string Path;
            public string Text;
        }

        /// <summary>
        /// One constant table entry: the converted register, the count (1 unless given) and the
        /// required type.
        /// </summary>
        public class ConstantInfo
        {
            // From pdb.xml
            public RegisterName Register;
            public int Count;
            public TypeInfo TypeInfo;

            public ConstantInfo()
            {
               
            }
        }

        /// <summary>
        /// Type description of a constant or variable; a non-null StructMembers marks a struct,
        /// whose sizes are computed recursively from its members.
        /// </summary>
        public class TypeInfo
        {
            // From pdb.xml
            public string Name;
            public Class Class;
            public ParameterType ParameterType;
            public int Rows;
            public int Columns;
            public int Elements;
            public TypeInfo[] StructMembers;

            public int Size
            {
                get
                {
                    // An Elements value of 0 or less counts as a single element. Example:
                    // Matrix_columns with Columns 4 and Elements 3 gives ElementSize 4 and Size
                    // 12.
                    if (Elements > 0)
                        return ElementSize * Elements;
                    else
                        return ElementSize;
                }
            }

            public int ElementSize
            {
                // Structs sum their members' Size values; leaf types count Columns for
                // Matrix_columns, Rows for Matrix_rows and 1 for anything else. Example: a struct
                // holding a vector and a Matrix_rows type with 3 rows gives 1 + 3 = 4.
                get
                {
                    int size = 0;

                    if (StructMembers != null)
                    {
                        foreach (TypeInfo info in StructMembers)
                        {
                            size += info.Size;
                        }
                    }
                    else
                    {
                        size = 1;
                        if( Class == Class.Matrix_columns)
                        {
                            size = Columns;
                        }
                        else if( Class == Class.Matrix_rows)
                        {
                            size = Rows;
                        }
                    }

                    return size;
                }
            }

            // This is the number of elements * columns * rows 
            public int ComponentSize
            {
                // Example: a struct holding a 1x3 member plus a 2x2 member with Elements 2 gives 3
                // + 4 * 2 = 11, and an outer Elements of 0 leaves that 11 unchanged.
                get
                {
                    int size = 0;

                    if (StructMembers != null)
                    {
                        foreach (TypeInfo info in StructMembers)
                        {
                            size += info.ComponentSize;
                        }
                    }
                    else
                    {
                        size = Rows * Columns;
                    }

                    // Iff elements, multiply what we've got.
                    if (Elements > 0)
                    {
                        size *= Elements;
                    }

                    return size;
                }
            }
        }

        #region Variables
        /// <summary>
        /// A typed variable from the variables section, keyed by id in Variables.
        /// </summary>
        public class Variable
        {
            public int id;
            public TypeInfo TypeInfo;
        }

        public class Variables : Dictionary<int, Variable>
        {
        }
        #endregion 

        #region VariableDebugInfo
        /// <summary>
        /// A run of component and register pairs that share the same live and at flags.
        /// </summary>
        public class VariableDebugInfoDelta
        {
            public bool live;
            public bool at;
            public ComponentRegisterPairList componentRegisterPairs = new ComponentRegisterPairList();
        }

        /// <summary>
        /// Holds one variable's deltas at one pc in insertion order.
        /// </summary>
        public class VariableDebugInfoDeltaList : List<VariableDebugInfoDelta>
        {
            /// <summary>
            /// A new pair joins the last delta only when its live and at flags match; otherwise a
            /// new delta is started. Example: info entries flagged live/at, live/at, dead/at in
            /// that order give two deltas holding two pairs and one pair.
            /// </summary>
            internal void Insert(int component, bool live, RegisterName reg, bool at)
            {
                VariableDebugInfoDelta latestDelta = null;
                if (this.Count > 0)
                {
                    VariableDebugInfoDelta last = this[Count - 1];
                    if (last.at == at && last.live == live)
                    {
                        latestDelta = last;
                    }
                }
                if (latestDelta == null)
                {
                    latestDelta = new VariableDebugInfoDelta();
                    latestDelta.at = at;
                    latestDelta.live = live;
                    Add(latestDelta);
                }
                ComponentRegisterPair pair = new ComponentRegisterPair();
                pair.component = component;
                pair.reg = reg;
                latestDelta.componentRegisterPairs.Add(pair);
            }
        }

        /// <summary>
        /// Per-pc map from variable id to that variable's delta list, creating the list on first
        /// use.
        /// </summary>
        public class PerVariableDebugInfoDelta : Dictionary<int, VariableDebugInfoDeltaList>
        {
            internal void Insert(int varID, int component, bool live, RegisterName reg, bool at)
            {
                VariableDebugInfoDeltaList deltaList = null;
                if (!TryGetValue(varID, out deltaList))
                {
                    deltaList = new VariableDebugInfoDeltaList();
                    Add(varID, deltaList);
                }
                deltaList.Insert(component, live, reg, at);
            }
        }

        /// <summary>
        /// Top level of the delta index, keyed by pc; Insert creates missing levels on the way
        /// down, so entries can arrive in any order.
        /// </summary>
        public class VariableDebugInfo : Dictionary<int, PerVariableDebugInfoDelta>
        {
            public void Insert(int varID, int component, bool live, RegisterName reg, bool at, int pc)
            {
                PerVariableDebugInfoDelta perVariableInfo = null;
                if (!TryGetValue(pc, out perVariableInfo))
                {
                    perVariableInfo = new PerVariableDebugInfoDelta();
                    Add(pc, perVariableInfo);
                }
                perVariableInfo.Insert(varID, component, live, reg, at);
            }
        }
      
        /// <summary>
        /// Links a component, which ComponentMap uses as its encoded key, to the register holding
        /// it.
        /// </summary>
        public struct ComponentRegisterPair
        {
            public int component; // component within the variable.
            public RegisterName reg;
        }

        public class ComponentRegisterPairList : List<ComponentRegisterPair>
        {
        }
        #endregion

        #region VariableMap

        /// <summary>
        /// A non-null registerName means the value still lives in that register; after
        /// ComponentMap.Remove it is null and data keeps the value read at removal time.
        /// </summary>
        internal class VariableComponent
        {
            public RegisterName registerName;
            public float? data;
            public VariableComponent()
            {
            }

            public VariableComponent(RegisterName registerName, float? data)
            {
                this.registerName = registerName;
                this.data = data;
            }
            public VariableComponent(RegisterName registerName)
            {
                this.registerName = registerName;
            }
        }


        /// <summary>
        /// This is a dictionary from "encodedOffset" to registerName.
        /// "encodedOffset" is the component's offset within a variable plus its channel (like: offset * 4 + channel).
        /// </summary>
        public class ComponentMap
        {
            /// <summary>
            /// Keyed by encoded offset; Add writes through the indexer, so adding an existing key
            /// replaces its entry instead of throwing.
            /// </summary>
            Dictionary<int, VariableComponent> map = new Dictionary<int, VariableComponent>();

            public void Add(int encodedOffset, RegisterName regName, float? data)
            {
                map[encodedOffset] = new VariableComponent(regName, data);
            }

            public void Add(int encodedOffset, RegisterName regName)
            {
                Add(encodedOffset, regName, null);
            }

            /// <summary>
            /// The key must be present, because the indexer throws KeyNotFoundException otherwise.
            /// The entry is kept with its register dropped, so Count does not shrink. When the
            /// register is already null, the earlier stashed data is left untouched.
            /// </summary>
            public void Remove(int encodedOffset, Gpu gpu)
            {
                VariableComponent variableCmpt = map[encodedOffset];
                RegisterName regName = variableCmpt.registerName;
                if (regName != null)
                {
                    Register register = gpu.GetRegister(regName);

                    // Stash value so it can be retrieved once the register has been overwritten.
                    variableCmpt.data = register[regName.FirstComponent];

                    variableCmpt.registerName = null;
                }
            }

            public int Count
            {
                get
                {
                    return map.Count;
                }
            }

            /// <summary>
            /// Encodes the offset and channel into the same key space that Apply uses directly with
            /// pair.component.
            /// </summary>
            public void Add(int offset, int channel, RegisterName regName)
            {
                Add(Encode(offset, channel), regName);
            }

            void Add(int offset, int channel, RegisterName registerName, float? data)
            {
                Add(Encode(offset, channel), registerName, data);
            }

            /// <summary>
            /// Four channels per offset: offset 2, channel 3 gives 11. Channels outside 0 to 3
            /// collide with neighbours, since offset 0, channel 4 and offset 1, channel 0 both give
            /// 4.
            /// </summary>
            public int Encode(int offset, int channel)
            {
                return offset * 4 + channel;
            }

            /// <summary>
            /// A helper function to create a constant component map
            /// </summary>
            /// <param name="baseReg">Regname of the variable in hlsl source</param>
            /// <param name="count">Element count of variable in hlsl source</param>
            /// <param name="gpu"></param>
            /// <returns></returns>
            public static ComponentMap CreateConstantComponentMap(RegisterName baseReg, int count, Gpu gpu)
            {
                // Walks count consecutive registers from baseReg.Index and adds one entry per
                // component up to the stride, each with a single-bit mask (1 << component) and the
                // register's current value. Values are always read from the c register file at
                // that index, while the stored name keeps baseReg's type. Example: base index 5,
                // stride 4, count 2 gives keys 0 to 7 covering indexes 5 and 6.
                int stride = baseReg.Stride;

                var componentMap = new ComponentMap();

                for (int i = 0; i < count; ++i)
                {
                    int index = baseReg.Index + i;
                    var regData = gpu.GetRegister(new RegisterName(RegisterType.c, index));
                    for (int component = 0; component < stride; ++component)
                    {
                        componentMap.Add(i, component, new RegisterName(baseReg.Type, index, 1 << component), regData[component]);
                    }
                }

                return componentMap;
            }

            /// <summary>
            /// Returns null when no entry exists for that offset and channel.
            /// </summary>
            internal VariableComponent Get(int offset, int channel)
            {
                VariableComponent component;
                map.TryGetValue(Encode(offset, channel), out component);
                return component;
            }

            /// <summary>
            /// Lazily yields channels 0 to columns - 1 of one offset, with null for absent
            /// channels.
            /// </summary>
            internal IEnumerable<VariableComponent> IterateColumns(int offset, int columns)
            {
                for (int column = 0; column < columns; column++)
                {
                    yield return Get(offset, column);
                }
            }

            /// <summary>
            /// Lazily yields one channel across offsets offset to offset + rows - 1, with null for
            /// absent entries.
            /// </summary>
            internal IEnumerable<VariableComponent> IterateRows(int offset, int column, int rows)
            {
                for (int row = 0; row < rows; row++)
                {
                    yield return Get(offset + row, column);
                }
            }

            /// <summary>
            /// True when at least one component is still tied to a register; false for an empty map
            /// or one whose values have all been stashed.
            /// </summary>
            internal bool HasEnregisteredComponents
            {
                get
                {
                    foreach (VariableComponent component in map.Values)
                    {
                        if (component.registerName != null) return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Tracks, for the current pc, which variables are active and where their components are,
        /// by applying the deltas of each pc as it is left and entered. Init must run before SetPC,
        /// since Apply reads variableDebugInfo.
        /// </summary>
        public class VariableMap
        {
            VariableDebugInfo variableDebugInfo;

            /// <summary>
            /// -1 means no pc has been applied since Init, so SetPC skips the leaving step on its
            /// first call.
            /// </summary>
            int pc;
            ActiveVariableMap activeVariables = new ActiveVariableMap();
            
            /// <summary>
            /// Sorted so ActiveVariableIDs yields variable ids in ascending order.
            /// </summary>
            class ActiveVariableMap : SortedDictionary<int, ComponentMap>
            {
            }

            public VariableMap()
            {
            }

            /// <summary>
            /// Drops all active variables and binds a new delta index; the next SetPC then applies
            /// only the entering deltas of its pc.
            /// </summary>
            public void Init(VariableDebugInfo variableDebugInfo)
            {
                activeVariables = new ActiveVariableMap();
                this.variableDebugInfo = variableDebugInfo;
                pc = -1; // initialize the variables to their initial values
            }

            /// <summary>
            /// Applies the debug info deltas of the old and the new pc and updates
            /// the active variable's [variableID -> componentmap] mapping
            /// </summary>
            /// <param name="newPC"></param>
            /// <param name="gpu"></param>
            public void SetPC(int newPC, Gpu gpu)
            {
                // Order matters: deltas flagged at == false of the pc being left run first, then
                // deltas flagged at == true of the new pc. Example: moving from 10 to 14 runs
                // Apply(10, false) and then Apply(14, true).
                if (pc != -1)
                {
                    Apply(pc, false, gpu);
                }
                pc = newPC;

                Apply(pc, true, gpu);
            }

            /// <summary>
            /// Returns the active variable IDs
            /// </summary>
            public IEnumerable<int> ActiveVariableIDs
            {
                get
                {
                    // A live view of the keys, so it reflects later SetPC calls and must not be
                    // enumerated while SetPC runs.
                    return activeVariables.Keys;
                }
            }

            /// <summary>
            /// TryGets the active variable's component map for a specified variable ID
            /// </summary>
            /// <param name="varID">The variable to query the component map table for</param>
            /// <param name="componentMap">The out parameter containing the component map</param>
            /// <returns>true if the component map for the queried varID was found</returns>
            public bool TryGetComponentMap(int varID, out ComponentMap componentMap)
            {
                return activeVariables.TryGetValue(varID, out componentMap);
            }

            /// <summary>
            /// Gets the variable's component map for a specified variable ID
            /// </summary>
            /// <param name="varID">The variable to query the component map table for</param>
            /// <returns>if the queried varID is an active variable, the component map is returned</returns>
            public ComponentMap GetComponentMap(int varID)
            {
                // Throws KeyNotFoundException for an inactive id; TryGetComponentMap is the
                // non-throwing form.
                return activeVariables[varID];
            }

            /// <summary>
            /// Goes through the debug info deltas at the pc [variableID -> componentRegisterPairs], 
            /// and updates the variables component map [variableID -> registerNames].
            /// </summary>
            /// <param name="pc">the program counter</param>
            /// <param name="at">selects which deltas recorded at the pc are applied</param>
            /// <param name="gpu">The current gpu state</param>
            void Apply(int pc, bool at, Gpu gpu)
            {
                PerVariableDebugInfoDelta perVariableDelta = null;

                // A pc with no recorded deltas changes nothing.
                if (variableDebugInfo.TryGetValue(pc, out perVariableDelta))
                {
                    foreach (KeyValuePair<int, VariableDebugInfoDeltaList> entry in perVariableDelta)
                    {
                        int varID = entry.Key;
                        ComponentMap map = null;
                        activeVariables.TryGetValue(varID, out map);

                        foreach (VariableDebugInfoDelta debugInfo in entry.Value)
                        {
                            // Only deltas whose at flag matches this pass are applied, so one pc
                            // can hold both deltas for entering and for leaving.
                            if (debugInfo.at == at)
                            {
                                bool live = debugInfo.live;

                                foreach (ComponentRegisterPair pair in debugInfo.componentRegisterPairs)
                                {
                                    // A live pair creates the variable's map on first use and
                                    // points the component at its register; a dead pair stashes
                                    // the value through Remove, which throws if the variable is
                                    // active but lacks that component. Dead pairs for an inactive
                                    // variable are ignored.
                                    if (live)
                                    {
                                        // Process insertion
                                        if (map == null)
                                        {
                                            map = new ComponentMap();
                                            activeVariables.Add(varID, map);
                                        }
                                        map.Add(pair.component, pair.reg);
                                    }
                                    else if (map != null)
                                    {
                                        // Process removal
                                        map.Remove(pair.component, gpu);
                                    }
                                }
                            }
                        }

                        if (map != null && map.Count == 0)
                        {
                            activeVariables.Remove(varID);
                        }
                    }
                }
            }
        }
        #endregion

        #region SourceMap
        /// <summary>
        /// Orders only by line number; file grouping is done by SourceToPC's dictionary, so items
        /// from different files are never compared.
        /// </summary>
        public class SourceToPCItem : IComparable<SourceToPCItem>
        {
            public int SourceLineNumber;
            public int PC;

            /// <summary>
            /// Search-key form with PC left at 0, used by PCOf, where only the line takes part in
            /// the comparison.
            /// </summary>
            public SourceToPCItem(SourceLocation sourceLocation)
            {
                SourceLineNumber = sourceLocation.LineNumber;
            }

            public SourceToPCItem(SourceLocation sourceLocation, int pc)
            {
                SourceLineNumber = sourceLocation.LineNumber;
                PC = pc;
            }

            public int CompareTo(SourceToPCItem other)
            {
                return SourceLineNumber.CompareTo(other.SourceLineNumber);
            }
        }

        /// <summary>
        /// Maps each file name to its statements sorted by line, for finding the pc of a source
        /// line. Sort must run after the last Add and before PCOf.
        /// </summary>
        public class SourceToPC
        {
            Dictionary<string, List<SourceToPCItem>> dictionary = new Dictionary<string, List<SourceToPCItem>>();

            /// <summary>
            /// Creates the file's list on first use; entries are appended unsorted until Sort runs.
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
                foreach (List<SourceToPCItem> items in dictionary.Values)
                {
                    items.Sort();
                }
            }

            public bool PCOf(SourceLocation sl, out int pc)
            {
                List<SourceToPCItem> items;
                if (dictionary.TryGetValue(sl.FileName, out items))
                {
                    int index = items.BinarySearch(new SourceToPCItem(sl));
                    if (index < 0)
                    {
                        // The complement of a miss is the index of the first larger line, so one
                        // less is the preceding line; both ends are clamped into the list.
                        int next = ~index;
                        if (next == 0)
                        {
                            index = 0;
                        }
                        else if (next < items.Count)
                        {
                            index = next - 1;
                        }
                        else
                        {
                            index = items.Count - 1;
                        }
                    }
                    pc = items[index].PC;
                    return true;
                }

                pc = 0;
                return false;
            }

            public void Clear()
            {
                dictionary.Clear();
            }
        }

        /// <summary>
        /// One source map entry; ordering uses only PC, so entries with equal pcs compare as equal.
        /// </summary>
        public class PCToSourceItem : IComparable<PCToSourceItem>
        {
            public int PC;
            public SourceLocation SourceLocation;

            /// <summary>
            /// Search-key form with no location, used only for binary searches by pc.
            /// </summary>
            public PCToSourceItem(int pc)
            {
                PC = pc;
            }

            public PCToSourceItem(int pc, SourceLocation sourceLocation)
            {
                PC = pc;
                this.SourceLocation = sourceLocation;
            }

            public int CompareTo(PCToSourceItem other)
            {
                return PC.CompareTo(other.PC);
            }
        }
        #endregion

    };

};
