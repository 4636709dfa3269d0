/*
 * Builds a call-profile database from captured call-data entries and serves it to a three-pane
 * view. FunctionHeaderDatabase keeps one FunctionHeader per address, sorted so it can be
 * binary-searched. FunctionCallList holds FunctionCall records keyed by callee header and caller
 * header. FunctionCallDatabase.AddCounters folds each entry into three records: a per-callee
 * total, a caller/callee record that appears in both the callee's CalledByList and the caller's
 * CallsList, and a Totals row at address 0. FunctionSummary wraps the database for panes 0 (main),
 * 1 (called by) and 2 (calls), and ModuleList maps addresses to module ranges. Every
 * FunctionCallList shares one static header database, so an address always resolves to the same
 * header object, which is what the reference comparisons rely on.
 */
using System;
using System.Collections;

namespace talrolor
{
    /// <summary>

    /// The database of FunctionHeaders is sorted by function
    /// address and found with a binary search.

    /// </summary>

    public class FunctionHeaderDatabase : CollectionBase
    {

        // build a collection of FunctionHeaders,

        // and then a collection of FunctionCalls

        // from it.

        #region IComparers

        static private FindFunctionAddressComparer _finder = new FindFunctionAddressComparer();

        /// <summary>
        /// _sorter orders whole headers by Address for Sort, while _finder compares a header
        /// against a bare address key for BinarySearch.
        /// </summary>
        static private SortByFunctionAddressComparer _sorter = new SortByFunctionAddressComparer();

        /// <summary>
        /// ArrayList.BinarySearch calls this with a list element as x and the searched value as y,
        /// which is why the two arguments are cast to different types.
        /// </summary>
        internal class FindFunctionAddressComparer : IComparer
        {

            public int Compare(object x, object y)
            {
                uint addr1 = ((FunctionHeader)x).Address;
                // Unboxing needs y to be a boxed uint exactly; a boxed int would throw
                // InvalidCastException. FindFunctionHeader passes a uint, so the cast holds.
                uint addr2 = (uint)y;
                // uint.CompareTo gives the sign directly, so there is no subtraction that could
                // overflow for addresses far apart.
                return addr1.CompareTo(addr2);
            }
        }

        /// <summary>
        /// Compares two headers by address; this is the order that FindFunctionHeader's binary
        /// search assumes.
        /// </summary>
        internal class SortByFunctionAddressComparer : IComparer
        {

            public int Compare(object x, object y)
            {
                uint addr1 = ((FunctionHeader)x).Address;
                uint addr2 = ((FunctionHeader)y).Address;
                return addr1.CompareTo(addr2);
            }
        }


        #endregion



        /// <summary>
        /// Appends without checking for duplicates, then re-sorts the whole list so the binary
        /// search in FindFunctionHeader stays valid. Each insert therefore costs a full sort; Add
        /// is the entry point that prevents duplicates.
        /// </summary>
        internal FunctionHeader CreateFunctionHeader(uint address, string symName, string sourceFile, uint lineNumber)
        {
            FunctionHeader header = new FunctionHeader(address, symName, sourceFile, lineNumber);
            // List.Add goes through CollectionBase's insert hooks, while InnerList.Sort reorders
            // the same storage directly.
            List.Add(header);
            InnerList.Sort(_sorter);
            return header;
        }


        /// <summary>

        /// assume a sorted list of function headers

        /// </summary>

        /// <param name="address"></param>

        /// <returns></returns>

        internal FunctionHeader FindFunctionHeader(uint address)
        {
            // Returns the index of a matching header, or a negative number (the complement of the
            // insertion point) when there is none. For addresses [0x10, 0x20, 0x30], searching
            // 0x20 gives 1 and searching 0x25 gives ~2, which is -3.
            int index = InnerList.BinarySearch(address, _finder);

            if (index < 0)
            {
                return null;
            }
            // List and InnerList view the same elements, so the index from InnerList is valid
            // here.
            return (FunctionHeader)(List[index]);
        }

        /// <summary>

        /// public interface

        /// </summary>

        /// <param name="address"></param>

        /// <returns></returns>

        public FunctionHeader Add(uint address, string symName, string sourceFile, uint lineNumber)
        {
            // Find-or-create: a second Add for an address that is already present returns the
            // first header and ignores the new name, file and line. Adding 0x400 as "f" and later
            // as "g" leaves the name "f".
            FunctionHeader hdr = FindFunctionHeader(address);
            if (hdr == null)
            {
                hdr = CreateFunctionHeader(address, symName, sourceFile, lineNumber);
            }
            return hdr;
        }

        /// <summary>

        /// indexed access to FunctionHeaders

        /// </summary>

        /// <param name="index"></param>

        /// <returns></returns>

        public FunctionHeader this[int index]
        {
            get
            {
                // Index order is address order, unless Sort has since been called with another
                // comparer.
                return (FunctionHeader)(List[index]);
            }
        }

    
        /// <summary>

        /// since this is from a Collection the

        /// sort with a particular comparer is

        /// relevant only for that collection.

        /// like function headers might need one

        /// sort order and the function calls

        /// a different one.

        /// </summary>

        /// <param name="comparer"></param>

        public void Sort(IComparer comparer)
        {
            // Replaces the address order in place. FindFunctionHeader needs address order, and
            // that order only comes back when the next CreateFunctionHeader re-sorts with _sorter.
            InnerList.Sort(comparer);
        }



    }

    /// <summary>

    /// how to create/find/sort function headers

    /// </summary>

    public class FunctionHeader
    {

        protected string _name;

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned; AddCounters uses
        /// that null to decide when to resolve the module name.
        /// </summary>
        protected string _module;

        protected string _sourceFile;

        protected uint _lineNumber;

        /// <summary>
        /// Only a getter exposes this, so a header's sort key cannot change once it sits in the
        /// sorted database.
        /// </summary>
        protected uint _address;

        /// <summary>
        /// Module is left null here.
        /// </summary>
        public FunctionHeader(uint address, string symbolName, string sourceFile, uint lineNumber)
        {
            _address = address;
            _name = symbolName;
            _sourceFile = sourceFile;
            _lineNumber = lineNumber;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Module
        {
            get { return _module; }
            set { _module = value; }
        }

        public string SourceFileName
        {
            get { return _sourceFile; }
            set { _sourceFile = value; }
        }

        public uint LineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }
 

        /// <summary>
        /// Read-only because both the header database and the call lists are ordered and searched
        /// by this value.
        /// </summary>
        public uint Address
        {
            get { return _address; }
        }
        
    }

    /// <summary>

    /// probably a way to use a standard dot net container like a Pair

    /// </summary>

    public class FunctionHeaderPair
    {
        /// <summary>
        /// p1 holds the callee header and p2 the caller header (null for top-level).
        /// FunctionCallList uses the pair as the key in its binary search.
        /// </summary>
        public FunctionHeader p1;
        public FunctionHeader p2;
    }


