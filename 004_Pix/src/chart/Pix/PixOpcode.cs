/*
 * Decodes a sequence of 32-bit words into opcode records and walks them one record at a time.
 * OpcodeInfo acts as a cursor: GetOpcodeInfo reads the header word at a word offset, from either a
 * PixDoc's raw data or a BinaryReader. It byte-swaps that word and splits it into opcode,
 * facility, flags and record length. Next adds the record length to the current offset and decodes
 * again, and an offset outside the data yields the Last opcode with zero length. The indexer,
 * GetString and Write read the current record, while CreateSimpleOpcode and CreateOpcode build
 * header words in stored byte order.
 */
namespace Pix
{
    using System.IO;

    [System.CLSCompliant(false)]
    public struct OpcodeInfo
    {
        //
        //   3                   2                   1                   
        // 1 0 9 8 7 6 5 4 3 2 1 0 9 8 7 6 5 4 3 2 1 0 9 8 7 6 5 4 3 2 1 0
        //+-+-+-+-+-+-----------+-+-+-+-+-+---------------+---------------+
        //|S|    Size   | Fty | | | |G|L|C|S|E|Opcode       |  Resv         |
        //+-+-+-+-+-+-+-+-+-+-+-----------+-+-+-+-+-----------------------+
        //
        //  S = size present     (Size  =  0..31  bits)
        //  F = Facility Type    ( Fty of 31  => External Facility )
        //  L = GPU instruction
        //  G = Defer Write
        //  E = End Event
        //  C = Counter, format:  Fty( 5 bits ), 16 bits signed data
        //             The count becomes 64bits and the resv bits are written to "count" low order 16 bits
        //
        const uint _OpcodeMask = 0x000fffff;
        /// <summary>
        /// Bit 31. When it is set, the record length is the next word and the payload starts two
        /// words after the header. When it is clear, the length sits in bits 24 to 30 of the
        /// header.
        /// </summary>
        const uint _OpcodeType = 0x80000000;
        /// <summary>
        /// Bits 24 to 30: a 7-bit length of 0 to 127 words that counts the header itself.
        /// </summary>
        const uint _OpcodeSizeMask = 0x7f000000;
        const int _OpcodeSizeShift = 24;
        const uint _OpcodeBeginMask = 0x00800000;
        const uint _OpcodeEndMask = 0x00400000;
        const uint _OpcodeCounterMask = 0x00200000;
        const uint _OpcodeGPUMask = 0x00100000;
        /// <summary>
        /// Bits 16 to 19, giving facilities 0 to 15. These bits also fall inside _OpcodeMask, so
        /// the decoded opcode keeps them as well.
        /// </summary>
        const uint _OpcodeFacilityMask = 0x000f0000;
        const int _OpcodeFacilityShift = 16;

        PixFileOpcode _Opcode;
        PixFacility _Facility;
        /// <summary>
        /// Word index, not byte index, of this record's header.
        /// </summary>
        int _ThisOpcodeOffset;
        /// <summary>
        /// Record length in words including the header, which is also the distance to the next
        /// header. It is zero for the out-of-range result.
        /// </summary>
        int _NextOpcodeOffset;
        /// <summary>
        /// Words from the header to the first payload word: 1 for the short form, 2 for the long
        /// form, 0 when out of range.
        /// </summary>
        int _PayloadOffset;
        bool _IsBeginOpcode;
        bool _IsEndOpcode;
        bool _IsCounter;
        bool _HasGPU;

        /// <summary>
        /// Source set by the last GetOpcodeInfo call. Each overload stores its own source and
        /// clears the other, so _Document is null after reading through a BinaryReader.
        /// </summary>
        PixDoc _Document;
        BinaryReader _Reader;

        public PixFileOpcode Opcode
        {
            get { return _Opcode; }
            set { _Opcode = value; }
        }
        public PixFacility Facility
        {
            get { return _Facility; }
            set { _Facility = value; }
        }
        public int ThisOpcodeOffset
        {
            get { return _ThisOpcodeOffset; }
            set { _ThisOpcodeOffset = value; }
        }
        /// <summary>
        /// Both offsets are settable, and Next moves to ThisOpcodeOffset + NextOpcodeOffset, so
        /// changing either one redirects the next step.
        /// </summary>
        public int NextOpcodeOffset
        {
            get { return _NextOpcodeOffset; }
            set { _NextOpcodeOffset = value; }
        }
        public int PayloadOffset
        {
            get { return _PayloadOffset; }
            set { _PayloadOffset = value; }
        }
        public static uint OpcodeType
        {
            get { return _OpcodeType; }
        }
        public bool IsBeginOpcode
        {
            get { return _IsBeginOpcode; }
        }
        public bool IsEndOpcode
        {
            get { return _IsEndOpcode; }
        }
        public bool IsCounter
        {
            get { return _IsCounter; }
        }
        public bool HasGPU
        {
            get { return _HasGPU; }
        }


