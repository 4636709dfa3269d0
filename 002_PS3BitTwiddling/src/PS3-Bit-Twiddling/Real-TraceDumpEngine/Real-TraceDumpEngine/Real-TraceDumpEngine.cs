/*
 * Decodes a binary trace into InstructionExecution records, one 32-bit instruction word at a time,
 * and tallies instruction categories in the shared Globals counter array. RawReader supplies raw
 * words, and InternalRead4Bytes reverses each word's byte order. ReadInstruction takes the
 * instruction word from the opcode cache or the stream and fills the record's address, opcode
 * fields, memory access kind, size and register fields. It then consumes any extra words that
 * opcode carries: a data address, sometimes a size before it, or a replacement instruction
 * address. Which extra words are read depends on the decoded opcode, so reading them in any other
 * order would misalign every later record.
 */
using System;

namespace TraceDumpEngine
{
    /// <summary>
    /// Owns one trace file reader and a running instruction-address cursor, so each instance
    /// decodes one trace stream sequentially.
    /// </summary>
    public class TraceDumpEngine
    {
        // uint32
        public uint g_Address;
        /// <summary>
        /// Sole source of trace words; every read in this class advances its position, so skipped
        /// or extra reads shift all following data.
        /// </summary>
        RawReader _reader;
        /// <summary>
        /// Shared statistics; the decoder increments fixed slots of its g_bigCounters array per
        /// instruction category, with indices used directly and unchecked here.
        /// </summary>
        public Globals m_globals = new Globals();



        /// <summary>
        /// Starts the address cursor at 0, so until ReadNextIAR runs or g_Address is assigned, the
        /// first decoded instruction is recorded at address 0.
        /// </summary>
        public TraceDumpEngine( string filename )
        {
            g_Address = 0;
            _reader = new RawReader(filename);
        }
        /// <summary>
        /// Forwards to the Globals object, leaving the decoder's own address cursor and reader
        /// position untouched.
        /// </summary>
        public void ReadInstructionResetCounts()
        {
            m_globals.ReadInstructionResetCounts();
        }

        // codeBytes is a bool
        bool InternalRead4Bytes(ref uint rData, bool codeBytes, bool mustSucceed)
        {
            uint data = 0;

            // On end of data or read failure the method returns false before assigning, so the
            // caller's rData keeps its previous value.
            if (_reader.GetNextData(ref data) == false)
                return false;

            // Reverses the byte order of the raw word, for example 0x11223344 becomes 0x44332211,
            // so every value the decoder sees is in the trace's byte order rather than the
            // reader's.
            rData = ((data & 0x000000ff) << 24) | ((data & 0x0000ff00) << 8) | ((data & 0x00ff0000) >> 8) | ((data & 0xff000000) >> 24);
            return true;
        }
        /// <summary>
        /// Reads one data word (a data address, size or next instruction address) through the same
        /// byte-swapping path used for instruction words.
        /// </summary>
        public bool Read4Bytes(ref uint rData)
        {
            return InternalRead4Bytes(ref rData, false, true);
        }
        /// <summary>
        /// Used only for the instruction word itself when the opcode cache cannot supply it; it
        /// goes through the same swapped read as data words.
        /// </summary>
        bool Read4CodeBytes(ref uint rData, bool mustSucceed)
        {
            return InternalRead4Bytes(ref rData, true, true);
        }

