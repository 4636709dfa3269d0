/*
 * Reads an instruction trace file, one executed instruction at a time, with room to look one
 * instruction ahead. OpenTrace must run first: it creates the engine and opcode cache, checks the
 * header signature and version, and reads past the module and memory-protection sections. Both
 * ReadInstruction and GetFollowingInstruction draw from the engine, and they share
 * m_nextInstruction, m_nextInstructionValid and m_instructionsRead. A peeked instruction stays
 * pending until ReadInstruction hands it out. g_version decides whether the opcode cache is passed
 * to the engine.
 */
using System.Linq;

namespace TraceDumpEngine
{
    // Small counters are events that might happen no more than once per instruction
    public enum SmallCounters
    {
        SC_uncachedReads,
        SC_srawInstructions,
        SC_misalignedMemoryAccess,
        /// <summary>
        /// The explicit 3 matches this member's implicit position, so the values still run 0 to 4
        /// and SC_Count is 5.
        /// </summary>
        SC_LHSCount = 3,                // load-hit-store flushes
        SC_flushes,                     // a sync instruction
        SC_inefficientCacheLineCount,   // the number of times that an instruction crosses from one 64-byte cache line to another, 
                                        // which can cause efficiency problems due to instruction cache misses
        SC_Count
    };


    // Big counters represent anything that can occur more than once
    public enum BigCounters
    {
        BC_branchInstructions,
        BC_branchAndLinkInstructions,
        BC_systemCallInstructions,
        BC_bctrInstructions,
        BC_floatInstructions,
        BC_floatMathInstructions,
        BC_fcmpInstructions,
        BC_fdivInstructions,
        BC_fsqrtInstructions,
        BC_intmulInstructions,
        BC_intdivInstructions,
        BC_intaddInstructions,
        BC_fmulInstructions,
        BC_fmaddInstructions,
        BC_faddInstructions,
        BC_frspInstructions,                
        BC_fnegInstructions,                
        BC_fmrInstructions,                 
        BC_fabsInstructions,                
        BC_fconvertInstructions,            
        BC_fmoveSpecialInstructions,        
        BC_fselInstructions,                
        BC_fresInstructions,
        BC_frsqrteInstructions,
        BC_vmxInstructions,
        BC_vmxMathInstructions,
        BC_vmxCmpInstructions,
        BC_intInstructions,
        BC_lisInstructions,
        BC_larxInstructions,
        BC_stcxInstructions,
        BC_callcapInstructions,     // all calls to a global cap
        /// <summary>
        /// With 32 counters above, BC_Count is 32, so it can size an array indexed by these values.
        /// </summary>
        BC_Count
    }

    public enum ITYPE
    {
        IT_unknown,
        IT_nop,
        IT_lwbrx,
        IT_stwbrx,
        IT_lhbrx,
        IT_sthbrx,
        IT_addi,
        IT_lfs,
        IT_stfs,
        IT_lfd,
        IT_stfd,
        IT_stw,
        IT_lwz,
        IT_add,
        IT_addis,
        IT_branch,
        IT_fcmp,
        IT_fdiv,
        IT_fsqrt,
        IT_idiv,
        IT_imul,
        IT_sraw,
        /// <summary>
        /// With 22 members above it, IT_count is 22.
        /// </summary>
        IT_count,
    }

    public enum MemoryAccess
    {
        MEM_None,
        MEM_Read,
        MEM_Write,
        MEM_Touch,
        MEM_Flush,
        MEM_Zero,
        MEM_Count
    }

    /// <summary>
    /// The values run 0 to 3 and Versions_Count is 4, so OpenTrace rejects any version of 4 or
    /// more. Versions 1 and up use the opcode cache, 2 and up carry a memory section, and only 3
    /// carries a module section.
    /// </summary>
    internal enum ETraceVersions
    {
        Versions_IBM,
        Versions_CodeCache,
        Versions_MemProtections,
        Versions_Modules,
        Versions_Count
    };