    /// <summary>
    /// Accumulates, for one FunctionCall, the call count, inclusive time, time spent in callees,
    /// and up to five extra counters split the same way.
    /// </summary>
    public class FunctionCounters
    {

        protected uint _calls;

        protected UInt64 _inclusiveTime;

        protected UInt64 _callOutTime;

        /// <summary>
        /// Sizes both extras arrays, so valid indices run 0 to 4; index 5 or more throws
        /// IndexOutOfRangeException.
        /// </summary>
        private const uint maxExtras = 5;

        protected uint[] _inclusiveExtras;

        protected uint[] _callOutExtras;

        public FunctionCounters()
        {
            _inclusiveExtras = new uint[maxExtras];
            _callOutExtras = new uint[maxExtras];
        }


        public uint Calls
        {
            get { return _calls; }
            set { _calls = value; }
        }

        public UInt64 InclusiveTime
        {
            get { return _inclusiveTime; }
            set { _inclusiveTime = value; }
        }

        public UInt64 CallOutTime
        {
            get { return _callOutTime; }
            set { _callOutTime = value; }
        }

        /// <summary>
        /// Derived on each read as inclusive minus call-out: 100 inclusive with 30 call-out gives
        /// 70. The values are unsigned, so in an unchecked context a call-out larger than inclusive
        /// wraps to a very large number instead of going negative.
        /// </summary>
        public UInt64 ExclusiveTime
        {
            get { return _inclusiveTime - _callOutTime; }
        }


        /// <summary>
        /// The index is uint, so a negative value cannot arrive; only indices of 5 or more fall
        /// outside the array.
        /// </summary>
        public void SetCallOutExtras(uint index, uint value)
        {
            _callOutExtras[index] = value;
        }
        public uint GetCallOutExtras(uint index)
        {
            return _callOutExtras[index];
        }
        public void SetInclusiveExtras(uint index, uint value)
        {
            _inclusiveExtras[index] = value;
        }
        public uint GetInclusiveExtras(uint index)
        {
            return _inclusiveExtras[index];
        }
        /// <summary>
        /// Same inclusive-minus-call-out split as ExclusiveTime, applied per extra counter, with
        /// the same unsigned wrap-around.
        /// </summary>
        public uint GetExclusiveExtras(uint index)
        {
            return _inclusiveExtras[index] - _callOutExtras[index];
        }
    }

    /// <summary>

    /// each function can have mulitple callers

    /// each has its own FunctionCall object

    /// </summary>

    public class FunctionCall
    {

        private const uint maxExtras = 5;

        /// <summary>
        /// Header of the function whose statistics this record holds.
        /// </summary>
        protected FunctionHeader _functionHeader;

        /// <summary>
        /// Null for a per-function total in the main list; non-null for the caller/callee records
        /// shared by CalledByList and CallsList.
        /// </summary>
        protected FunctionHeader _caller;

        protected FunctionCounters _counters;

        // the functions called by this one

        protected FunctionCallList _callsList;

        // the callers of this function

        protected FunctionCallList _calledByList;

        /// <summary>
        /// Bit set OR-ed together from every entry folded into this record; Comment turns it into
        /// text.
        /// </summary>
        protected uint _flags;

        /// <summary>
        /// Each record starts with its own empty lists and zeroed counters.
        /// </summary>
        public FunctionCall(FunctionHeader functionHeader, FunctionHeader caller)
        {
            _functionHeader = functionHeader;
            _caller = caller;
            _callsList = new FunctionCallList();
            _calledByList = new FunctionCallList();
            _counters = new FunctionCounters();
        }

        public FunctionHeader Header
        {
            get { return _functionHeader; }
        }

        public FunctionHeader CallerHeader
        {
            get { return _caller; }
        }

        public FunctionCallList CallsList
        {
            get { return _callsList; }
        }
        
        public FunctionCallList CalledByList
        {
            get { return _calledByList; }
        }

        public FunctionCounters Counters
        {
            get { return _counters; }
        }

        public uint Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        /// <summary>
        /// Builds text from the flag bits in the fixed order 8, 2, 1, 4, 16, joining the parts with
        /// the resource separator. Flags 0 gives an empty string. Flags 42 (32+8+2) gives strIdDpc,
        /// separator, strIdNoEnd, separator, then "32" for the leftover bit.
        /// </summary>
        public string Comment
        {
            get
            {
                string s = string.Empty;
                // Only placed between parts, hence the empty-string checks before each later part.
                string separater = GlobalData.GetString("strIdSeparater");
                
                uint temp = Flags;

                if ((temp & 8u) != 0)
                {
                    // Each recognised bit is cleared so that the final check sees only
                    // unrecognised bits.
                    temp &= ~8u;
                    s += GlobalData.GetString("strIdDpc");
                }

                if ((temp & 2u) != 0)
                {
                    temp &= ~2u;
                    if (s != string.Empty)
                    {
                        s += separater;
                    }
                    s += GlobalData.GetString("strIdNoEnd");
                }

                if ((temp & 1u) != 0)
                {
                    temp &= ~1u;
                    if (s != string.Empty)
                    {
                        s += separater;
                    }
                    s += GlobalData.GetString("strIdNoBegin");
                }
                
                if ((temp & 4u) != 0)
                {
                    temp &= ~4u;
                    if (s != string.Empty)
                    {
                        s += separater;
                    }
                    s += GlobalData.GetString("strIdCallback");
                }

                if ((temp & 16u) != 0)
                {
                    temp &= ~16u;
                    if (s != string.Empty)
                    {
                        s += separater;
                    }
                    s += GlobalData.GetString("strIdRecursive");
                }

                // Any remaining bits are shown together as one decimal number rather than being
                // dropped.
                if (temp != 0)
                {
                    if (s != string.Empty)
                    {
                        s += separater;
                    }
                    s += temp.ToString();
                }
                return s;
            }
        }
    }


    /// <summary>

    /// for individual function call to have a list of callsList

    /// </summary>

    public class FunctionCallList : CollectionBase
    {
        /// <summary>
        /// Static, so every FunctionCallList shares this one database: each call's CallsList and
        /// CalledByList, and every FunctionCallDatabase. The same address therefore always yields
        /// the same header object, and header equality in this code is reference equality.
        /// </summary>
        static protected FunctionHeaderDatabase _headerDatabase = new FunctionHeaderDatabase();

        /// <summary>
        /// One shared key object; FindFunctionCall overwrites both fields before every search.
        /// </summary>
        static protected FunctionHeaderPair _searchPair = new FunctionHeaderPair();


