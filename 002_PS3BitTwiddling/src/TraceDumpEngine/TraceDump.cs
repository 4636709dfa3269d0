using System;
using System.Collections; //SortedList
using System.Collections.Generic;
using System.Text; //StringBuilder
using System.IO; //RawReader

namespace TraceDumpEngine
{
  /// <summary>
  /// Records which of the 128 bytes in one cache line were touched, and how many touches the line
  /// received.
  /// </summary>
  public class CacheLine
  {
    const UInt32 kBytesPerCacheLine = 128; // Bytes per cache line
    private System.Boolean[] _byteMask;    // This is a mask indicating which bytes of a cache line were written to.
    private UInt32 _touchCount;            // This is a count of how many times this cache line was touched. 

    public CacheLine()
    {
      _byteMask = new System.Boolean[kBytesPerCacheLine];
      _touchCount = 0;
    }

    public void TouchBytes(UInt32 index, UInt32 count)
    {
      // Counts calls, including ones with count 0; GetByteCount instead counts distinct bytes, so
      // touching the same byte again does not raise it.
      _touchCount++;

      // Clamps the run to the end of the line. Example: index 120, count 16 becomes 8 bytes. Index
      // must be below 128.
      if(index + count > kBytesPerCacheLine)
        count = kBytesPerCacheLine - index;

      for (UInt32 j = 0; j < count; j++)
      {
        if(_byteMask[index + j] == false)
          _byteMask[index + j] = true;
        else
          _byteMask[index + j] = true;
      }
    }

    public UInt32 GetByteCount()
    {
      UInt32 byteCount = 0;

      for(Int32 j = 0; j < (Int32)kBytesPerCacheLine; j++)
      {
        if (_byteMask[j] != false)
          byteCount++;
      }

      return byteCount;
    }

  }

  /// <summary>
  /// Keys are address / 128, and the SortedList keeps lines in address order, which GetPageList
  /// relies on.
  /// </summary>
  public class Memory
  {
    const int cacheLinesPerLine = 32; // Cache lines per memory dump line.
    protected SortedList _cacheLines; // This is where the actual cache lines are stored.

    public Memory()
    {
      _cacheLines = new SortedList();
    }
    // This function is called by AddMemoryAccess to add a cache line to the _cacheLines sorted list.
    private void AddPartialMemoryAccess(UInt32 address, UInt32 count)
    {
      // Take the address of the cache line and divide it by 128 to get the index into the sorted list.
      UInt32 idx = address / 128;

      // Add a new cache line if it isn't already in the sorted list.
      if(!_cacheLines.ContainsKey(idx))
        _cacheLines.Add(idx, new CacheLine());

      // Get the index of the cacheline we are trying to touch 
      Int32 sortedIndex = _cacheLines.IndexOfKey(idx);
      // Use that index to get the cacheline.
      CacheLine entry = (CacheLine)_cacheLines.GetByIndex(sortedIndex);
      // Touch the bytes in the cacheline. Using a mod operator to get the index
      // into the cache line for the start address.
      entry.TouchBytes((address % 128), count);
    }

    // This provides an external means to read the memory data.
    public uint GetByteCount(UInt32 address)
    {
      UInt32 idx = address / 128;
      // IndexOfKey returns -1 for a line never added, and GetByIndex(-1) throws, so only addresses
      // already recorded may be asked about.
      Int32 sortedIndex = _cacheLines.IndexOfKey(idx);
      CacheLine entry = (CacheLine)_cacheLines.GetByIndex(sortedIndex);

      return entry.GetByteCount();
    }

    // Call this to add a memory access to the Memory cache. This function will break the memory 
    // access down if it extends past the end of a cache line (i.e. crosses a 128 byte boundary).
    public void AddMemoryAccess(UInt32 address, UInt32 count, MemoryAccess accessType, UInt32 instructionAddress)
    {
      // Ignore accesses of type none.
      if (accessType == MemoryAccess.MEM_None)
        return;

      // Ignore case where address is 0xfffffffc.
      if (address == 0xfffffffc)
        return;

      // Ignore flushes.
      if (accessType == MemoryAccess.MEM_Flush)
        return;

      // Ignore accesses at the instruction address.
      if (address == instructionAddress)
        return;

      // Ignore data cache touches.
      if (accessType == MemoryAccess.MEM_Touch)
        return;

      // Break memory touches in to chunks that fall below the 128 byte
      // boundary.
      AddPartialMemoryAccess(address, count);

      // Now check if there are more bytes left over that cross the cache line
      // boundary.
      UInt32 remaining_count = ((address + count) % 128);
      // Example: address 0x1F8, count 16 ends at 0x208; remaining is 8, below 16, so bytes
      // 0x200..0x207 go to the next line while the first call was clamped to 8 bytes. An access
      // ending exactly on a boundary gives 0 and needs no second part.
      if(remaining_count != 0)
      {
        // When the access stays inside one line, remaining is at least count, so nothing is added
        // twice.
        if(remaining_count < count)
          // If there are more bytes that overlap then add them in an additional block.
          AddPartialMemoryAccess(address + count - remaining_count, remaining_count);
      }
    }