    public class TraceReader
    {
        /// <summary>
        /// One-instruction lookahead buffer; it is only meaningful while m_nextInstructionValid is
        /// true.
        /// </summary>
        private InstructionExecution m_nextInstruction;
        private bool m_nextInstructionValid;

        private string m_plbSavename = null;
        private string m_traceFilename = null;
        private TraceDumpEngine m_traceDumpEngine = null;
        private TraceOpcodeCache m_traceOpcodeCache = null;
        private uint m_startInstruction;
        private uint m_stopInstruction;
        /// <summary>
        /// Set only when the header signature matches, so a fresh reader given a headerless file
        /// keeps 0 and passes no opcode cache.
        /// </summary>
        private uint g_version = 0;
        /// <summary>
        /// Counts every instruction pulled from the engine, including a peeked one that has not
        /// been handed out yet.
        /// </summary>
        private uint m_instructionsRead;

        public TraceReader()
        {
            m_nextInstructionValid = false;
            m_nextInstruction = new InstructionExecution();
        }

        public void SetPLBName(string plbSavename)
        {
            m_plbSavename = plbSavename;
        }
        
        /// <summary>
        /// The first character goes to the high byte, so 'T','R','A','C' gives 0x54524143.
        /// </summary>
        public uint MAKEFOURCC_BE(uint ch0, uint ch1, uint ch2, uint ch3)
        {
            return ch3 | (ch2 << 8) | (ch1 << 16) | (ch0 << 24);
        }

        public void ByteReverse(ref uint data)
        {
            // Swaps byte order, so for example 0x11223344 becomes 0x44332211.
            data = (data & 0X000000FF) << 24 | (data & 0X0000FF00) << 8 | (data & 0X00FF0000) >> 8 | (data & 0XFF000000) >> 24;
        }

        public Globals GetGlobals()
        {
            // m_traceDumpEngine is null until OpenTrace runs, so call this only after opening a
            // trace.
            return m_traceDumpEngine.m_globals;
        }

    
        /*----------------------    OpenTrace   ------------------------*/

        public bool OpenTrace( string traceFilename )
        {
            // These resets let one reader be reopened. A start of 1 makes the skip loop's bound 1
            // - 1 = 0, so nothing is skipped.
            m_instructionsRead = 0;
            m_startInstruction = 1;
            m_stopInstruction = 0;      // zero is no stop condition
            m_nextInstructionValid = false;

            uint TRAC_SIG = this.MAKEFOURCC_BE('T', 'R', 'A', 'C');
            uint MODL_SIG = this.MAKEFOURCC_BE('M', 'O', 'D', 'L');
            uint MEMA_SIG = this.MAKEFOURCC_BE('M', 'M', 'A', 'P');

            m_traceFilename = traceFilename;
            m_traceOpcodeCache = new TraceOpcodeCache();
            m_traceDumpEngine = new TraceDumpEngine(traceFilename);

            // if the saved trace format starts with TRAC
            bool readOK = m_traceDumpEngine.Read4Bytes(ref m_traceDumpEngine.g_Address);
            
            if (!readOK)
                return false;

            uint modVersion;
            uint modCount;

            uint memVersion;
            uint numProts;

            if (m_traceDumpEngine.g_Address == TRAC_SIG || m_traceDumpEngine.g_Address == 0XACEACEAC)
            {
                readOK = m_traceDumpEngine.Read4Bytes(ref g_version);

                if (!readOK)
                    return false;

                else if (g_version >= (uint)ETraceVersions.Versions_Count)
                {
                    return false;
                }

                // An equality test, because only the modules version carries this section.
                if (g_version == (uint)ETraceVersions.Versions_Modules)
                {  // read the module information, if present
                    modVersion = 0;
                    modCount = 0;
                    m_traceDumpEngine.Read4Bytes(ref modVersion);
                    if (modVersion != MODL_SIG)
                    {
                        return false;
                    }
                    
                    m_traceDumpEngine.Read4Bytes(ref modCount);
                    // Each module word is read and thrown away, which just moves the stream past
                    // the section.
                    for (uint idx = 0; idx < modCount; idx++)
                    {
                        uint addr = 0;
                        m_traceDumpEngine.Read4Bytes(ref addr);
                    }
                }
                if (g_version >= (uint)ETraceVersions.Versions_MemProtections)
                {  // read the memory archive, if present
                    memVersion = 0;
                    numProts = 0;
                    m_traceDumpEngine.Read4Bytes(ref memVersion);
                    m_traceDumpEngine.Read4Bytes(ref numProts);

                    // Either marker is accepted, and the word count must divide by three: 6
                    // passes, while 7 returns false.
                    if ((memVersion != MEMA_SIG && memVersion != 0XFFEEDDCC) || ((numProts % 3) != 0))
                    {
                        return false;
                    }

                    for (uint idx = 0; idx < numProts; idx++)
                    {
                        uint addr = 0;
                        m_traceDumpEngine.Read4Bytes(ref addr);
                    }
                }
                // Only reached when the header was parsed.
                m_traceDumpEngine.ReadNextIAR();
            }

            m_traceOpcodeCache.Reset();

            // Discards instructions until m_startInstruction - 1 have been read. If the trace ends
            // first, opening still counts as a success.
            for (var inst = new InstructionExecution(); m_instructionsRead < m_startInstruction - 1; )
            {
                if (!ReadInstruction(ref inst)) // we hit a problem
                    return true;
            }
            // Runs after the skip phase, before the caller's first read.
            m_traceDumpEngine.ReadInstructionResetCounts();

            // all is well, continue
            return true;
        }