        /// <summary>
        /// Linear scan by reference equality on both headers, so it works whatever order the list
        /// was sorted into. The out index is the match's position, or Count when nothing matches:
        /// with three non-matching items it returns null with index 3.
        /// </summary>
        public FunctionCall FindFunctionCallUnsorted(FunctionHeader header, FunctionHeader caller, out int index)
        {
            index = 0;
            foreach (object obj in InnerList)
            {

                FunctionCall call = (FunctionCall)obj;
                if ((call.Header == header) && (call.CallerHeader == caller))
                {
                    return call;
                }
                index++;
            }
            return null;
        }

        #region IComparers

        static private FindFunctionAddressComparer _finder = new FindFunctionAddressComparer();

        static private SortByFunctionAddressComparer _sorter = new SortByFunctionAddressComparer();

        /// <summary>
        /// BinarySearch passes a FunctionCall element as x and the FunctionHeaderPair key as y.
        /// Ordering is by callee address, then by caller address.
        /// </summary>
        internal class FindFunctionAddressComparer : IComparer
        {

            public int Compare(object x, object y)
            {
                // If either side lacks a caller, only the callee addresses decide. A key with a
                // null caller therefore matches any record for that callee. The lists built by
                // AddCounters hold either all-null callers (the main list) or all non-null callers
                // (CalledByList and CallsList).
                if (((FunctionCall)x).CallerHeader == null || ((FunctionHeaderPair)y).p2 == null)
                {
                    // one of the functions is at the top leve where the caller header is null
                    uint addr1 = ((FunctionCall)x).Header.Address;
                    uint addr2 = ((FunctionHeaderPair)y).p1.Address;
                    return addr1.CompareTo(addr2);
                }
                else
                {
                    // both called from some other function

                    uint call1Addr = ((FunctionCall)x).Header.Address;
                    uint headerAddr = ((FunctionHeaderPair)y).p1.Address;

                    uint callerAddr = ((FunctionCall)x).CallerHeader.Address;
                    uint headerCallerAddr = ((FunctionHeaderPair)y).p2.Address;


                    // Equal callees fall back to the caller address: element (0x400, 0x100)
                    // against key (0x400, 0x200) compares 0x100 with 0x200 and returns negative.
                    if (call1Addr == headerAddr)
                    {
                        return callerAddr.CompareTo(headerCallerAddr);
                    }
                    else
                    {
                        return call1Addr.CompareTo(headerAddr);
                    }
                }
            }
        }

        /// <summary>
        /// Same ordering as the finder but between two records; CreateFunctionCall and
        /// AddFunctionCallObject keep the list in this order so FindFunctionCall can binary-search
        /// it.
        /// </summary>
        internal class SortByFunctionAddressComparer : IComparer
        {

            public int Compare(object x, object y)
            {
                // A null-caller record ties with every record for the same callee, so ties are
                // broken by caller only when both callers exist.
                if (((FunctionCall)x).CallerHeader == null || ((FunctionCall)y).CallerHeader == null)
                {
                    // one of the functions is at the top leve where the caller header is null

                    uint addr1 = ((FunctionCall)x).Header.Address;
                    uint addr2 = ((FunctionCall)y).Header.Address;
                    return addr1.CompareTo(addr2);
                }
                else
                {
                    // both called from some other function

                    uint call1Addr = ((FunctionCall)x).Header.Address;
                    uint callerAddr = ((FunctionCall)x).CallerHeader.Address;

                    uint call2Addr = ((FunctionCall)y).Header.Address;
                    uint callerCallerAddr = ((FunctionCall)y).CallerHeader.Address;


                    if (call1Addr == call2Addr)
                    {
                        return callerAddr.CompareTo(callerCallerAddr);
                    }
                    else
                    {
                        return call1Addr.CompareTo(call2Addr);
                    }
                }
            }
        }
        #endregion




        //add a function call to the database

        public FunctionCall CreateFunctionCall(FunctionHeader header, FunctionHeader caller)
        {
            // No duplicate check; GetFunctionCall does the find-or-create. The full re-sort after
            // each insert restores the order that FindFunctionCall requires.
            FunctionCall call = new FunctionCall(header, caller);
            List.Add(call);
            InnerList.Sort(_sorter);
            return call;
        }

        public FunctionCall FindFunctionCall(FunctionHeader header, FunctionHeader caller)
        {
            // The shared static pair is reused as the search key instead of allocating a new one
            // on every lookup.
            _searchPair.p1 = header;
            _searchPair.p2 = caller;
            // Valid only while the list is in _sorter order. If several records compare equal, any
            // one of them may be returned.
            int index = InnerList.BinarySearch(_searchPair, _finder);

            if (index < 0)
            {
                return null;
            }
            return (FunctionCall)(List[index]);
        }

        /// <summary>

        /// public interface

        /// </summary>

        /// <param name="header"></param>

        /// <param name="caller"></param>

        /// <returns></returns>

        public FunctionCall GetFunctionCall(FunctionHeader header, FunctionHeader caller)
        {

            // A null header returns null without creating anything. AddCounters relies on this: a
            // top-level entry's null caller yields a null calling record.
            if (header == null)
            {
                return null;
            }

            // Find-or-create, so each (header, caller) pair gets at most one record through this
            // path.
            FunctionCall fc = FindFunctionCall(header, caller);
            if (fc == null)
            {
                fc = CreateFunctionCall(header, caller);
            }
            return fc;
        }

        /// <summary>

        /// brute force way to add call objects

        /// for all the sorted windows.

        /// </summary>

        /// <param name="call"></param>

        public void AddFunctionCallObject(FunctionCall call)
        {
            // Inserts an existing record instead of creating one. AddCounters uses this to put the
            // same object into the callee's CalledByList and the caller's CallsList, so counters
            // added to it show in both panes.
            List.Add(call);
            InnerList.Sort(_sorter);
        }

        /// <summary>

        /// public interface to get header from the static container

        /// </summary>

        /// <param name="address"></param>

        /// <param name="symName"></param>

        /// <param name="sourceFile"></param>

        /// <param name="lineNumber"></param>

        /// <returns></returns>

        public FunctionHeader GetHeader(uint address, string symName, string sourceFile, uint lineNumber)
        {
            // Goes to the shared static database, so the first registration of an address fixes
            // its symbol, file and line for all lists.
            return _headerDatabase.Add(address, symName, sourceFile, lineNumber);
        }


        public FunctionCall this[int index]
        {
            get
            {
                return (FunctionCall)(List[index]);
            }
        }

        /// <summary>

        /// since this is from a Collection the

        /// sort with a particular comparer is

        /// relevant only for that collection.

        /// like function headers might need one

        /// sort order and the function calls

        /// a different one.

        /// </summary>

        /// <param name="comparer"></param>

        public void Sort(IComparer comparer)
        {
            // Sorting in place replaces the address order that FindFunctionCall and
            // CreateFunctionCall depend on. Searching this list afterwards requires address order
            // to be restored first, for example by the next insert's re-sort.
            InnerList.Sort(comparer);
        }

    }


