/*
 * Holds one profiling capture: session info, modules, a string pool and a symbol cache that
 * BinaryFormatter saves, plus per-CPU record lists, profile flags and counter types that are kept
 * out of that payload and written as separate sections. Records are appended per CPU through the
 * Add methods, each of which marks the document dirty. UpdateDocument then loads module symbols
 * and replays each CPU's records through ThreadProfileData objects. It merges their entries into
 * one FunctionSummary per CPU. Saving writes the header, the compressed formatter payload,
 * compressed record blocks, then flags and counter types, and opening reads them back in that
 * order. The NonSerialized containers are rebuilt by CreateTransientObjects both in the
 * constructor and after deserialization.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Reflection;

namespace talrolor
{
	/// <summary>
	/// Serializable so BinaryFormatter writes the fields not marked NonSerialized;
	/// IDeserializationCallback lets OnDeserialization rebuild the rest once a load finishes.
	/// </summary>
	[Serializable()]
	public class talrolorDoc : IDeserializationCallback
	{
		/// <summary>
		/// Starts an empty document whose header carries the current version; with an empty counter
		/// type array, InstructionsInExtra0 is false and TotalNumColumns is 8 until counter types
		/// are set.
		/// </summary>
		public talrolorDoc()
		{
			_fileHeader = new RecordFileHeader(_talrolorDocVersionNumber);
			_moduleList = new ModuleList();
			_stringPool = new Hashtable();
			_symbolList = new Hashtable();
			_counterTypes = new uint[0];
			CreateTransientObjects();
		}

		/// <summary>
		/// Builds the NonSerialized per-CPU containers, one per _talrolorDocMaxCPUs slot, after
		/// construction and again after deserialization; any records, threads or summaries held
		/// before are replaced, and the CAP-presence flags return to false until ProcessRecord sees
		/// such records.
		/// </summary>
		public void CreateTransientObjects()
		{
			_sym = new SymAPIs();
			_threadList = new ThreadList[_talrolorDocMaxCPUs];
			for (int i = 0; i < _threadList.Length; i++)
			{
				_threadList[i] = new ThreadList();
			}
			_functionSummary = new FunctionSummary[_talrolorDocMaxCPUs];
			for (int i = 0; i < _functionSummary.Length; i++)
			{
				_functionSummary[i] = new FunctionSummary(this);
			}
			_totalCpuTime = new ulong[_talrolorDocMaxCPUs];
			_recordList = new RecordList[_talrolorDocMaxCPUs];
			for (int i = 0; i < _recordList.Length; i++)
			{
				_recordList[i] = new RecordList();
			}
			_hasCallCapRecords = false;
			_hasFastCapRecords = false;
		}

		/// <summary>
		/// Delete all the data create by the reording session
		/// </summary>
		public void ResetDocument(Boolean clean)
		{
			// With clean false only derived data (threads, summaries, CPU times) is cleared while
			// records, modules and the symbol cache stay, which ReloadSymbols relies on; with
			// clean true the captured data and the file name are dropped too.
			if (clean)
			{
				FullName = null;
				_fileHeader.TotalRecords = 0;
				_stringPool.Clear();
				_symbolList.Clear();
				_moduleList.Clear();
				for (int i = 0; i < _recordList.Length; i++)
				{
					_recordList[i].Clear();
				}
			}
			for (int i = 0; i < _threadList.Length; i++)
			{
				_threadList[i].Clear();
			}
			for (int i = 0; i < _functionSummary.Length; i++)
			{
				_functionSummary[i].TotalTime = 0;
				_functionSummary[i].Clear();
			}
			for (int i = 0; i < _totalCpuTime.Length; i++)
			{
				_totalCpuTime[i] = 0;
			}
			// Clearing Serialized makes the next UpdateDocument look up symbol files for the
			// modules again; ReloadSymbols restores the previous value afterwards.
			_fileHeader.Serialized = false;
			_sym.UnloadAllModules();
		}

		/// <summary>
		/// True only when at least two counter types exist and the second is type 0, the
		/// "instructions" slot of CounterColumnLabels; e.g. {5, 0} gives true, {0, 1} gives false.
		/// </summary>
		public Boolean InstructionsInExtra0
		{
			get
			{
				return (_counterTypes.Length > 1 && _counterTypes[1] == 0);
			}
		}

		public Boolean HasFastCapRecords
		{
			get
			{
				return _hasFastCapRecords;
			}
		}

		public Boolean HasCallCapRecords
		{
			get
			{
				return _hasCallCapRecords;
			}
		}

		/// <summary>
		/// Eight fixed summary columns plus an inclusive and an exclusive column per counter type;
		/// two counter types give 8 + 2 * 2 = 12.
		/// </summary>
		public int TotalNumColumns
		{
			get
			{
				return 8 + CounterTypes.Length * 2;
			}
		}

		/// <summary>
		/// Each counter type is used as an index into a 100-slot label table; the i += 10 jumps
		/// leave gaps, so labels sit at indices 0-3, 14-24, 35-36 and 47-56, and a type pointing
		/// into a gap yields a null label.
		/// </summary>
		public string[] CounterColumnLabels
		{
			get
			{
				uint i;
				uint c = 100;
				string[] counters = new string[c];

				i = 0;
				counters[i++] = "instructions";
				counters[i++] = "LHS";
				counters[i++] = "UC Read";
				counters[i++] = "misaligned";
				i += 10;
				counters[i++] = "fcmp";
				counters[i++] = "bctr";
				counters[i++] = "fdiv";
				counters[i++] = "fsqrt";
				counters[i++] = "intmul";
				counters[i++] = "intdiv";
				counters[i++] = "sraw";
				counters[i++] = "branch";
				counters[i++] = "branch/link";
				counters[i++] = "fpmath";
				counters[i++] = "mem access";
				i += 10;
				counters[i++] = "cycles";
				counters[i++] = "flushes";
				i += 10;
				counters[i++] = "L2 miss";
				counters[i++] = "L1 d-miss";
				counters[i++] = "L1 i-miss";
				counters[i++] = "DERAT miss";
				counters[i++] = "IERAT miss";
				counters[i++] = "read";
				counters[i++] = "write";
				counters[i++] = "dcbt";
				counters[i++] = "dcbz";
				counters[i++] = "dcbf";
				i += 10;

				// The result has one slot per _talrolorDocMaxCPUs entry; slots past
				// CounterTypes.Length stay null.
				string[] retStr = new string[_talrolorDocMaxCPUs];

				for (i = 0; i < CounterTypes.Length; i++ )
				{
					retStr[i] = counters[CounterTypes[i]];
				}

				// When bit 0x40000000 of the profile flags is clear, the first two labels become
				// "ticks" and the name of the counter currently chosen in the settings, whatever
				// CounterTypes holds.
				if ((_profileFlags & 0x40000000) == 0)
				{
					retStr[0] = "ticks";
					retStr[1] = DmAPIs.GetCounterName(GlobalData.Settings.PerfCounterSelect);
				}

				return retStr;
			}
		}

		//
		// Getter and Setters
		//
		public Boolean AutoSized
		{
			get
			{
				return _autoSized;
			}
			set
			{
				_autoSized = value;
			}
		}

		public Boolean ShowPercentages
		{
			get
			{
				return _showPercentages;
			}
			set
			{
				_showPercentages = value;
			}
		}

		public uint ProfileFlags
		{
			get
			{
				return _profileFlags;
			}
			set
			{
				_profileFlags = value;
			}
		}

		public uint[] CounterTypes
		{
			get
			{
				return _counterTypes;
			}
			set
			{
				_counterTypes = value;
			}
		}

		public Boolean Dirty
		{
			get
			{
				return _dirty;
			}
			set
			{
				_dirty = value;
			}
		}

		/// <summary>
		/// True when no CPU slot holds a record; a document with session info and modules but no
		/// records still counts as empty.
		/// </summary>
		public Boolean Empty
		{
			get
			{
				foreach (RecordList rl in _recordList)
				{
					if (rl.Count > 0)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Returns the text after the last backslash or slash; with neither present LastIndexOfAny
		/// gives -1 and the whole string comes back, e.g. "runs/a.talrolor" gives "a.talrolor".
		/// </summary>
		public string Name
		{
			get
			{
				if (_name != null)
				{
					return _name.Substring(_name.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
				}
				else
				{
					return null;
				}
			}
		}

		public string FullName
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}

		}

		/// <summary>
		/// The span between the session start record and the last processed record on that CPU, set
		/// by ProcessRecord; zero until UpdateDocument has run.
		/// </summary>
		public UInt64 CpuTime(int cpuId)
		{
			return _totalCpuTime[cpuId];
		}

		public RecordSessionInfo SessionInfo
		{
			get
			{
				return _sessionInfo;
			}
		}

		public Boolean L2CacheMissesAvailable
		{
			get
			{
				// Reads the lowest bit of the session's own profile flags, not _profileFlags;
				// false while no session info exists.
				if (_sessionInfo != null && (_sessionInfo.ProfileFlags & 1) != 0)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Add a new Session Info for this session and return it's hash
		/// </summary>
		/// <param name="titleName"></param>
		/// <param name="xboxName"></param>
		/// <param name="timeStarted"></param>
		/// <param name="timeStopped"></param>
		/// <param name="numberOfCPUs"></param>
		/// <param name="perfFrequency"></param>
		/// <returns></returns>
		public int AddSessionInfo(string titleName, string xboxName, UInt64 timeStarted, UInt64 timeStopped,
			uint numberOfCPUs, uint kernelBuildNumber, UInt64 perfFrequency, uint profileFlags)
		{
			Dirty = true;

			// A second call reuses the existing object and overwrites all of its fields, so a
			// document holds at most one session info.
			if (_sessionInfo == null)
			{
				_sessionInfo = new RecordSessionInfo();
			}
			_sessionInfo.NumberOfCPUs = numberOfCPUs;
			_sessionInfo.TimeStarted = timeStarted;
			_sessionInfo.XboxName = xboxName;
			_sessionInfo.TitleName = titleName;
			_sessionInfo.TimeStopped = timeStopped;
			_sessionInfo.PerformanceFrequency = perfFrequency;
			_sessionInfo.KernelBuildNumber = kernelBuildNumber;
			_sessionInfo.ProfileFlags = profileFlags;

			// The returned value is the object's hash code, not an index into any list.
			return _sessionInfo.GetHashCode();
		}

		/// <summary>
		/// Modules start with SymbolRequired false; GetSymbol sets it when a lookup inside the
		/// module finds nothing, and UpdateDocument may replace SymbolPath with the file the symbol
		/// loader found.
		/// </summary>
		public int AddModule(string moduleName, uint baseAddress, uint size, string symbolPath, Guid guid,
			uint pdbAge, uint timeStamp)
		{
			Dirty = true;

			RecordModule mod = new RecordModule();

			mod.Name = moduleName;
			mod.ModuleBase = baseAddress;
			mod.Size = size;
			mod.SymbolPath = symbolPath;
			mod.SymbolGuid = guid;
			mod.ModuleTimeStamp = timeStamp;
			mod.SymbolRequired = false;
			mod.PdbAge = pdbAge;

			_moduleList.Add(mod);

			return mod.GetHashCode();
		}

		/// <summary>
		/// Like every Add method for records, this appends to cpuId's list unsorted; ProcessRecord
		/// replays in list order, so a list filled out of time order needs SortRecordList first,
		/// and a cpuId of 6 or more throws IndexOutOfRangeException.
		/// </summary>
		public int AddFastCapBegin(uint cpuId, UInt64 timeStamp, uint caller, uint callee, uint[] counters)
		{
			Dirty = true;

			RecordFastCapBegin record = new RecordFastCapBegin(timeStamp, caller, callee, counters);

			_recordList[cpuId].Add(record);

			return record.GetHashCode();
		}

		public int AddFastCapEnd(uint cpuId, UInt64 timeStamp, uint caller, uint[] counters)
		{
			Dirty = true;

			RecordFastCapEnd record = new RecordFastCapEnd(timeStamp, caller, counters);

			_recordList[cpuId].Add(record);

			return record.GetHashCode();
		}

		public int AddCallCapBegin(uint cpuId, UInt64 timeStamp, uint caller, uint[] counters)
		{
			Dirty = true;

			RecordCallCapBegin record = new RecordCallCapBegin(timeStamp, caller, counters);

			_recordList[cpuId].Add(record);

			return record.GetHashCode();
		}

		public int AddCallCapEnd(uint cpuId, UInt64 timeStamp, uint caller, uint[] counters)
		{
			Dirty = true;

			RecordCallCapEnd record = new RecordCallCapEnd(timeStamp, caller, counters);

			_recordList[cpuId].Add(record);

			return record.GetHashCode();
		}

		/// <summary>
		/// tid is the thread switched to; ProcessRecord deactivates the current thread and makes
		/// this one current.
		/// </summary>
		public int AddContextSwitch(uint cpuId, UInt64 timeStamp, uint tid, uint[] counters)
		{
			Dirty = true;

			RecordContextSwitch record = new RecordContextSwitch(timeStamp, tid, counters);
			
			_recordList[cpuId].Add(record);

			return record.GetHashCode();
		}

		/// <summary>
		/// Must come before any call or context-switch record on the same CPU, since only this
		/// record creates the first current thread those records act on.
		/// </summary>
		public int AddCapSessionStart(uint cpuId, UInt64 timeStamp, uint tid, uint[] counters)
		{
			Dirty = true;

			RecordCapSessionStart record = new RecordCapSessionStart(timeStamp, tid, counters);

			_recordList[cpuId].Add(record);

			return record.GetHashCode();
		}

		/// <summary>
		/// ProcessRecord stops reading the CPU's list at this record, so records after it are not
		/// replayed.
		/// </summary>
		public int AddCapSessionStop(uint cpuId, UInt64 timeStamp, uint tid, uint[] counters)
		{
			Dirty = true;

			RecordCapSessionStop record = new RecordCapSessionStop(timeStamp, tid, counters);

			_recordList[cpuId].Add(record);

			return record.GetHashCode();
		}

		/// <summary>
		/// Delegates to the CPU's ThreadList with this document and the counters at switch time;
		/// ProcessRecord activates the returned thread.
		/// </summary>
		ThreadProfileData AddThread(int cpuId, uint threadId, UInt64 startTime, uint[] counters)
		{
			return _threadList[cpuId].AddThread(threadId, startTime, this, counters);
		}

		/// <summary>
		/// Orders one CPU's records by timestamp, the order ProcessRecord expects.
		/// </summary>
		public void SortRecordList(uint cpuId)
		{
			_recordList[cpuId].Sort(RecordList.SortKeys.TimeStamp);
		}

		/// <summary>
		/// Writes a text listing of one CPU's records to GlobalData.DumpFile when it is set; CPU 0
		/// creates or truncates the file and later CPUs append, so calling it for CPUs 0 upward
		/// yields one file. GetSymbol is used for addresses, so this can add symbol cache entries
		/// and mark the document dirty.
		/// </summary>
		private void DumpRecord(int cpuId)
		{
			if (GlobalData.DumpFile == null)
			{
				return;
			}

			StreamWriter w = (cpuId == 0) ? File.CreateText(GlobalData.DumpFile) : File.AppendText(GlobalData.DumpFile);
			int count = _recordList[cpuId].Count;
			RecordList rl = _recordList[cpuId];

			uint cntFastCap = 0;
			uint cntCallCap = 0;
			uint cntContextSwitch = 0;

			for (int i = 0; i < count; i++)
			{
				Record r = rl[i];
				UInt64 timeStamp = r.TimeStamp;
				RecordFastCapBegin rfcb;
				RecordFastCapEnd rfce;
				RecordCallCapBegin rccb;
				RecordCallCapEnd rcce;

				switch (r.RecordType)
				{
					case Record.RecordTypes.CapSessionStart:
						w.WriteLine(string.Format("{0:X} XPROF_START:", timeStamp));
						break;
					case Record.RecordTypes.CapSessionStop:
						w.WriteLine(string.Format("{0:X} XPROF_STOP:", timeStamp));
						break;
					case Record.RecordTypes.FastCapBegin:
						rfcb = r as RecordFastCapBegin;
						w.WriteLine(string.Format("{0:X} XPROFREC_FASTCAP_START: {1} {2}", timeStamp, GetSymbol(rfcb.Caller), GetSymbol(rfcb.Callee)));
						// Begin and end records both add to the per-type totals, so one complete
						// FastCAP call counts 2.
						cntFastCap++;
						break;
					case Record.RecordTypes.FastCapEnd:
						rfce = r as RecordFastCapEnd;
						w.WriteLine(string.Format("{0:X} XPROFREC_FASTCAP_END:   {1}", timeStamp, GetSymbol(rfce.Caller)));
						cntFastCap++;
						break;
					case Record.RecordTypes.CallCapBegin:
						rccb = r as RecordCallCapBegin;
						w.WriteLine(string.Format("{0:X} XPROFREC_CALLCAP_BEGIN: {1}", timeStamp, GetSymbol(rccb.Caller)));
						cntCallCap++;
						break;
					case Record.RecordTypes.CallCapEnd:
						rcce = r as RecordCallCapEnd;
						w.WriteLine(string.Format("{0:X} XPROFREC_CALLCAP_END:   {1}", timeStamp, GetSymbol(rcce.Caller)));
						cntCallCap++;
						break;
					case Record.RecordTypes.ContextSwitch:
						RecordContextSwitch rcsw = r as RecordContextSwitch;
						w.WriteLine(string.Format("{0:X} XPROF_THREAD_SWITCH: -> 0x{1:X}", timeStamp, rcsw.ThreadId));
						cntContextSwitch++;
						break;
				}
			}
			w.WriteLine("Total records by type");
			w.WriteLine("    FastCAP: " + cntFastCap.ToString());
			w.WriteLine("    CallCAP: " + cntCallCap.ToString());
			w.WriteLine("    ContextSwitch: " + cntContextSwitch.ToString());
			w.Close();
		}

		public void DumpStatistic()
		{
			if (!GlobalData.Verbose)
			{
				return;
			}

			for (int i = 0; i < _talrolorDocMaxCPUs; i++)
			{
			}
			foreach (RecordModule rm in _moduleList)
			{
			}
			foreach (int x in _stringPool.Keys)
			{
			}
			foreach (uint x in _symbolList.Keys)
			{
				RecordSymbol r = _symbolList[x] as RecordSymbol;					
			}

		}

		/// <summary>
		/// Process the records that the CPU has recorded
		/// </summary>
		/// <param name="cpuId">The CPU that we want to process</param>
		private void ProcessRecord(int cpuId)
		{
			// Replays one CPU's records as a state machine: the session start creates and
			// activates the first thread, call begin and end records go to the current thread, and
			// each context switch deactivates it and activates the target thread from AddThread.
			// startPerf and endPerf hold the counters at the session start and at the last handled
			// record, and go to every thread's PostProcessing with the first and last timestamps.
			UInt64 currentTime = 0;
			UInt64 startTime = 0;
			UInt64 contextSwitchCount = 0;
			// Single-zero arrays are what PostProcessing receives if the list has no session start
			// record.
			uint[] startPerf = { 0 };
			uint[] endPerf = { 0 };
			ThreadProfileData currentThread = null;
			int count = _recordList[cpuId].Count;
			RecordList rl = _recordList[cpuId];
			uint prevProg = 0;

			for (int i = 0; i < count; i++)
			{
				Record r = rl[i];
				currentTime = r.TimeStamp;

				switch (r.RecordType)
				{
					case Record.RecordTypes.CapSessionStart:
						RecordCapSessionStart rcss = r as RecordCapSessionStart;
						startTime = rcss.TimeStamp;
						startPerf = rcss.Counters;
						endPerf = rcss.Counters;
						currentThread = new ThreadProfileData(rcss.ThreadId, startTime, this, rcss.Counters);
						currentThread.Activate(rcss.TimeStamp, rcss.Counters);
						_threadList[cpuId].Add(currentThread);
						break;
					case Record.RecordTypes.CapSessionStop:
						// Setting i to count ends the loop after this pass; the progress update
						// below still runs once for this record.
						i = count;
						endPerf = (r as RecordCapSessionStop).Counters;
						break;
					case Record.RecordTypes.FastCapBegin:
						RecordFastCapBegin rfcb = r as RecordFastCapBegin;
						currentThread.CallBegin(rfcb.TimeStamp, rfcb.Caller, rfcb.Callee, CallDataEntry.EntryTypes.FastCAP, rfcb.Counters);
						endPerf = rfcb.Counters;
						_hasFastCapRecords = true;
						break;
					case Record.RecordTypes.FastCapEnd:
						RecordFastCapEnd rfce = r as RecordFastCapEnd;
						currentThread.CallEnd(rfce.TimeStamp, rfce.Caller, CallDataEntry.EntryTypes.FastCAP, rfce.Counters, false);
						endPerf = rfce.Counters;
						break;
					case Record.RecordTypes.CallCapBegin:
						RecordCallCapBegin rccb = r as RecordCallCapBegin;
						// The record's single address goes in the callee position with 0 as
						// caller, unlike FastCAP begin records, which carry both.
						currentThread.CallBegin(rccb.TimeStamp, 0, rccb.Caller, CallDataEntry.EntryTypes.CallCAP, rccb.Counters);
						endPerf = rccb.Counters;
						_hasCallCapRecords = true;
						break;
					case Record.RecordTypes.CallCapEnd:
						RecordCallCapEnd rcce = r as RecordCallCapEnd;
						currentThread.CallEnd(rcce.TimeStamp, rcce.Caller, CallDataEntry.EntryTypes.CallCAP, rcce.Counters, false);
						endPerf = rcce.Counters;
						break;
					case Record.RecordTypes.ContextSwitch:
						RecordContextSwitch rcs = r as RecordContextSwitch;
						contextSwitchCount++;
						//
						// Turn off the current thread, make the thread with
						// 'threadId' the current
						//
						currentThread.Deactivate(rcs.TimeStamp, rcs.ThreadId, rcs.Counters);
						ThreadProfileData newThread = AddThread(cpuId, rcs.ThreadId, rcs.TimeStamp, rcs.Counters);
						newThread.Activate(rcs.TimeStamp, rcs.Counters);
						currentThread = newThread;
						endPerf = rcs.Counters;
						break;
				}
				// Progress spans all CPUs using totals set by UpdateDocument; e.g. record 250 of
				// 1000 gives 25, and the status bar changes only when the whole percent changes.
				// _recordsTotal cannot be zero here, since any record raises it.
				uint prog = (uint)(++_recordsProcessed * 100 / _recordsTotal);
				if (prog != prevProg)
				{
					prevProg = prog;
					GlobalData.MainForm.UpdateStatusBarTextPlain(string.Format(GlobalData.GetString("strIdRecordProgress"), prog));
				}
			}
			// Every thread seen on this CPU, including those reached only through a context
			// switch, is closed against the same start and last timestamps.
			foreach (ThreadProfileData td in _threadList[cpuId])
			{
				td.PostProcessing(startTime, currentTime, startPerf, endPerf);
			}
			// For an empty list both times stay zero, which IsDataAvailableOnCPU reads as no data
			// on that CPU.
			_totalCpuTime[cpuId] = currentTime - startTime;
		}

		/// <summary>
		/// Rebuilds all derived results from the stored records: loads every module's symbols,
		/// replays each CPU, merges each thread's entry list into that CPU's FunctionSummary sorted
		/// by exclusive value in descending order, then unloads the symbols and releases the thread
		/// data.
		/// </summary>
		public void UpdateDocument()
		{
			foreach (RecordModule rm in _moduleList)
			{
				_sym.LoadModule(rm.Name, rm.ModuleBase, rm.Size, 0, rm.SymbolGuid, rm.PdbAge, rm.SymbolPath);
			}

			// Totals are recomputed here because the progress percentage in ProcessRecord spans
			// all CPUs.
			_recordsTotal = 0;
			_recordsProcessed = 0;

			foreach (RecordList rl in _recordList)
			{
				_recordsTotal = _recordsTotal + (uint)rl.Count;
			}

			for (int i = 0; i < _talrolorDocMaxCPUs; i++)
			{
				ProcessRecord(i);
			}
			GlobalData.MainForm.UpdateStatusBarText("strIdUpdateFunctionList");			

			for (int i = 0; i < _talrolorDocMaxCPUs; i++)
			{
				foreach (ThreadProfileData td in _threadList[i])
				{
					_functionSummary[i].Add(td.EntryList);
				}
				_functionSummary[i].Sort(0, FunctionSummary.SortKey.Exclusive, SortOrder.Descending);
			}

			if (!IsSerialized)	// Only if this is a fresh new talrolor file
			{
				// Check the modules for symbols
				foreach (RecordModule rm in _moduleList)
				{
					// For a document not loaded from a file, each module whose symbol file the
					// loader located gets that path stored and flagged, marking the document dirty
					// so a save keeps it.
					string symbolPath = _sym.GetSymbolFile(rm.ModuleBase);
					if (symbolPath != null)
					{
						rm.SymbolPath = symbolPath;
						rm.SymbolSerialized = true;
						Dirty = true;
					}
				}
			}

			// Print the record list for debug purposes
			for (int i = 0; i < _talrolorDocMaxCPUs; i++)
			{
				DumpRecord(i);
			}
			// After this, GetSymbol still answers addresses already held in _symbolList without
			// the loaded modules.
			_sym.UnloadAllModules();

			// The longest CPU span sets the session stop time: it is multiplied by 10000000,
			// divided by PerformanceFrequency and added to TimeStarted; e.g. a span of 3,000,000
			// at a frequency of 1,000,000 adds 30,000,000. _sessionInfo must already be set.
			UInt64 maxCpuTime = 0;

			for (int i = 0; i < _talrolorDocMaxCPUs; i++)
			{
				maxCpuTime = Math.Max(maxCpuTime, _totalCpuTime[i]);

				// Print the record list for debug purposes
				DumpRecord(i);
			}

			// update the session info timeStopped value
			_sessionInfo.TimeStopped = _sessionInfo.TimeStarted + (maxCpuTime * 10000000 / _sessionInfo.PerformanceFrequency);

			// Clear the processed record list
			for (int i = 0; i < _threadList.Length; i++)
			{
				// Thread data is only needed to build the summaries; the summaries and CPU times
				// remain.
				_threadList[i].Clear();
			}
		}

		public FunctionSummary GetFunctionSummary(int cpuId)
		{
			return _functionSummary[cpuId];
		}

		public string GetModuleName(uint address)
		{
			return _moduleList.GetModuleName(address);
		}

		public uint GetModuleBase(uint address)
		{
			return _moduleList.GetModuleBase(address);
		}

		/// <summary>
		/// True once UpdateDocument has measured a nonzero span for the CPU.
		/// </summary>
		public Boolean IsDataAvailableOnCPU(int cpuId)
		{
			return CpuTime(cpuId) != 0;
		}

		/// <summary>
		/// True for a document saved by or loaded from a file, since SaveDocumentAs sets the header
		/// flag before serializing the header; ResetDocument clears it.
		/// </summary>
		public Boolean IsSerialized
		{
			get
			{
				return _fileHeader.Serialized;
			}
		}

		/// <summary>
		/// Compresses the working stream in place into its own buffer, then writes record count,
		/// compressed size, original size and the compressed bytes, the layout ReadDecompressBlock
		/// expects; the stream is then emptied for the next block. A compressed size of zero or
		/// less throws, and SaveDocumentAs reports it.
		/// </summary>
		private void WriteCompressBlock(BinaryWriter bw, MemoryStream ms, int recordsInBlock)
		{
			Int32 origSize = (int)ms.Length;
			Int32 compSize = DmAPIs.BinaryCompress(ms.GetBuffer(), (int)ms.Length, ms.GetBuffer(), (int)ms.Length);
			if (compSize <= 0)
			{
				throw new ApplicationException("Compression failed");
			}
			// write the header
			bw.Write(recordsInBlock);	// iRecords
			bw.Write(compSize);			// Compressed Size
			bw.Write(origSize);			// Original Size
			// write the block
			bw.Write(ms.GetBuffer(), 0, compSize);
			// reset the stream for this block
			ms.SetLength(0);
			// reset the records in block count
			recordsInBlock = 0;
		}

		/// <summary>
		/// Reads one block into ms: the stream is sized to the original length, the compressed
		/// bytes land at its start and are expanded in place, and the position is rewound for
		/// record parsing. A decompressed length other than the stored original size throws.
		/// </summary>
		private void ReadDecompressBlock(BinaryReader br, MemoryStream ms, out int recordsInBlock)
		{
			// read the header for this block
			recordsInBlock = br.ReadInt32();	// iRecords
			int compSize = br.ReadInt32();		// Compsize
			Int32 origSize = br.ReadInt32();	// OrigSize
			// set the size of the output stream
			ms.SetLength(origSize);
			// read the compressed block into the stream buffer
			br.Read(ms.GetBuffer(), 0, compSize);
			// decompress the block from the file
			int size = DmAPIs.BinaryDecompress(ms.GetBuffer(), compSize, ms.GetBuffer(), origSize);
			if (size != origSize)
			{
				throw new ApplicationException("Decompression failed");
			}
			// reset the memory stream pointer
			ms.Seek(0, SeekOrigin.Begin);
		}

		/// <summary>
		/// Writes the flags, the counter type count and each type, then a zero count; the reader
		/// skips that many values, so older files carrying extra values still load.
		/// </summary>
		private void SerializeFlagsAndCounterTypes(BinaryWriter bw)
		{
			bw.Write(_profileFlags);
			bw.Write(_counterTypes.Length);
			for (int i = 0; i < _counterTypes.Length; i++)
			{
				bw.Write(_counterTypes[i]);
			}

			// Latest talrolor version ('7') no longer uses PerfCounterSelect1. But since for backward compatibility we want to still retain
			// NumberOfCounters1 ... NumberOfCounters6, we now replaced PerfCounterSelect1 and those counters with 0 data
			int val = 0;
			bw.Write(val);		// 0 value: PerfCounterSelect1
		}

		private void DeserializeFlagsAndCounterTypes(BinaryReader br)
		{
			// Read in the order SerializeFlagsAndCounterTypes writes, and only for version 7
			// files, where this section follows the record blocks.
			_profileFlags = br.ReadUInt32();
			int size = br.ReadInt32();
			_counterTypes = new uint[size];
			for (int i = 0; i < size; i++)
			{
				_counterTypes[i] = br.ReadUInt32();
			}

			// Latest talrolor version ('7') no longer uses PerfCounterSelect1. But since for backward compatibility we want to still retain
			// NumberOfCounters1 ... NumberOfCounters6, we now replaced PerfCounterSelect1 and those counters with 0 data
			int val = br.ReadInt32();		//PerfCounterSelect1

			//
			// Get rid of now obsolete Perf counters that were saved by older versions of the xbPerfView
			//
			for (int i = 0; i < val; i++)
			{
				br.ReadUInt32();
			}
		}

		/// <summary>
		/// Writes the counter selection from the settings, the CPU slot count and one record count
		/// per CPU, then all records CPU by CPU in compressed blocks of a little over 256 KB. The
		/// remainder is flushed after each CPU, so no block spans two CPUs, matching the reader,
		/// which pulls blocks until each CPU's count is met.
		/// </summary>
		private void SerializeRecordList(BinaryWriter bw)
		{
			int cntRecords = 0;
			int nRecords = 0;
			int recordsInBlock = 0;

			bw.Write(GlobalData.Settings.PerfCounterSelect);	// PerfCounterSelect0
			bw.Write(_talrolorDocMaxCPUs);					// # of CPUs

			foreach (RecordList rl in _recordList)
			{
				// Write out the count of records
				bw.Write(rl.Count);
				nRecords = nRecords + rl.Count;
			}

			MemoryStream workingStream = new MemoryStream();
			BinaryWriter workingWriter = new BinaryWriter(workingStream);

			foreach (RecordList rl in _recordList)
			{
				foreach (Record r in rl)
				{
					r.Serialize(workingWriter);
					cntRecords++;
					recordsInBlock++;
					// see if the block is full
					if (workingStream.Length > 1024 * 256)	// 256K blocks
					{
						WriteCompressBlock(bw, workingStream, recordsInBlock);
						recordsInBlock = 0;
						// Progress is the share of all records written so far; nRecords is nonzero
						// here because at least one record has been written.
						GlobalData.MainForm.UpdateStatusBarTextPlain(string.Format(GlobalData.GetString("strIdSaveProgress"), cntRecords * 100 / nRecords));
					}
				}
				// see if there is anything in the block to write out.
				if (workingStream.Length > 0)
				{
					// An empty CPU list writes no block, so the reader's loop for that CPU does
					// not run.
					WriteCompressBlock(bw, workingStream, recordsInBlock);
					recordsInBlock = 0;
				}
			}
			GlobalData.MainForm.UpdateStatusBarText(null);
		} //SerializeRecordList

		/// <summary>
		/// Read in the 0006 talrolor file fromat. It is similar in structure to the 0007 file format
		/// except that the fixc 6 counters are stored in an array of counter values.
		/// </summary>
		/// <param name="br"></param>
		private void DeserializeRecordList0006(BinaryReader br)
		{
			// Reads what SerializeRecordList writes: the counter selection goes straight into the
			// global settings, then nCount record counts, then blocks per CPU. Each record is
			// parsed field by field as type, timestamp, one address (two for FastCAP begin,
			// otherwise the second is 0), a counter count and the counters.
			int nRecords = 0;
			int cntRecords = 0;

			GlobalData.Settings.PerfCounterSelect = (int)br.ReadUInt32();	// PerfCounterSelection
			uint nCount = br.ReadUInt32();

			int[] recordCounts = new int[nCount];

			for (int i = 0; i < nCount; i++)
			{
				recordCounts[i] = br.ReadInt32();	// record counts
				// Get total number of records
				nRecords = nRecords + recordCounts[i];
			}
			MemoryStream ms = new MemoryStream();
			BinaryReader mr = new BinaryReader(ms);

			for (int i = 0; i < nCount; i++)
			{
				int iRead = 0;
				while (iRead < recordCounts[i])
				{
					int iRecords;
					ReadDecompressBlock(br, ms, out iRecords);
					// Uses records counted before this block; the loop only runs when some count
					// is nonzero, so nRecords is never zero here.
					GlobalData.MainForm.UpdateStatusBarTextPlain(string.Format(GlobalData.GetString("strIdDeserializeProgress"), cntRecords * 100 / nRecords));

					for (int j = 0; j < iRecords; j++)
					{
						// see if there is another record in the block
						Record.RecordTypes recordType = (Record.RecordTypes)mr.ReadUInt16();
						UInt64 timeStamp = mr.ReadUInt64();
						uint from = mr.ReadUInt32();
						uint to = 0;
						if (recordType == Record.RecordTypes.FastCapBegin)
						{
							to = mr.ReadUInt32();
						}
						int counterSize = mr.ReadInt32();
						uint[] counters = new uint[counterSize];
						for (int k = 0; k < counters.Length; k++)
						{
							counters[k] = mr.ReadUInt32();
						}

						Record temp;

						switch (recordType)
						{
							case Record.RecordTypes.FastCapBegin:
								temp = new RecordFastCapBegin(timeStamp, from, to, counters);
								break;
							case Record.RecordTypes.FastCapEnd:
								temp = new RecordFastCapEnd(timeStamp, from, counters);
								break;
							case Record.RecordTypes.CallCapBegin:
								temp = new RecordCallCapBegin(timeStamp, from, counters);
								break;
							case Record.RecordTypes.CallCapEnd:
								temp = new RecordCallCapEnd(timeStamp, from, counters);
								break;
							case Record.RecordTypes.ContextSwitch:
								temp = new RecordContextSwitch(timeStamp, from, counters);
								break;
							case Record.RecordTypes.CapSessionStart:
								temp = new RecordCapSessionStart(timeStamp, from, counters);
								break;
							case Record.RecordTypes.CapSessionStop:
								temp = new RecordCapSessionStop(timeStamp, from, counters);
								break;
							default:
								// Any other type code ends the load with an exception that
								// OpenDocumentVersion0006or0007 shows.
								throw new ApplicationException("Unknown record type " + recordType.ToString());
						}
						_recordList[i].Add(temp);
						iRead++;
					}
					cntRecords += iRecords;
				} // while iRead
			} // for nCount
		}


		/// <summary>
		/// Writes signature, version, compressed and original payload sizes, the formatter payload,
		/// then the record blocks and finally the flags and counter types. On success the document
		/// becomes clean and takes the new name; any exception is shown in a message box and false
		/// is returned.
		/// </summary>
		public Boolean SaveDocumentAs(string fileName)
		{
			Boolean ret = false;
			FileStream fileStream = null;
			GlobalData.MainForm.Cursor = Cursors.WaitCursor;
			try
			{
				// Open the file for writing
				fileStream = File.Create(fileName);

				// Setup necessary classes to save the data
				using (MemoryStream tempMs = new MemoryStream())
				{
					BinaryFormatter formatter = new BinaryFormatter();
					BinaryWriter bw = new BinaryWriter(fileStream);

					// Set before serializing so the saved header, and any document later loaded
					// from it, reports IsSerialized.
					_fileHeader.Serialized = true;
					// Serialize this talrolorDoc tempMs, this has everything except the record list
					formatter.Serialize(tempMs, this);
					// Get the uncompressed size of the tempMs
					Int32 origSize = (int)tempMs.Length;
					Int32 compSize = origSize;

					// With compression off the two sizes are equal, which tells the reader to skip
					// decompression.
					if (!GlobalData.NoFileCompression)
					{
						// compress the tempMs
						compSize = DmAPIs.BinaryCompress(tempMs.GetBuffer(), (int)tempMs.Length, tempMs.GetBuffer(), (int)tempMs.Length);
						if (compSize > 0)
						{
							tempMs.SetLength(compSize);
						}
						else
						{
							throw new ApplicationException("Compression failed");
						}
					}
					// write out the header
					bw.Write(RecordFileHeader.Signature);
					bw.Write(_talrolorDocVersionNumber);
					bw.Write(compSize);
					bw.Write(origSize);

					// Write out the tempMs
					tempMs.WriteTo(fileStream);
					tempMs.Close();

					// Serialize the data arrays and write them out
					SerializeRecordList(bw);

					// Serialize the flags, counter types and call cap counter types and write them out
					SerializeFlagsAndCounterTypes(bw);

					// Flush the output and close the file
					bw.Flush();
					bw.Close();
					Dirty = false;
					FullName = fileName;

					ret = true;
				}
			}
			catch (System.Exception e) 
			{
				MessageBox.Show(e.Message);
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
				GlobalData.MainForm.Cursor = Cursors.Default;
			}
			return ret;
		}

		//
		// Opening methods
		//
		static private uint GetDocumentVersion(string fileName)
		{
			// Reads only the signature and version; a file of 16 bytes or less, a wrong signature
			// or a read error shows a message and yields 0, which OpenDocument then refuses as
			// below version 6.
			FileStream fs = null;
			BinaryReader br = null;
			uint version = 0;
			try
			{
				fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read) ;
				br = new BinaryReader(fs);
				if (fs.Length <= 16 || br.ReadUInt32() != RecordFileHeader.Signature)
				{
					throw new ApplicationException(GlobalData.GetString("strIdInvalidTalrolorFile"));
				}
				version = br.ReadUInt32(); // Version
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, null, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
				if (br != null)
				{
					br.Close();
				}
			}
			return version;
		}

		/// <summary>
		/// Main interface to open a talrolor file
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		static public talrolorDoc OpenDocument(string fileName)
		{
			talrolorDoc newTalrolorDoc = null;
			// Versions below 6 and above 7 are refused with a message and null; 6 and 7 share one
			// reader.
			uint version = GetDocumentVersion(fileName);

			if (version < 6)
			{
				MessageBox.Show(GlobalData.GetString("strIdUnsupportedFileVersion"), null, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return null;
			}
		
			switch(version)
			{
			case 6:
			case 7:		// 0006 and 0007 is pretty similar, except for the counter reading
				newTalrolorDoc = OpenDocumentVersion0006or0007(fileName);
				break;
			default:
				MessageBox.Show(GlobalData.GetString("strIdInvalidTalrolorFile"), null, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				break;
			}
			return newTalrolorDoc;
		}

		/// <summary>
		/// Resolves each type named in the formatter payload, accepting only names from this
		/// assembly or the core library assembly that IsAllowedType passes; anything else throws
		/// SerializationException, ending the load.
		/// </summary>
		private sealed class DocumentBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Only the simple assembly name is compared, so the version and key parts of the
				// stored name are ignored.
				string name = new AssemblyName(assemblyName).Name;
				Assembly asm = null;
				if (name == typeof(talrolorDoc).Assembly.GetName().Name)
				{
					asm = typeof(talrolorDoc).Assembly;
				}
				else if (name == typeof(object).Assembly.GetName().Name)
				{
					asm = typeof(object).Assembly;
				}
				Type type = (asm == null) ? null : asm.GetType(typeName);
				if (type == null || !IsAllowedType(type))
				{
					throw new SerializationException("Unexpected type in file: " + typeName);
				}
				return type;
			}

			/// <summary>
			/// Arrays are checked by element type, and generic types by every argument and then by
			/// their open definition, so List&lt;string&gt; passes. Besides this assembly's types,
			/// only primitives, object, string, Guid, DateTime, TimeSpan, decimal, Hashtable,
			/// ArrayList and List&lt;&gt; are accepted.
			/// </summary>
			private static bool IsAllowedType(Type type)
			{
				if (type.IsArray)
				{
					return IsAllowedType(type.GetElementType());
				}
				if (type.IsGenericType)
				{
					foreach (Type arg in type.GetGenericArguments())
					{
						if (!IsAllowedType(arg))
						{
							return false;
						}
					}
					type = type.GetGenericTypeDefinition();
				}
				return type.Assembly == typeof(talrolorDoc).Assembly || type.IsPrimitive || type == typeof(object) ||
					type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(TimeSpan) ||
					type == typeof(decimal) || type == typeof(Hashtable) || type == typeof(ArrayList) ||
					type == typeof(System.Collections.Generic.List<>);
			}
		}

		/// <summary>
		/// Reads a file in the order SaveDocumentAs writes it: header, formatter payload through
		/// DocumentBinder, record blocks, and for version 7 the flags and counter types, then runs
		/// UpdateDocument so the summaries are ready. Errors are shown in a message box rather than
		/// thrown.
		/// </summary>
		static public talrolorDoc OpenDocumentVersion0006or0007(string fileName)
		{
			talrolorDoc newTalrolorDoc = null;
			FileStream fs = null;
			BufferedStream bs = null;
			GlobalData.MainForm.Cursor = Cursors.WaitCursor;

			try
			{
				fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				bs = new BufferedStream(fs);
				BinaryReader br = new BinaryReader(bs);

				// Verify the valid header
				if (fs.Length < 4 || br.ReadUInt32() != RecordFileHeader.Signature)
				{
					throw new ApplicationException(GlobalData.GetString("strIdInvalidTalrolorFile"));
				}
				uint version = br.ReadUInt32();
				if ((version != 6) && (version != _talrolorDocVersionNumber))
				{
					throw new ApplicationException(GlobalData.GetString("strIdUnsupportedFileVersion"));
				}

				// Read all the data that have been serialized by .NET, as well as the records
				int nSize = br.ReadInt32();	// Compsize
				int nOrgSize = br.ReadInt32();	// OrigSize

				using (MemoryStream ms = new MemoryStream(nOrgSize))
				{
					// Sizing the stream to the original length lets the compressed bytes read at
					// its start be expanded in place; equal sizes mean the payload was stored
					// uncompressed.
					ms.SetLength(nOrgSize);
					br.Read(ms.GetBuffer(), 0, nSize);
					if (nSize != nOrgSize)
					{
						int size = DmAPIs.BinaryDecompress(ms.GetBuffer(), nSize, ms.GetBuffer(), nOrgSize);
						if (size <= 0)
						{
							throw new ApplicationException("Decompression failed");
						}
					}
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Binder = new DocumentBinder();

					// Deserialize invokes OnDeserialization, so the transient containers exist
					// before records are read into them.
					newTalrolorDoc = (talrolorDoc)formatter.Deserialize(ms);
					newTalrolorDoc.DeserializeRecordList0006(br);

					if (version >= 7)
					{
						// Read in the compression flags, counetr types, and call cap counter types
						newTalrolorDoc.DeserializeFlagsAndCounterTypes(br);
					}
					else
					{
						// Version 6 files have no counter type section, so types 0 and 1 are
						// assumed.
						newTalrolorDoc.CounterTypes = new uint[2];
						newTalrolorDoc.CounterTypes[0] = 0;
						newTalrolorDoc.CounterTypes[1] = 1;
					}

					ms.Close();

					newTalrolorDoc.FullName = fileName;
					// The loaded header reports IsSerialized, so UpdateDocument skips the
					// symbol-path lookup for modules.
					newTalrolorDoc.UpdateDocument();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, null, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
				if (bs != null)
				{
					bs.Close();
				}
				if (newTalrolorDoc != null)
				{
					newTalrolorDoc.DumpStatistic();
				}
				GlobalData.MainForm.Cursor = Cursors.Default;
			}
			return newTalrolorDoc;
		}

		/// <summary>
		/// Writes a header row, then one row per summary entry of each CPU, each starting with the
		/// CPU number and every value quoted. Header columns 0-9 come from CPU 0's summary; from 10
		/// on they name counters in pairs, even "In", odd "Ex", with label (i - 8) / 2, so columns
		/// 12 and 13 both use label 2.
		/// </summary>
		public Boolean ExportAsCSVFile(string fileName)
		{
			Boolean bRet = false;
			StreamWriter w = null;
			try
			{
				w = File.CreateText(fileName);
				int cols = TotalNumColumns;
				string[] counterName = CounterColumnLabels;

				w.Write("\"{0}\"", GlobalData.GetString("strIdExportHeaderCPU"));
				for (int i = 0; i < cols; i++)
				{
					if (i == 10)
					{
						w.Write(",\"{0}\"", "In " + counterName[1]);
					}
					else if (i == 11)
					{
						w.Write(",\"{0}\"", "Ex " + counterName[1]);
					}
					else if (i >= 12)
					{
						if ((i & 1) == 0)
						{
							w.Write(",\"{0}\"", "In " + counterName[(i - 8) / 2]);
						}
						else
						{
							w.Write(",\"{0}\"", "Ex " + counterName[(i - 8) / 2]);
						}
					}
					else
					{
						w.Write(",\"{0}\"", _functionSummary[(int)CPU.Cpu0].ToHeaderString(i));
					}
				}
				w.WriteLine("");

				for (int cpu = 0; cpu < _talrolorDocMaxCPUs; cpu++)
				{
					FunctionSummary fs = _functionSummary[cpu];
					int txtCount = fs.Count(0);
					if (txtCount > 0)
					{
						for (int textIdx = 0; textIdx < fs.Count(0); textIdx++)
						{
							w.Write("\"{0}\"", cpu);
							for (int column = 0; column < cols; column++)
							{
								w.Write(",\"{0}\"", fs.ToString(0, textIdx, column));
							}
							w.WriteLine("");
						}
					}
				}
				bRet = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, null, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			finally
			{
				if (w != null)
				{
					w.Close();
				}
			}
			return bRet;
		}

		/// <summary>
		/// Import a raw cap data (.bin) and create a .talrolor file
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		static public talrolorDoc ImportFromCapFile(string fileName, Boolean deleteFile)
		{
			talrolorDoc newTalrolorDoc = null;

			// deleteFile is handed to the importer unchanged; any failure is shown in a message
			// box and null is returned.
			CapImporter ci = new CapImporter(fileName, deleteFile);
			try
			{
				newTalrolorDoc = ci.Import();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return newTalrolorDoc;
		}

		//
		// Helper routine to access the string pool
		// returns a unique identifier for the added string
		//
		public int AddStringToPool(string text)
		{
			// Keys strings by hash code and keeps the first one stored, so two different strings
			// with equal hash codes share one id and both read back as the first; the id is what
			// RecordSymbol stores.
			int id = text.GetHashCode();
			if (_stringPool[id] == null)
			{
				_stringPool[id] = text;
			}
			return id;
		}

		public string GetStringFromPool(int stringHash)
		{
			// An unknown id gives null; GetSymbol stores 0 when no source file is known.
			return (string)_stringPool[stringHash];
		}

		/// <summary>
		/// Checks the symbol cache first; on a miss it asks the symbol loader and caches name,
		/// size, line and interned strings, marking the document dirty. When the loader finds
		/// nothing for a nonzero address, its module is flagged as needing symbols and nothing is
		/// cached, so the next call asks again. Unresolved addresses come back as hex, e.g. 4096
		/// gives "0x1000".
		/// </summary>
		public string GetSymbol(uint address, out string sourceFile, out uint lineNumber)
		{
			string symbolName = null;

			RecordSymbol rs = (RecordSymbol)_symbolList[address];

			if (rs == null)
			{
				uint size;
				symbolName = _sym.GetSymbol(address, out size, out sourceFile, out lineNumber);
				if (symbolName != null)
				{
					int symbolHash = (symbolName == null) ? 0 : AddStringToPool(symbolName);
					int sourceHash = (sourceFile == null) ? 0 : AddStringToPool(sourceFile);

					rs = new RecordSymbol();
					rs.Address = address;
					rs.Size = size;
					rs.LineNumber = lineNumber;
					rs.SourceFileHash = sourceHash;
					rs.SymbolHash = symbolHash;
					_symbolList[address] = rs;
					Dirty = true;
				}
				else
				{
					if (address != 0)
					{
						RecordModule module = _moduleList.FindModule(address);
						module.SymbolRequired = true;
					}
				}
			}
			else
			{
				symbolName = GetStringFromPool(rs.SymbolHash);
				sourceFile = GetStringFromPool(rs.SourceFileHash);
				lineNumber = rs.LineNumber;
			}

			if (symbolName == null)
			{
				return "0x" + address.ToString("X");
			}

			return symbolName;
		}

		public string GetSymbol(uint address)
		{
			// Address 0 gets the fixed totals label without any lookup; source file and line are
			// discarded.
			if (address == 0)
			{
				return "----== Totals ==----";
			}
			uint temp;
			string temp2;
			return GetSymbol(address, out temp2, out temp);
		}

		public ModuleList ModuleList
		{
			get
			{
				return _moduleList;
			}
		}

		public void ReloadSymbols()
		{
			// ResetDocument(false) clears derived data and the Serialized flag so UpdateDocument
			// re-checks module symbol files from the kept records; the flag is restored
			// afterwards.
			bool serialized = _fileHeader.Serialized;
			ResetDocument(false);
			UpdateDocument();
			_fileHeader.Serialized = serialized;
		}

		// These are called when deserialized
		public void OnDeserialization(object sender)
		{
			// The Hashtables are completed first, then the NonSerialized containers are built,
			// since the constructor does not run on deserialization; Dirty is cleared because a
			// fresh load matches its file.
			_stringPool.OnDeserialization(sender);
			_symbolList.OnDeserialization(sender);
			CreateTransientObjects();
			Dirty = false;
		}

		/// <summary>
		/// This field and the next four are the only state the formatter saves; NonSerialized
		/// fields are rebuilt or read from the record and flag sections.
		/// </summary>
		protected RecordFileHeader _fileHeader;
		protected RecordSessionInfo _sessionInfo;
		protected ModuleList _moduleList;		// List of DLLs
		/// <summary>
		/// Keys are the strings' hash codes as returned by AddStringToPool.
		/// </summary>
		protected Hashtable _stringPool;		// hashtable of strings
		/// <summary>
		/// Maps a uint address to its cached RecordSymbol.
		/// </summary>
		protected Hashtable _symbolList;

		/// <summary>
		/// Saved separately by SerializeRecordList, not by the formatter.
		/// </summary>
		[NonSerialized()]
		protected RecordList[] _recordList;	// list of records read from the capture file for each cpu
		/// <summary>
		/// Written after the record blocks by SerializeFlagsAndCounterTypes.
		/// </summary>
		[NonSerialized()]
		protected uint _profileFlags;
		[NonSerialized()]
		protected uint[] _counterTypes;
		[NonSerialized()]
		protected Boolean _dirty;
		[NonSerialized()]
		protected string _name;
		[NonSerialized()]
		protected SymAPIs _sym;
		[NonSerialized()]
		protected UInt64[] _totalCpuTime;
		[NonSerialized()]
		protected ThreadList[] _threadList;
		[NonSerialized()]
		protected FunctionSummary[] _functionSummary;
		[NonSerialized()]
		protected Boolean _showPercentages;
		[NonSerialized()]
		protected Boolean _autoSized;
		[NonSerialized()]
		protected Boolean _hasCallCapRecords;
		[NonSerialized()]
		protected Boolean _hasFastCapRecords;
		/// <summary>
		/// Progress counters shared by UpdateDocument and each ProcessRecord call.
		/// </summary>
		[NonSerialized()]
		private uint _recordsProcessed;
		[NonSerialized()]
		private uint _recordsTotal;

		// Constants
		public const uint _talrolorDocVersionNumber = 7;
		/// <summary>
		/// Fixed number of per-CPU slots used by every per-CPU array and loop and written as the
		/// saved CPU count; the version constant above goes into each saved header and is the
		/// newest version the reader accepts.
		/// </summary>
		public const uint _talrolorDocMaxCPUs = 6;
	}
}