        /// <summary>
        /// Reverses the four bytes of a word, so 0x11223344 becomes 0x44332211. _OpcodeSizeShift
        /// serves here only as a 24-bit shift, and swapping twice restores the input.
        /// </summary>
        static public uint EndianSwap(uint unswapped)
        {
            return ((unswapped >> _OpcodeSizeShift) & 0x000000ff) |
                   ((unswapped >> 8) & 0x0000ff00) |
                   ((unswapped << 8) & 0x00ff0000) |
                   ((unswapped << _OpcodeSizeShift) & 0xff000000);
        }

        /// <summary>
        /// Returns payload word key, counted from zero after the header words and byte-swapped like
        /// the header. It reads only from _Document, so it needs a prior PixDoc decode; after the
        /// BinaryReader overloads it throws NullReferenceException. key is not checked against the
        /// record length.
        /// </summary>
        public uint this[int key]
        {
            get
            {
                return EndianSwap(_Document.GetRawData()[_ThisOpcodeOffset + _PayloadOffset + key]);
            }
        }

        /// <summary>
        /// Builds a short-form header in stored byte order, with op in the low bits and size in
        /// bits 24 to 30. A size above 127 reaches bit 31, which decoding reads as the long form.
        /// Example: op 5 with size 3 gives 0x03000005 before the swap.
        /// </summary>
        static public uint CreateSimpleOpcode(PixFileOpcode op, int size)
        {
            return EndianSwap((uint)(((int)op) | (size << _OpcodeSizeShift)));
        }
        /// <summary>
        /// Sets no size. bGpu sets bit 20, and bDeferWrite sets bit 31, so decoding takes the
        /// following word as the record length. unchecked is needed because 0x80000000 does not fit
        /// in an int.
        /// </summary>
        static public uint CreateOpcode(PixFileOpcode op, bool bDeferWrite, bool bGpu)
        {
            return EndianSwap((uint)((int)op | (bGpu ? (int)_OpcodeGPUMask : 0) | (bDeferWrite ? unchecked((int)_OpcodeType) : 0)));
        }


        public void GetOpcodeInfo(int offset, PixDoc doc)
        {
            _Reader = null;
            _Document = doc;
            _ThisOpcodeOffset = offset;

            // An out-of-range offset produces a sentinel: the Last opcode with zero length. Next
            // from here therefore stays on the same offset and keeps returning Last.
            if (offset < 0 || offset >= doc.RawDataSize)
            {
                _Opcode = PixFileOpcode.Last;
                _Facility = PixFacility.Default;
                _IsBeginOpcode = false;
                _IsEndOpcode = false;
                _IsCounter = false;
                _HasGPU = false;
                _NextOpcodeOffset = 0;
                _PayloadOffset = 0;
            }
            else
            {
                uint rawOpcode = EndianSwap(doc.GetRawData()[offset]);
                // The mask covers bits 0 to 19, so the opcode value also contains the facility
                // bits. Example: header 0x00030005 gives opcode 0x30005 and facility 3.
                _Opcode = (PixFileOpcode)(rawOpcode & _OpcodeMask);
                _Facility = (PixFacility)((rawOpcode & _OpcodeFacilityMask) >> _OpcodeFacilityShift);
                _IsBeginOpcode = ((rawOpcode & _OpcodeBeginMask) == _OpcodeBeginMask);
                _IsBeginOpcode = ((rawOpcode & _OpcodeBeginMask) == _OpcodeBeginMask);
                _IsEndOpcode = ((rawOpcode & _OpcodeEndMask) == _OpcodeEndMask);
                _IsCounter = ((rawOpcode & _OpcodeCounterMask) == _OpcodeCounterMask);
                _HasGPU = ((rawOpcode & _OpcodeGPUMask) == _OpcodeGPUMask);

                if ((rawOpcode & OpcodeType) == OpcodeType)
                {
                    // Long form: the following word, also byte-swapped, is the whole record length
                    // in words. If that length points outside the data, the range test on the next
                    // decode turns it into the sentinel.
                    _NextOpcodeOffset = (int)EndianSwap(doc.GetRawData()[offset + 1]);
                    _PayloadOffset = 2;
                }
                else
                {
                    // Short form: bit 31 is clear, so the masked value shifted right by 24 is 0 to
                    // 127. Example: header 0x03000005 gives length 3, meaning one header word and
                    // two payload words.
                    _NextOpcodeOffset = ((int)rawOpcode & 0x7f000000) >> _OpcodeSizeShift;
                    _PayloadOffset = 1;
                }
            }
        }