    /// <summary>

    /// owns the list of all function calls.

    /// 

    /// used like a container for building up the final

    /// list of functions and their total times

    /// </summary>

    public class FunctionCallDatabase : FunctionCallList
    {
        
        /// <summary>
        /// Set at the end of AddCounters to the Totals row's accumulated time.
        /// </summary>
        protected UInt64 _totalTime;

        public UInt64 TotalTime
        {
            get { return _totalTime; }
            set { _totalTime = value; }
        }

        /// <summary>

        /// adds the captured call data entries to the database

        /// </summary>

        /// <param name="entryList"></param>
        
        public void AddCounters(talrolorDoc ownerDoc, CallDataEntryList entryList)
        {
            //
            //  Adding a total function for the whole load.
            //
            FunctionHeader Total = GetHeader(0, "----== Totals ==----", "",0);
            // Gives the Totals header a non-null module, so it is never resolved through
            // ownerDoc.GetModuleName. Address 0 is the Totals key; because GetHeader is
            // find-or-create, a header already registered at 0 would be reused with its existing
            // name.
            Total.Module = "";
            // The Totals row is a null-caller record in this main list, so it is listed, sorted
            // and shown like any function total.
            FunctionCall TotalCall = GetFunctionCall(Total, null);
            
            // add all the call data into the total function call

            foreach (CallDataEntry entry in entryList)
            {
                // Context-switch entries are skipped entirely and add no calls, time or counters
                // anywhere.
                if (entry.CallType != CallDataEntry.EntryTypes.ContextSwitch)
                {
                    uint CalleeAddress, CallerAddress;
                    string CalledModule, CallingModule, CalledSymbol, CallingSymbol;
                    uint CalledLineNo, CallingLineNo;

                    // Callee and caller addresses are each resolved through the owner document
                    // into a symbol, module and line.
                    CalleeAddress = entry.Callee;
                    CallerAddress = entry.Caller;

                    //these get asm info

                    CalledSymbol = ownerDoc.GetSymbol(CalleeAddress, out CalledModule, out CalledLineNo);
                    CallingSymbol = ownerDoc.GetSymbol(CallerAddress, out CallingModule, out CallingLineNo);

                    // create or find a previous call entry from the caller

                    FunctionHeader header, caller;

                    // The module value returned by GetSymbol is passed in GetHeader's sourceFile
                    // position, so it becomes the header's SourceFileName. Module is filled
                    // separately at the end of the loop.
                    header = GetHeader(CalleeAddress, CalledSymbol, CalledModule, CalledLineNo);

                    // A caller address of 0 marks a top-level entry. With no caller header, no
                    // caller total and no caller/callee record are made for it.
                    if (entry.Caller == 0)
                    {
                        caller = null;
                    }
                    else
                    {
                        caller = GetHeader(CallerAddress, CallingSymbol, CallingModule, CallingLineNo);
                    }

                    //total items
                    FunctionCall called = GetFunctionCall(header, null);
                    // Null when caller is null. Otherwise this creates a main-list row for the
                    // caller even if the caller never appears as a callee, in which case its
                    // counters stay zero.
                    FunctionCall calling = GetFunctionCall(caller, null);

                    //tightly connected items


                    // to make an inverted function call list
                    FunctionCall inverted = (caller == null) ? null : called.CalledByList.FindFunctionCall(header, caller);


                    // calling is non-null exactly when caller is. The record is made once per pair
                    // and then shared: the callee's CalledByList owns it and the caller's
                    // CallsList refers to the same object.
                    if ((calling != null) && (inverted == null))
                    {
                        // the call tree is stored in the called function
                        inverted = called.CalledByList.CreateFunctionCall(header, caller);
                        calling.CallsList.AddFunctionCallObject(inverted);
                    }
                    
                    // set the call count for the outermost function, and 

                    called.Counters.Calls += entry.CallIns;

                    called.Counters.InclusiveTime += entry.TotalTime;

                    called.Counters.CallOutTime += entry.CallOutTime;

                    // Flags are OR-ed, so a bit seen in any entry stays set on the row.
                    called.Flags |= entry.Flags;

                    // set the counter for the overall function
                    // the Totals list is going to have the same statistics as the cuttentFunction list
                    // in the ptptview charts
                    TotalCall.Counters.Calls = 1;

                    // Totals add each entry's exclusive time so nested time is not counted twice.
                    // Entry A with inclusive 100 and call-out 40, plus entry B called by A with
                    // inclusive 40 and call-out 0, gives 60 + 40 = 100, not 140.
                    TotalCall.Counters.InclusiveTime += (entry.TotalTime - entry.CallOutTime);

                    // Null for top-level entries, which have no caller/callee record to update.
                    if (inverted != null)
                    {
                        inverted.Counters.Calls += entry.CallIns;

                        inverted.Counters.InclusiveTime += entry.TotalTime;

                        inverted.Counters.CallOutTime += entry.CallOutTime;
                        inverted.Flags |= entry.Flags;
                    }

                    // Runs once per extra counter in the entry. A length above FunctionCounters'
                    // five slots would throw, and CallOutCounters must be at least as long as
                    // TotalCounters.
                    for (uint index = 0; index < entry.TotalCounters.Length; index++)
                    {

                        // The callee total accumulates inclusive and call-out extras separately,
                        // and GetExclusiveExtras later takes their difference.
                        called.Counters.SetInclusiveExtras(index, entry.TotalCounters[index] + called.Counters.GetInclusiveExtras(index));

                        called.Counters.SetCallOutExtras(index, entry.CallOutCounters[index] + called.Counters.GetCallOutExtras(index));

                        // the Totals list is going to have the same statistics as the cuttentFunction list
                        // in the ptptview charts

                        TotalCall.Counters.SetInclusiveExtras(index, entry.TotalCounters[index] + TotalCall.Counters.GetInclusiveExtras(index) - entry.CallOutCounters[index]);

                        if (inverted != null)
                        {

                            inverted.Counters.SetInclusiveExtras(index, entry.TotalCounters[index] + inverted.Counters.GetInclusiveExtras(index));

                            inverted.Counters.SetCallOutExtras(index, entry.CallOutCounters[index] + inverted.Counters.GetCallOutExtras(index));

                        }
                    }

                    // Modules are resolved lazily, once per shared header, the first time that
                    // header is seen as a callee. Caller-only headers keep a null Module.
                    if (header.Module == null)
                    {
                        header.Module = ownerDoc.GetModuleName(header.Address);
                    }
                }
            }
            // Calling AddCounters again on the same database finds the same Totals row and keeps
            // accumulating, so this becomes the running sum.
            _totalTime = TotalCall.Counters.InclusiveTime;
        }

    }


    /// <summary>

    /// probably this interface should own the counter database

