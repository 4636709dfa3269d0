using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TraceDumpEngine;
using Xunit;

public class TraceReaderTests
{
    const uint TRAC = 0x54524143, MODL = 0x4D4F444C, MMAP = 0x4D4D4150, Addi = 0x38600001, Nop = 0x60000000, B = 0x4BFFFFFC;

    // Writes the words big-endian as the trace recorder does, opens the trace and reads every instruction.
    static (bool opened, List<InstructionExecution> list, TraceReader reader) Read(params uint[] words)
    {
        var reader = new TraceReader();
        bool opened = Open(reader, words);
        var list = new List<InstructionExecution>();
        for (var i = new InstructionExecution(); opened && reader.ReadInstruction(ref i); i = new InstructionExecution())
            list.Add(i);
        return (opened, list, reader);
    }

    static bool Open(TraceReader reader, uint[] words)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, words.SelectMany(w => BitConverter.GetBytes(w).Reverse()).ToArray());
        bool opened = reader.OpenTrace(path);
        File.Delete(path);
        return opened;
    }

    [Theory]
    [InlineData(new uint[] { 0x1000, Addi })]                                   // no header: IBM format
    [InlineData(new uint[] { TRAC, 0, 0x1000, Addi })]
    [InlineData(new uint[] { 0xACEACEAC, 1, 0x1000, Addi })]
    [InlineData(new uint[] { TRAC, 2, MMAP, 3, 1, 2, 3, 0x1000, Addi })]        // memory protections are skipped
    [InlineData(new uint[] { TRAC, 2, 0xFFEEDDCC, 0, 0x1000, Addi })]
    [InlineData(new uint[] { TRAC, 3, MODL, 2, 7, 8, MMAP, 0, 0x1000, Addi })]  // modules, then memory
    public void HeaderVersionsLeadToTheStartAddress(uint[] words)
    {
        var (opened, list, _) = Read(words);
        Assert.True(opened);
        var i = Assert.Single(list);
        Assert.Equal(0x1000u, i.InstructionAddress);
        Assert.Equal(Addi, i.Instruction);
    }

    [Theory]
    [InlineData(new uint[] { TRAC, 4, 0x1000 })]                  // unknown version
    [InlineData(new uint[] { TRAC, 3, MMAP, 0, 0x1000 })]         // v3 lacks the module block
    [InlineData(new uint[] { TRAC, 2, 0x12345678, 0, 0x1000 })]   // bad memory signature
    [InlineData(new uint[] { TRAC, 2, MMAP, 2, 1, 2, 0x1000 })]   // protections come in threes
    [InlineData(new uint[0])]                                     // empty file
    public void BadHeadersAreRejected(uint[] words) => Assert.False(Read(words).opened);

    [Fact]
    public void OpcodeCacheLeavesOutKnownOpcodesFromVersion1()
    {
        // addi, b back to 0x1000, then both again from the cache, b to 0x2000, addi (new address: opcode present)
        var v1 = Read(TRAC, 1, 0x1000, Addi, B, 0x1000, 0x2000, Addi).list;
        var v0 = Read(TRAC, 0, 0x1000, Addi, B, 0x1000, Addi, B, 0x2000, Addi).list;
        foreach (var list in new[] { v1, v0 })
        {
            Assert.Equal(new uint[] { 0x1000, 0x1004, 0x1000, 0x1004, 0x2000 }, list.Select(i => i.InstructionAddress));
            Assert.Equal(new[] { Addi, B, Addi, B, Addi }, list.Select(i => i.Instruction));
        }
    }

    [Theory]
    [InlineData(0x80610008u, 0x8000u, MemoryAccess.MEM_Read, 4u, 0x8000u)]     // lwz
    [InlineData(0x88610008u, 0x8001u, MemoryAccess.MEM_Read, 1u, 0x8001u)]     // lbz
    [InlineData(0xC8210000u, 0x8008u, MemoryAccess.MEM_Read, 8u, 0x8008u)]     // lfd
    [InlineData(0x7C00002Eu, 0x8004u, MemoryAccess.MEM_Read, 4u, 0x8004u)]     // lwzx
    [InlineData(0x90610008u, 0x8004u, MemoryAccess.MEM_Write, 4u, 0x8004u)]    // stw
    [InlineData(0xB0610008u, 0x8002u, MemoryAccess.MEM_Write, 2u, 0x8002u)]    // sth
    [InlineData(0xF8210000u, 0x8008u, MemoryAccess.MEM_Write, 8u, 0x8008u)]    // std
    [InlineData(0xBBA10000u, 0x8000u, MemoryAccess.MEM_Read, 12u, 0x8000u)]    // lmw r29: r29-r31
    [InlineData(0x7C612CAAu, 0x8001u, MemoryAccess.MEM_Read, 5u, 0x8001u)]     // lswi, 5 bytes
    [InlineData(0x7C0000CEu, 0x800Cu, MemoryAccess.MEM_Read, 16u, 0x8000u)]    // lvx: 16-byte aligned
    [InlineData(0x7C0007ECu, 0x800Cu, MemoryAccess.MEM_Zero, 128u, 0x8008u)]   // dcbz: 8-byte aligned
    [InlineData(0x7C0000ACu, 0x800Cu, MemoryAccess.MEM_Flush, 128u, 0x8008u)]  // dcbf
    public void LoadsAndStoresCarryTheirEffectiveAddress(uint op, uint ea, MemoryAccess access, uint size, uint address)
    {
        var list = Read(0x100, op, ea, Nop).list;
        Assert.Equal(2, list.Count);
        Assert.Equal((access, size, address), (list[0].Access, list[0].DataSize, list[0].DataAddress));
        Assert.Equal(0x104u, list[1].InstructionAddress);
        Assert.Equal(MemoryAccess.MEM_None, list[1].Access);
    }

    [Theory]
    [InlineData(0x48000000u, BigCounters.BC_branchInstructions)]        // b
    [InlineData(0x48000001u, BigCounters.BC_branchInstructions)]        // bl
    [InlineData(0x41820008u, BigCounters.BC_branchInstructions)]        // beq
    [InlineData(0x4E800020u, BigCounters.BC_branchInstructions)]        // blr
    [InlineData(0x4E800420u, BigCounters.BC_bctrInstructions)]          // bctr
    [InlineData(0x44000002u, BigCounters.BC_systemCallInstructions)]    // sc
    [InlineData(0x7FE00008u, BigCounters.BC_Count)]                     // trap (no counter)
    [InlineData(0x0C000000u, BigCounters.BC_Count)]                     // twi
    public void BranchesReadTheirTarget(uint op, BigCounters counter)
    {
        var (_, list, reader) = Read(0x100, op, 0x5000, Nop);
        Assert.Equal(new uint[] { 0x100, 0x5000 }, list.Select(i => i.InstructionAddress));
        if (counter != BigCounters.BC_Count)
            Assert.Equal(1u, reader.GetGlobals().g_bigCounters[(int)counter]);
    }

    [Fact]
    public void FollowingInstructionIsPeekedNotConsumed()
    {
        var reader = new TraceReader();
        Assert.True(Open(reader, new uint[] { 0x100, Addi, Nop }));
        var i = new InstructionExecution();
        Assert.True(reader.ReadInstruction(ref i));
        Assert.True(reader.GetFollowingInstruction(ref i));
        Assert.Equal(0x104u, i.InstructionAddress);
        Assert.True(reader.ReadInstruction(ref i));
        Assert.Equal(Nop, i.Instruction);
        Assert.False(reader.GetFollowingInstruction(ref i));
        Assert.Equal(0u, i.InstructionAddress);
        Assert.False(reader.ReadInstruction(ref i));
    }

    [Fact]
    public void PeekingAgainLeavesTheReadInstructionAlone()
    {
        var reader = new TraceReader();
        Assert.True(Open(reader, new uint[] { 0x100, Addi, Nop, Addi }));
        InstructionExecution current = new InstructionExecution(), next = new InstructionExecution();
        Assert.True(reader.ReadInstruction(ref current) && reader.GetFollowingInstruction(ref next));
        Assert.True(reader.ReadInstruction(ref current) && reader.GetFollowingInstruction(ref next));
        Assert.Equal((0x104u, Nop), (current.InstructionAddress, current.Instruction));
        Assert.Equal((0x108u, Addi), (next.InstructionAddress, next.Instruction));
    }
}