        /// <summary>
        /// Overwrites the address cursor with the next trace word, replacing the +4 step that
        /// ReadInstruction already applied; on failure g_Address is left as it was.
        /// </summary>
        public bool ReadNextIAR()
        {
            if (Read4Bytes(ref g_Address) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Extracts the 5-bit field in bits 21..25, the register number stored as rD; for example
        /// 0x00A00000 yields 5.
        /// </summary>
        uint FIELDT( uint x )
        {
            return ((x) >> 21) & 31;
        }

        /// <summary>
        /// Extracts the 5-bit field in bits 16..20, stored as rA; the result is always in 0..31.
        /// </summary>
        uint FIELDA( uint x )
        {
            return ((x) >> 16) & 31;
        }

        /// <summary>
        /// Extracts the 5-bit field in bits 11..15, stored as rB and only set for the indexed forms
        /// under primary opcode 31.
        /// </summary>
        uint FIELDB( uint x )
        {
            return ((x) >> 11) & 31;
        }


        /// <summary>
        /// Decodes one instruction at g_Address into pInstruction, reading the instruction word and
        /// then the opcode-dependent extra words, and bumps Globals counters on the way. Returns
        /// false as soon as any needed word cannot be read, leaving the record partly filled and
        /// g_Address possibly already advanced. The cache is optional; with null, every instruction
        /// word comes from the stream.
        /// </summary>
        public bool ReadInstruction(
            InstructionExecution pInstruction, TraceOpcodeCache pTraceOpcodeCache)
        {
            uint instruction = 0;

            UInt32 data = 0;

            // The stream is read for the instruction word only when there is no cache or the cache
            // lookup reports no entry for this address, so a trace decoded with a cache must hold
            // instruction words only where the cache lacks them.
            if ( pTraceOpcodeCache == null || !pTraceOpcodeCache.GetFromCache( g_Address, ref instruction ) )
            {
                if ( Read4CodeBytes( ref instruction, false ) == false )
                    return false;
            }

            // Called after both a hit and a miss, so the cache is handed every decoded address and
            // word pair.
            if ( pTraceOpcodeCache != null )
                pTraceOpcodeCache.AddToCache( g_Address, instruction );

            // Reset comes first so fields left untouched by the chosen case, such as Access,
            // DataSize or the branch flags, do not carry values from the previous instruction.
            pInstruction.Reset();
            pInstruction.InstructionAddress = g_Address;
            pInstruction.Instruction = instruction;
            // The cursor already points past this instruction before any extra words are read, so
            // branch-like cases that call ReadNextIAR replace a fall-through address rather than
            // add to it.
            g_Address += 4;

            // Top 6 bits of the word, giving a value in 0..63 that selects the main switch case.
            pInstruction.PrimaryOpcode = instruction >> 26;
            // Bits 1..10 shifted down, a value in 0..1023; for example low bits 0x214 give (0x214
            // & 2046) >> 1 = 266, which selects the add case under opcode 31.
            pInstruction.ExtendedOpcode = ( instruction & 2046 ) >> 1;

            // These two exact instruction words are counted in slot 31 before any opcode decoding,
            // regardless of which case they fall into afterwards.
            if ( instruction == 0x7DAD6B78 || instruction == 0x7DCE7378 )
                m_globals.g_bigCounters[ 31 ]++;

            // Each case sets what it can decode and reads exactly the extra trace words its record
            // carries; cases with no extra words read nothing, and the default case leaves the
            // record as Reset made it apart from address, word and opcode fields.
            switch ( pInstruction.PrimaryOpcode )
            {
                // These opcodes carry only a following instruction address in the trace, which
                // becomes the new cursor.
                case 2:
                case 3:
                    if ( ReadNextIAR() == false )
                        return false;
                    break;

                // One-byte reads: the single extra word is the accessed data address, with no
                // register fields recorded.
                case 34:
                case 35:
                    pInstruction.Access = MemoryAccess.MEM_Read;
                    pInstruction.DataSize = 1;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    break;

                // Two-byte reads, decoded like the one-byte case but with DataSize 2.
                case 40:
                case 41:
                case 42:
                case 43:
                    pInstruction.Access = MemoryAccess.MEM_Read;
                    pInstruction.DataSize = 2;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    break;

                // Opcodes 48 and 32 set their own instruction type and then share the four-byte
                // read handling of 33 and 49, which leave the type as Reset set it.
                case 48:
                    pInstruction.InstructionType = ITYPE.IT_lfs;
                    goto case 33;
                case 32:
                    pInstruction.InstructionType = ITYPE.IT_lwz;
                    goto case 33;
                case 33:
                case 49:
                    pInstruction.Access = MemoryAccess.MEM_Read;
                    pInstruction.DataSize = 4;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    pInstruction.rD = FIELDT(instruction);
                    pInstruction.rA = FIELDA(instruction);
                    // Sign-extends the low 16 bits into a 32-bit offset stored as uint: low half
                    // 0xFFF8 gives (int)0xFFF80000 >> 16 = -8, stored as 0xFFFFFFF8, while 0x0010
                    // stays 16.
                    pInstruction.Offset = (uint)((int)(instruction << 16) >> 16);
                    break;

                // Opcode 50 is typed and then shares the eight-byte read handling of 51.
                case 50:
                    pInstruction.InstructionType = ITYPE.IT_lfd;
                    goto case 51;
                case 51:
                    pInstruction.Access = MemoryAccess.MEM_Read;
                    pInstruction.DataSize = 8;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    pInstruction.rD = FIELDT(instruction);
                    pInstruction.rA = FIELDA(instruction);
                    pInstruction.Offset = (uint)((int)(instruction << 16) >> 16);
                    break;

                // Write counterparts of the one-, two-, four- and eight-byte read cases follow,
                // each reading one data-address word.
                case 38:
                case 39:
                    pInstruction.Access = MemoryAccess.MEM_Write;
                    pInstruction.DataSize = 1;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    break;

                case 44:
                case 45:
                    pInstruction.Access = MemoryAccess.MEM_Write;
                    pInstruction.DataSize = 2;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    break;

                // Opcodes 52 and 36 get their own types and then share the four-byte write path
                // with 37 and 53.
                case 52:
                    pInstruction.InstructionType = ITYPE.IT_stfs;
                    goto case 37;
                case 36:
                    pInstruction.InstructionType = ITYPE.IT_stw;
                    goto case 37;
                case 37:
                case 53:
                    pInstruction.Access = MemoryAccess.MEM_Write;
                    pInstruction.DataSize = 4;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    pInstruction.rD = FIELDT(instruction);
                    pInstruction.rA = FIELDA(instruction);
                    pInstruction.Offset = (uint)((int)(instruction << 16) >> 16);
                    break;

                case 54:
                    pInstruction.InstructionType = ITYPE.IT_stfd;
                    goto case 55;
                case 55:
                    pInstruction.Access = MemoryAccess.MEM_Write;
                    pInstruction.DataSize = 8;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    pInstruction.rD = FIELDT(instruction);
                    pInstruction.rA = FIELDA(instruction);
                    pInstruction.Offset = (uint)((int)(instruction << 16) >> 16);
                    break;

                // Eight-byte read with only the data address recorded; no register or offset
                // fields are filled for this opcode.
                case 58:
                    pInstruction.Access = MemoryAccess.MEM_Read;
                    pInstruction.DataSize = 8;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    break;

                // Eight-byte write, likewise recording only access kind, size and address.
                case 62:
                    pInstruction.Access = MemoryAccess.MEM_Write;
                    pInstruction.DataSize = 8;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    break;

                // Size is four bytes per register from the one in bits 21..25 up to 31: field 29
                // gives (32 - 29) * 4 = 12 bytes, field 0 gives 128.
                case 46:
                    pInstruction.Access = MemoryAccess.MEM_Read;
                    pInstruction.DataSize = ( 32 - ( ( instruction >> 21 ) & 31 ) ) * 4;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    break;

                // Same size rule as opcode 46, but recorded as a write.
                case 47:
                    pInstruction.Access = MemoryAccess.MEM_Write;
                    pInstruction.DataSize = ( 32 - ( ( instruction >> 21 ) & 31 ) ) * 4;
                    if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                        return false;
                    break;

                // These opcodes are recognised but carry no extra trace words, so nothing is read
                // or set for them.
                case 56:
                case 57:
                case 60:
                case 61:
                    break;

                // Counted in slot 9, the same slot used by the imul-typed extended opcodes under
                // primary 31.
                case 7:
                    m_globals.g_bigCounters[ 9 ]++;
                    pInstruction.InstructionType = ITYPE.IT_imul;
                    break;

                case 14:
                    pInstruction.InstructionType = ITYPE.IT_addi;
                    pInstruction.rD = FIELDT(instruction);
                    pInstruction.rA = FIELDA(instruction);
                    pInstruction.Offset = (uint)((int)(instruction << 16) >> 16);
                    break;

                // Same field decoding as opcode 14; additionally, a zero rA field is counted in
                // slot 28.
                case 15:
                    pInstruction.InstructionType = ITYPE.IT_addis;
                    pInstruction.rD = FIELDT( instruction );
                    pInstruction.rA = FIELDA( instruction );
                    pInstruction.Offset = ( uint )( ( int )( instruction << 16 ) >> 16 );
                    if ( pInstruction.rA == 0 )
                    {
                        m_globals.g_bigCounters[ 28 ]++;
                    }
                    break;

                // Marked as a branch and counted in slot 0; the traced word after it becomes the
                // next instruction address.
                case 16:
                    m_globals.g_bigCounters[ 0 ]++;
                    pInstruction.InstructionType = ITYPE.IT_branch;
                    // Bit 0 of the instruction word sets SetLinkRegister; the flag is otherwise
                    // left as Reset set it.
                    if ( ( pInstruction.Instruction & 1 ) != 0 )
                        pInstruction.SetLinkRegister = true;
                    if ( ReadNextIAR() == false )
                        return false;
                    break;

                // Opcode 17 adds to slot 2 and then shares the next-address read with 18, without
                // being typed as a branch.
                case 17:
                    m_globals.g_bigCounters[ 2 ]++;
                    goto case 18;
                case 18:
                    // The check keeps the branch typing and slot 0 count for opcode 18 only, since
                    // opcode 17 also arrives here through goto.
                    if ( pInstruction.PrimaryOpcode == 18 )
                    {
                        m_globals.g_bigCounters[ 0 ]++;
                        pInstruction.InstructionType = ITYPE.IT_branch;
                        if ( ( pInstruction.Instruction & 1 ) != 0 )
                            pInstruction.SetLinkRegister = true;
                    }
                    if ( ReadNextIAR() == false )
                        return false;
                    break;

                // Dispatches on the 10-bit extended opcode; only the listed values read a
                // next-instruction word, and any other value reads nothing.
                case 19:
                    switch ( pInstruction.ExtendedOpcode )
                    {
                        // Value 16 flags BranchToLinkRegister and then runs the shared branch
                        // block below.
                        case 16:
                            pInstruction.BranchToLinkRegister = true;
                            goto case 528;
                        case 528:
                            m_globals.g_bigCounters[ 0 ]++;
                            pInstruction.InstructionType = ITYPE.IT_branch;
                            // The extended-opcode test separates the two entries into this block:
                            // only 528 sets BranchToCtr and bumps slot 3, while both get branch
                            // typing, slot 0 and the link-bit check.
                            if ( pInstruction.ExtendedOpcode == 528 )
                            {
                                pInstruction.BranchToCtr = true;
                                m_globals.g_bigCounters[ 3 ]++;
                            }
                            if ( ( pInstruction.Instruction & 1 ) != 0 )
                                pInstruction.SetLinkRegister = true;
                            goto case 4;
                        case 4:
                        case 18:
                        case 50:
                        case 51:
                        case 68:
                        case 82:
                            if ( ReadNextIAR() == false )
                                return false;
                            break;
                    }
                    break;

                // Every opcode 4 instruction ends with a 16-byte aligned size and a slot 24 count,
                // whether or not the inner switch matched; only the matched values read a
                // data-address word and set an access kind.
                case 4:
                    // Mask 2035 (0x7F3) keeps bits 0, 1 and 4..10 and clears bits 2 and 3, so
                    // words differing only in those two bits select the same case.
                    switch (instruction & 2035)
                    {
                        case 131:
                        case 195:
                        case 707:
                        case 1027:
                        case 1539:
                        case 1091:
                        case 1603:
                            pInstruction.Access = MemoryAccess.MEM_Read;
                            if( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            break;

                        case 387:
                        case 451:
                        case 963:
                        case 1283:
                        case 1795:
                        case 1347:
                        case 1859:
                            pInstruction.Access = MemoryAccess.MEM_Write;
                            if( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            break;

                        default:
                            break;
                    }

                    // Rounds the address down to a 16-byte boundary, for example 0x1003C becomes
                    // 0x10030; for unmatched values this masks whatever Reset left in DataAddress.
                    pInstruction.DataAddress &= 0xfffffff0;
                    pInstruction.DataSize = 16;
                    m_globals.g_bigCounters[ 24 ]++;
                    break;
                // RLDI/RLDICL/RLDICR RLDIC
                case 30:
                    // Bits 1..4 of the word select the subcase; values 8 and 9 are typed as sraw
                    // and every other value is left untyped.
                    uint bop = (pInstruction.Instruction >> 1) & 15;

                    switch (bop)
                    {
                        case 8:
                        case 9:
                            pInstruction.InstructionType = ITYPE.IT_sraw;
                            break;

                        default:
                            break;
                    }
                    break;

                case 23:
                    pInstruction.InstructionType = ITYPE.IT_sraw;
                    break;

                case 31:// Lots of stuff in here
                    // Dispatches on the 10-bit extended opcode; unlisted values read no extra
                    // words and leave the record as Reset set it apart from the fields filled
                    // above.
                    switch ( pInstruction.ExtendedOpcode )
                    {
                        case 9:
                        case 11:
                        case 73:
                        case 75:
                        case 107:
                        case 233:
                        case 235:
                        case 239:
                        case 521:
                        case 523:
                        case 585:
                        case 587:
                        case 619:
                        case 745:
                        case 747:
                            m_globals.g_bigCounters[ 9 ]++;
                            pInstruction.InstructionType = ITYPE.IT_imul;
                            break;

                        case 331:
                        case 363:
                        case 457:
                        case 459:
                        case 489:
                        case 491:
                        case 843:
                        case 875:
                        case 969:
                        case 971:
                        case 1001:
                        case 1003:
                            m_globals.g_bigCounters[ 10 ]++;
                            pInstruction.InstructionType = ITYPE.IT_idiv;
                            break;

                        case 24:
                        case 27:
                        case 536:
                        case 539:
                        case 792:
                        case 794:
                            pInstruction.InstructionType = ITYPE.IT_sraw;
                            break;

                        // These extended opcodes carry a following instruction address that
                        // replaces the cursor.
                        case 4:
                        case 36:
                            if ( ReadNextIAR() == false )
                                return false;
                            break;

                        // Only extended opcode 266 is typed as add, recording all three register
                        // fields with no memory access.
                        case 266:
                            pInstruction.InstructionType = ITYPE.IT_add;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Indexed 16-byte reads: the address is aligned down to 16 as under opcode
                        // 4, for example 0x2004 becomes 0x2000, and slot 24 is counted.
                        case 103:
                        case 359:
                        case 519:
                        case 775:
                        case 551:
                        case 807:
                            pInstruction.Access = MemoryAccess.MEM_Read;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.DataAddress &= 0xfffffff0;
                            pInstruction.DataSize = 16;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            m_globals.g_bigCounters[ 24 ]++;
                            break;

                        // Write counterparts of the indexed 16-byte reads, with the same alignment
                        // and slot 24 count.
                        case 231:
                        case 487:
                        case 647:
                        case 903:
                        case 679:
                        case 935:
                            pInstruction.Access = MemoryAccess.MEM_Write;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.DataAddress &= 0xfffffff0;
                            pInstruction.DataSize = 16;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            m_globals.g_bigCounters[ 24 ]++;
                            break;

                        // For these the trace holds a size word before the address word; reading
                        // them in this order keeps the stream aligned.
                        case 533:
                        case 565:
                            pInstruction.Access = MemoryAccess.MEM_Read;
                            if ( Read4Bytes( ref pInstruction.DataSize ) == false )
                                return false;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Same size-then-address order as 533 and 565, recorded as a write.
                        case 661:
                        case 693:
                            pInstruction.Access = MemoryAccess.MEM_Write;
                            if ( Read4Bytes( ref pInstruction.DataSize ) == false )
                                return false;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Size comes from bits 11..15 of the word, with 0 meaning 32: field 5
                        // gives 5 bytes, field 0 gives 32.
                        case 597:
                        case 629:
                            pInstruction.Access = MemoryAccess.MEM_Read;
                            if ( ( ( instruction >> 11 ) & 31 ) != 0 )
                                pInstruction.DataSize = ( instruction >> 11 ) & 31;
                            else
                                pInstruction.DataSize = 32;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            break;

                        // Same size rule as 597 and 629, recorded as a write.
                        case 725:
                        case 757:
                            pInstruction.Access = MemoryAccess.MEM_Write;
                            if ( ( ( instruction >> 11 ) & 31 ) != 0 )
                                pInstruction.DataSize = ( instruction >> 11 ) & 31;
                            else
                                pInstruction.DataSize = 32;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            break;

                        // One-byte indexed reads, recording the address and all three register
                        // fields.
                        case 7:
                        case 87:
                        case 119:
                            pInstruction.Access = MemoryAccess.MEM_Read;
                            pInstruction.DataSize = 1;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Extended opcode 790 is typed as lhbrx and then shares the two-byte
                        // indexed read path.
                        case 790:
                            pInstruction.InstructionType = ITYPE.IT_lhbrx;
                            goto case 279;
                        case 39:
                        case 279:
                        case 311:
                        case 343:
                        case 375:
                            pInstruction.Access = MemoryAccess.MEM_Read;
                            pInstruction.DataSize = 2;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Extended opcode 534 is typed as lwbrx, and 20 is counted in slot 29;
                        // both then share the four-byte indexed read path.
                        case 534:
                            pInstruction.InstructionType = ITYPE.IT_lwbrx;
                            goto case 23;
                        case 20:
                            m_globals.g_bigCounters[ 29 ]++;
                            goto case 23;
                        case 23:
                        case 55:
                        case 71:
                        case 341:
                        case 373:
                        case 535:
                        case 567:
                            pInstruction.Access = MemoryAccess.MEM_Read;
                            pInstruction.DataSize = 4;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Extended opcode 84 is counted in slot 29 and then shares the eight-byte
                        // indexed read path.
                        case 84:
                            m_globals.g_bigCounters[ 29 ]++;
                            goto case 21;
                        case 21:
                        case 53:
                        case 599:
                        case 631:
                            pInstruction.Access = MemoryAccess.MEM_Read;
                            pInstruction.DataSize = 8;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Extended opcode 135 adds a slot 24 count before the shared one-byte
                        // indexed write path.
                        case 135:
                            m_globals.g_bigCounters[ 24 ]++;
                            goto case 215;
                        case 215:
                        case 247:
                            pInstruction.Access = MemoryAccess.MEM_Write;
                            pInstruction.DataSize = 1;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Extended opcode 918 is typed as sthbrx, and 167 is counted in slot 24;
                        // both then share the two-byte indexed write path.
                        case 918:
                            pInstruction.InstructionType = ITYPE.IT_sthbrx;
                            goto case 407;
                        case 167:
                            m_globals.g_bigCounters[ 24 ]++;
                            goto case 407;
                        case 407:
                        case 439:
                            pInstruction.Access = MemoryAccess.MEM_Write;
                            pInstruction.DataSize = 2;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Extended opcode 662 is typed as stwbrx, and 150 is counted in slot 30;
                        // both then share the four-byte indexed write path.
                        case 662:
                            pInstruction.InstructionType = ITYPE.IT_stwbrx;
                            goto case 151;
                        case 150:
                            m_globals.g_bigCounters[ 30 ]++;
                            goto case 151;
                        case 151:
                        case 183:
                        case 199:
                        case 663:
                        case 695:
                        case 983:
                            // Extended opcode 199 reaches this shared block directly and adds its
                            // own slot 24 count here.
                            if ( pInstruction.ExtendedOpcode == 199 )
                                m_globals.g_bigCounters[ 24 ]++;
                            pInstruction.Access = MemoryAccess.MEM_Write;
                            pInstruction.DataSize = 4;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // Extended opcode 214 is counted in slot 30 and then shares the eight-byte
                        // indexed write path.
                        case 214:
                            m_globals.g_bigCounters[ 30 ]++;
                            goto case 149;
                        case 149:
                        case 181:
                        case 727:
                        case 759:
                            pInstruction.Access = MemoryAccess.MEM_Write;
                            pInstruction.DataSize = 8;
                            if ( Read4Bytes( ref pInstruction.DataAddress ) == false )
                                return false;
                            pInstruction.rD = FIELDT(instruction);
                            pInstruction.rA = FIELDA(instruction);
                            pInstruction.rB = FIELDB(instruction);
                            break;

                        // These carry one extra trace word that is read only to move the stream
                        // past it; its value is not stored in the record.
                        case 306:
                        case 370:
                        case 434:
                        case 498:
                        case 566:
                        case 338:
                        case 466:
                        case 470:
                        case 886:
                            if ( Read4Bytes( ref data ) == false )
                                return false;
                            break;

                        // Cache-line style accesses of 128 bytes; the address is masked to an
                        // 8-byte boundary, for example 0x2007 becomes 0x2000.
                        case 54:
                        case 246:
                        case 278:
                        case 1014://dcbz
                            if ( pInstruction.ExtendedOpcode == 1014 ) pInstruction.Access = MemoryAccess.MEM_Zero;
                            else pInstruction.Access = MemoryAccess.MEM_Touch;
                            pInstruction.DataSize = 128;
                            if ( Read4Bytes( ref data ) == false )
                                return false;
                            pInstruction.DataAddress = data & 0xfffffff8;
                            break;

                        // Recorded as a flush access of 128 bytes, using the same 8-byte address
                        // masking as the cases above.
                        case 86:// dcbf
                        case 982:
                            pInstruction.Access = MemoryAccess.MEM_Flush;
                            pInstruction.DataSize = 128;
                            if ( Read4Bytes( ref data ) == false )
                                return false;
                            pInstruction.DataAddress = data & 0xfffffff8;
                            break;

                        default:
                            break;
                    }
                    break;

                // Extended opcode values pick an opcode-63-only counter slot, and unlisted values
                // pick none; every opcode 63 instruction then also runs the opcode 59 counting
                // below.
                case 63:
                    switch ( pInstruction.ExtendedOpcode )
                    {
                        case 0:
                        case 32:
                            m_globals.g_bigCounters[ 6 ]++;
                            pInstruction.InstructionType = ITYPE.IT_fcmp;
                            break;
                        case 12:
                            m_globals.g_bigCounters[ 15 ]++;
                            break;
                        case 14:
                        case 15:
                        case 814:
                        case 815:
                        case 846:
                            m_globals.g_bigCounters[ 19 ]++;
                            break;
                        case 40:
                            m_globals.g_bigCounters[ 16 ]++;
                            break;
                        case 72:
                            m_globals.g_bigCounters[ 17 ]++;
                            break;
                        case 136:
                        case 264:
                            m_globals.g_bigCounters[ 18 ]++;
                            break;
                        case 38:
                        case 64:
                        case 70:
                        case 134:
                        case 583:
                        case 711:
                            m_globals.g_bigCounters[ 20 ]++;
                            break;
                    }
                    // Explicit jump so opcode 63 shares the slot 4 and slot 5 counts and the
                    // low-5-bit classification with opcode 59.
                    goto case 59;
                case 59:
                    m_globals.g_bigCounters[ 4 ]++;
                    m_globals.g_bigCounters[ 5 ]++;

                    // Only the low 5 bits of the extended opcode are tested here; for example 18
                    // selects the fdiv branch, while 846 gives 846 & 31 = 14 and falls to default.
                    switch ( pInstruction.ExtendedOpcode & 31 )
                    {
                        case 20:
                        case 21:
                            m_globals.g_bigCounters[ 14 ]++;
                            break;
                        case 23: m_globals.g_bigCounters[ 21 ]++; break;
                        case 24:
                            // Low bits of 24 or 26 match many extended values, so these counts
                            // also require the full extended opcode to equal 24 or 26.
                            if ( pInstruction.ExtendedOpcode == 24 )
                                m_globals.g_bigCounters[ 22 ]++;
                            break;
                        case 26:
                            if ( pInstruction.ExtendedOpcode == 26 )
                                m_globals.g_bigCounters[ 23 ]++;
                            break;
                        case 22:
                            m_globals.g_bigCounters[ 8 ]++;
                            pInstruction.InstructionType = ITYPE.IT_fsqrt;
                            break;
                        case 25:
                            m_globals.g_bigCounters[ 12 ]++;
                            break;
                        case 28:
                        case 29:
                        case 30:
                        case 31:
                            m_globals.g_bigCounters[ 13 ]++;
                            break;
                        case 18:
                            m_globals.g_bigCounters[ 7 ]++;
                            pInstruction.InstructionType = ITYPE.IT_fdiv;
                            break;
                        default:
                            break;
                    }

                    break;

                default:
                    break;

           }

            // Opcodes 48..55 get an extra slot 4 count after decoding; slot 4 is therefore also
            // raised for every opcode 59 and 63 instruction.
            switch ( pInstruction.PrimaryOpcode )
            {
                case 48:
                case 49:
                case 50:
                case 51:
                case 52:
                case 53:
                case 54:
                case 55:
                    m_globals.g_bigCounters[ 4 ]++;
                    break;
            }

            // Reached only after all words this opcode needs were read, so true means the record
            // is complete and the stream sits at the next instruction record.
            return true;
        }

        private enum LeftRightRegular
        {
            LRR_Right,
            LRR_Left,
            LRR_Regular
        };
    }
}
