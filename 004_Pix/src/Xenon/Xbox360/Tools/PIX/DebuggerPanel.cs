/*
 * Hosts a shader debugger in a WinForms user control. SetTrace builds a Model from an XML trace
 * string (GPU state, parsed trace, debug database), assigns it through the Model property to hook
 * its events and restore saved breakpoints, then builds the constant and variable views, reopens
 * source tabs and starts debugging. After that, each source-location change from the model reopens
 * or selects a source tab and refreshes the register, autos, variable and call-stack views.
 * Changed values turn red by comparing against snapshots of the previous refresh: OldValues for
 * registers and oldVariableStateDictionary for variables, both cleared when debugging starts.
 * Step, continue and restart commands reach the model only while a model exists and the panel is
 * effectively active.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace Pix
{
    /// <summary>
    /// The left pane holds one tab per open source file; the right pane holds the register, autos,
    /// constant, variable and call-stack views.
    /// </summary>
    public class DebuggerPanel : UserControl
    {
        /// <summary>
        /// Registry location of the model's persistent state, which holds its breakpoints; it is
        /// read when a model is assigned and rewritten on every breakpoint change.
        /// </summary>
        private const string kConfigurationKey = @"HKEY_CURRENT_USER\Software\Microsoft\XenonSDK\PIX\ShaderDebugger";
        private const string kConfigurationValue = @"state";
        /// <summary>
        /// Stays null until SetTrace succeeds, and is reset to null if it fails; handlers check it
        /// or call DebuggerEnabled before using it.
        /// </summary>
        Model model = null;
        /// <summary>
        /// Supplies FloatFormat, which every value and register string in the views is formatted
        /// with; set by SetTrace.
        /// </summary>
        private IDebuggerPreferences ParentDebugger;
        /// <summary>
        /// Maps the path each source tab was opened with (the full path, or the empty string for
        /// disassembly) to the frame inside that tab; CloseTab removes entries, so the map and
        /// tabControl1 must stay in step.
        /// </summary>
        Dictionary<string, SourceViewFrame> sources = new Dictionary<string, SourceViewFrame>();
        /// <summary>
        /// Register values captured at the end of the last register refresh, used to decide which
        /// registers are shown in red on the next one.
        /// </summary>
        private RegisterDictionary OldValues = new RegisterDictionary();

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem debugToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stepIntoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restartDebuggingMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem stepOverToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stepOutToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage Registers;
        private System.Windows.Forms.TabPage tabPageAuto;
        private System.Windows.Forms.ListView RegistersView;
        private System.Windows.Forms.ColumnHeader NameHeader;
        private System.Windows.Forms.ColumnHeader ValueHeader;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem continueMenuItem;
        private System.Windows.Forms.ListView AutosView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.TabControl tabControl3;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.ListView callStackListView;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip debuggerToolStrip;
        private System.Windows.Forms.ToolStripButton continueToolStripButton;
        private System.Windows.Forms.ToolStripButton restartToolStripButton;
        private System.Windows.Forms.ToolStripButton showPCToolStripButton;
        private System.Windows.Forms.ToolStripButton stepInToolStripButton;
        private System.Windows.Forms.ToolStripButton stepOverToolStripButton;
        private System.Windows.Forms.ToolStripButton StepOutToolStripButton;
        private System.Windows.Forms.TabPage constantsTabPage;
        private TreeGrid treeGrid1;
        private System.Windows.Forms.TabPage variableTabPage;
        private TreeGrid variableTreeGrid;

        /// <summary>
        /// One node of a displayed variable or constant tree: leaves carry Data and RegisterNames,
        /// while array, matrix and struct nodes carry Children instead.
        /// </summary>
        public class VariableState 
        {
            /// <summary>
            /// Copied from the grid row by RecordExpandedState just before the grid is rebuilt, and
            /// read back by CreateRow so expansion survives a refresh.
            /// </summary>
            public Boolean IsExpanded;
            public string Name;
            /// <summary>
            /// One entry per component; a null entry means TryGetComponent found no value for that
            /// component.
            /// </summary>
            public Nullable<float>[] Data;
            public string TypeName;
            /// <summary>
            /// Compact text built by RegisterNameAccumulator describing which registers hold this
            /// node's components.
            /// </summary>
            public string RegisterNames;

            public void AddChild(VariableState child)
            {
                Children.Add(child);
            }

            public List<VariableState> Children = new List<VariableState>();

        }

        /// <summary>
        /// Indexed by (int)typeInfo.ParameterType in InsertTypeInfoElement, so the order of these
        /// names must follow that enum's numbering.
        /// </summary>
        static string[] parameterTypeNames = new string[] {
            "void",
        	"bool", 
    	    "int",
    	    "float",
    	    "string",
    	    "texture",
    	    "texture1D",
    	    "texture2D",
    	    "texture3D",
    	    "textureCUBE",
    	    "sampler",
    	    "sampler1D",
    	    "sampler2D",
    	    "sampler3D",
    	    "samplerCUBE",
    	    "pixelshader",
    	    "vertexshader",
    	    "pixelfragment",
    	    "vertexfragment"
        };

        /// <summary>
        /// Collects the register behind each component of one vector, with null for a component
        /// that has none, and renders the list as short text for the Register column.
        /// </summary>
        class RegisterNameAccumulator
        {
            /// <summary>
            /// Entries appear in component order, which NormalForm and IsWholeRegister depend on.
            /// </summary>
            List<RegisterName> registers = new List<RegisterName>();

            internal RegisterNameAccumulator()
            {
            }

            internal void Clear()
            {
                registers.Clear();
            }

            internal void Add(RegisterName register)
            {
                registers.Add(register);
            }

            /// <summary>
            /// Tries the most compact form first. For example, components 0,1,2,3 of one register
            /// whose Stride is 4 print as the bare register name; components 2 and 0 of one
            /// register print as the name followed by ".zx"; the same component of consecutive
            /// registers prints as a range. Only when none applies is a comma list produced.
            /// </summary>
            public override string ToString()
            {
                if (IsWholeRegister())
                {
                    return AsWholeRegister();
                }
                else if (CanBeNormalized())
                {
                    return NormalForm();
                }
                else if (CanBeColumnNormalized())
                {
                    return ColumnNormalized();
                }

                // Fallback: each entry printed in full and separated by commas, with '_' standing
                // in for a missing component.
                StringBuilder sb = new StringBuilder();
                bool first = true;

                foreach (RegisterName r in registers)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(',');
                    }

                    if (r == null)
                    {
                        sb.Append('_');
                    }
                    else
                    {
                        sb.Append(r.ToString());
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// Prints one register name followed by a swizzle, one letter per entry. For example,
            /// component 2 of a register, then a missing component, then component 0 of the same
            /// register give ".z_x" after the name.
            /// </summary>
            private string NormalForm()
            {
                StringBuilder sb = new StringBuilder();
                // The first non-null entry supplies the name; CanBeNormalized has already checked
                // that every other non-null entry names the same register.
                RegisterName nameToPrint = null;
                foreach (RegisterName register in registers)
                {
                    if (register != null)
                    {
                        nameToPrint = register;
                        break;
                    }
                }

                // Reached when the list is empty or holds only nulls, for which CanBeNormalized
                // returns true.
                if (nameToPrint == null)
                {
                    return "_";
                }

                // The name is printed with Mask 0 so no component suffix appears before the
                // swizzle added below.
                RegisterName regWithoutComponent = new RegisterName(nameToPrint);
                regWithoutComponent.Mask = 0;

                sb.Append(regWithoutComponent.ToString());

                sb.Append('.');
                // FirstComponent indexes "xyzw", so it must lie in 0..3.
                foreach (RegisterName r in registers)
                {
                    if (r == null)
                    {
                        sb.Append('_');
                    }
                    else
                    {
                        sb.Append("xyzw"[r.FirstComponent]);
                    }
                }

                return sb.ToString();
            }

            /// <summary>
            /// True when every non-null entry names the same register as the first non-null one; an
            /// empty or all-null list also returns true.
            /// </summary>
            private bool CanBeNormalized()
            {
                RegisterName normalForm = null;
                foreach (RegisterName register in registers)
                {
                    // While only nulls have been seen normalForm stays null, so the comparison
                    // starts from the first non-null entry.
                    if (normalForm == null)
                    {
                        normalForm = register;
                    }
                    else if (register != null)
                    {
                        if (!normalForm.EqualRegister(register))
                            return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// True only when there are no null entries, all entries name one register, their
            /// components run 0,1,2,... in order and the count equals that register's Stride.
            /// </summary>
            private bool IsWholeRegister()
            {
                RegisterName first = null;
                int lastComponent = 0;
                foreach (RegisterName register in registers)
                {
                    if (first == null)
                    {
                        first = register;
                    }
                    if (register == null)
                    {
                        return false;
                    }
                    if (!first.EqualRegister(register))
                    {
                        return false;
                    }
                    // Components must appear in ascending order from 0, so ".yx" or ".xz" fail
                    // here.
                    if (register.FirstComponent != lastComponent)
                    {
                        return false;
                    }
                    lastComponent++;
                }
                // For example, components 0,1,2 with a Stride of 3 qualify, while with a Stride of
                // 4 they fail and are printed by NormalForm as ".xyz" instead. The count check
                // also rejects an empty list, where first is still null.
                return lastComponent > 0 && first.Stride == lastComponent;
            }

            /// <summary>
            /// IsWholeRegister has guaranteed registers[0] is non-null and stands for the whole
            /// register.
            /// </summary>
            private string AsWholeRegister()
            {
                RegisterName reg = new RegisterName(registers[0]);
                reg.Mask = 0;
                return reg.ToString();
            }

            /// <summary>
            /// True for two or more entries without nulls that share Type and Mask and whose Index
            /// values rise by one each step, such as the same component of registers 4, 5 and 6.
            /// </summary>
            private bool CanBeColumnNormalized()
            {
                if (registers.Count < 2)
                    return false;

                int i = 0;
                RegisterName first = null;
                foreach (RegisterName register in registers)
                {
                    if (first == null)
                    {
                        first = register;
                    }

                    if (register == null)
                    {
                        return false;
                    }

                    // Each entry i must sit exactly i registers after the first one.
                    if (first.Type != register.Type || first.Mask != register.Mask ||
                        first.Index + i != register.Index)
                    {
                        return false;
                    }
                    i++;
                }

                if (first == null)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Prints the type, then the first and last index in brackets; for three entries
            /// starting at Index 4 this gives "[4..6]" after the type name.
            /// </summary>
            private string ColumnNormalized()
            {
                StringBuilder sb = new StringBuilder();
                RegisterName first = registers[0];
                sb.AppendFormat("{0}[{1}..{2}]", first.Type.ToString(), first.Index, first.Index + registers.Count - 1);
                // The component letter is added only for registers with more than one component.
                if (first.Stride > 1)
                {
                    sb.AppendFormat(".{0}", first.FirstComponentAsChar);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Two names count as equal exactly when their hash codes are equal, so OldValues keys are
        /// matched by RegisterName.GetHashCode alone.
        /// </summary>
        class RegisterNameEqualityComparer : IEqualityComparer<RegisterName>
        {
            public RegisterNameEqualityComparer()
            {
            }

            /// <summary>
            /// Neither argument may be null.
            /// </summary>
            public bool Equals(RegisterName x, RegisterName y)
            {
                return x.GetHashCode() == y.GetHashCode();
            }

            public int GetHashCode(RegisterName obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Register values keyed by register name, compared through RegisterNameEqualityComparer.
        /// </summary>
        class RegisterDictionary : Dictionary<RegisterName, Register>
        {
            public RegisterDictionary()
                : base(new RegisterNameEqualityComparer())
            {
            }
        }

        /// <summary>
        /// Keyed by variable ID; being sorted, it makes the variable view list variables in
        /// ascending ID order.
        /// </summary>
        public class VariableStateDictionary : SortedDictionary<int, VariableState>
        {
            public VariableStateDictionary()
            {
            }
        }

        /// <summary>
        /// Last shown tree for each variable ID, kept even while a variable is inactive, so a
        /// variable that becomes active again is compared against its last values.
        /// </summary>
        private VariableStateDictionary oldVariableStateDictionary = new VariableStateDictionary();

        /// <summary>
        /// Trees currently on screen, in the same order as the grid rows, so RecordExpandedState
        /// can walk both together.
        /// </summary>
        private VariableStateDictionary currentVariableStateDictionary = new VariableStateDictionary();

        public class ConstantStateList : List<VariableState>
        {
            public ConstantStateList()
            {
            }
        }

        /// <summary>
        /// One tree per constant-table entry, rebuilt for each trace and re-rendered on format
        /// changes.
        /// </summary>
        private ConstantStateList constantState = new ConstantStateList();

        /// <summary>
        /// Setting a model subscribes to its events and loads saved breakpoint state from the
        /// registry.
        /// </summary>
        public Model Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
                // A null model needs neither events nor restored state.
                if (model == null)
                {
                    return;
                }
                model.OnSourceLocationChange += MainForm_SourceLocChange;
                model.OnDebuggingStartStop += MainForm_DebuggerStartStop;
                // The whole persistent state is written back on every breakpoint change, so it is
                // read again on the next model assignment.
                model.OnBreakpointChange += (sender, e) => Registry.SetValue(kConfigurationKey, kConfigurationValue, model.GetPersistentState());

                // Registry.GetValue returns the default "" when the value is absent and null when
                // the key does not exist, so both cases are checked.
                string state = (string)Registry.GetValue(kConfigurationKey, kConfigurationValue, "");
                if (state != null && state.Length > 0)
                {
                    model.SetPersistentState(state);
                }
            }
        }
        
        public DebuggerPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a complete model from the trace before touching the panel, then switches the
        /// panel to it; any failure clears the panel's state and rethrows.
        /// </summary>
        public void SetTrace(String traceString, IDebuggerPreferences parentDebugger)
        {
            try 
            {
                ParentDebugger = parentDebugger;
                Model newModel = new Model();
                
                {
                    // The GPU state is initialised from the raw trace string, separately from the
                    // XML parse below.
                    Gpu newGpu = new Gpu();
                    newGpu.Initialize(traceString);
                    newModel.Gpu = newGpu;
                }

                // The same trace string is parsed a second time as XML to build the debug
                // database.
                TextReader traceStringReader = new StringReader(traceString);
                XmlReader xml = XmlReader.Create(traceStringReader);
                XmlTrace trace = new XmlTrace();
                trace.Parse(xml);

                PDB pdb = new PDB();
                PDB.Shader shaderPdb;
                // TopLevelControl is cast to MainWindow, so the panel must be hosted in a
                // MainWindow when this runs.
                pdb.InitFromTrace(trace, (MainWindow)TopLevelControl, out shaderPdb);
                newModel.Pdb = pdb;
                newModel.ShaderPdb = shaderPdb;

                // Init runs after Pdb and ShaderPdb are set.
                newModel.Init();

                newModel.Shader = new TestShader();                
                // Assigning through the property rather than the field subscribes the event
                // handlers and restores breakpoints before the views are built, because
                // InitializeConstantTableView reads model.
                Model = newModel;
                InitializeConstantTableView();
                InitializeVariableView();
                // Tabs from an earlier trace are closed first so their entries leave sources
                // before the new model's files are opened.
                this.CloseAll();
                OpenAll();
                // Opening the file of source location 0 last leaves its tab selected.
                OpenSourceView(newModel.ShaderPdb.SourceLocationOf(0).FileName);
                EnsureDebugging();
            }
            catch
            {
                // Closes any tabs already opened for the new model so none stay bound to a
                // discarded model.
                CloseAll();

                Model = null;
                ParentDebugger = null;

                throw;
            }
        }

        /// <summary>
        /// Arrays become a parent node named "name[0..n-1]" with one child per element. For
        /// example, Elements 3 and ElementSize 4 at offset 8 give children named name[0], name[1],
        /// name[2] read at offsets 8, 12 and 16.
        /// </summary>
        private VariableState InsertTypeInfo(PDB.TypeInfo typeInfo, PDB.ComponentMap componentMap, int componentMapOffset)
        {
            if (typeInfo.Elements > 1)
            {
                VariableState vsArray = new VariableState();
                // The range shows the first and last valid index, both inclusive.
                vsArray.Name = string.Format("{0}[{1}..{2}]", typeInfo.Name, 0, typeInfo.Elements - 1);
                for (int i = 0; i < typeInfo.Elements; i++)
                {
                    // Each element is formatted as a single instance of the same type and then
                    // renamed with its index.
                    VariableState vsArrayEntry = InsertTypeInfoElement(typeInfo, componentMap, componentMapOffset + (i * typeInfo.ElementSize));

                    string tmp = vsArrayEntry.Name;
                    vsArrayEntry.Name = string.Format("{0}[{1}]", tmp, i);
                    vsArray.AddChild(vsArrayEntry);
                }
                return vsArray;
            }
            else
            {
                return InsertTypeInfoElement(typeInfo, componentMap, componentMapOffset);
            }
        }

        /// <summary>
        /// Builds the node for one instance of a type: first the type text, then the values or
        /// children that follow its class.
        /// </summary>
        private VariableState InsertTypeInfoElement(PDB.TypeInfo typeInfo, PDB.ComponentMap componentMap, int componentMapOffset)
        {
            VariableState vs = new VariableState();
            vs.Name = typeInfo.Name;
            // For example, a float vector with 3 Columns yields "float3", and a row-major 4x4
            // float matrix yields "row_major float4x4".
            string ptn = parameterTypeNames[(int)(typeInfo.ParameterType)];
            string type;

            // Struct nodes get an empty type text; their members carry their own types.
            switch (typeInfo.Class)
            {
                case PDB.Class.Vector:
                    type = string.Format("{0}{1}", ptn, typeInfo.Columns);
                    break;
                case PDB.Class.Matrix_rows:
                case PDB.Class.Matrix_columns:
                    type = string.Format("{0}{1}x{2}", ptn, typeInfo.Rows, typeInfo.Columns);
                    if (typeInfo.Class == PDB.Class.Matrix_rows)
                    {
                        type = "row_major " + type;
                    }
                    break;
                case PDB.Class.Struct:
                    type = "";
                    break;
                default:
                    type = ptn;
                    break;
            }
            vs.TypeName = type;

            // Only scalars and vectors become leaves with data; matrices and structs become
            // parents.
            switch (typeInfo.Class)
            {
                case PDB.Class.Scalar:
                case PDB.Class.Vector:
                    FormatVector(typeInfo, componentMap, componentMapOffset, vs);
                    break;

                case PDB.Class.Matrix_rows:
                case PDB.Class.Matrix_columns:
                    // A matrix becomes one child per row, each typed as a vector of Columns
                    // components. Row-major rows start i entries past the offset and are read with
                    // IterateColumns; column-major rows are read with IterateRows, passing the row
                    // number as the column offset.
                    for (int i = 0; i < typeInfo.Rows; i++)
                    {
                        VariableState row = new VariableState();
                        row.Name = string.Format("[{0}]", i);
                        row.TypeName = string.Format("{0}{1}", ptn, typeInfo.Columns);
                        if (typeInfo.Class == PDB.Class.Matrix_columns)
                        {
                            FormatColumnVector(typeInfo, componentMap, componentMapOffset, i, row);
                        }
                        else
                        {
                            FormatVector(typeInfo, componentMap, componentMapOffset + i, row);
                        }
                        vs.AddChild(row);
                    }
                    break;

                case PDB.Class.Struct:
                    // Members are laid out one after another: with member sizes 4 and 8 starting
                    // at offset 0, the members are read at 0 and 4 and the next one would start at
                    // 12. A struct without member info stays a node with no children and no data.
                    if (typeInfo.StructMembers != null)
                    {
                        foreach (PDB.TypeInfo ti in typeInfo.StructMembers)
                        {
                            vs.AddChild(InsertTypeInfo(ti, componentMap, componentMapOffset));
                            // The offset advances by the member's total Size, which for an array
                            // member covers all of its elements.
                            int ms = ti.Size;
                            componentMapOffset += ms;
                        }
                    }
                    break;
            }

            return vs;
        }

        /// <summary>
        /// Fills a row of a column-major matrix, whose components are not contiguous in the
        /// component map.
        /// </summary>
        private void FormatColumnVector(PDB.TypeInfo typeInfo, PDB.ComponentMap componentMap,
                                 int componentMapOffset, int columnOffset, VariableState row)
        {
            string registerNames;
            Nullable<float>[] values;
            // Columns components are read, one per matrix column.
            Format(componentMap, componentMap.IterateRows(componentMapOffset, columnOffset, typeInfo.Columns), typeInfo.Columns, out registerNames, out values);
            row.RegisterNames = registerNames;
            row.Data = values;
        }

        private void FormatVector(PDB.TypeInfo typeInfo, PDB.ComponentMap componentMap,
                                 int componentMapOffset, VariableState row)
        {
            string registerNames;
            Nullable<float>[] values;
            Format(componentMap, componentMap.IterateColumns(componentMapOffset, typeInfo.Columns), typeInfo.Columns, out registerNames, out values);
            row.RegisterNames = registerNames;
            row.Data = values;
        }

        /// <summary>
        /// Walks the components once, building the register-name text and the value array together
        /// so both stay in the same order.
        /// </summary>
        private void Format(PDB.ComponentMap componentMap, IEnumerable<PDB.VariableComponent> enumerable, int valueCount, out string registerNames, out Nullable<float>[] values)
        {
            RegisterNameAccumulator accum = new RegisterNameAccumulator();
            // The enumerable must not yield more than valueCount components; if it yields fewer,
            // the remaining entries stay null.
            values = new Nullable<float>[valueCount];
            int i = 0;
            foreach (PDB.VariableComponent variableComponent in enumerable)
            {
                // A missing component still adds an entry, so the register text shows '_' in its
                // place.
                RegisterName name = variableComponent == null ? null : variableComponent.registerName;
                accum.Add(name);

                Nullable<float> n = TryGetComponent(variableComponent);
                values[i++] = n;
            }

            registerNames = accum.ToString();
        }

        /// <summary>
        /// A missing component or one without a register gives null; a value stored with the
        /// component wins over the live register; otherwise the value is read from the GPU at the
        /// register's first component.
        /// </summary>
        private Nullable<float> TryGetComponent(PDB.VariableComponent variableComponent)
        {
            if (variableComponent == null)
                return null;
            // Values stored with the component are returned without consulting the GPU.
            if (variableComponent.data != null)
                return variableComponent.data;
            RegisterName name = variableComponent.registerName;
            if (name == null)
            {
                return null;
            }
            // Reads the live register, so the result reflects the current step.
            Register register = Model.Gpu.GetRegister(name);
            return register[name.FirstComponent];
        }

        /// <summary>
        /// Builds one tree per constant from the shader's constant table, each over a component map
        /// spanning the constant's starting register and register count read from the GPU; every
        /// tree starts at offset 0.
        /// </summary>
        private void InitializeConstantTableView()
        {
            constantState.Clear();
            foreach (var constantInfo in model.ShaderPdb.ConstantTable)
            {
                // Constant trees are built once per trace; later refreshes only re-render them.
                constantState.Add(InsertTypeInfo(constantInfo.TypeInfo, PDB.ComponentMap.CreateConstantComponentMap(constantInfo.Register, constantInfo.Count, model.Gpu), 0));
            }

            UpdateConstantTableView();
        }

        /// <summary>
        /// Rebuilds the constants grid from constantState while keeping which rows the user had
        /// expanded.
        /// </summary>
        private void UpdateConstantTableView()
        {
            // Expansion is read before the rows are cleared, walking rows and trees in the same
            // order they were added.
            TreeGridRow row = treeGrid1.FirstItem;
            foreach (VariableState vs in constantState)
            {
                RecordExpandedState(vs, ref row);
            }

            treeGrid1.ClearColumns();
            treeGrid1.ClearRows();
            treeGrid1.AddColumn(0, Loc.Get("Name"), TreeGridColumnType.Tree, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
            treeGrid1.AddColumn(1, Loc.Get("Value"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
            treeGrid1.AddColumn(2, Loc.Get("Type"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
            treeGrid1.AddColumn(3, Loc.Get("Register"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);

            // Each tree is passed as both the new and the old state, since constants have no
            // earlier step kept to compare against.
            foreach (VariableState vs in constantState)
            {
                AddItem(treeGrid1, vs, vs, false);
            }

            treeGrid1.ResizeAndRedraw();
        }



        /// <summary>
        /// Appends one top-level row, whose children are created recursively by CreateRow.
        /// </summary>
        private void AddItem(TreeGrid treeGrid, VariableState variableState, VariableState oldVariableState, Boolean forceChanged)
        {
            treeGrid.AddRow(CreateRow(treeGrid, variableState, oldVariableState, forceChanged));
        }

        /// <summary>
        /// Builds a grid row and its children recursively. Leaves show their values joined by ", "
        /// in the parent debugger's float format and are highlighted when forced, when the
        /// component count differs from the old state, or when any component differs in whether it
        /// has a value or in its value. Parent rows take their expansion from the old state and
        /// turn red when any child does.
        /// </summary>
        private TreeGridRow CreateRow(TreeGrid treeGrid, VariableState variableState, VariableState oldVariableState, Boolean forceChanged)
        {
            TreeGridRow row = new TreeGridRow(4, treeGrid);
            row.SetValue(0, variableState.Name);
            // A struct without members also lands here as a leaf; with no Data, its value cell
            // stays empty and it is never highlighted.
            if (variableState.Children.Count == 0)
            {
                Boolean changed = false;
                // Both old and new Data are read here, so the old state must have Data whenever
                // the new one does.
                if (variableState.Data != null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (Nullable<float> nf in variableState.Data)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(@", ");
                        }
                        Register.FormatScalar(sb, nf, ParentDebugger.FloatFormat);
                    }
                    row.SetValue(1, sb.ToString());
                    // forceChanged marks a variable that has no earlier state, so it shows in red
                    // on the step where it first appears.
                    changed = forceChanged;
                    // A differing count counts as a change and skips the per-component comparison.
                    if (oldVariableState.Data.Length != variableState.Data.Length)
                    {
                        changed = true;
                    }
                    // Components are compared pairwise: for example old (1, 2) against new (1, 3)
                    // marks the row changed, as does old (1, null) against new (1, 2).
                    if (!changed)
                    {
                        int ndx = 0;
                        int dataLength = oldVariableState.Data.Length;
                        while (ndx < dataLength)
                        {
                            Nullable<float> oldValue = oldVariableState.Data[ndx];
                            Nullable<float> currentValue = variableState.Data[ndx];
                            // The new tree is stored as the old state for the next step, so the
                            // value copied here becomes the baseline for the next comparison.
                            if (oldValue.HasValue && !currentValue.HasValue)
                            {
                                // Transition from Defined to Undefined, so copy the old value forward and don't count this as a change
                                variableState.Data[ndx] = oldValue;
                            }
                            if (oldValue.HasValue != currentValue.HasValue ||
                                oldValue.HasValue && oldValue.Value != currentValue.Value)
                            {
                                changed = true;
                            }
                            ++ndx;
                        }



                    }
                }
                if (changed)
                {
                    row.HighlightBrush = Brushes.Red;
                    row.HighlightSelectBrush = Brushes.Pink;
                }
                row.SetValue(2, variableState.TypeName);
                row.SetValue(3, variableState.RegisterNames);
            }
            else
            {
                // The expansion recorded before the grid was cleared lives on the old tree, which
                // is where it is read from.
                row.IsExpanded = oldVariableState.IsExpanded;
                int childndx = 0;
                foreach (VariableState vs in variableState.Children)
                {
                    // Children are matched with old children by position, so the old tree must
                    // have at least as many children as the new one.
                    VariableState oldVs = oldVariableState.Children[childndx++];
                    TreeGridRow childRow = CreateRow(treeGrid, vs, oldVs, forceChanged);
                    // Any highlighted child, at any depth, marks its parent so changes inside
                    // collapsed rows stay visible.
                    if (childRow.HighlightBrush != null)
                    {
                        row.HighlightBrush = childRow.HighlightBrush;
                        row.HighlightSelectBrush = childRow.HighlightSelectBrush;
                    }
                    row.AddChild(childRow);
                }
            }
            return row;
        }

        /// <summary>
        /// The variable view has no separate setup; the first update builds it from the model's
        /// active variables.
        /// </summary>
        private void InitializeVariableView()
        {
            UpdateVariableView();
        }

        /// <summary>
        /// Rebuilds the variable grid for the current step: records expansion, builds trees for the
        /// active variables, renders each against its previous tree, then stores the new trees as
        /// both the current and the previous state.
        /// </summary>
        private void UpdateVariableView()
        {
            // The trees in currentVariableStateDictionary are the same objects stored in
            // oldVariableStateDictionary, so the expansion recorded here is what CreateRow later
            // reads through its old-state argument.
            TreeGridRow row = variableTreeGrid.FirstItem;
            foreach (VariableState vs in currentVariableStateDictionary.Values)
            {
                RecordExpandedState(vs, ref row);
            }


            // A fresh dictionary, so variables that are no longer active drop out of the view.
            VariableStateDictionary newVariableStateDictionary = new VariableStateDictionary();

            foreach (int activeVariableID in model.VariableMap.ActiveVariableIDs)
            {
                int id = activeVariableID;
                PDB.Variable e = Model.ShaderPdb.Variables[id];
                PDB.ComponentMap componentMap = model.VariableMap.GetComponentMap(id);
                // Variables with no components held in registers are skipped, so they get no row.
                if (!componentMap.HasEnregisteredComponents)
                {
                    continue;
                }
                newVariableStateDictionary[id] = InsertTypeInfo(e.TypeInfo, componentMap, 0);
            }

            variableTreeGrid.ClearColumns();
            variableTreeGrid.ClearRows();
            variableTreeGrid.AddColumn(0, Loc.Get("Name"), TreeGridColumnType.Tree, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
            variableTreeGrid.AddColumn(1, Loc.Get("Value"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
            variableTreeGrid.AddColumn(2, Loc.Get("Type"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
            variableTreeGrid.AddColumn(3, Loc.Get("Register"), TreeGridColumnType.String, TreeGridColumn.VisibilityType.Always, ContentAlignment.MiddleLeft, null);
            // Keys come out in ascending ID order, the same order RecordExpandedState walks on the
            // next refresh.
            foreach (int i in newVariableStateDictionary.Keys)
            {
                int id = i;
                Boolean forceChanged = false;
                VariableState vs = newVariableStateDictionary[id];
                VariableState oldVs;
                // A variable with no earlier tree is compared with itself and forced red. For
                // example, ID 7 first appearing shows red, and on the next step with unchanged
                // values it does not.
                if (!oldVariableStateDictionary.TryGetValue(id, out oldVs))
                {
                    oldVs = vs;
                    forceChanged = true;
                }
                AddItem(variableTreeGrid, vs, oldVs, forceChanged);
                // Stored for comparison on the next step, even if the variable is inactive then.
                oldVariableStateDictionary[id] = vs;
            }

            // Becomes the order RecordExpandedState pairs with the grid rows on the next refresh.
            currentVariableStateDictionary = newVariableStateDictionary;

            variableTreeGrid.ResizeAndRedraw();
        }

        /// <summary>
        /// Walks the state tree and the grid rows together with a shared cursor, copying each row's
        /// expansion onto its node.
        /// </summary>
        private void RecordExpandedState(VariableState var, ref TreeGridRow Row)
        {
            // Once the rows run out, every remaining node is recorded as collapsed.
            var.IsExpanded = (Row == null) ? false : Row.IsExpanded;
            Row = (Row == null) ? null : Row.NextItem;
            // Children are only visited for expanded nodes, so the cursor relies on NextItem
            // passing over the children of collapsed rows.
            if (var.IsExpanded)
            {
                foreach (VariableState vs in var.Children)
                {
                    RecordExpandedState(vs, ref Row);
                }
            }
        }

        /// <summary>
        /// Closes every source tab and removes its entry from sources.
        /// </summary>
        void CloseAll()
        {
            while (tabControl1.TabCount > 0)
            {
                // Closing from the last tab keeps the remaining indices valid.
                CloseTab(tabControl1.TabCount - 1);
            }
        }

        /// <summary>
        /// Returns the frame for a file, selecting its existing tab or creating a new one; the
        /// empty path stands for disassembly.
        /// </summary>
        public SourceViewFrame OpenSourceView(string path)
        {
            // Path.GetFullPath throws on an empty string, so the disassembly key is kept as "".
            if (path.Length > 0)
            {
                path = System.IO.Path.GetFullPath(path);
            }
            SourceViewFrame svf;
            // Lookup uses the normalised path, so two spellings of the same file share one tab.
            if (sources.TryGetValue(path, out svf))
            {
                tabControl1.SelectedIndex = TabPage.GetTabPageOfComponent(svf).TabIndex;
                return svf;
            }

            svf = new SourceViewFrame();
            svf.Dock = DockStyle.Fill;
            svf.Initialize(path, model, toolTip1, ParentDebugger);
            sources.Add(path, svf);

            TabPage tp = new TabPage();
            tp.AutoScroll = true;
            tp.Dock = DockStyle.Fill;
            tp.Controls.Add(svf);
            // The disassembly tab is titled "Disassembly"; file tabs show only the file name.
            if (path.Length == 0)
            {
                tp.Text = "Disassembly";
            }
            else
            {
                tp.Text = System.IO.Path.GetFileName(path);
            }
            tabControl1.Controls.Add(tp);
            tabControl1.SelectedIndex = TabPage.GetTabPageOfComponent(svf).TabIndex;

            tp.PerformLayout();

            // A frame opened while debugging receives the current program location at once so it
            // can mark it.
            if (model.Debugging)
            {
                svf.SourceViewFrame_SourceLocChange(model,
                                                     new SourceLocationChangeEventArgs(model.PCSourceLocation));
            }

            return svf;
        }

        /// <summary>
        /// Returns whether this control is the focus or an ancestor of the focus,
        /// or is the currently selected tab in the nearest enclosing tab control.
        /// If it is either of those things then the debugging panel is visible and we should be
        /// updating our debugging state.
        /// </summary>
        bool EffectivelyActive()
        {
            // A hidden panel is never active, whatever has focus.
            if (!Visible)
                return false;
            // Null when the panel has no top-level control; both checks below then fail and the
            // panel counts as inactive.
            Control innermostFocus = InnermostActiveControl();
            if (IsMeOrMyChild(innermostFocus))
                return true;
            // Covers focus on a TabControl or inside it whose selected page contains this panel,
            // such as the tab strip itself.
            TabControl containingTabControl = FindTabControlAncestor(innermostFocus);
            if (containingTabControl != null)
            {
                if (IsMyAncestor(containingTabControl.SelectedTab))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True for the panel itself or any control nested inside it.
        /// </summary>
        bool IsMeOrMyChild(Control control)
        {
            return this == control || control != null && Contains(control);
        }

        /// <summary>
        /// True when the given control contains this panel.
        /// </summary>
        bool IsMyAncestor(Control control)
        {
            return control != null && control.Contains(this);
        }

        /// <summary>
        /// Returns the nearest TabControl among the control and its parents, or null.
        /// </summary>
        TabControl FindTabControlAncestor(Control control)
        {
            while (control != null)
            {
                if (control is TabControl)
                    return (TabControl)control;
                control = control.Parent;
            }
            return null;
        }

        /// <summary>
        /// Follows ActiveControl from the top-level control down through nested ContainerControls
        /// and returns the deepest control reached.
        /// </summary>
        Control InnermostActiveControl()
        {
            Control innermost = TopLevelControl;
            Control previous;
            do
            {
                previous = innermost;
                // Stops at the first control that is not a ContainerControl, since it has no
                // ActiveControl to follow.
                if (innermost is ContainerControl)
                {
                    innermost = ((ContainerControl)innermost).ActiveControl;
                }
                else
                {
                    return previous;
                }
            } while (innermost != null);
            // Reached when a container's ActiveControl is null; the container itself is returned.
            return previous;
        }

        /// <summary>
        /// Gates restart, continue and step commands; showing the current location only checks that
        /// a model exists.
        /// </summary>
        bool DebuggerEnabled()
        {
            return model != null && EffectivelyActive();
        }

        /// <summary>
        /// Starts debugging, first stopping any session in progress.
        /// </summary>
        private void RestartDebugging_Click(object sender, EventArgs e)
        {
            if (DebuggerEnabled())
            {
                // Stopping first makes the restart begin from a fresh session.
                if (model.Debugging)
                {
                    model.StopDebugging();
                }
                model.StartDebugging();
            }
        }

        /// <summary>
        /// Handles the model's start and stop events; only a start does anything.
        /// </summary>
        private void MainForm_DebuggerStartStop(object sender, DebuggerStartStopEventArgs eventArgs)
        {
            if (model != null)
            {
                // Clearing the snapshots means the first refresh of a session has nothing to
                // compare with: registers without a snapshot turn red if they are not constant and
                // hold a defined value, and every variable is forced red.
                if (eventArgs.Started)
                {
                    OldValues.Clear();
                    oldVariableStateDictionary.Clear();
                    currentVariableStateDictionary.Clear();
                }
            }
        }

        /// <summary>
        /// Shows the source line at the top of the call stack, starting debugging first if needed.
        /// </summary>
        private void showPCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (model != null)
            {
                // Starting debugging gives the call stack an entry 0 to read.
                EnsureDebugging();
                SourceLocation sl = model.GetCallStackEntry(0);

                EnsureVisible(sl);
            }
        }

        /// <summary>
        /// Steps one instruction into calls. Debugging starts first if it has not, so this works
        /// before any explicit start.
        /// </summary>
        private void stepIntoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DebuggerEnabled())
            {
                EnsureDebugging();
                model.Step();
            }
        }

        private void stepOverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DebuggerEnabled())
            {
                EnsureDebugging();
                model.StepOver();
            }
        }

        private void stepOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DebuggerEnabled())
            {
                EnsureDebugging();
                model.StepOut();
            }
        }

        /// <summary>
        /// Starts debugging only when it is not already running, so callers can use it before every
        /// command.
        /// </summary>
        private void EnsureDebugging()
        {
            if (!model.Debugging)
            {
                model.StartDebugging();
            }
        }

        /// <summary>
        /// Handles the model's source-location changes: selects or opens the file's tab and
        /// refreshes the views.
        /// </summary>
        void MainForm_SourceLocChange(object sender, SourceLocationChangeEventArgs eventArgs)
        {
            SourceLocation? sourceLocation = eventArgs.SourceLocation;
            // With no location, only the views are refreshed.
            if (sourceLocation != null)
            {
                OpenSourceView(((SourceLocation)sourceLocation).FileName);
            }
            UpdateViews();
        }

        /// <summary>
        /// Resumes execution through the model.
        /// </summary>
        private void continueMenuItem_Click(object sender, EventArgs e)
        {
            if (DebuggerEnabled())
            {
                model.Go();
            }
        }

        /// <summary>
        /// Opens or reselects a tab for every source file the model lists.
        /// </summary>
        public void OpenAll()
        {
            foreach (string s in model.SourceFiles)
            {
                OpenSourceView(s);
            }
        }

        /// <summary>
        /// Removes one source tab and its entry in sources.
        /// </summary>
        void CloseTab(int tabIndex)
        {
            TabPage page = (TabPage)tabControl1.Controls[tabIndex];
            // Pages created by OpenSourceView hold their frame as the first control.
            SourceViewFrame svf = (SourceViewFrame)page.Controls[0];
            string path = svf.Path;
            // The entry is removed by the frame's Path, which must equal the key OpenSourceView
            // stored for the entry to leave sources.
            sources.Remove(path);

            tabControl1.Controls.RemoveAt(tabIndex);
        }

        private void callStackListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (model != null)
            {
                ListView.SelectedIndexCollection selections = callStackListView.SelectedIndices;

                if (selections.Count > 0)
                {
                    // Ignore selections after the first during multi-selections:
                    int selectedIndex = selections[0];
                    SourceLocation sourceLocation = model.GetCallStackEntry(selectedIndex);
                    EnsureVisible(sourceLocation);
                }
            }
        }

        /// <summary>
        /// Selects or opens the file's tab, then scrolls its frame to the line.
        /// </summary>
        private void EnsureVisible(SourceLocation sourceLocation)
        {
            SourceViewFrame svf = OpenSourceView(sourceLocation.FileName);
            svf.EnsureVisible(sourceLocation.LineNumber);
        }

        /// <summary>
        /// Refreshes the step-dependent views; the constants view is only rebuilt by
        /// HandleFormatChange and at setup.
        /// </summary>
        public void UpdateViews()
        {
            if (model != null)
            {
                UpdateRegistersView();
                UpdateCallStackView();
                UpdateVariableView();
            }
        }

        /// <summary>
        /// Refills one register list, colouring each value red when it differs from the last
        /// snapshot.
        /// </summary>
        void UpdateRegisterView(ListView view, IEnumerable<RegisterName> names)
        {
            if (view != null)
            {
                view.Items.Clear();

                // The list is cleared before this check, so outside a debugging session it stays
                // empty.
                if (!Model.Debugging)
                    return;

                Color normalColor = ForeColor;
                Color backgroundColor = SystemColors.Window;
                Color changedValueColor = Color.Red;

                foreach (RegisterName name in names)
                {
                    // Registers that CallStackRelated reports are not listed.
                    if (name.CallStackRelated())
                        continue;

                    var item = new ListViewItem(name.ToString(Model.Gpu.IsPixelShader));

                    // Lets the value cell take its own colour instead of the row's.
                    item.UseItemStyleForSubItems = false;

                    Register registerValue = Model.Gpu.GetRegister(name);

                    bool changed = false;

                    Register old = null;
                    // With a snapshot, any difference from it counts as a change.
                    if (OldValues.TryGetValue(name, out old))
                    {
                        changed = !old.Equals(registerValue);
                    }
                    else
                    {
                        // Without a snapshot, a non-constant register holding a defined value
                        // counts as changed.
                        changed = name.IsConst == false && !registerValue.IsUndefined;
                    }

                    Color color = changed ? changedValueColor : normalColor;

                    item.SubItems.Add(registerValue.ToString(ParentDebugger.FloatFormat, name.Format), color, backgroundColor, Font);
                    view.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Refreshes both register lists against the same snapshot, then replaces the snapshot with
        /// the current values.
        /// </summary>
        void UpdateRegistersView()
        {
            // Autos are compared with the snapshot filled from RegisterNames below, before it is
            // replaced.
            UpdateRegisterView(AutosView, Model.Gpu.Autos);
            UpdateRegisterView(RegistersView, Model.Gpu.RegisterNames);

            // Now save
            foreach (RegisterName name in Model.Gpu.RegisterNames)
            {
                // Each value is stored as a new Register built from the GPU's current one.
                Register reg = Model.Gpu.GetRegister(name);
                reg = new Register(reg);
                // Removing before adding lets Add succeed when the name is already present.
                if (OldValues.ContainsKey(name))
                {
                    OldValues.Remove(name);
                }

                OldValues.Add(name, reg);
            }
        }

        /// <summary>
        /// Lists the call stack, innermost first as the model provides it;
        /// callStackListView_SelectedIndexChanged passes the selected list index to
        /// GetCallStackEntry, so the list order must match that numbering.
        /// </summary>
        void UpdateCallStackView()
        {
            callStackListView.Items.Clear();
            if (Model.Debugging)
            {
                foreach (SourceLocation sourceLocation in Model.CallStack)
                {
                    var sb = new StringBuilder();

                    string fileName = sourceLocation.FileName;
                    // Frames without a source file are labelled "Disassembly", as in the tab
                    // title.
                    if (fileName.Length == 0)
                    {
                        fileName = "Disassembly";
                    }
                    sb.AppendFormat("{0} line {1}", fileName, sourceLocation.LineNumber);

                    var item = new ListViewItem(sb.ToString());

                    callStackListView.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Re-renders every view after the float format changes, including constants, which
        /// UpdateViews leaves alone. The refresh compares against snapshots already taken at this
        /// same step, so values that changed on the last step are compared with themselves.
        /// </summary>
        internal void HandleFormatChange()
        {
            UpdateViews();
            UpdateConstantTableView();
        }

        /// <summary>
        /// Disposes the designer container, which owns the tooltip, then the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a top panel with the debugger toolbar and Debug menu, a split with
        /// source tabs on the left, and on the right autos, registers and constants above variables
        /// and the call stack. Toolbar buttons share click handlers with the matching menu items,
        /// and texts and sizes come from resources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DebuggerPanel));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPageAuto = new System.Windows.Forms.TabPage();
            this.AutosView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.Registers = new System.Windows.Forms.TabPage();
            this.RegistersView = new System.Windows.Forms.ListView();
            this.NameHeader = new System.Windows.Forms.ColumnHeader();
            this.ValueHeader = new System.Windows.Forms.ColumnHeader();
            this.constantsTabPage = new System.Windows.Forms.TabPage();
            this.treeGrid1 = new TreeGrid();
            this.variableTabPage = new System.Windows.Forms.TabPage();
            this.variableTreeGrid = new TreeGrid();
            this.tabControl3 = new System.Windows.Forms.TabControl();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.callStackListView = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.debugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restartDebuggingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.continueMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stepIntoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stepOverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stepOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debuggerToolStrip = new System.Windows.Forms.ToolStrip();
            this.continueToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.restartToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.showPCToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.stepInToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.stepOverToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.StepOutToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPageAuto.SuspendLayout();
            this.Registers.SuspendLayout();
            this.constantsTabPage.SuspendLayout();
            this.variableTabPage.SuspendLayout();
            this.tabControl3.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.debuggerToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainer1);
            resources.ApplyResources(this.toolStripContainer1.ContentPanel, "toolStripContainer1.ContentPanel");
            resources.ApplyResources(this.toolStripContainer1, "toolStripContainer1");
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.debuggerToolStrip);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.menuStrip1);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tabControl1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // splitContainer2
            // 
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.tabControl2);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.tabControl3);
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tabPageAuto);
            this.tabControl2.Controls.Add(this.Registers);
            this.tabControl2.Controls.Add(this.constantsTabPage);
            resources.ApplyResources(this.tabControl2, "tabControl2");
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            // 
            // tabPageAuto
            // 
            this.tabPageAuto.Controls.Add(this.AutosView);
            resources.ApplyResources(this.tabPageAuto, "tabPageAuto");
            this.tabPageAuto.Name = "tabPageAuto";
            this.tabPageAuto.UseVisualStyleBackColor = true;
            // 
            // AutosView
            // 
            this.AutosView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            resources.ApplyResources(this.AutosView, "AutosView");
            this.AutosView.FullRowSelect = true;
            this.AutosView.GridLines = true;
            this.AutosView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.AutosView.Name = "AutosView";
            this.AutosView.UseCompatibleStateImageBehavior = false;
            this.AutosView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // Registers
            // 
            this.Registers.Controls.Add(this.RegistersView);
            resources.ApplyResources(this.Registers, "Registers");
            this.Registers.Name = "Registers";
            this.Registers.UseVisualStyleBackColor = true;
            // 
            // RegistersView
            // 
            this.RegistersView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NameHeader,
            this.ValueHeader});
            resources.ApplyResources(this.RegistersView, "RegistersView");
            this.RegistersView.FullRowSelect = true;
            this.RegistersView.GridLines = true;
            this.RegistersView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.RegistersView.Name = "RegistersView";
            this.RegistersView.UseCompatibleStateImageBehavior = false;
            this.RegistersView.View = System.Windows.Forms.View.Details;
            // 
            // NameHeader
            // 
            resources.ApplyResources(this.NameHeader, "NameHeader");
            // 
            // ValueHeader
            // 
            resources.ApplyResources(this.ValueHeader, "ValueHeader");
            // 
            // constantsTabPage
            // 
            this.constantsTabPage.Controls.Add(this.treeGrid1);
            resources.ApplyResources(this.constantsTabPage, "constantsTabPage");
            this.constantsTabPage.Name = "constantsTabPage";
            this.constantsTabPage.UseVisualStyleBackColor = true;
            // 
            // treeGrid1
            // 
            resources.ApplyResources(this.treeGrid1, "treeGrid1");
            this.treeGrid1.Name = "treeGrid1";
            this.treeGrid1.OverrideText = "";
            this.treeGrid1.RowCount = 0;
            this.treeGrid1.SelectedItem = null;
            this.treeGrid1.SummaryRow = null;
            this.treeGrid1.VerticalOffset = 0;
            // 
            // variableTabPage
            // 
            this.variableTabPage.Controls.Add(this.variableTreeGrid);
            resources.ApplyResources(this.variableTabPage, "variableTabPage");
            this.variableTabPage.Name = "variableTabPage";
            this.variableTabPage.UseVisualStyleBackColor = true;
            // 
            // variableTreeGrid
            // 
            resources.ApplyResources(this.variableTreeGrid, "variableTreeGrid");
            this.variableTreeGrid.Name = "variableTreeGrid";
            this.variableTreeGrid.OverrideText = "";
            this.variableTreeGrid.RowCount = 0;
            this.variableTreeGrid.SelectedItem = null;
            this.variableTreeGrid.SummaryRow = null;
            this.variableTreeGrid.VerticalOffset = 0;
            // 
            // tabControl3
            // 
            this.tabControl3.Controls.Add(this.variableTabPage);
            this.tabControl3.Controls.Add(this.tabPage3);
            resources.ApplyResources(this.tabControl3, "tabControl3");
            this.tabControl3.Name = "tabControl3";
            this.tabControl3.SelectedIndex = 0;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.callStackListView);
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // callStackListView
            // 
            this.callStackListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3});
            resources.ApplyResources(this.callStackListView, "callStackListView");
            this.callStackListView.FullRowSelect = true;
            this.callStackListView.GridLines = true;
            this.callStackListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.callStackListView.Name = "callStackListView";
            this.callStackListView.UseCompatibleStateImageBehavior = false;
            this.callStackListView.View = System.Windows.Forms.View.Details;
            this.callStackListView.SelectedIndexChanged += new System.EventHandler(this.callStackListView_SelectedIndexChanged);
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // menuStrip1
            // 
            this.menuStrip1.AllowMerge = false;
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.debugToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Stretch = false;
            // 
            // debugToolStripMenuItem
            // 
            this.debugToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.restartDebuggingMenuItem,
            this.toolStripSeparator1,
            this.continueMenuItem,
            this.stepIntoToolStripMenuItem,
            this.stepOverToolStripMenuItem,
            this.stepOutToolStripMenuItem});
            this.debugToolStripMenuItem.Name = "debugToolStripMenuItem";
            resources.ApplyResources(this.debugToolStripMenuItem, "debugToolStripMenuItem");
            // 
            // restartDebuggingMenuItem
            // 
            this.restartDebuggingMenuItem.Name = "restartDebuggingMenuItem";
            resources.ApplyResources(this.restartDebuggingMenuItem, "restartDebuggingMenuItem");
            this.restartDebuggingMenuItem.Click += new System.EventHandler(this.RestartDebugging_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // continueMenuItem
            // 
            this.continueMenuItem.Name = "continueMenuItem";
            resources.ApplyResources(this.continueMenuItem, "continueMenuItem");
            this.continueMenuItem.Click += new System.EventHandler(this.continueMenuItem_Click);
            // 
            // stepIntoToolStripMenuItem
            // 
            this.stepIntoToolStripMenuItem.Name = "stepIntoToolStripMenuItem";
            resources.ApplyResources(this.stepIntoToolStripMenuItem, "stepIntoToolStripMenuItem");
            this.stepIntoToolStripMenuItem.Click += new System.EventHandler(this.stepIntoToolStripMenuItem_Click);
            // 
            // stepOverToolStripMenuItem
            // 
            this.stepOverToolStripMenuItem.Name = "stepOverToolStripMenuItem";
            resources.ApplyResources(this.stepOverToolStripMenuItem, "stepOverToolStripMenuItem");
            this.stepOverToolStripMenuItem.Click += new System.EventHandler(this.stepOverToolStripMenuItem_Click);
            // 
            // stepOutToolStripMenuItem
            // 
            this.stepOutToolStripMenuItem.Name = "stepOutToolStripMenuItem";
            resources.ApplyResources(this.stepOutToolStripMenuItem, "stepOutToolStripMenuItem");
            this.stepOutToolStripMenuItem.Click += new System.EventHandler(this.stepOutToolStripMenuItem_Click);
            // 
            // debuggerToolStrip
            // 
            resources.ApplyResources(this.debuggerToolStrip, "debuggerToolStrip");
            this.debuggerToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.continueToolStripButton,
            this.restartToolStripButton,
            this.showPCToolStripButton,
            this.stepInToolStripButton,
            this.stepOverToolStripButton,
            this.StepOutToolStripButton});
            this.debuggerToolStrip.Name = "debuggerToolStrip";
            // 
            // continueToolStripButton
            // 
            this.continueToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.continueToolStripButton, "continueToolStripButton");
            this.continueToolStripButton.Name = "continueToolStripButton";
            this.continueToolStripButton.Click += new System.EventHandler(this.continueMenuItem_Click);
            // 
            // restartToolStripButton
            // 
            this.restartToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.restartToolStripButton, "restartToolStripButton");
            this.restartToolStripButton.Name = "restartToolStripButton";
            this.restartToolStripButton.Click += new System.EventHandler(this.RestartDebugging_Click);
            // 
            // showPCToolStripButton
            // 
            this.showPCToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.showPCToolStripButton, "showPCToolStripButton");
            this.showPCToolStripButton.Name = "showPCToolStripButton";
            this.showPCToolStripButton.Click += new System.EventHandler(this.showPCToolStripMenuItem_Click);
            // 
            // stepInToolStripButton
            // 
            this.stepInToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.stepInToolStripButton, "stepInToolStripButton");
            this.stepInToolStripButton.Name = "stepInToolStripButton";
            this.stepInToolStripButton.Click += new System.EventHandler(this.stepIntoToolStripMenuItem_Click);
            // 
            // stepOverToolStripButton
            // 
            this.stepOverToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.stepOverToolStripButton, "stepOverToolStripButton");
            this.stepOverToolStripButton.Name = "stepOverToolStripButton";
            this.stepOverToolStripButton.Click += new System.EventHandler(this.stepOverToolStripMenuItem_Click);
            // 
            // StepOutToolStripButton
            // 
            this.StepOutToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.StepOutToolStripButton, "StepOutToolStripButton");
            this.StepOutToolStripButton.Name = "StepOutToolStripButton";
            this.StepOutToolStripButton.Click += new System.EventHandler(this.stepOutToolStripMenuItem_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.ShowAlways = true;
            // 
            // DebuggerPanel
            // 
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "DebuggerPanel";
            resources.ApplyResources(this, "$this");
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.tabControl2.ResumeLayout(false);
            this.tabPageAuto.ResumeLayout(false);
            this.Registers.ResumeLayout(false);
            this.constantsTabPage.ResumeLayout(false);
            this.variableTabPage.ResumeLayout(false);
            this.tabControl3.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.debuggerToolStrip.ResumeLayout(false);
            this.debuggerToolStrip.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
