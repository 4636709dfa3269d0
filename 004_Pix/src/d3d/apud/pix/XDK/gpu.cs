/*
 * Replays a recorded shader execution trace as if it were stepping a GPU. Initialize parses the
 * XML trace into an ordered list of instructions, each holding the register values it read and
 * wrote, then builds the starting register state from the first defined reads. Stepping moves an
 * index through that list and merges each instruction's written components into the shared State
 * map, raising events so observers see the new PC. Go, StepOver and StepOut repeat this until the
 * trace ends, a breakpoint matches, or the csp register gets back to its level. Initialize must
 * run before any property or stepping call, because they all read the parsed trace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Pix {
	
	/// <summary>
	/// Encapsulates the interface to the virtual GPU.
	/// </summary>
	public class Gpu {
		/// <summary>
		/// Parsed trace; null until Initialize has parsed a trace element, and replaced on each
		/// call.
		/// </summary>
		private Trace _Trace;
		public string PdbPathHint;
		/// <summary>
		/// Index of the next instruction to replay; once every instruction has been replayed it
		/// equals the instruction count.
		/// </summary>
		private int traceIndex = 0;

		/// <summary>
		/// In-memory form of the XML trace: instructions in execution order, each with register
		/// values keyed and sorted by register name.
		/// </summary>
		private class Trace {
			public class Instruction {
				public int PC;
				public bool IsControlFlow;
				public Registers Inputs = new Registers();
				public Registers Outputs = new Registers();
			}

			public class Registers : SortedDictionary<RegisterName, Register> { }
			public List<Instruction> Instructions = new List<Instruction>();
		}

		/// <summary>
		/// Parser positions; only the order shaderDebugPackage then trace is checked, and the
		/// deeper states are assigned without checks.
		/// </summary>
		enum ParseState {
			top,
			shaderDebugPackage,
			trace,
			instruction,
			inputs,
			outputs
		}
				
		public class BadPdbFileException : ApplicationException {
			public BadPdbFileException(string text) : base(text) { }
		}
		
		/// <summary>
		/// Rejects an element that appears at the wrong position, so a trace outside a
		/// shaderDebugPackage, or a second package, throws BadPdbFileException.
		/// </summary>
		static void CheckState(ref ParseState state, ParseState current, ParseState next) {
			if(state != current) {
				throw new BadPdbFileException("bad pdb file");
			}
			state = next;
		}
		/// <summary>
		/// Malformed structure throws BadPdbFileException, and bad numeric or boolean attribute
		/// text throws FormatException from the parse calls.
		/// </summary>
		public void Initialize(string trace) {
			traceIndex = 0;
			using(System.IO.TextReader stringReader = new System.IO.StringReader(trace)) {
				XmlReader reader = XmlReader.Create(stringReader);
				Trace.Instruction instruction = null;
				Trace.Registers registers = null;

				ParseState state = ParseState.top;
				while(reader.Read()) {
					switch(reader.NodeType) {
					case XmlNodeType.Element:
						switch(reader.Name) {
						case "shaderDebugPackage":
							CheckState(ref state, ParseState.top, ParseState.shaderDebugPackage);
							{
								// Both attributes are optional; a missing shaderType leaves
								// isPixelShader at whatever value it held before.
								if(reader.MoveToAttribute("pdbPathHint")) {
									PdbPathHint = reader.Value;
								}
								if(reader.MoveToAttribute("shaderType")) {
									isPixelShader = reader.Value == "ps";
								}
							}
							break;
						case "trace":
							CheckState(ref state, ParseState.shaderDebugPackage, ParseState.trace);
							_Trace = new Trace();
							break;
						case "instruction":
							state = ParseState.instruction;
							instruction = new Trace.Instruction();
							_Trace.Instructions.Add(instruction);
							
							// A missing PC leaves the instruction at PC 0.
							if(reader.MoveToAttribute("PC")) {
								instruction.PC = int.Parse(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
							}
							if(reader.MoveToAttribute("IsControlFlow")) {
								instruction.IsControlFlow = bool.Parse(reader.Value);
							}
							// Clearing the active set means a register element that is not inside
							// this instruction's inputs or outputs is rejected below.
							registers = null;
							break;
						case "inputs":
							state = ParseState.inputs;
							registers = instruction.Inputs;
							break;
						case "outputs":
							state = ParseState.outputs;
							registers = instruction.Outputs;
							break;
						case "register":
							if(registers == null) throw new BadPdbFileException("bad PDB file.");
							{
								RegisterName name = null;
								Register value = new Register();
								
								if(reader.MoveToAttribute("name")) {
									name = RegisterName.Parse(reader.Value);
								}
								
								// A missing component keeps the default from new Register();
								// InternalStep treats null components as not written.
								if(reader.MoveToAttribute("x")) {
									value[0] = GetFloat(reader.Value);
								}
								if(reader.MoveToAttribute("y")) {
									value[1] = GetFloat(reader.Value);
								}
								if(reader.MoveToAttribute("z")) {
									value[2] = GetFloat(reader.Value);
								}
								if(reader.MoveToAttribute("w")) {
									value[3] = GetFloat(reader.Value);
								}
								
								// A register name repeated within one inputs or outputs set throws
								// ArgumentException from the sorted dictionary.
								registers.Add(name, value);
							}
							break;
						default:
							break;
						}
						break;
					}
				}
			}
			InitializeState();
		}

		/// <summary>
		/// A register's first defined input becomes its initial value, but only if no earlier
		/// instruction wrote it, since later reads only echo replayed outputs. Undefined inputs
		/// don't mark a register as seen, so a later defined read can still supply its value.
		/// </summary>
		private void InitializeState() {
			State.Clear();
			SortedList<RegisterName, int> seenRegisters = new SortedList<RegisterName, int>();
			
			// lsp and csp start at -1 in component 0; StepOver and StepOut compare csp against
			// this level.
			SetInitialValue(new RegisterName(RegisterType.lsp), new Register(-1, null, null, null), ref seenRegisters);
			SetInitialValue(new RegisterName(RegisterType.csp), new Register(-1, null, null, null), ref seenRegisters);

			foreach(Trace.Instruction instruction in _Trace.Instructions) {
				foreach(RegisterName registerName in instruction.Inputs.Keys) {
					RegisterName rn = registerName;
					if(seenRegisters.ContainsKey(rn) == false) {
						Register reg = instruction.Inputs[rn];
						if(reg.IsUndefined == false) {
							seenRegisters.Add(rn, 0);
							State.Add(rn, new Register(reg));
						}
					}
				}
				
				foreach(RegisterName registerName in instruction.Outputs.Keys) {
					RegisterName rn = registerName;
					if(seenRegisters.ContainsKey(rn) == false) {
						// Only the presence of the key matters here; the 1 just records that an
						// output came first.
						seenRegisters.Add(rn, 1);
					}
				}
			}
		}

		void SetInitialValue(RegisterName registerName, Register value, ref SortedList<RegisterName, int> seenRegisters) {
			seenRegisters.Add(registerName, 0);
			State.Add(registerName, value);
		}
		
		/// <summary>
		/// Maps the C runtime's text forms for infinity and NaN to float values, then parses
		/// everything else with the invariant culture so "1.5" reads the same under any locale.
		/// </summary>
		static float GetFloat(string value) {
			switch(value) {
			case "1.#INF": return float.PositiveInfinity;
			case "-1.#INF": return float.NegativeInfinity;
			case "1.#NAN": return float.NaN;
			case "1.#QNAN": return float.NaN;
			}

			return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Current register values during replay; InternalStep changes its entries in place.
		/// </summary>
		Trace.Registers State = new Trace.Registers();

		public void SetFocusThread(int thread) {
		}

		/// <summary>
		/// Returns the live State entry, so later steps change the object the caller holds; an
		/// unknown name yields a new default Register that is not added to State.
		/// </summary>
		public Register GetRegister(RegisterName name) {
			Register register = null;
			if(State.TryGetValue(name, out register) == false) {
				register = new Register();
			}

			return register;
		}

		public bool IsValid { get { return (traceIndex < _Trace.Instructions.Count); } }
		public IEnumerable<RegisterName> Inputs {
			get { return CurrentInstruction.Inputs.Keys; }
		}
		public IEnumerable<RegisterName> Outputs {
			get { return CurrentInstruction.Outputs.Keys; }
		}
		/// <summary>
		/// Names read or written by the previous and the current instruction; a name can appear
		/// more than once.
		/// </summary>
		public IEnumerable<RegisterName> RawAutos {
			get {
				if(traceIndex > 0) {
					Trace.Instruction prevInstruction = _Trace.Instructions[(traceIndex-1)];
					foreach(RegisterName rn in prevInstruction.Inputs.Keys) {
						yield return rn;
					}
					foreach(RegisterName rn in prevInstruction.Outputs.Keys) {
						yield return rn;
					}
				}
				foreach(RegisterName rn in Inputs) {
					yield return rn;
				}
				foreach(RegisterName rn in Outputs) {
					yield return rn;
				}
			}
		}
		public IEnumerable<RegisterName> Autos {
			get {
				// The sorted dictionary removes duplicates and returns the names in order.
				IDictionary<RegisterName, int> dict = new SortedDictionary<RegisterName, int>();
				foreach(RegisterName rn in RawAutos) {
					if(dict.ContainsKey(rn) == false) {
						dict.Add(rn, 0);
					}
				}

				return dict.Keys;
			}
		}
		public ICollection<RegisterName> RegisterNames {
			get { return State.Keys; }
		}

		/// <summary>
		/// Clamped to the last instruction so PC and register lists stay readable after the trace
		/// ends; for example, with 5 instructions and traceIndex 5 it returns index 4.
		/// </summary>
		Trace.Instruction CurrentInstruction {
			get {
				int idx = Math.Min(traceIndex, _Trace.Instructions.Count - 1);
				return _Trace.Instructions[idx];
			}
		}

		public bool Stopped {
			get { return !IsValid; }
		}
		
		/// <summary>
		/// Non-control-flow instructions report their PC doubled, and control-flow ones report it
		/// unchanged, so PC 3 gives 6 or 3. Breakpoint lookups use this value.
		/// </summary>
		public int PC {
			get {
				Trace.Instruction instruction = CurrentInstruction;
				if(instruction.IsControlFlow) return instruction.PC;
				return instruction.PC * 2;
			}
		}

		public bool IsControlFlow {
			get {
				return _Trace.Instructions[traceIndex].IsControlFlow;
			}
		}
		
		public event EventHandler<ShaderStartStopEventArgs> OnShaderStartStop;
		public event EventHandler<PCChangeEventArgs> OnPCChange;
		public event EventHandler<PCChangeEventArgs> OnInternalStep;
		
		/// <summary>
		/// Rewinds and rebuilds State from the parsed trace before announcing the start.
		/// </summary>
		public void StartDebugging() {
			traceIndex = 0;
			InitializeState();
			OnShaderStartStop(this, new ShaderStartStopEventArgs(true));
		}
		
		/// <summary>
		/// Reports the new PC, then reports a stop if the trace has run out.
		/// </summary>
		void SendPCChanges() {
			OnPCChange(this, new PCChangeEventArgs(PC));
			if(!IsValid) {
				OnShaderStartStop(this, new ShaderStartStopEventArgs(false));
			}
		}
		
		public void Step() {
			if(IsValid) {
				InternalStep();
				SendPCChanges();
			}
		}
		
		bool CurrentInstructionModifies(RegisterName regName) {
			foreach(RegisterName rn in CurrentInstruction.Outputs.Keys) {
				if(rn.Equals(regName)) return true;
			}
			return false;
		}
		
		/// <summary>
		/// A write to csp is treated as a call: component 0 is recorded, one step runs, and
		/// stepping goes on while the value stays above the recorded one. For example, csp at -1
		/// before and 0 inside the call keeps stepping until it falls back to -1, unless the trace
		/// ends or a breakpoint is hit.
		/// </summary>
		public void StepOver() {
			if(IsValid) {
				RegisterName regName = new RegisterName(RegisterType.csp, 0, 1);
				if(CurrentInstructionModifies(regName)) {
					float spaceBefore = GetRegister(regName)[0].Value;
					InternalStep();
					if(IsValid) {
						while(IsValid && GetRegister(regName)[0].Value > spaceBefore) {
							InternalStep();
							if(IsValid && IsBreakpointEnabled(PC)) break;
						}
					}
					SendPCChanges();
				} else {
					Step();
				}
			}
		}
		
		/// <summary>
		/// Keeps stepping until csp component 0 drops below its value on entry, for example from 1
		/// to 0, or until the trace ends or a breakpoint is hit.
		/// </summary>
		public void StepOut() {
			if(IsValid) {
				RegisterName regName = new RegisterName(RegisterType.csp, 0, 1);
				float spaceBefore = GetRegister(regName)[0].Value;
				while(IsValid && GetRegister(regName)[0].Value >= spaceBefore) {
					InternalStep();
					if(IsValid && IsBreakpointEnabled(PC)) break;
				}
				SendPCChanges();
			}
		}
		
		/// <summary>
		/// The breakpoint test comes after each step, so a breakpoint at the starting PC does not
		/// stop the run at once. OnInternalStep fires on every step, but OnPCChange fires only once
		/// at the end.
		/// </summary>
		public void Go() {
			while(IsValid) {
				InternalStep();
				if(IsValid && IsBreakpointEnabled(PC)) break;
			}
			SendPCChanges();
		}
		
		/// <summary>
		/// Only rewinds the index; State keeps its values until StartDebugging or Initialize
		/// rebuilds it.
		/// </summary>
		public void StopDebugging() {
			traceIndex = 0;
		}
		
		/// <summary>
		/// One bit for each address from 0 to 8191; BitArray throws ArgumentOutOfRangeException for
		/// any address outside that range.
		/// </summary>
		BitArray breakPoints = new BitArray(8192);
		
		public void SetBreakpoint(int address, bool enable) {
			breakPoints.Set(address, enable);
		}
		
		public bool IsBreakpointEnabled(int address) {
			return breakPoints.Get(address);
		}
		
		public void ClearBreakpoints() {
			breakPoints.SetAll(false);
		}
		
		public bool IsPixelShader {
			get {
				return isPixelShader;
			}
		}
		
		/// <summary>
		/// For a register already in State, only the non-null output components are overwritten, so
		/// a partial write keeps the other components; a new register gets a copy. Then the index
		/// advances, and OnInternalStep reports the PC of the next instruction, or of the last one
		/// once the trace is done.
		/// </summary>
		void InternalStep() {
			Trace.Instruction instruction = CurrentInstruction;
			
			foreach(KeyValuePair<RegisterName, Register> kvp in instruction.Outputs) {
				RegisterName name = kvp.Key;
				Register src = kvp.Value;

				Register dest;
				if(State.TryGetValue(name, out dest)) {
					for(int idx=0; idx<4; idx++) {
						float? value = src[idx];
						if(value != null) {
							dest[idx] = value;
						}
					}
				} else {
					Register value = new Register(src);
					
					State.Add(name, value);
				}
			}

			++traceIndex;
			OnInternalStep(this, new PCChangeEventArgs(PC));
		}
		
		bool isPixelShader;

		// Convert from PC to 'i' register value
		public static int FixedPointPCToIntegerPC(float fPC) {
			// For example, 3.5 gives 7 and 3.0 gives 6; any nonzero fraction adds one, so 3.25
			// also gives 7.
			float integral = (float)Math.Floor(fPC);
			float fraction = fPC - integral;
			int PC = (int)(integral * 2.0);
			if(fraction != 0.0) PC++;
			
			return PC;
		}
	}
}