    /// that is in the talrolorView object

    /// </summary>

    public class FunctionSummary
    {
        /// <summary>
        /// These values are the frame numbers used by every method below: 0 main, 1 called-by, 2
        /// calls.
        /// </summary>
        public enum Pane { MAIN = 0, CALLEDBY = 1, CALLS = 2 }

        /// <summary>
        /// The numeric values 0 to 19 line up with ToString's subIndex cases, and the sorter
        /// derives counter indices from offsets in this order. Reordering members changes both.
        /// InclusiveExtra2 is 12 and ExclusiveExtra5 is 19.
        /// </summary>
        public enum SortKey
        {
            Name,
            Module,
            Calls,
            Inclusive,
            Exclusive,
            PercentInclusive,
            PercentExclusive,
            InclusivePerCall,
            ExclusivePerCall,
            Comment,
            InclusiveExtra0,
            ExclusiveExtra0,
            InclusiveExtra2,
            ExclusiveExtra2,
            InclusiveExtra3,
            ExclusiveExtra3,
            InclusiveExtra4,
            ExclusiveExtra4,
            InclusiveExtra5,
            ExclusiveExtra5,
            Max
        }

        /// <summary>

        /// deal with the appropriately sorted collections

        /// </summary>

        /// <param name="frame"></param>



        public int SetButterflyFunction(int frame, int index)
        {
            // Receives the clicked function's main-list position from FindFunctionCallUnsorted and
            // becomes the return value.
            int temp;
            FunctionCallList funcList;
            // Panes 1 and 2 are only available after a previous call has set them; before that,
            // and for any other frame number, the method returns -1.
            if (frame == 0)
            {
                funcList = _mainList;
            }
            else if ((frame == 1) && (_calledByList != null))
            {
                funcList = _calledByList;
            }
            else if ((frame == 2) && (_callsList != null))
            {
                funcList = _callsList;
            }
            else
            {
                return -1;
            }

            // we need the header that shows up in the main list
            // and that depends on if we are showing let or right button click

            FunctionCall lhsfc = funcList[index];

            FunctionHeader hdr;

            // In the called-by pane each row stands for a caller, so the caller header is the
            // function to focus on; in the other panes it is the row's own function.
            if (frame == 1)
            {
                hdr = lhsfc.CallerHeader;
            }
            else
            {
                hdr = lhsfc.Header;
            }


            // now set the two new butterfly lists
            FunctionCall fc = _mainList.FindFunctionCallUnsorted(hdr, null, out temp);
            
            // Happens for a header without a main-list total row; a top-level row in the called-by
            // pane also leads here, because its CallerHeader is null.
            if (fc == null)
            {
                return -1;
            }

            // The side panes now refer to the lists stored inside that main-list record, not
            // copies, so sorting a pane reorders the record's own list.
            _callsList = fc.CallsList;

            _calledByList = fc.CalledByList;

            // Returns the function's position in the main list so the view can select that row.
            return temp;
            
        }

        /// <summary>
        /// Returns 0 for a pane that has not been set yet and for any unknown frame number.
        /// </summary>
        public int Count(int frame)
        {
            if (frame == 0)
            {
                return _mainList.Count;
            }
            else if ((frame == 1) && (_calledByList != null))
            {
                return _calledByList.Count;
            }
            else if ((frame == 2) && (_callsList != null))
            {
                return _callsList.Count;
            }
            return 0;
        }

        
        public ulong TotalTime
        {
            get { return _totalTime; }
            set { _totalTime = value; }
        }

        /// <summary>
        /// Empties only the main list; the side-pane references, _totalTime and the shared static
        /// header database stay as they are.
        /// </summary>
        public void Clear()
        {
            _mainList.Clear();
        }

        /// <summary>
        /// Copies the sort settings and the document's display options into the shared sorter, then
        /// sorts the chosen list in place. An unset pane or unknown frame is ignored.
        /// </summary>
        public void Sort(int frame, SortKey key, System.Windows.Forms.SortOrder order)
        {
            //
            // pass the sort info to the interface class
            //
            _sorter.SortOrder = order;
            _sorter.SortKey = key;
            _sorter.ShowPercentages = _ownerDoc.ShowPercentages;
            _sorter.InstructionsInExtra0 = _ownerDoc.InstructionsInExtra0;

            // sort the list that is passed to us based
            // on frame

            FunctionCallList funcList;
            if (frame == 0)
            {
                funcList = _mainList;
            }
            else if ((frame == 1) && (_calledByList != null))
            {
                funcList = _calledByList;
            }
            else if ((frame == 2) && (_callsList != null))
            {
                funcList = _callsList;
            }
            else
            {
                return;
            }
            // Sorting the main list or a pane replaces the address order that FindFunctionCall
            // needs, which matters if AddCounters later searches the same lists.
            funcList.Sort(_sorter);
        }

        /// <summary>
        /// Returns the header a row stands for, the caller header in pane 1 and the row's own
        /// header otherwise, or null for an unavailable pane.
        /// </summary>
        public FunctionHeader GetFunctionHeaderFromIndex(int frame, int index)
        {
            FunctionCallList funcList;
            if (frame == 0)
            {
                funcList = _mainList;
            }
            else if ((frame == 1) && (_calledByList != null))
            {
                funcList = _calledByList;
            }
            else if ((frame == 2) && (_callsList != null))
            {
                funcList = _callsList;
            }
            else
            {
                return null;
            }

            FunctionCall call = funcList[index];

            FunctionHeader hdr;

            if (frame == 1)
            {
                hdr = call.CallerHeader;
            }
            else
            {
                hdr = call.Header;
            }
            return hdr;
        }

        public int GetIndexFromFunctionHeader(int frame, FunctionHeader hdr)
        {
            FunctionCallList funcList;
            if (frame == 0)
            {
                funcList = _mainList;
            }
            else if ((frame == 1) && (_calledByList != null))
            {
                funcList = _calledByList;
            }
            else if ((frame == 2) && (_callsList != null))
            {
                funcList = _callsList;
            }
            else
            {
                return -1;
            }

            // Linear search by header reference, so it works in any sort order; returns -1 when
            // the header is not in the pane.
            for (int index = 0; index < funcList.Count; index++)
            {
                if (frame == 1)
                {
                    if (funcList[index].CallerHeader == hdr)
                    {
                        return index;
                    }
                }
                else
                {
                    if (funcList[index].Header == hdr)
                    {
                        return index;
                    }
                }
            }
            return -1;
        }