        /// <summary>
        /// Reads chars from word offset, relative to the payload start, up to the end of the
        /// record. It takes each stored word's bytes low byte first without swapping, then cuts at
        /// the first zero char, so bytes 0x41, 0x42, 0, 0 yield "AB". It uses the position and
        /// length from the last decode, and doc only for data. More than 256 words overruns the
        /// 1024-char buffer and throws.
        /// </summary>
        public string GetString(int offset, PixDoc doc)
        {
            char[] str = new char[1024];
            int opcodeOffset = ThisOpcodeOffset;
            int endOpcodeOffset = opcodeOffset + NextOpcodeOffset;
            int index = 0;

            offset = opcodeOffset + PayloadOffset + offset;
            for (; offset < endOpcodeOffset; ++offset)
            {
                str[index++] = (char)(doc.GetRawData()[offset] & 0x000000ff);
                str[index++] = (char)((doc.GetRawData()[offset] >> 8) & 0x000000ff);
                str[index++] = (char)((doc.GetRawData()[offset] >> _OpcodeFacilityShift) & 0x000000ff);
                str[index++] = (char)((doc.GetRawData()[offset] >> _OpcodeSizeShift) & 0x000000ff);
            }

            int count = 0;
            // new char[] starts zero-filled, so this scan stops at the end of the copied data if
            // no zero byte came earlier. An empty result returns string.Empty.
            for (count = 0; count < 1024; ++count)
                if (str[count] == 0)
                    break;


            if (count != 0)
                return new string(str, 0, count);
            else
                return string.Empty;
        }

        /// <summary>
        /// Stream version of GetString. It reads the whole payload from its first word, four bytes
        /// per word in file order, and leaves br positioned at the end of the record. The decode
        /// overload sets the position itself, so interleaving the two is fine.
        /// </summary>
        public string GetString(BinaryReader br)
        {
            char[] str = new char[1024];
            int opcodeOffset = ThisOpcodeOffset;
            int endOpcodeOffset = opcodeOffset + NextOpcodeOffset;
            int index = 0;

            br.BaseStream.Position = 4 * (opcodeOffset + PayloadOffset);
            for (int offset = opcodeOffset + PayloadOffset; offset < endOpcodeOffset; ++offset)
            {
                str[index++] = (char)br.ReadByte();
                str[index++] = (char)br.ReadByte();
                str[index++] = (char)br.ReadByte();
                str[index++] = (char)br.ReadByte();
            }

            int count = 0;
            for (count = 0; count < 1024; ++count)
                if (str[count] == 0)
                    break;


            if (count != 0)
                return new string(str, 0, count);
            else
                return string.Empty;
        }

        /// <summary>
        /// Advances to the record NextOpcodeOffset words after this one and decodes it from the
        /// given document.
        /// </summary>
        public void Next(PixDoc doc)
        {
            int offset = (int)(_ThisOpcodeOffset + _NextOpcodeOffset);
            GetOpcodeInfo(offset, doc);
        }
        public void Next(BinaryReader br)
        {
            int offset = (int)(_ThisOpcodeOffset + _NextOpcodeOffset);
            GetOpcodeInfo(offset, br);
        }
        /// <summary>
        /// Copies the whole record, header words included, from doc to bw word by word without
        /// swapping. Nothing is written for the zero-length sentinel.
        /// </summary>
        public void Write(BinaryWriter bw, PixDoc doc)
        {
            if (NextOpcodeOffset > 0)
                for (int i = ThisOpcodeOffset; i < ThisOpcodeOffset + NextOpcodeOffset; ++i)
                    bw.Write(doc.GetRawData()[i]);
        }

        public void GetOpcodeInfo(int offset, BinaryReader br)
        {
            _Reader = br;
            _Document = null;
            _ThisOpcodeOffset = offset;

            // The range test divides the stream length by 4, so a trailing partial word is never
            // treated as a header.
            if (offset < 0 || offset >= br.BaseStream.Length / 4)
            {
                _Opcode = PixFileOpcode.Last;
                _Facility = PixFacility.Default;
                _IsBeginOpcode = false;
                _IsEndOpcode = false;
                _IsCounter = false;
                _HasGPU = false;
                _NextOpcodeOffset = 0;
                _PayloadOffset = 0;
            }
            else
            {
                br.BaseStream.Position = 4 * offset;
                // BinaryReader reads little-endian, so after the swap the header equals the four
                // file bytes read as big-endian.
                uint rawOpcode = EndianSwap(br.ReadUInt32());
                _Opcode = (PixFileOpcode)(rawOpcode & _OpcodeMask);
                _Facility = (PixFacility)((rawOpcode & _OpcodeFacilityMask) >> _OpcodeFacilityShift);
                _IsBeginOpcode = ((rawOpcode & _OpcodeBeginMask) == _OpcodeBeginMask);
                _IsEndOpcode = ((rawOpcode & _OpcodeEndMask) == _OpcodeEndMask);
                _IsCounter = ((rawOpcode & _OpcodeCounterMask) == _OpcodeCounterMask);
                _HasGPU = ((rawOpcode & _OpcodeGPUMask) == _OpcodeGPUMask);

                if ((rawOpcode & OpcodeType) == OpcodeType)
                {
                    // This relies on the stream having just moved past the header word, so it
                    // reads the word right after the header. The reader is left after the header
                    // words.
                    _NextOpcodeOffset = (int)EndianSwap(br.ReadUInt32());
                    _PayloadOffset = 2;
                }
                else
                {
                    _NextOpcodeOffset = ((int)rawOpcode & 0x7f000000) >> _OpcodeSizeShift;
                    _PayloadOffset = 1;
                }
            }
        }
    };

}