        /*----------------------    ReadInstruction   ------------------------*/

        // return true if we got an instruction, return false if we finished at the user defined limit or if file has ended
        public bool ReadInstruction(ref InstructionExecution pInstruction)
        {
            // Traces older than the CodeCache version give the engine a null cache.
            TraceOpcodeCache opcodeCache = null;
            if (g_version >= (uint)ETraceVersions.Versions_CodeCache)
                opcodeCache = m_traceOpcodeCache;

            if (m_nextInstructionValid)
            {
                // The caller now holds the buffered object, so a new one replaces it. This keeps a
                // later peek from writing over the instruction just returned.
                pInstruction = m_nextInstruction;
                m_nextInstruction = new InstructionExecution();
                m_nextInstructionValid = false;

                return true;
            }
            // read an instruction from the trace file
            else if (m_stopInstruction == 0 || m_instructionsRead < m_stopInstruction)		// zero is no stop condition
            {
                if (m_traceDumpEngine.ReadInstruction(pInstruction, opcodeCache))
                {
                    // Incremented only when the engine really produced an instruction.
                    m_instructionsRead++;

                    return true;
                }
            }
            return false;
        }


        /*----------------------    GetFollowingInstruction   ------------------------*/

        public bool GetFollowingInstruction(ref InstructionExecution pInstruction)
        {
            TraceOpcodeCache opcodeCache = null;

            if (g_version >= (uint)ETraceVersions.Versions_CodeCache)
                opcodeCache = m_traceOpcodeCache;

            // While a peek is pending, repeated calls return the same instruction without
            // advancing the stream.
            if (!m_nextInstructionValid)
            {
                // zero is no stop condition
                if (m_stopInstruction == 0 || m_instructionsRead < m_stopInstruction)
                    m_nextInstructionValid = m_traceDumpEngine.ReadInstruction(m_nextInstruction, opcodeCache);

                if (m_nextInstructionValid) m_instructionsRead++;
            }

            if (m_nextInstructionValid)
            {
                // This is the same object that the next ReadInstruction returns, not a copy.
                pInstruction = m_nextInstruction;

                return true;
            }
            else
            {
                // On failure the caller's object is reset and its address set to 0, so it must not
                // be null.
                pInstruction.Reset();
                pInstruction.InstructionAddress = 0;

                return false;
            }
        }
    };
}