        public string GetFunctionDescription(int frame, int index)
        {

            FunctionCallList funcList;
            if (frame == 0)
            {
                funcList = _mainList;
            }
            else if ((frame == 1) && (_calledByList != null))
            {
                funcList = _calledByList;
            }
            else if ((frame == 2) && (_callsList != null))
            {
                funcList = _callsList;
            }
            else
            {
                return "";
            }

            FunctionCall call = funcList[index];
            FunctionHeader hdr;

            if (frame == 1)
            {
                hdr = call.CallerHeader;
            }
            else
            {
                hdr = call.Header;
            }

            return hdr.Name + ":   " + hdr.SourceFileName + "(" + hdr.LineNumber + ")" + "   address: 0x" + hdr.Address.ToString("x");
        }

        public uint GetLineNumber(int frame, int index)
        {

            FunctionCallList funcList;
            if (frame == 0)
            {
                funcList = _mainList;
            }
            else if ((frame == 1) && (_calledByList != null))
            {
                funcList = _calledByList;
            }
            else if ((frame == 2) && (_callsList != null))
            {
                funcList = _callsList;
            }
            else
            {
                // 0 is also returned for an unavailable pane, so it cannot be told apart from a
                // header whose line is 0.
                return 0;
            }

            FunctionCall call = funcList[index];
            FunctionHeader hdr;

            if (frame == 1)
            {
                hdr = call.CallerHeader;
            }
            else
            {
                hdr = call.Header;
            }

            return hdr.LineNumber;
        }

        public string GetFileName(int frame, int index)
        {

            FunctionCallList funcList;
            if (frame == 0)
            {
                funcList = _mainList;
            }
            else if ((frame == 1) && (_calledByList != null))
            {
                funcList = _calledByList;
            }

            else if ((frame == 2) && (_callsList != null))
            {
                funcList = _callsList;
            }
            else
            {
                return "";
            }

            FunctionCall call = funcList[index];
            FunctionHeader hdr;

            if (frame == 1)
            {
                hdr = call.CallerHeader;
            }
            else
            {
                hdr = call.Header;
            }

            // Holds whatever AddCounters passed in the sourceFile position of GetHeader.
            return hdr.SourceFileName;
        }

        /// <summary>

        /// once installed in a list, call data does not change

        /// </summary>

        /// <param name="entryList"></param>

         public void Add(CallDataEntryList entryList)
        {
            // Builds or extends the main database from the entries, then copies its total time for
            // the percentage columns.
            _mainList.AddCounters(_ownerDoc, entryList);

            _totalTime = _mainList.TotalTime;
        }

       /// <summary>

        /// this is the indexed interface needed by the virtual listview control for high speed

        /// </summary>

        /// <param name="index"></param>

        /// <returns></returns>


        public FunctionCall this[int index]
        {
            // Indexes the main list only; side-pane cells go through ToString with a frame number.
            get
            {
                return _mainList[index];
            }
        }

        public string ToHeaderString(int headerIndex)
        {
            // Builds the resource key from the column number: header index 3 looks up
            // "strIdExportHeader3".
            return GlobalData.GetString("strIdExportHeader" + headerIndex.ToString());
        }

       /// <summary>

        /// this function customizes the output display

        /// in the CUV, which is composed of this and other containers

        /// </summary>

        /// <param name="index"></param>

        /// <returns></returns>

        public string ToString(int frame, int index, int subIndex)
        {
            // Returns an empty string for an unavailable pane, and null for a subIndex outside 0
            // to 19.
            FunctionCallList funcList;
            if (frame == 0)
            {
                funcList = _mainList;
            }
            else if ((frame == 1) && (_calledByList != null))
            {
                funcList = _calledByList;
            }
            else if ((frame == 2) && (_callsList != null))
            {
                funcList = _callsList;
            }
            else
            {
                return "";
            }

            FunctionCall call = funcList[index];

            bool percent = _ownerDoc.ShowPercentages;

            switch (subIndex)
            {
                case 0:
                    if (frame == 1)
                    {
                        // Name and module columns are resolved through the owner document on every
                        // call, not read from the stored header fields.
                        return _ownerDoc.GetSymbol(call.CallerHeader.Address);
                    }
                    else
                    {
                        return _ownerDoc.GetSymbol(call.Header.Address);
                    }
                case 1:
                    if (frame == 1)
                    {
                        return _ownerDoc.GetModuleName(call.CallerHeader.Address);
                    }
                    else
                    {
                        return _ownerDoc.GetModuleName(call.Header.Address);
                    }
                case 2:
                    return call.Counters.Calls.ToString();
                case 3:
                    return call.Counters.InclusiveTime.ToString();
                case 4:
                    return call.Counters.ExclusiveTime.ToString();
                case 5:
                    // Double division by TotalTime: 250 out of 1000 gives 0.25, shown by "P" as
                    // 25.00% in the current culture's format. A zero total yields NaN or infinity
                    // instead of an exception.
                    return ((double)(call.Counters.InclusiveTime) / (double)(TotalTime)).ToString("P");
                case 6:
                    return ((double)(call.Counters.ExclusiveTime) / (double)(TotalTime)).ToString("P");
                case 7:
                    // Integer division by zero would throw, so with no recorded calls the plain
                    // total is shown instead of a per-call average.
                    if (call.Counters.Calls == 0)
                    {
                        return call.Counters.InclusiveTime.ToString();
                    }

                    else
                    {
                        // Unsigned integer division truncates: 1000 over 3 calls shows 333.
                        return (call.Counters.InclusiveTime / call.Counters.Calls).ToString();
                    }
                case 8:
                    if (call.Counters.Calls == 0)
                    {
                        return call.Counters.ExclusiveTime.ToString();
                    }
                    else
                    {
                        return (call.Counters.ExclusiveTime / call.Counters.Calls).ToString();
                    }
                case 9:
                    return call.Comment;
                case 10: // inclusive extra 0
                    // In percentage mode extra 0 is shown as a ratio to inclusive time, with three
                    // decimals when the document sets InstructionsInExtra0 and as a percentage
                    // otherwise.
                    if (percent)
                    {
                        if (_ownerDoc.InstructionsInExtra0)
                            return ((double)(call.Counters.GetInclusiveExtras(0)) / call.Counters.InclusiveTime).ToString("N3");
                        else
                            return ((double)(call.Counters.GetInclusiveExtras(0)) / call.Counters.InclusiveTime).ToString("P");
                    }
                    else
                        return call.Counters.GetInclusiveExtras(0).ToString();
                case 11: // exclusive extra 0
                    if (percent)
                    {
                        if (_ownerDoc.InstructionsInExtra0)
                            return ((double)(call.Counters.GetExclusiveExtras(0)) / call.Counters.ExclusiveTime).ToString("N3");
                        else
                            return ((double)(call.Counters.GetExclusiveExtras(0)) / call.Counters.ExclusiveTime).ToString("P");
                    }
                    else
                        return call.Counters.GetExclusiveExtras(0).ToString();
               // even number are inclusive and odd are exclusive
                case 12:
                case 14:
                case 16:
                case 18:
                    if (percent)
                    {
                        // Maps the column to a counter index: 12 gives 1, 14 gives 2, 16 gives 3,
                        // 18 gives 4. With InstructionsInExtra0 the ratio is taken against extra 0
                        // instead of time.
                        int valueIndex = (subIndex - 10) / 2;
                        if (_ownerDoc.InstructionsInExtra0)
                            return ((double)(call.Counters.GetInclusiveExtras((uint)valueIndex)) / call.Counters.GetInclusiveExtras(0)).ToString("p");
                        else
                            return ((double)(call.Counters.GetInclusiveExtras((uint)valueIndex)) / call.Counters.InclusiveTime).ToString("p");
                    }
                    else
                        return call.Counters.GetInclusiveExtras((uint)((subIndex - 10) / 2)).ToString();
                case 13:
                case 15:
                case 17:
                case 19:
                    if (percent)
                    {
                        // Odd columns map the same way from 11: 13 gives 1 and 19 gives 4, and the
                        // exclusive values are divided by exclusive extra 0 or exclusive time.
                        int valueIndex = (subIndex - 11) / 2;
                        if (_ownerDoc.InstructionsInExtra0)
                            return ((double)(call.Counters.GetExclusiveExtras((uint)valueIndex)) / call.Counters.GetExclusiveExtras(0)).ToString("P");
                        else
                            return ((double)(call.Counters.GetExclusiveExtras((uint)valueIndex)) / call.Counters.ExclusiveTime).ToString("P");
                    }
                    else
                        return call.Counters.GetExclusiveExtras((uint)((subIndex - 11) / 2)).ToString();
                default:
                    return null;
            }
        }




