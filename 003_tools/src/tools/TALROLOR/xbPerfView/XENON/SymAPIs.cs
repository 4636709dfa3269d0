/*
 * Wraps the native symbol services of dbghelp.dll and xbdm.dll so managed code can map code
 * addresses to symbol names, sizes and source lines, and enumerate a module's symbols. Modules are
 * registered one at a time with LoadModule or all at once with LoadAllModules, and each is kept as
 * a ModuleInfo in _moduleList. Deferred loading is on by default. With it on, registration only
 * records the module, and the native symbol load happens the first time GetSymbol or
 * EnumerateSymbols calls EnsureSymbolsLoaded. Name lookups and enumeration go through dbghelp with
 * one fixed process handle, while symbol loading and source lines go through xbdm.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics.SymbolStore;

namespace talrolor
{
	public class SymAPIs
	{
		// DelegatestructDefinitions
		private delegate bool SymEnumSourceFilesProc(ref SOURCEFILE sourceFile, IntPtr context);
		/// <summary>
		/// Callback shape for dbghelp symbol enumeration; EnumSymbolsProc is the method of this
		/// shape used here, and it recovers the managed handler from the context pointer.
		/// </summary>
		private delegate bool SymEnumSymbolsProc(ref SYMBOL_INFO symInfo, uint symSize, IntPtr context);

		// DataStructures
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		private struct IMAGEHLP_MODULE64
		{
			/// <summary>
			/// Managed mirror of the module record filled by SymGetModuleInfo64; the ByValTStr
			/// strings are fixed inline ANSI buffers, so field order and buffer sizes set the
			/// marshaled layout the native call writes into.
			/// </summary>
			public int  sizeOfStruct;
			public UInt64 baseOfImage;
			public uint imageSize;
			public uint timeDateStamp;
			public uint checkSum;
			public uint numSyms;
			public uint symType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
			public string moduleName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string imageName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string loadedImageName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string loadedPdbName;
			public uint cvSig;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 780)]
			public string cvData;
			public uint pdbSig;
			public Guid pdbSig70;
			public uint pdbAge;
			public uint pdbUnmatched;
			public uint dbgUnmatched;
			public uint lineNumbers;
			public uint globalSymbols;
			public uint typeInfo;
			public uint sourceIndexed;
			public uint publics;
		};


		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		private struct SOURCEFILE
		{
			public UInt64 modBase;
			[MarshalAs(UnmanagedType.LPStr)]
			public string sourceFile;
		};


		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct SYMBOL_INFO
		{
			/// <summary>
			/// Managed mirror of the native symbol record; GetSymbol sets sizeOfStruct and
			/// maxNameLen before calling SymFromAddr, and the name buffer is MAX_SYM_NAME
			/// characters long.
			/// </summary>
			public int sizeOfStruct;
			public uint typeIndex;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
			public UInt64[] reserved;
			public uint index;
			public uint size;
			public UInt64 modBase;
			public uint flags;
			public UInt64 _value;
			public UInt64 address;
			public uint register;
			public uint scope;
			public uint tag;
			public int nameLen;
			public int maxNameLen;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=MAX_SYM_NAME)]
			public string name;
		};


		#region PInvoke Interop to DbgHelp
		/// <summary>
		/// Every dbghelp call in this class passes DEBUG_CURRENT_PROCESS as the handle.
		/// </summary>
		[DllImport("dbghelp.dll", CharSet=CharSet.Ansi)]
		private static extern bool SymGetModuleInfo64(UInt32 handle, UInt64 baseAddress, ref IMAGEHLP_MODULE64 module);

		[DllImport("dbghelp.dll", CharSet=CharSet.Ansi, SetLastError=true)]
		private static extern bool SymFromAddr(UInt32 handle, UInt64 address,
						ref UInt64 displacement, ref SYMBOL_INFO symInfo);

		[DllImport("dbghelp.dll", CharSet=CharSet.Ansi)]
		private static extern bool SymEnumSymbolsForAddr(UInt32 handle, UInt64 address,
						SymEnumSymbolsProc enumProc, IntPtr context);

		[DllImport("dbghelp.dll", CharSet=CharSet.Ansi)]
		private static extern bool SymEnumSymbols(UInt32 handle, UInt64 dllBase, string mask,
						SymEnumSymbolsProc enumProc, IntPtr context);

		[DllImport("dbghelp.dll", CharSet=CharSet.Ansi)]
		private static extern bool SymEnumTypes(UInt32 handle, UInt64 dllBase, SymEnumSymbolsProc enumProc,
						IntPtr context);

		[DllImport("dbghelp.dll", CharSet=CharSet.Ansi)]
		private static extern bool SymEnumSourceFiles(UInt32 handle, UInt64 dllBase,
						[MarshalAs(UnmanagedType.LPTStr)]string mask,
						SymEnumSourceFilesProc enumProc, IntPtr context);

		[DllImport("dbghelp.dll", CharSet=CharSet.Ansi)]
		private static extern UInt32 SymSetOptions(UInt32 symOptions);

		[DllImport("dbghelp.dll", CharSet=CharSet.Ansi)]
		private static extern UInt32 SymGetOptions();
		
		#endregion

		#region PInvoke interop to DmAPI
		/// <summary>
		/// These xbdm calls return an int status, and most callers here treat a negative value as
		/// failure.
		/// </summary>
		[DllImport("xbdm.dll", CharSet=CharSet.Ansi)]
		private static extern int DmLoadSymbolsForModuleEx(string moduleName, UInt32 baseAddress, UInt32 size,
						UInt32 timeStamp, [In]ref DM_PDB_SIGNATURE pdbSig);

		[DllImport("xbdm.dll")]
		private static extern int DmUnloadSymbolsForModule(UInt32 baseAddress);

		[DllImport("xbdm.dll")]
		private static extern int DmGetSymbolFromAddress(UInt32 address, StringBuilder symbolName,
													UInt32 bufferSize, out UInt32 displacement);

		[DllImport("xbdm.dll")]
		private static extern int DmGetSourceLineFromAddress(UInt32 address, StringBuilder fileName,
													UInt32 bufferSize, out UInt32 lineNumber);

		[DllImport("xbdm.dll")]
		private static extern int DmSetSymbolSearchPath(string path);

		// Walker funcs
		[DllImport("xbdm.dll", CharSet=CharSet.Ansi)]
		private static extern int DmWalkLoadedModules([In][Out] ref IntPtr walkMod, [In][Out] DMN_MODLOAD modLoad);

		[DllImport("xbdm.dll", CharSet=CharSet.Ansi)]
		private static extern int DmCloseLoadedModules(IntPtr walkMod);

		/// <summary>
		/// Fills pdbSig with the GUID, age and path of the PDB for the module at the given base;
		/// LoadAllModules skips modules for which this fails.
		/// </summary>
		[DllImport("xbdm.dll", CharSet=CharSet.Ansi)]
		private static extern int DmFindPdbSignature(UInt32 baseAdresss, ref DM_PDB_SIGNATURE pdbSig);

		#endregion


		#region Data types
		/// <summary>
		/// Buffer that DmWalkLoadedModules fills with one module's name, base, size and timestamp
		/// per step; it is a class, so the walker writes into the same instance on every step.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class DMN_MODLOAD
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string name;
			public UInt32 baseAddress;
			public UInt32 size;
			public UInt32 timeStamp;
			public UInt32 checkSum;
			public UInt32 flags;
			public IntPtr pdataAddress;
			public UInt32 pdataSize;
		}

		/// <summary>
		/// PDB identity passed to DmLoadSymbolsForModuleEx and filled by DmFindPdbSignature; the
		/// path is a fixed 260-character inline buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		private struct DM_PDB_SIGNATURE
		{
			public Guid		guid;
			public UInt32	age;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string	path;
		}

		#endregion

		#region Public interface methods
		public SymAPIs()
		{
			_moduleList = new ArrayList();
		}

		/// <summary>
		/// Returns the registered module names in registration order, including modules whose
		/// symbols are not loaded yet.
		/// </summary>
		public string [] LoadedModules
		{
			get
			{
				string [] ret = new string[_moduleList.Count];
				for (int ii = 0; ii < _moduleList.Count; ii++)
				{
					ret[ii] = (_moduleList[ii] as ModuleInfo)._moduleName;
				}

				return ret;
			}
		}

		/// <summary>
		/// Registers one module. With deferred loading off the symbols load now, and a negative
		/// status returns false without registering. With it on, no native call is made, ret stays
		/// 0, and the module is always registered as not yet loaded.
		/// </summary>
		public bool LoadModule(string moduleName, UInt32 baseAddress, UInt32 size, UInt32 timeStamp,
								Guid pdbGuid, UInt32 age, string symPath)
		{
			int ret = 0;

			if (!this.DeferredLoading)
			{
				DM_PDB_SIGNATURE pdbSig = new DM_PDB_SIGNATURE();
				pdbSig.guid = pdbGuid;
				pdbSig.age = age;
				pdbSig.path = symPath;

				ret = DmLoadSymbolsForModuleEx(moduleName, baseAddress, size, timeStamp, ref pdbSig);
			}

			if (ret >= 0)
			{
				ModuleInfo module = new ModuleInfo(moduleName, baseAddress, size, timeStamp, pdbGuid, age, symPath);
				module._symLoaded = !this.DeferredLoading;

				_moduleList.Add(module);

				// With deferred loading on this clears the flag, so the next EnsureSymbolsLoaded
				// pass also picks up the new module.
				_symbolLoaded = !this.DeferredLoading;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Replaces the module list with every module the target reports. The loop runs while
		/// DmWalkLoadedModules returns a non-negative status, reusing handle and moduleLoad between
		/// steps, and skips modules without a PDB signature. A final status of XBDM_ENDOFLIST means
		/// the walk ended normally; any other status unloads and clears everything and throws with
		/// the message from DmAPIs.TranslateError.
		/// </summary>
		public void LoadAllModules()
		{
			int ret;
			IntPtr handle = new IntPtr();
			DMN_MODLOAD moduleLoad = new DMN_MODLOAD();

			// Clears earlier registrations, so calling this twice does not list any module twice.
			UnloadAllModules();
			// Loop through all the loaded modules
			while ((ret = DmWalkLoadedModules(ref handle, moduleLoad)) >= 0)
			{
				DM_PDB_SIGNATURE pdbSig = new DM_PDB_SIGNATURE();
				if (DmFindPdbSignature(moduleLoad.baseAddress, ref pdbSig) >= 0)
				{
					LoadModule(moduleLoad.name, moduleLoad.baseAddress, moduleLoad.size,
								moduleLoad.timeStamp, pdbSig.guid, pdbSig.age, pdbSig.path);
				}
			}

			if (ret != XBDM_ENDOFLIST)
			{
				UnloadAllModules();
				throw new ApplicationException(DmAPIs.TranslateError(ret));
			}
			DmCloseLoadedModules(handle);
		}

		/// <summary>
		/// Finds the module whose range contains the address and unloads its symbols; returns true
		/// only when the native call returns a positive status. The entry stays in _moduleList
		/// marked not loaded, so GetSymbol returns null for its addresses afterwards.
		/// </summary>
		public bool UnloadModule(UInt32 baseAddress)
		{
			ModuleInfo info = FindModule(baseAddress);

			if (info != null)
			{
				info._symLoaded = false;
				return (DmUnloadSymbolsForModule(baseAddress) > 0);
			}

			return false;
		}

		/// <summary>
		/// Unloads symbols only for entries whose native load succeeded, ignores the native result,
		/// then empties the list.
		/// </summary>
		public void UnloadAllModules()
		{
			foreach(ModuleInfo info in _moduleList)
			{
				if (info._symLoaded)
				{
					info._symLoaded = false;
					DmUnloadSymbolsForModule(info._baseAddress);
				}
			}

			this._moduleList.Clear();
		}

		/// <summary>
		/// Performs the deferred native loads under a lock on this instance, so concurrent lookups
		/// do not load the same module twice. It does work only when deferred loading is on and a
		/// registration has cleared _symbolLoaded.
		/// </summary>
		private void EnsureSymbolsLoaded()
		{
			lock (this)
			{
				if (_deferredLoading && !_symbolLoaded)
				{
					foreach (ModuleInfo info in _moduleList)
					{
						if (info._symLoaded == false)
						{
							DM_PDB_SIGNATURE pdbSig = new DM_PDB_SIGNATURE();
							pdbSig.guid = info._guid;
							pdbSig.age = info._age;
							pdbSig.path = info._symPath;

							int ret = DmLoadSymbolsForModuleEx(info._moduleName, info._baseAddress,
													info._size, info._timeStamp, ref pdbSig);
							// A failed load leaves the module marked not loaded; it is not retried
							// until another LoadModule call clears _symbolLoaded.
							if (ret >= 0)
							{
								info._symLoaded = true;
							}
						}
					}

					_symbolLoaded = true;
				}
			}
		}


		/// <summary>
		/// Resolves an address to its symbol name and size, plus source file and line where xbdm
		/// has them. All out values start at null or zero. Returns null when no registered module
		/// covers the address, that module's symbols are not loaded, or SymFromAddr fails; the
		/// displacement from the symbol start is read but not returned.
		/// </summary>
		public string GetSymbol(UInt32 address, out UInt32 size, out string sourceFile, out UInt32 lineNumber)
		{
			EnsureSymbolsLoaded();

			sourceFile = null;
			lineNumber = 0;
			size = 0;

			// make sure module is around & symbol file is loaded
			ModuleInfo mod = FindModule(address);
			if ((mod == null) || (mod._symLoaded == false))
			{
				return null;
			}


			UInt64 disp = 0;
			SYMBOL_INFO sym = new SYMBOL_INFO();

			sym.maxNameLen = MAX_SYM_NAME;
			// Reports the record size without the MAX_SYM_NAME-character name buffer, while
			// maxNameLen gives the room available for the name.
			sym.sizeOfStruct = Marshal.SizeOf(sym) - MAX_SYM_NAME;

			if (!SymFromAddr(DEBUG_CURRENT_PROCESS, address, ref disp, ref sym))
			{
				return null;
			}

			string symbol = sym.name;
			size = sym.size;

			StringBuilder sourceFileName = new StringBuilder(MAX_PATH);
			// The source lookup is separate from the name lookup: if it fails the symbol is still
			// returned, with sourceFile left null.
			int ret = DmGetSourceLineFromAddress(address, sourceFileName, (UInt32)sourceFileName.Capacity, out lineNumber);

			if (ret >= 0)
			{
				sourceFile = sourceFileName.ToString();
			}

			return symbol;
		}

		// Enumerate all functions
		public delegate bool SymEnumSymbolsHandler(string symbol, UInt32 address, UInt32 size);
		/// <summary>
		/// Calls handler once per symbol in the named module that matches mask and returns
		/// dbghelp's result, or false if no module has that name (compared case-insensitively). The
		/// handler travels through the native call as a GCHandle in the context pointer. The global
		/// dbghelp options are changed only for this call and then restored.
		/// </summary>
		public bool EnumerateSymbols(SymEnumSymbolsHandler handler, string moduleName, string mask, bool matchCase)
		{
			ModuleInfo module = FindModule(moduleName);
			if (module == null)
			{
				return false;
			}

			UInt32 moduleBase = module._baseAddress;
			EnsureSymbolsLoaded();


			// best way to pass the managed handler is to pin it & pass context
			GCHandle context = GCHandle.Alloc(handler);
			SymEnumSymbolsProc enumProc = new SymEnumSymbolsProc(EnumSymbolsProc);

			// Pile in the options
			UInt32 oldOptions = SymGetOptions();
			UInt32 symOptions = oldOptions;

			// Example: starting options 0x00000001 become 0x00010000 with matchCase true, and
			// 0x00010001 with matchCase false.
			symOptions |= SYMOPT_AUTO_PUBLICS;
			if (matchCase)
			{
				symOptions &= ~SYMOPT_CASE_INSENSITIVE;
			}
			else
			{
				symOptions |= SYMOPT_CASE_INSENSITIVE;
			}

			SymSetOptions(symOptions);

			bool ret = SymEnumSymbols(DEBUG_CURRENT_PROCESS, moduleBase, mask, enumProc, (IntPtr)context);

			// Reset options back to default
			SymSetOptions(oldOptions);

			// unpin the context
			context.Free();

			return ret;
		}


		/// <summary>
		/// Turns the context pointer back into the GCHandle made by EnumerateSymbols and forwards
		/// each symbol; the handler's return value tells dbghelp whether to keep enumerating.
		/// </summary>
		private bool EnumSymbolsProc(ref SYMBOL_INFO symInfo, UInt32 size, IntPtr context)
		{
			GCHandle gch = (GCHandle)context;
			SymEnumSymbolsHandler handler = (SymEnumSymbolsHandler)gch.Target;

			// The 64-bit address is cut to its low 32 bits to fit the handler's signature.
			return handler(symInfo.name, (UInt32)symInfo.address, symInfo.size);
		}


		// Sets symbol path for all symbols
		static public void SetSymbolPath(string symPath)
		{
			// Static because it uses no instance state and passes the path straight to xbdm.
			DmSetSymbolSearchPath(symPath);
		}



		/// <summary>
		/// Returns the first module whose half-open range contains the address. Example: base
		/// 0x82000000 with size 0x10000 matches 0x8200FFFF but not 0x82010000. Despite the
		/// parameter name, any address inside the module matches.
		/// </summary>
		private ModuleInfo FindModule(UInt32 baseAddress)
		{
			foreach (ModuleInfo info in _moduleList)
			{
				if ((baseAddress >= info._baseAddress) && (baseAddress < (info._baseAddress + info._size)))
				{
					return info;
				}
			}

			return null;
		}

		/// <summary>
		/// Case-insensitive match; when names repeat, the first registered entry wins.
		/// </summary>
		private ModuleInfo FindModule(string name)
		{
			foreach(ModuleInfo info in _moduleList)
			{
				if (String.Compare(name, info._moduleName, true) == 0)
				{
					return info;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the loaded PDB path for the module containing the address, or the image name
		/// when dbghelp reports no loaded PDB. Returns null when the module is unknown, its symbols
		/// are not loaded, or the query fails. The given address, not the module's base, is passed
		/// to SymGetModuleInfo64.
		/// </summary>
		public string GetSymbolFile(UInt32 moduleBaseAddress)
		{
			ModuleInfo moduleInfo = FindModule(moduleBaseAddress);

			if ((moduleInfo == null) || !moduleInfo._symLoaded)
			{
				return null;
			}

			IMAGEHLP_MODULE64 module = new IMAGEHLP_MODULE64();
			// dbghelp reads sizeOfStruct to learn which layout of the record the caller supplies.
			module.sizeOfStruct = Marshal.SizeOf(module);

			if (SymGetModuleInfo64(DEBUG_CURRENT_PROCESS, moduleBaseAddress, ref module))
			{
				if (module.loadedPdbName != String.Empty)
				{
					return module.loadedPdbName.ToString();
				}
				else
				{
					return module.imageName.ToString();
				}
			}

			return null;
		}
		#endregion

		#region Helper data structures
		/// <summary>
		/// Per-module registration record; _symLoaded is true only after a native symbol load for
		/// this module succeeded, and it is cleared on unload.
		/// </summary>
		private class ModuleInfo
		{
			public ModuleInfo(string moduleName, UInt32 baseAddress, UInt32 size, UInt32 timeStamp,
						Guid guid, uint age, string symPath)
			{
				_moduleName = moduleName;
				_baseAddress = baseAddress;
				_size = size;
				_timeStamp = timeStamp;
				_guid = guid;
				_age = age;
				_symPath = symPath;
				_symLoaded = false;
			}

			public UInt32	_baseAddress;
			public string	_moduleName;
			public UInt32	_size;
			public UInt32	_timeStamp;
			public Guid		_guid;
			public uint		_age;
			public string	_symPath;
			public bool		_symLoaded;
		}
		#endregion

		#region Constant definitions
		private const int MAX_PATH		= 260;
		/// <summary>
		/// dbghelp option flags that EnumerateSymbols sets or clears for the length of its
		/// enumeration.
		/// </summary>
		private const UInt32 SYMOPT_CASE_INSENSITIVE    = 0x00000001;
		private const UInt32 SYMOPT_AUTO_PUBLICS		= 0x00010000;

		/// <summary>
		/// Status DmWalkLoadedModules returns once every module has been visited; any other
		/// negative status is treated as an error.
		/// </summary>
		private const int XBDM_ENDOFLIST				= unchecked((int)0x82DA0104);
		/// <summary>
		/// Used both as the inline name buffer size in SYMBOL_INFO and as the maxNameLen passed to
		/// dbghelp, so the two stay in step.
		/// </summary>
		private const int MAX_SYM_NAME					= 2000;

		/// <summary>
		/// Process handle passed to every dbghelp call here.
		/// </summary>
		private const UInt32 DEBUG_CURRENT_PROCESS		= 0xF0F0F0F0;
		#endregion

		#region Member variables

		/// <summary>
		/// Holds ModuleInfo entries in registration order; LoadAllModules and UnloadAllModules
		/// empty it.
		/// </summary>
		private ArrayList		_moduleList;
		/// <summary>
		/// False while a registered module may still await its deferred load; set by
		/// EnsureSymbolsLoaded and LoadModule.
		/// </summary>
		private bool			_symbolLoaded	= false;
		private bool			_deferredLoading = true;
		#endregion

		#region Member properties
		/// <summary>
		/// Read by each LoadModule call and by EnsureSymbolsLoaded; turning it off after deferred
		/// registrations means those modules are never loaded by EnsureSymbolsLoaded.
		/// </summary>
		public bool DeferredLoading { get { return _deferredLoading; } set { _deferredLoading = value; } }
		#endregion
	}
}