    // Call this to do a debug dump of all the memory cacheline data.
    public void DumpByteMap()
    {
      for (Int32 j = 0; j < _cacheLines.Count; j++)
      {
        CacheLine entry = (CacheLine)_cacheLines.GetByIndex(j);
        // The key is the address divided by 128, so multiplying back gives the line's start
        // address.
        Console.WriteLine("Cache line {0:x} has {1:d} bytes touched.", ((UInt32)_cacheLines.GetKey(j)) * 128, entry.GetByteCount());
      }
    }


    // This function organizes the memory from the memory access cache into 4096 pages.
    // For each page the memory is then organized into a sorted list containing 32
    // cache lines each.
    public SortedList GetPageList()
    {
      SortedList memoryList = new SortedList();
      // Holds the last page ID, not a line ID. Keys arrive in ascending order, so a page's lines
      // are contiguous and a new page list starts only when the ID changes; 0xffffffff is never a
      // page ID, so the first line always opens a page.
      UInt32 lastCacheLineID = 0xffffffff;
      SortedList page = null;

      foreach (UInt32 cacheLineID in _cacheLines.Keys)
      {
        CacheLine cacheLine = (CacheLine)_cacheLines[cacheLineID];
        // 32 lines of 128 bytes make one 4096-byte page. Example: line key 0x85 falls in page 4.
        UInt32 pageID = cacheLineID / cacheLinesPerLine;

        if (lastCacheLineID != pageID)
        {
          page = new SortedList();
          lastCacheLineID = pageID;
          memoryList[pageID] = page;
        }
        page[cacheLineID] = cacheLine;
      }

      return memoryList;
    }

    // This function is called to dump the memory access map. It calls DumpMemAccessMapString
    // to get a string that is then dumped to console.
    public void DumpMemAccessMap(Globals globals)
    {
      String output = DumpMemAccessMapString(globals);        
      Console.Write(output);
    }

    // Each dump output line has the cache line address followed by 32 cache lines
    public string DumpMemAccessMapString(Globals globals)
    {
      StringBuilder outputString = new StringBuilder();

      // g_memoryAccessCounts is null until ReadInstructionResetCounts runs. A zero instruction
      // count makes the double division give Infinity or NaN instead of throwing.
      outputString.AppendLine(String.Format("{0,14:d} {1,7:f2}% read instructions", 
        globals.g_memoryAccessCounts[(int)MemoryAccess.MEM_Read],
        globals.g_memoryAccessCounts[(int)MemoryAccess.MEM_Read] / (0.01 * globals.g_instructionCount)));
      outputString.AppendLine(String.Format("{0,14:d} {1,7:f2}% write instructions", 
        globals.g_memoryAccessCounts[(int)MemoryAccess.MEM_Write],
        globals.g_memoryAccessCounts[(int)MemoryAccess.MEM_Write] / (0.01 * globals.g_instructionCount)));

      // Starting at 0xfffffffe makes lastPage + 1 match no real page, and the check below keeps
      // "..." from appearing before the first row; afterwards "..." marks a gap between
      // non-adjacent pages.
      UInt32 lastPage = 0xfffffffe;
      SortedList memoryList = GetPageList();

      foreach (UInt32 pageIndex in memoryList.Keys)
      {
        if (pageIndex != (lastPage + 1))
        {
          if (lastPage != 0xfffffffe)
            outputString.AppendLine("...");
        }
        lastPage = pageIndex;

        // Page index times 4096 gives the row's base address.
        outputString.Append(String.Format("{0:x8}: ", pageIndex * 4096));

        SortedList page = (SortedList)memoryList[pageIndex];

        UInt32 k = 0;

        foreach (uint cacheLineID in page.Keys)
        {
          // Column within the row; three spaces pad each untouched line so every count stays under
          // its column.
          UInt32 lastLine = cacheLineID % cacheLinesPerLine;

          while (k < lastLine)
          {
            outputString.Append("   ");
            k++;
          }

          CacheLine cacheLine = (CacheLine)page[cacheLineID];

          // A full line prints as 80 in hex; a width of 2 fits every count from 0 to 128.
          outputString.Append(String.Format("{0,2:x} ", cacheLine.GetByteCount()));
          k++;
        }
        // Pads the row to 32 columns so every row ends with "End" at the same position.
        while (k < cacheLinesPerLine)
        {
          outputString.Append("   ");
          k++;
        }
        outputString.AppendLine("End");
      }

      return outputString.ToString();
    }
  }