        /// <summary>

        /// this is the interface to the MS IComparer interface

        /// there is a need to precompute some percentages for

        /// large performance counters, but the basic alternative

        /// is to recompute fractions for all such counters on

        /// each swap ... or one could just suck it up and recompute

        /// whenever some function is called.

        /// </summary>

        public class FunctionSummarySorter : IComparer
        {
            /// <summary>
            /// Defaults to ascending by exclusive time until FunctionSummary.Sort overwrites these
            /// settings.
            /// </summary>
            private SortKey _sortKey = SortKey.Exclusive;
            private System.Windows.Forms.SortOrder _sortOrder = System.Windows.Forms.SortOrder.Ascending;
            private bool _showPercentages = false;
            private bool _instructionsInExtra0 = false;
            private bool _useCaller = false;
            

            public SortKey SortKey
            {
                get { return _sortKey; }
                set { _sortKey = value; }
            }

            public System.Windows.Forms.SortOrder SortOrder
            {
                get { return _sortOrder; }
                set { _sortOrder = value; }
            }

            public bool ShowPercentages
            {
                get { return _showPercentages; }
                set { _showPercentages = value; }
            }

            public bool InstructionsInExtra0
            {
                get { return _instructionsInExtra0; }
                set { _instructionsInExtra0 = value; }
            }

            public int Compare(object x, object y)
            {

                FunctionCall call1, call2;
                // Descending order is produced by swapping the operands, so each key's comparison
                // is written once.
                if (_sortOrder == System.Windows.Forms.SortOrder.Ascending)
                {
                    call1 = x as FunctionCall;
                    call2 = y as FunctionCall;
                }
                else
                {
                    call1 = y as FunctionCall;
                    call2 = x as FunctionCall;
                }

                double fields1, fields2;
                switch (_sortKey)
                {
                    case SortKey.Calls:
                        fields1 = call1.Counters.Calls;
                        fields2 = call2.Counters.Calls;
                        break;
                    // Percent keys sort on the raw times, since dividing every row by the same
                    // TotalTime does not change their order.
                    case SortKey.Inclusive:
                    case SortKey.PercentInclusive:
                        fields1 = call1.Counters.InclusiveTime;
                        fields2 = call2.Counters.InclusiveTime;
                        break;
                    case SortKey.Exclusive:
                    case SortKey.PercentExclusive:
                        fields1 = call1.Counters.ExclusiveTime;
                        fields2 = call2.Counters.ExclusiveTime;
                        break;
                    case SortKey.InclusivePerCall:
                        // Rows with no calls sort by their whole time, matching what ToString
                        // displays for them.
                        fields1 = (call1.Counters.Calls == 0) ? (double)(call1.Counters.InclusiveTime) : (double)(call1.Counters.InclusiveTime) / (double)(call1.Counters.Calls);
                        fields2 = (call2.Counters.Calls == 0) ? (double)(call2.Counters.InclusiveTime) : (double)(call2.Counters.InclusiveTime) / (double)(call2.Counters.Calls);
                        break;
                    case SortKey.ExclusivePerCall:
                        fields1 = (call1.Counters.Calls == 0) ? (double)(call1.Counters.ExclusiveTime) : (double)(call1.Counters.ExclusiveTime) / (double)(call1.Counters.Calls);
                        fields2 = (call2.Counters.Calls == 0) ? (double)(call2.Counters.ExclusiveTime) : (double)(call2.Counters.ExclusiveTime) / (double)(call2.Counters.Calls);
                        break;
                    case SortKey.InclusiveExtra0:
                        if (ShowPercentages)
                        {
		                    // Ratios with a zero denominator become NaN or infinity; NaN fails
		                    // both comparisons at the end and so counts as equal.
		                    fields1 = (double)(call1.Counters.GetInclusiveExtras(0)) / (double)(call1.Counters.InclusiveTime);
		                    fields2 = (double)(call2.Counters.GetInclusiveExtras(0)) / (double)(call2.Counters.InclusiveTime);
	                    }
                        else
                        {
		                    fields1 = (double)(call1.Counters.GetInclusiveExtras(0));
		                    fields2 = (double)(call2.Counters.GetInclusiveExtras(0));
	                    }
	                    break;
                    case SortKey.ExclusiveExtra0:
                        if (ShowPercentages)
                        {
		                    fields1 = (double)(call1.Counters.GetExclusiveExtras(0)) / (double)(call1.Counters.ExclusiveTime);
		                    fields2 = (double)(call2.Counters.GetExclusiveExtras(0)) / (double)(call2.Counters.ExclusiveTime);
	                    }
                        else
                        {
		                    fields1 = (double)(call1.Counters.GetExclusiveExtras(0));
		                    fields2 = (double)(call2.Counters.GetExclusiveExtras(0));
	                    }
	                    break;
                    case SortKey.InclusiveExtra2:
                    case SortKey.InclusiveExtra3:
                    case SortKey.InclusiveExtra4:
                    case SortKey.InclusiveExtra5:
                        {
                            // Converts the key to a counter index: InclusiveExtra2 (12) gives 1,
                            // InclusiveExtra3 (14) gives 2, InclusiveExtra5 (18) gives (18-12)/2+1
                            // = 4, matching ToString's columns.
                            uint index = (uint)(((int)_sortKey - (int)SortKey.InclusiveExtra2) / 2 + 1);
                            if (ShowPercentages)
                            {
                                if (InstructionsInExtra0)
                                {
                                    fields1 = (double)(call1.Counters.GetInclusiveExtras(index)) / (double)(call1.Counters.GetInclusiveExtras(0));
                                    fields2 = (double)(call2.Counters.GetInclusiveExtras(index)) / (double)(call2.Counters.GetInclusiveExtras(0));
                                }
                                else
                                {
                                    fields1 = (double)(call1.Counters.GetInclusiveExtras(index)) / (double)(call1.Counters.InclusiveTime);
                                    fields2 = (double)(call2.Counters.GetInclusiveExtras(index)) / (double)(call2.Counters.InclusiveTime);
                                }
                            }
                            else
                            {
                                fields1 = (double)(call1.Counters.GetInclusiveExtras(index));
                                fields2 = (double)(call2.Counters.GetInclusiveExtras(index));
                            }
                            break;
                        }
                    case SortKey.ExclusiveExtra2:
                    case SortKey.ExclusiveExtra3:
                    case SortKey.ExclusiveExtra4:
                    case SortKey.ExclusiveExtra5:
			{
				// Same mapping from the odd keys: ExclusiveExtra2 (13) gives 1 and ExclusiveExtra5
				// (19) gives 4.
				uint index = (uint)(((int)_sortKey - (int)SortKey.ExclusiveExtra2) / 2 + 1);

				if (ShowPercentages)
				{
                                    if (InstructionsInExtra0)
                                    {
		                        fields1 = (double)(call1.Counters.GetExclusiveExtras(index)) / (double)(call1.Counters.GetExclusiveExtras(0));
		                        fields2 = (double)(call2.Counters.GetExclusiveExtras(index)) / (double)(call2.Counters.GetExclusiveExtras(0));
	                            }
                                    else
                                    {
		                        fields1 = (double)(call1.Counters.GetExclusiveExtras(index)) / (double)(call1.Counters.ExclusiveTime);
		                        fields2 = (double)(call2.Counters.GetExclusiveExtras(index)) / (double)(call2.Counters.ExclusiveTime);
	                            }
                                }
				else
				{
					fields1 = (double)(call1.Counters.GetExclusiveExtras(index));
					fields2 = (double)(call2.Counters.GetExclusiveExtras(index));
				}
                                break;
                            }
                    case SortKey.Name:
                        if (_useCaller == false)
                        {
                            // String keys return directly with an ordinal comparison, which orders
                            // a null string before any non-null one. Callee names are used unless
                            // _useCaller is set.
                            return String.CompareOrdinal(call1.Header.Name, call2.Header.Name);
                        }
                        else
                        {
                            return String.CompareOrdinal(call1.CallerHeader.Name, call2.CallerHeader.Name);
                        }
                    case SortKey.Module:
                        if (_useCaller == false)
                        {
                            return String.CompareOrdinal(call1.Header.Module, call2.Header.Module);
                        }
                        else
                        {
                            return String.CompareOrdinal(call1.CallerHeader.Module, call2.CallerHeader.Module);
                        }
                    case SortKey.Comment:
                        return String.CompareOrdinal(call1.Comment, call2.Comment);
                    default:
                        // Reached for SortKey.Max or any value outside the enum.
                        throw new ArgumentException("unknown sort key", "SortKey");
                }
                // Equal values return 0, and ArrayList.Sort is not stable, so tied rows can come
                // out in any relative order.
                if (fields1 < fields2)
                {
                    return -1;
                }
                else if (fields1 > fields2)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

        }
        
