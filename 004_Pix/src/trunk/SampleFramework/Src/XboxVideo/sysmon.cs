/*
 * Holds a rolling buffer of raw performance-counter capture blocks, parses them into per-counter
 * sums and a per-frame summary, and saves or loads them with a header of graph settings. Incoming
 * blocks pass through SaveCaptureBlock, which keeps at most _CaptureSizeMax words and points
 * RawData at the newest block so OpcodeInfo and GetRawData read it. ParseCaptureBlock accumulates
 * running sums for live display, while UpdateGraphSummary rescans every stored block into one
 * Frame per frame-counter entry. AverageCounters, CounterStats and GetFrame read that summary, so
 * UpdateGraphSummary must run before them for their results to reflect the stored data. Views are
 * reached only through the first entry of ViewList.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using System.IO;

namespace Pix
{
    public class SysMonDoc : PixDoc
    {
        /// <summary>
        /// The limit is counted in 32-bit words, not bytes, since _CaptureSize adds Block.Length;
        /// 5*1024*1024 words is 20 MiB of data.
        /// </summary>
        const int _CaptureSizeMax = 5*1024*1024;
        /// <summary>
        /// Entries with this masked ID carry no counter of their own: their value is held and
        /// applied to the user counter named by the next UserString opcode.
        /// </summary>
        const uint _NullCounterID = 0;
        /// <summary>
        /// Masked ID that marks the start of a frame; it is counted as a frame, and its value
        /// becomes the Frame ID in the summary.
        /// </summary>
        const uint _FrameCounterID = 0x00020002;
        /// <summary>
        /// Stored blocks, each a uint[], oldest first; they are trimmed from the front when the
        /// total passes the limit.
        /// </summary>
        ArrayList _CaptureBlocks;
        bool _IsActive;
        int _CaptureSize;
        Frame[] _Summary;
        int _FrameCount;

        public bool IsActive { get { return _IsActive; } }
        public int FrameCount { get { return _FrameCount; } }
        public Frame[] Summary { get { return _Summary; } }

        /// <summary>
        /// Opcodes of the words SaveDocument writes after the preamble word; each is followed by
        /// its own fixed or length-prefixed arguments.
        /// </summary>
        public enum InitOpcodes
        {
            Counter    = 1,
            GraphSize  = 2,
            GraphColor = 3,
            UserCounter = 4,
            GridColor = 5,
            GridEnable = 6
        };

        public SysMonDoc(MainWindow mainWin, bool active) : base(mainWin)
        {
            _CaptureBlocks = new ArrayList();
            _CaptureSize = 0;
            _IsActive = active;
            NeedsRename = _IsActive; // auto save files we start
        }


        /// <summary>
        /// Only the first view is told; with no view the call does nothing.
        /// </summary>
        public void SetPixieActive(bool isActive)
        {
            if (ViewList.Count < 1) return;         // There can only be one!!! :)
            SysMonView view = (SysMonView)ViewList[0];
            view.SetPixieActive(isActive);
        }

        /// <summary>
        /// True when there is no view yet or the first view is not paused.
        /// </summary>
        public bool OKToStartPixie()
        {
            if (ViewList.Count < 1) return true;    // There can only be one!!! :)
            SysMonView view = (SysMonView)ViewList[0];
            return !view.IsPaused;
        }

        public override bool CloseDocument(bool appIsExiting)
        {
            IsDirty = false;
            return base.CloseDocument(appIsExiting);
        }

        [CLSCompliant(false)]
        public uint UintFromFloat(float data)
        {
            Byte[] bytes = BitConverter.GetBytes(data);
            return BitConverter.ToUInt32(bytes,0);
        }

        public override void SaveDocument(string fileName)
        {
            SysMonView view = (SysMonView)ViewList[0];
            if (view == null) return;
            // Saving is refused while the first view is not paused, with an error message and no
            // file written.
            if (!view.IsPaused) 
            {
                PixMessageBox.Error(Loc.Get("PleasePause"), "");
                return;
            }
            try
            {
                Stream stream = File.Open(fileName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(stream);
                ArrayList header = new ArrayList();
                foreach(CounterEntryClass c in view.CurrentCounters)
                {
                    // Counters whose ID has zero in its upper 16 bits are user counters and are
                    // written with their name, one uint per character; a two-character name takes
                    // seven words (opcode, ID, scale, color, length, two characters), against four
                    // for an ordinary counter.
                    if (c.ID >> 16 == 0)
                    {
                        header.Add((uint)InitOpcodes.UserCounter);
                        header.Add((uint)c.ID);
                        header.Add((UintFromFloat(c.Scale)));
                        header.Add((UInt32)(c.LineColor.ToArgb()));

                        header.Add((UInt32)(c.Name.Length));
                        for (int i = 0; i < c.Name.Length; i++)
                            header.Add((UInt32)(c.Name[i]));
                    }
                    else
                    {
                        header.Add((uint)InitOpcodes.Counter);
                        header.Add((uint)c.ID);
                        header.Add((UintFromFloat(c.Scale)));
                        header.Add((UInt32)(c.LineColor.ToArgb()));
                    }

                }
                // The graph settings always follow the counters and add nine words: range (three),
                // background color (two), grid color (two) and grid flag (two).
                header.Add((uint)InitOpcodes.GraphSize);
                header.Add(UintFromFloat(view.GraphMin));
                header.Add(UintFromFloat(view.GraphMax));
                header.Add((uint)InitOpcodes.GraphColor);
                header.Add((UInt32)(view.GraphBackColor.ToArgb()));
                header.Add((uint)InitOpcodes.GridColor);
                header.Add((UInt32)(view.GraphGridColor.ToArgb()));
                header.Add((uint)InitOpcodes.GridEnable);
                header.Add((uint)(view.GraphGridEnable ? 1 : 0));
                // Write the preamble
                bw.Write((UInt32)(50 | ((header.Count+1) << 24)));
                UInt32 temp;
                foreach(UInt32 o in header)
                {
                    temp = o;
                    bw.Write(temp);
                }
                // Now write the capture data
                foreach(uint[] block in _CaptureBlocks)
                {
                    // Blocks go out oldest first, straight after the header, with nothing between
                    // them.
                    foreach(uint value in block)
                    {
                        temp = value;
                        bw.Write(temp);
                    }
                }
                stream.Close();
                IsDirty = false;
                NeedsRename = false;    // saved under a name: closing must not delete it as a file PIX started
            }
            catch (Exception ex) 
            {
                PixMessageBox.Error(Loc.Get("UnableSave") + fileName + "\n", ex.ToString());
                // The error is always shown; only exceptions whose exact type is Exception or
                // SystemException are thrown on, while derived types such as IOException end here.
                if (ex.GetType()==typeof(System.Exception) ||
                    ex.GetType()==typeof(System.SystemException))
                {
                    throw(ex);
                }
            }
        }

        public override void OpenDocument(string fileName)
        {
            uint [] preamble = null;
            // Only an inactive document loads from disk; an active one skips the read, leaving
            // preamble null for CreateSysMonView.
            if (!_IsActive)
            try
            {
                Stream stream = File.Open(fileName, FileMode.Open,
                                        FileAccess.Read, FileShare.Read);
                BinaryReader br = new BinaryReader(stream);
                // File length in 32-bit words.
                long size = stream.Length >> 2;

                uint opcode = br.ReadUInt32();
                // The top byte of the first word gives the preamble length, including that word,
                // as SaveDocument writes it.
                int length = (int)((opcode & 0xFF000000) >> 24);
                preamble = new uint[length];
                preamble[0] = opcode;
                for(int i = 1; i < length; i++)
                {
                    preamble[i] = br.ReadUInt32();
                }
                // What remains after the preamble is read as a single block of size - 1 words and
                // stored through SaveCaptureBlock.
                size -= preamble.Length;
                uint [] capture = new uint[size - 1];
                for(int i = 0; i < size - 1; i++)
                {
                    capture[i] = br.ReadUInt32();
                }
                stream.Close();
                SaveCaptureBlock(capture);
            }
            catch (Exception ex) 
            {
                PixMessageBox.Error(Loc.Get("Couldn'tOpenFile") + fileName + ".", ex.ToString());
                if (ex.GetType()==typeof(System.Exception) ||
                    ex.GetType()==typeof(System.SystemException))
                {
                    throw(ex);
                }
            }
            // Runs even when reading failed and the exception was not rethrown, so preamble may be
            // null or only partly filled.
            CreateSysMonView(preamble);
        }

        [CLSCompliant(false)]
        public void SaveCaptureBlock(uint[] Block)
        {
            // Null or empty blocks are ignored and leave RawData unchanged.
            if (Block == null || Block.Length == 0) return;
            _CaptureBlocks.Add(Block);
            _CaptureSize += Block.Length;
            // Oldest blocks are dropped until the total fits: with 5,242,000 words stored, adding
            // a 1,000-word block gives 5,243,000, which is over 5,242,880, so the first block
            // goes.
            while (_CaptureSize > _CaptureSizeMax)
            {
                _CaptureSize -= ((UInt32[])_CaptureBlocks[0]).Length;
                _CaptureBlocks.RemoveAt(0);
            }
            // RawData is what OpcodeInfo.GetOpcodeInfo and GetRawData read, so the parser and the
            // summary scan depend on it being set to the block they walk.
            RawData = Block;
        }
 
        [CLSCompliant(false)]
        public int ParseCaptureBlock(uint[] Block, float[] Sums, int[] Counts, SysMonView view, ArrayList Counters)
        {
            int result = 0;
            if (Block == null || Block.Length == 0) return 0;

            SaveCaptureBlock(Block);

            int pos = 0;
            OpcodeInfo o = new OpcodeInfo();
            try
            {
                // Value of the latest null-counter entry, waiting for the UserString that names
                // its user counter; a NaN value is not applied.
                float lastValue = 0;
                while (pos < Block.Length)
                {
                    o.GetOpcodeInfo(pos, this);
                                      
                    if (o.IsCounter)
                    {
                        // The raw word is endian-swapped before the ID is taken from its low 21
                        // bits.
                        UInt32 ID = OpcodeInfo.EndianSwap(GetRawData()[pos]) & 0x001FFFFF;
                        if (ID != _NullCounterID)
                        {
                            if (ID == _FrameCounterID) result ++;
                            Byte[] bytes = 
                                BitConverter.GetBytes(OpcodeInfo.EndianSwap(GetRawData()[pos+o.PayloadOffset]));
                            Single val = BitConverter.ToSingle(bytes,0);
                            
                            // NaN values are skipped; a value counts only toward the first counter
                            // with a matching ID, and IDs not in Counters are ignored.
                            if (!Single.IsNaN(val))
                            {
                                for(int i = 0; i < Counters.Count; i++)
                                {
                                    CounterEntryClass counter = (CounterEntryClass)Counters[i];
                                    if (counter.ID == ID)
                                    {
                                        Sums[i] += val;
                                        Counts[i] ++;
                                        break;
                                    }
                                }
                            }
                            
                        }
                        else
                        {
                            Byte[] bytes = 
                                BitConverter.GetBytes(OpcodeInfo.EndianSwap(GetRawData()[pos+o.PayloadOffset]));
                            lastValue = BitConverter.ToSingle(bytes,0);
                        }
                        pos += o.NextOpcodeOffset;
                    }
                    else if (o.Opcode == PixFileOpcode.UserString)
                    {
                        if (!Single.IsNaN(lastValue))
                        {
                            // The view maps the string to a user counter ID; a negative ID means
                            // there is no such counter, and the value is dropped.
                            int UserID = view.GetUserCounterID(o.GetString(0, this));
                            if (UserID >= 0)
                            {
                                for(int i = 0; i < Counters.Count; i++)
                                {
                                    CounterEntryClass counter = (CounterEntryClass)Counters[i];
                                    if (counter.ID == UserID)
                                    {
                                        Sums[i] += lastValue;
                                        Counts[i] ++;
                                        break;
                                    }
                                }
                            }
                        }
                        pos += o.NextOpcodeOffset;
                    }
                    else
                    {
                        // An opcode that reports no length ends the scan, since adding zero would
                        // never advance pos.
                        if (o.NextOpcodeOffset == 0) return result;
                        pos += o.NextOpcodeOffset;
                    }
                }
            }
            catch (System.SystemException) { }
            // A SystemException, such as an index past the block's end, stops the scan silently,
            // and the frames counted so far are returned.
            return result;
        }

        /// <summary>
        /// The loop ends only when each view's Close has taken that view out of ViewList.
        /// </summary>
        public void Close()
        {
            while(ViewList.Count != 0) ((View)ViewList[0]).Close();
        }



        /// <summary>
        /// Makes two passes over the stored blocks: the first counts frame-counter entries to size
        /// _Summary, and the second fills one Frame per entry. Both passes must step through the
        /// opcodes the same way, or the frame index could pass the end of the array.
        /// </summary>
        public void UpdateGraphSummary(ArrayList counters)
        {
            SysMonView view = (SysMonView)ViewList[0];
            
            _FrameCount = 0;
      
            OpcodeInfo info = new OpcodeInfo();
            foreach(UInt32[] block in _CaptureBlocks)
            {
                RawData = block;
                int pos = 0;
                while(pos < block.Length)
                {
                    info.GetOpcodeInfo(pos, this);
                    if (info.NextOpcodeOffset == 0) info.NextOpcodeOffset = 1;     // a word of size 0 (the end of a console's block) is passed over
                    // An opcode that would run past the block's end ends this block.
                    if (pos + info.NextOpcodeOffset > block.Length)
                    {
                        pos = block.Length;
                    }
                    else
                    {    
                        if (info.IsCounter)
                        {
                            UInt32 ID = OpcodeInfo.EndianSwap(GetRawData()[pos]) &  0x001FFFFF;
                            if (ID == _FrameCounterID) _FrameCount++;
                        }
                        pos += info.NextOpcodeOffset;
                    }
                }
            }
            _Summary = new Frame[_FrameCount];
            // Stays -1 until the first frame-counter entry, so counter values before it belong to
            // no frame and are dropped.
            int fc = -1;
            foreach(UInt32[] block in _CaptureBlocks)
            {
                RawData = block;
                int pos = 0;
                // Reset for each block, so a null-counter value never carries into the next block.
                float savedValue = 0.0f;
                while(pos < block.Length)
                {
                    info.GetOpcodeInfo(pos, this);
                    if (info.NextOpcodeOffset == 0) info.NextOpcodeOffset = 1;     // a word of size 0 (the end of a console's block) is passed over
                    if (pos + info.NextOpcodeOffset > block.Length)
                    {
                        pos = block.Length;
                    }
                    else
                    {    
                        if (info.IsCounter)
                        {
                            Byte[] bytes = 
                                BitConverter.GetBytes(OpcodeInfo.EndianSwap(GetRawData()[pos+info.PayloadOffset]));
                            Single val = BitConverter.ToSingle(bytes,0);
                            UInt32 ID = OpcodeInfo.EndianSwap(GetRawData()[pos]) & 0x001FFFFF;
                            if (ID == _NullCounterID)
                            {
                                savedValue = val;
                                pos += info.NextOpcodeOffset;
                                continue;
                            }
                            // A frame entry opens a new Frame with every counter set to NaN,
                            // meaning no sample; NaN is what AverageCounters and CounterStats
                            // skip.
                            if (ID == _FrameCounterID)
                            {
                                fc++;
                                _Summary[fc] = new Frame();
                                _Summary[fc].ID = val;
                                _Summary[fc].Counters = new float[counters.Count];
                                for(int i = 0; i < counters.Count; ++i) 
                                    _Summary[fc].Counters[i] = float.NaN;
                            }
                            // A later value for the same counter within a frame overwrites the
                            // earlier one; the frame entry's own value also lands in any counter
                            // whose ID equals the frame ID.
                            if (fc >= 0) 
                            for(int i = 0; i < counters.Count; i++)
                            {
                                    if (((CounterEntryClass)counters[i]).ID == ID)
                                    {
                                        _Summary[fc].Counters[i] = val;
                                        break;
                                    }
                            }
                        }
                        else if (info.Opcode == PixFileOpcode.UserString)
                        {
                            int ID = view.GetUserCounterID(info.GetString(0, this));
                            if (ID >= 0 && fc >= 0)
                            {
                                for(int i = 0; i < counters.Count; i++)
                                {
                                    if (((CounterEntryClass)counters[i]).ID == ID)
                                    {
                                        _Summary[fc].Counters[i] = savedValue;
                                        break;
                                    }
                                }
                            }
                        }
                        pos += info.NextOpcodeOffset;
                    }
                }
            }
        }



        /// <summary>
        /// Returns the frame's ID value truncated to int, or 0 when there is no summary or the
        /// index is out of range.
        /// </summary>
        public int GetFrame(int frame)
        {
            if (_Summary == null ||  frame >= _Summary.Length || frame < 0) return 0;
            return (int)_Summary[frame].ID;
        }

        /// <summary>
        /// Sums over the frames from start up to but not including end; out-of-range frames and NaN
        /// values are skipped. Values are matched by position, so the counter order must match the
        /// counters list given to UpdateGraphSummary.
        /// </summary>
        public void AverageCounters(int start, int end, ArrayList counters)
        {
            // Switch buffers and clear
            foreach (CounterEntryClass counter in counters)
            {
                // The previous sum and count move to Value0/Count0 before the new ones are
                // gathered, even when there is no summary.
                counter.Value0 = counter.Value1;
                counter.Count0 = counter.Count1;
                counter.Value1 = 0;
                counter.Count1 = 0;
            }

            // If there isnt' any data, return
            if (_Summary == null) return;

            // loop through the frames
            for(int frame = start; frame < end; frame++)
            {
                if (frame >= _Summary.Length || frame < 0) continue;
                int c = 0;
                foreach(CounterEntryClass counter in counters)
                {
                    // Counters beyond the frame's array are skipped; c stops advancing there, so
                    // every later counter is skipped too.
                    if (c >= _Summary[frame].Counters.Length) continue;
                    if (!Single.IsNaN(_Summary[frame].Counters[c]))
                    {
                        counter.Value1 += _Summary[frame].Counters[c];
                        counter.Count1++;
                    }
                    c++;
                }
            }
        }


        /// <summary>
        /// Gathers one statistic over the 41 frames from frame-20 to frame+20, clipped to the
        /// summary: pass 3 is the minimum, pass 4 the maximum and pass 5 the sum with a count. For
        /// frame 5, frames -15 to 25 are tried, and the negative ones are skipped. Any other pass
        /// value leaves the counters unchanged.
        /// </summary>
        public void CounterStats(int pass, int frame, ArrayList counters)
        {
            // Init special case
            foreach (CounterEntryClass counter in counters)
            {
                switch(pass)
                {
                    // Min and max start at the opposite extreme with a count of 1, so the result
                    // is the value itself; the sum starts at zero.
                    case 3:
                        counter.Value1 = Single.MaxValue;
                        counter.Count1 = 1;
                        break;
                    case 4:
                        counter.Value1 = Single.MinValue;
                        counter.Count1 = 1;
                        break;
                    case 5:
                        counter.Value1 = 0;
                        counter.Count1 = 0;
                        break;
                }
            }

            // If there isnt' any data, return
            if (_Summary == null) return;

            // loop through the frames
            for(int f = frame - 20; f < frame + 21; f++)
            {
                if (f >= _Summary.Length || f < 0) continue;
                int c = 0;
                foreach(CounterEntryClass counter in counters)
                {
                    if (c >= _Summary[f].Counters.Length) continue;
                    // Unlike AverageCounters, this also skips infinite values.
                    if (!Single.IsNaN(_Summary[f].Counters[c]) && 
                        !Single.IsInfinity(_Summary[f].Counters[c]))
                    {
                        switch(pass)
                        {
                            case 3:
                                if (counter.Value1 > _Summary[f].Counters[c])
                                    counter.Value1 = _Summary[f].Counters[c];
                                break;
                            case 4:
                                if (counter.Value1 < _Summary[f].Counters[c])
                                    counter.Value1 = _Summary[f].Counters[c];
                                break;
                            case 5:
                                counter.Value1 += _Summary[f].Counters[c];
                                counter.Count1 ++;
                                break;
                        }
                    }
                    c++;
                }
            }
            foreach (CounterEntryClass counter in counters)
            {
                switch(pass)
                {
                    case 3:
                        // A min or max that never moved from its start means the window held no
                        // valid sample, so it is reported as NaN.
                        if (counter.Value1 == Single.MaxValue) counter.Value1 = Single.NaN;
                        break;
                    case 4:
                        if (counter.Value1 == Single.MinValue) counter.Value1 = Single.NaN;
                        break;
                }
            }
        }
    }
}