  /// <summary>
  /// Two-way set-associative cache of opcodes keyed by instruction address, replacing the least
  /// recently used way of a set.
  /// </summary>
  public class TraceOpcodeCache
  {
    /// <summary>
    /// The index masks with kCacheWaySize - 1, so this must stay a power of two. Example: address
    /// 0x10008 &gt;&gt; 2 = 0x4002, masked with 0x1FFF gives set 2.
    /// </summary>
    const int kCacheWaySize = 8192;
    const int kCacheNumWays = 2;
    // CacheWaySize must be a power of two

    private uint[,] m_cacheTags = null;
    private uint[,] m_cacheOpcodes = null;

    // Constructor allocates memory for the trace cache.
    public TraceOpcodeCache()
    {
      m_cacheTags = new uint[kCacheWaySize, kCacheNumWays];
      m_cacheOpcodes = new uint[kCacheWaySize, kCacheNumWays];
    }

    // reset the caches
    public void Reset()
    {
      // Only tags are cleared; old opcodes stay in place but cannot be returned, since a lookup
      // needs a matching tag.
      m_cacheTags = new uint[kCacheWaySize, kCacheNumWays];
    }

    // Add a trace line to the cache.
    public Boolean AddToCache(uint address, uint opcode)
    {
      // Calculate the index into the cache from the address.
      uint index = (((address) >> 2) & (kCacheWaySize - 1));

      // Bit 0 of each tag is the most-recently-used flag and the rest is the address, so addresses
      // are expected to be 4-byte aligned; bit 0 is masked off before comparing.
      uint tag0 = m_cacheTags[index, 0];
      uint tag1 = m_cacheTags[index, 1];
      // Set true only on a miss, when an entry is written; a hit only moves the recently-used flag
      // and returns false.
      Boolean found = false;

      // Update cache
      if ((tag0 & ((unchecked((uint)~0)) << 1)) == (address))
      {
        // Tag value 0 contains address. Mark this entry as the most recently accessed
        tag0 = tag0 | 1;
        tag1 = tag1 & ~1u;
      }
      else if ((tag1 & ((unchecked((uint)~0)) << 1)) == (address))
      {
        // Tag value 1 contains the address. Mark this entry as the most recently accessed
        tag1 = tag1 | 1;
        tag0 = tag0 & ~1u;
      }
      else
      {
        // Neither way contained the address. Add it to the cache.
        found = true;
        // Way 0 holds the flag, so way 1 is the least recently used and gets replaced; after any
        // update exactly one way holds the flag.
        if ((tag0 & 1) != 0)
        {
          // if this as most recently accessed, overwrite way 1
          m_cacheOpcodes[index, 1] = opcode;
          tag1 = address | 1;
          tag0 = tag0 & ~1u;
        }
        else
        {
          // overwrite way 0
          m_cacheOpcodes[index, 0] = opcode;
          tag0 = address | 1;
          tag1 = tag1 & ~1u;
        }
      }

      m_cacheTags[index, 0] = tag0;
      m_cacheTags[index, 1] = tag1;

      return found; // true if it was added, false if it was NOT added.
    }

    // Get a trace from the cache. If the address is found then return the 
    // opcode associated with the address, otherwise return false.
    public Boolean GetFromCache(uint address, ref uint pOpcode)
    {
      // Cleared tags are zero, and a zero tag with bit 0 masked off equals address 0, so address 0
      // must be rejected here or an empty way would report a hit.
      if (address == 0)
        // Address zero is treated as not found.
        return false;

      // Calculate the index into the cache from the address (drops off the two lowest
      // bits as each instruction is 4 bytes).
      uint index = (((address) >> 2) & (kCacheWaySize - 1));

      uint tag0 = m_cacheTags[index, 0];
      uint tag1 = m_cacheTags[index, 1];

      // Update cache
      if ((tag0 & ((unchecked((uint)~0)) << 1)) == (address))
      {
        // Way 0 is containing the address we want - return the associated opcode.
        pOpcode = m_cacheOpcodes[index, 0];
        return true;
      }

      if ((tag1 & ((unchecked((uint)~0)) << 1)) == (address))
      {
        // Way 1 is containing the address we want - return the associated opcode.
        pOpcode = m_cacheOpcodes[index, 1];
        return true;
      }

      // Neither way contained this trace so it is not found in the cache.
      return false;
    }
  }