        /// <summary>
        /// The owned database; _callsList and _calledByList point into one of its records and stay
        /// null until SetButterflyFunction runs.
        /// </summary>
        private FunctionCallDatabase _mainList;
        private FunctionCallList _callsList;
        private FunctionCallList _calledByList;

        private UInt64 _totalTime;

        private talrolorDoc _ownerDoc;

        /// <summary>
        /// One sorter instance is reused for every Sort call, with its settings overwritten each
        /// time.
        /// </summary>
        private FunctionSummarySorter _sorter;


        /// <summary>
        /// Starts with an empty main list and no side panes.
        /// </summary>
        public FunctionSummary(talrolorDoc owner)
        {
            _mainList = new FunctionCallDatabase();
            _ownerDoc = owner;
            _sorter = new FunctionSummarySorter();
        }

    }

    /// <summary>

    /// collection of the modules that the load is composed of.

    /// the raw linked list is sufficient, however, we need

    /// a way to compute string names of modules quickly

    /// on parse, so we are creating a fast way to make module

    /// names out of base addresses

    /// </summary>

    [Serializable]
    public class ModuleList : CollectionBase
    {

        #region IComparer

        /// <summary>
        /// Keeps modules ordered by base address after each Add.
        /// </summary>
        static private SortByAddressComparer _sorter = new SortByAddressComparer();


        internal class SortByAddressComparer : IComparer
        {

            public int Compare(object x, object y)
            {
                uint addr1 = ((RecordModule)x).ModuleBase;
                uint addr2 = ((RecordModule)y).ModuleBase;
                return addr1.CompareTo(addr2);
            }
        }


        #endregion

        // Add a module as the exported data is generated.

        // modules are static in the container

        public void Add(RecordModule module)
        {
            // Re-sorts the whole list on every add.
            List.Add(module);
            InnerList.Sort(_sorter);
        }

        public string GetModuleName(uint address)
        {
            for (int i = 0; i < Count; i++)
            {
                // Half-open range check: a module at 0x10000 with size 0x2000 covers 0x10000 to
                // 0x11FFF, so 0x12000 does not match. The first match in base order wins.
                if ((address >= this[i].ModuleBase) && (address < this[i].ModuleBase + this[i].Size))
                {
                    return this[i].Name;
                }
            }
            // Addresses outside every module get the strIdUnknown resource string.
            return GlobalData.GetString("strIdUnknown");
        }

        public uint GetModuleBase(uint address)
        {
            RecordModule module = FindModule(address);
            if (module != null)
            {
                return module.ModuleBase;
            }
            // 0 means no module was found, which cannot be told apart from a module based at 0.
            return 0;
        }

        public RecordModule this[int index]
        {
            get
            {
                return (RecordModule)List[index];
            }
            // Stores the value without re-sorting. The lookups here scan linearly, so they do not
            // depend on the order.
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Same linear half-open range scan as GetModuleName, returning the module object or null.
        /// </summary>
        public RecordModule FindModule(uint address)
        {

            // check for an instance of module address match
            for (int i = 0; i < Count; i++)
            {
                if ((address >= this[i].ModuleBase) && (address < this[i].ModuleBase + this[i].Size))
                {
                    return this[i];
                }
            }
            return null;
        }


    }
}