  public class Globals
  {
    public uint[] g_bigCounters;                                 // Used to count how many of each opcode family seen in itrace file.
    public uint[] g_memoryAccessCounts;                          // Used to count how many read/writes in itrace file.
    public uint g_instructionCount = 0;                          // Number of instructions in itrace file.
    public uint[] g_smallCounters = new uint[6];                 // Used to count how many of each instruction found in itrace file.


    public Globals()
    {
    }

    // Resets access counts and big counters.
    public void ReadInstructionResetCounts()
    {
      // These arrays stay null until this runs; g_smallCounters is allocated at construction and
      // is not cleared here.
      g_memoryAccessCounts = new uint[6]; // Used to count how many read/writes in itrace file.
      g_bigCounters = new uint[32]; // Number of OP ids i.e. bits 0..5 in instruction word.
      g_instructionCount = 0; // Number of instructions in itrace file.
    }
  }

  public class InstructionExecution
  {
    public UInt32 Instruction;
    public UInt32 InstructionAddress;
    public MemoryAccess Access;   // Memory transaction type in instruction (None, Read, Write, Touch, Flush)
    public UInt32 DataSize;      // Number of bytes touched if memory transaction (size of memory transaction, mainly, I think. Actual size of touch is different.)
    public UInt32 DataAddress;   // Address of data touched if memory transaction.
    public UInt32 InstructionCount;


    // these are internal to the instruction decoder.
    internal UInt32 PrimaryOpcode;
    internal UInt32 ExtendedOpcode;
    internal ITYPE InstructionType;
    internal UInt32 rD;
    internal UInt32 rA;
    internal UInt32 rB;
    internal UInt32 rC;
    internal UInt32 Offset;          // Used to store the Offset value in instructions. 
    internal bool SetLinkRegister;      // Set if instruction will set link register
    internal bool BranchToLinkRegister; // Set if instruction will jump to vector in link register
    internal bool BranchToCtr;          // Set if instruction will jump to vector in counter register


    public InstructionExecution()
    {
      Reset();
    }

    /// <summary>
    /// InstructionCount, PrimaryOpcode, ExtendedOpcode and Offset are left unchanged.
    /// </summary>
    public void Reset()
    {
      InstructionAddress = 0;
      Instruction = 0;

      InstructionType = ITYPE.IT_unknown;

      // Register fields start at 0xffffffff rather than 0, so an unset field differs from register
      // 0.
      rD = 0xffffffff;
      rA = 0xffffffff;
      rB = 0xffffffff;
      rC = 0xffffffff;

      Access = MemoryAccess.MEM_None;
      DataAddress = 0;
      DataSize = 0;

      SetLinkRegister = false;
      BranchToLinkRegister = false;
      BranchToCtr = false;
    }
  }

  #region Readers
  //Derivatives of this class can process the instructions in different trace formats.
  public class RawReader
  {
    //! File to read trace data from.
    private System.IO.FileStream m_fs;
    //! Buffer for filestream data.
    private System.IO.BufferedStream m_bs;
    //! Reader for the buffered stream.
    private System.IO.BinaryReader m_br;
    //! Remaining amount of data in trace file.
    private Int64 m_fileLengthRemaining;

    public RawReader(string fileName)
    {
      //open the file for reading and keep it open since we'll be asking for lots and lots of data
      m_fs = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
      // Bytes left are tracked so reading stops before a partial word. Example: a 10-byte file
      // yields two words and its last 2 bytes are never read. BinaryReader reads each word
      // little-endian.
      m_fileLengthRemaining = m_fs.Length;
      //create some buffers for the filestream
      m_bs = new System.IO.BufferedStream(m_fs);
      //create a reader over the double-buffered file
      m_br = new System.IO.BinaryReader(m_bs);
    }

    //! Get next line of data from the trace data file.
    public bool GetNextData(ref uint rData)
    {
      //! Data is in 4 byte chunks so if less than 4 bytes left then done with file!
      if (m_fileLengthRemaining < 4)
        return false;

      //! Read 4 bytes from trace data file.
      rData = m_br.ReadUInt32();
      //! Keep track of how many bytes remain in the file.
      m_fileLengthRemaining -= 4;

      return true;
    }

  }
  #endregion Readers

}
