/*
 * Reads, optimizes and rewrites fonts that use the TrueType big-endian table directory format.
 * Optimizations holds the option flags and an optional XML code set of character ranges and
 * mappings. FontReader and FontWriter serialize values in big-endian order, and small wrapper
 * types hold fixed-point, font-unit and date values. FontFile reads tables in dependency order
 * (head, hhea, loca, glyf, then the rest). Optimize strips data and tables and then calls Update,
 * which renumbers the directory. Write lays the tables out again, recomputes per-table checksums,
 * and hands the whole-file sum to the head table.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Globalization;

namespace Microsoft.TV.Tools.FontParser
{
  public class Optimizations 
  {

    /// <summary>
    /// DesktopCompatible is bits 0 to 7 (0xFF), Default is bits 0 to 15 (0xFFFF), and All is every
    /// bit except the sign bit. Optimize only checks whether any bit above Default is set.
    /// </summary>
    [FlagsAttribute]
    public enum SettingFlags 
    {
      None                   = 0,
      DesktopCompatible      = (1<< 0) | (1<< 1) | (1<< 2) | (1<< 3) |
                               (1<< 4) | (1<< 5) | (1<< 6) | (1<< 7),
      Default                = DesktopCompatible | (1<< 8) | (1<< 9) |
                               (1<<10) | (1<<11) | (1<<12) | (1<<13) |
                               (1<<14) | (1<<15),
      All                    = 0x7fffffff
    }

    /// <summary>
    /// Orders two-element {start, end} arrays by start code. Both values are ushort, so their
    /// difference always fits in an int and keeps the correct sign.
    /// </summary>
    private class RangeComparer : IComparer
    {
      int IComparer.Compare(Object x, Object y)
      {
        return ((ushort[])x)[0] - ((ushort[])y)[0];
      }
    }

    private bool                 enabled  = false;
    private SettingFlags         settings;
    /// <summary>
    /// Both arrays stay null until LoadCodeSet finds at least one element of the matching kind;
    /// Optimize checks for null before using them.
    /// </summary>
    private ushort[,]            codeRanges;
    private ushort[,]            mappings;

    public bool Enabled
    {
      get {return enabled;}
      set {enabled = value;}
    }

    public SettingFlags Settings
    {
      get {return settings;}
      set {settings = value;}
    }

    public ushort[,] CodeRanges
    {
      get {return codeRanges;}
    }

    public ushort[,] Mappings
    {
      get {return mappings;}
    }

    /// <summary>
    /// A one-character string is read as that character's code, so "A" gives 0x41 and "5" gives
    /// 0x35, not 5. A "0x" prefix means hexadecimal ("0x20" gives 32). Anything else is parsed as
    /// decimal, and values outside 0 to 65535 throw.
    /// </summary>
    private ushort ConvertToCode(string s)
    {
      if (s.Length == 1) 
      {
        return char.Parse(s);
      } 
      else 
      if (s.StartsWith("0x"))
      {
        return ushort.Parse(s.Substring(2), NumberStyles.HexNumber);
      }
      return ushort.Parse(s);
    }

    /// <summary>
    /// Scans every element in the file, at any depth. Elements named range or mapping are collected
    /// and all others are ignored. Ranges are then sorted and checked for overlap, while mappings
    /// keep file order.
    /// </summary>
    public void LoadCodeSet(string fileName)
    {
      ArrayList ranges = new ArrayList();
      ArrayList maps   = new ArrayList();

      XmlTextReader xnr = new XmlTextReader(fileName);
      // With no resolver, the reader does not fetch external DTDs or entities referenced by the
      // file.
      xnr.XmlResolver = null;

      while (xnr.Read()) 
      {
        if (xnr.NodeType == XmlNodeType.Element) 
        {
          if (xnr.Name == "range") 
          {
            string startString = xnr.GetAttribute("start");
            if (startString == null)
              throw new Exception("Missing \"start\" attribute in codeset <range>");

            string endString = xnr.GetAttribute("end");
            if (endString == null)
              throw new Exception("Missing \"end\" attribute in codeset <range>");

            ushort start = ConvertToCode(startString);
            ushort end   = ConvertToCode(endString);

            // A range must run forward and may not start at 0x0000 or end at 0xFFFF. For example,
            // start "0x41" with end "0x40" throws, while a single-code range such as 0x41 to 0x41
            // is accepted.
            if ((start > end) || (start == 0x0000) || (end == 0xffff))
              throw new Exception(string.Format("Invalid codeset <range> ({0:X4},{1:X4})", start, end));

            ushort[] r = new ushort[2] { start, end };

            ranges.Add(r);
          } 
          else 
          if (xnr.Name == "mapping") 
          {
            string fromString = xnr.GetAttribute("from");
            if (fromString == null)
              throw new Exception("Missing \"from\" attribute in codeset <mapping>");

            string toString = xnr.GetAttribute("to");
            if (toString == null)
              throw new Exception("Missing \"to\" attribute in codeset <mapping>");

            ushort from = ConvertToCode(fromString);
            ushort to   = ConvertToCode(toString);

            // Mappings are only parsed and stored here; they take effect in Optimize, through
            // CodeSet.AddMappings.
            ushort[] r = new ushort[2] { from, to };

            maps.Add(r);
          }
        }
      }

      //
      // Sort ranges and check for overlaps
      //
      ranges.Sort(new RangeComparer());
      // After sorting, each range must start after the previous one ends. Ranges 0x20 to 0x7E and
      // 0x7E to 0xFF are rejected because they share 0x7E, while 0x20 to 0x7E and 0x7F to 0xFF
      // pass.
      for (int i = 1; i < ranges.Count; i++)
      {
        if (((ushort[])ranges[i])[0] <= ((ushort[])ranges[i-1])[1])
          throw new Exception(string.Format("Overlapping codeset range detected: 0x{0} <= 0x{1}",
                              ((ushort[])ranges[i])[0].ToString("X4"),
                              ((ushort[])ranges[i-1])[1].ToString("X4")));
      }

      if (ranges.Count > 0) 
      {
        //
        // Create array of ranges sorted by start code
        //
        codeRanges = new ushort[ranges.Count, 2];
        for (int i = 0; i < ranges.Count; i++) 
        {
          ushort[] r = (ushort[])ranges[i];
          codeRanges[i, 0] = r[0];
          codeRanges[i, 1] = r[1];
        }
      }

      if (maps.Count > 0) 
      {
        //
        // Create array of mappings in the order read from file
        //
        mappings = new ushort[maps.Count, 2];
        for (int i = 0; i < maps.Count; i++) 
        {
          ushort[] r = (ushort[])maps[i];
          mappings[i, 0] = r[0];
          mappings[i, 1] = r[1];
        }
      }
    }
  }
  
  /// <summary>
  /// Holds a 16.16 fixed-point number as a raw int. For example, 0x00018000 prints as "1.5", and
  /// 0x00008000 prints as ".5" because of the "#.0" format.
  /// </summary>
  public class Fixed 
  {
    private int n;
    
    public Fixed(int value)
    {
      n=value;
    }
    
    public int Value
    {
      get {return n;}
    }
    
    override public string ToString()
    {
      return string.Format("{0:#.0}", n/(float)(1<<16));
    }
  }
  
  /// <summary>
  /// FUnit and UFUnit wrap signed and unsigned 16-bit font-unit values, so the reader and writer
  /// overloads can pick the right width.
  /// </summary>
  public class FUnit 
  {
    private short n;
    
    public FUnit(short value)
    {
      n=value;
    }
    
    public short Value
    {
      get {return n;}
    }

    override public string ToString()
    {
      return n.ToString();
    }
  }
  
  public class UFUnit 
  {
    private ushort n;
    
    public UFUnit(ushort value)
    {
      n=value;
    }
    
    public ushort Value
    {
      get {return n;}
    }

    override public string ToString()
    {
      return n.ToString();
    }
  }
  
  /// <summary>
  /// Holds a 64-bit value read as one big-endian number; ToString prints the raw integer with no
  /// date conversion.
  /// </summary>
  public class BigDate 
  {
    private long n;
    
    public BigDate(long value)
    {
      n=value;
    }
    
    public long Value
    {
      get {return n;}
    }

    override public string ToString()
    {
      return string.Format("{0}", n);
    }
  }

  /// <summary>
  /// Overrides BinaryReader's little-endian integer reads with big-endian ones, so every table read
  /// through it sees file byte order. It also adds array reads that call the single-value versions
  /// once per element.
  /// </summary>
  class FontReader : BinaryReader
  {
    internal FontReader(Stream baseStream) : base(baseStream) {}
    
    public override short ReadInt16()
    {
      int n;
      
      // The first byte is the high byte: bytes 0x12 0x34 give 0x1234, and 0xFF 0xFE gives -2 after
      // the cast to short.
      n =  ReadByte()<<8;
      n |= ReadByte();
      
      return (short)n;
    }
    
    public short[] ReadInt16s(int count)
    {
      short[] array = new short[count];

      for (int i=0; i<count; i++)
        array[i] = ReadInt16();
          
      return array;
    }

    public override int ReadInt32()
    {
      int n;
      
      // A first byte of 0x80 or above shifts into the sign bit, so the result is negative, as a
      // two's-complement int should be.
      n = ReadByte()<<24;
      n |= ReadByte()<<16;
      n |= ReadByte()<<8;
      n |= ReadByte();
      
      return n;
    }
    
    public int[] ReadInt32s(int count)
    {
      int[] array = new int[count];

      for (int i=0; i<count; i++)
        array[i] = ReadInt32();
          
      return array;
    }

    public override long ReadInt64()
    {
      ulong n;
      
      n =  ((ulong)ReadByte())<<56;
      n |= ((ulong)ReadByte())<<48;
      n |= ((ulong)ReadByte())<<40;
      n |= ((ulong)ReadByte())<<32;
      n |= ((ulong)ReadByte())<<24;
      n |= ((ulong)ReadByte())<<16;
      n |= ((ulong)ReadByte())<<8;
      n |= (ulong)ReadByte();
      
      return (long)n;
    }
    
    public override ushort ReadUInt16()
    {
      int n;

      n =  ReadByte()<<8;
      n |= ReadByte();
      
      return (ushort)n;
    }
    
    public ushort[] ReadUInt16s(int count)
    {
      ushort[] array = new ushort[count];

      for (int i=0; i<count; i++)
        array[i] = ReadUInt16();
          
      return array;
    }

    public override uint ReadUInt32()
    {
      uint n;
      
      n =  ((uint)ReadByte())<<24;
      n |= ((uint)ReadByte())<<16;
      n |= ((uint)ReadByte())<<8;
      n |= (uint)ReadByte();
      
      return n;
    }
    
    public uint[] ReadUInt32s(int count)
    {
      uint[] array = new uint[count];

      for (int i=0; i<count; i++)
        array[i] = ReadUInt32();
          
      return array;
    }

    public override ulong ReadUInt64()
    {
      ulong n;
      
      n =  ((ulong)ReadByte())<<56;
      n |= ((ulong)ReadByte())<<48;
      n |= ((ulong)ReadByte())<<40;
      n |= ((ulong)ReadByte())<<32;
      n |= ((ulong)ReadByte())<<24;
      n |= ((ulong)ReadByte())<<16;
      n |= ((ulong)ReadByte())<<8;
      n |= (ulong)ReadByte();
      
      return n;
    }

    /// <summary>
    /// A Fixed is read as a big-endian Int32 and a BigDate as a big-endian Int64.
    /// </summary>
    public Fixed ReadFixed()
    {
      return new Fixed(ReadInt32());
    }

    public FUnit  ReadFUnit()
    {
      return new FUnit(ReadInt16());
    }

    public UFUnit ReadUFUnit()
    {
      return new UFUnit(ReadUInt16());
    }
    
    public BigDate ReadBigDate()
    {
      return new BigDate(ReadInt64());
    }
  }

  /// <summary>
  /// Mirror of FontReader. Each multi-byte value is written high byte first through the single-byte
  /// Write, so FontFile.Write and the table writers all produce big-endian output.
  /// </summary>
  class FontWriter : BinaryWriter
  {
    internal FontWriter(Stream baseStream) : base(baseStream) {}
    
    public override void Write(short value)
    {
      // For example, (short)0x1234 is written as 0x12 then 0x34.
      Write((byte)(value>>8));
      Write((byte)(value   ));
    }
    
    public void Write(short[] array)
    {
      foreach (short n in array)
        Write(n);
    }
    
    public override void Write(int value)
    {
      Write((byte)(value>>24));
      Write((byte)(value>>16));
      Write((byte)(value>> 8));
      Write((byte)(value    ));
    }

    public void Write(int[] array)
    {
      foreach (int n in array)
        Write(n);
    }
    
    public override void Write(long value)
    {
      Write((byte)(value>>56));
      Write((byte)(value>>48));
      Write((byte)(value>>40));
      Write((byte)(value>>32));
      Write((byte)(value>>24));
      Write((byte)(value>>16));
      Write((byte)(value>> 8));
      Write((byte)(value    ));
    }
    
    public override void Write(ushort value)
    {
      Write((byte)(value>>8));
      Write((byte)(value   ));
    }
    
    public void Write(ushort[] array)
    {
      foreach (ushort n in array)
        Write(n);
    }
    
    public override void Write(uint value)
    {
      Write((byte)(value>>24));
      Write((byte)(value>>16));
      Write((byte)(value>> 8));
      Write((byte)(value    ));
    }
    
    public void Write(uint[] array)
    {
      foreach (uint n in array)
        Write(n);
    }
    
    public override void Write(ulong value)
    {
      Write((byte)(value>>56));
      Write((byte)(value>>48));
      Write((byte)(value>>40));
      Write((byte)(value>>32));
      Write((byte)(value>>24));
      Write((byte)(value>>16));
      Write((byte)(value>> 8));
      Write((byte)(value    ));
    }

    /// <summary>
    /// Value has a static type of int, short, ushort or long, so each wrapper goes to the matching
    /// big-endian override above.
    /// </summary>
    public void Write(Fixed value)
    {
      Write(value.Value);
    }

    public void Write(FUnit value)
    {
      Write(value.Value);
    }

    public void Write(UFUnit value)
    {
      Write(value.Value);
    }

    public void Write(BigDate value)
    {
      Write(value.Value);
    }
  }

  /// <summary>
  /// In-memory font: the directory header fields, the list of all tables, and typed references to
  /// the tables that other code works with directly. Read fills all of these. Optimize and Update
  /// change them, and Write and Dump serialize them.
  /// </summary>
  public class FontFile 
  {
    /// <summary>
    /// Each named entry is read in its own pass before the ones after it. "*" must stay last,
    /// because the wildcard pass skips only the types named before it.
    /// </summary>
    private string[] readOrder     = {
      "head",   // may affect indexToLocFormat
      "hhea",   // may affect numLSB
      "loca",   // dependent on head.indexToLocFormat
      "glyf",   // dependent/affects loca
      "*"       // everything else is read in random order
    };
    /// <summary>
    /// Header values written back by Write; Update recomputes all except version from the table
    /// count.
    /// </summary>
    private Fixed   version;
    private ushort  numOffsets;
    private ushort  searchRange;
    private ushort  entrySelector;
    private ushort  rangeShift;

    internal CmapTable CmapTable;
    internal GlyfTable GlyfTable;
    internal HeadTable HeadTable;
    internal HheaTable HheaTable;
    internal HmtxTable HmtxTable;
    internal LocaTable LocaTable;
    internal NameTable NameTable;

    /// <summary>
    /// All tables in the order Read found them, reordered by Write and Update and shrunk by
    /// Optimize. Entries are TableBase objects.
    /// </summary>
    internal ArrayList Tables;

    internal ArrayList GlyphList
    {
      get {return GlyfTable.GlyphList;}
    }

    internal CodeSet CodeSet
    {
      get {return CmapTable.CodeSet;}
    }

    /// <summary>
    /// For each readOrder entry, the directory is scanned again from its start. A named pass loads
    /// the first entry of that type and stops. The wildcard pass loads every entry whose type was
    /// not named earlier, so a repeated entry for a named type is never loaded.
    /// </summary>
    public void Read(Stream stream)
    {
      FontReader reader = new FontReader(stream);
      
      reader.BaseStream.Position = 0;
      
      version      = reader.ReadFixed();
      numOffsets   = reader.ReadUInt16();
      searchRange  = reader.ReadUInt16();
      entrySelector= reader.ReadUInt16();
      rangeShift   = reader.ReadUInt16();

      Tables = new ArrayList();

      long firstOff = reader.BaseStream.Position;

      //
      // Read the tables in an appropriate order such that
      // we honor dependencies but otherwise don't worry about ordering
      //
      for (int order=0; order<readOrder.Length; order++) 
      {

        // firstOff is the position right after the 12-byte header, where the 16-byte directory
        // entries begin.
        reader.BaseStream.Position = firstOff;

        //
        // Process all entries in directory
        //
        for (ushort index=0; index<numOffsets; ++index)
        {
          // read in directory entry
          string type     = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4), 0, 4);
          // Each directory entry is a 4-byte ASCII tag followed by the big-endian checksum, offset
          // and length.
          uint   checkSum = reader.ReadUInt32();
          uint   offset   = reader.ReadUInt32();
          uint   length   = reader.ReadUInt32();

          //
          // Handle wildcard case for tables that can be read in any order
          //
          if (readOrder[order] == "*") 
          {
            bool alreadyDone=false;

            for (int skip=0; skip<order; skip++) 
            {
              if (type == readOrder[skip]) 
              {
                alreadyDone = true;
                break;
              }
            }
            
            if (alreadyDone)
              continue;
          } 
          else 
          // ignore entries that aren't of the correct type at this time
          if (type != readOrder[order]) 
          {
            continue;
          }

          TableBase table;

          // Known types get their own class and are stored in the typed field as well. Any other
          // tag is kept as a generic TableBase, so its data can be written out unchanged.
          switch (type) 
          { // type
            case "cmap" :
              table = CmapTable = new CmapTable(this);
              break;
            case "glyf" :
              table = GlyfTable = new GlyfTable(this);
              break;
            case "head" :
              table = HeadTable = new HeadTable(this);
              break;
            case "hhea" :
              table = HheaTable = new HheaTable(this);
              break;
            case "hmtx" :
              table = HmtxTable = new HmtxTable(this);
              break;
            case "loca" :
              table = LocaTable = new LocaTable(this);
              break;
            case "name" :
              table = NameTable = new NameTable(this);
              break;
            default :
              table = new TableBase(type, this);
              break;
          } // type

          // Table.Read seeks to the table data, so the directory position is saved here and
          // restored afterwards to continue the scan.
          long pos = reader.BaseStream.Position;

          reader.BaseStream.Position = (long)offset;
        
          table.Read(reader, (int)length);

          // DataOrder keeps the original file offset, which Write uses to keep table data in file
          // order. DirectoryIndex keeps the entry's slot in the directory.
          table.DataOrder      = offset;
          table.DirectoryIndex = index;

          reader.BaseStream.Position = pos;

          Tables.Add(table);

          // A named pass takes only one table, so it stops at the first match.
          if (readOrder[order] != "*")
          {
            break;
          }
        }
      } // order
    }

    /// <summary>
    /// Writes the header, then each table's data after the directory, and fills in each table's
    /// directory slot as it goes. Finally it sums the whole stream and passes that sum to the head
    /// table. The stream must support seeking and reading, because the directory is written out of
    /// order and the output is read back for the checksum.
    /// </summary>
    public void Write(Stream stream)
    {
      FontWriter writer = new FontWriter(stream);
      
      writer.BaseStream.Position = 0;

      uint   checkSum;
      long   headOff=0; 

      writer.Write(version);
      writer.Write(numOffsets);
      writer.Write(searchRange);
      writer.Write(entrySelector);
      writer.Write(rangeShift);

      long firstOff = writer.BaseStream.Position;
      // Table data starts right after numOffsets 16-byte entries; with 10 tables that is 12 + 160
      // = 172.
      long tableOff = firstOff + numOffsets*16;

      // Writing in original file order, with glyf moved last, decides where each table's data
      // lands. It does not change which directory slot a table uses.
      SortTablesByDataOrder();

      foreach (TableBase table in Tables) 
      {
        // Each table is serialized on its own first, so its length and checksum are known before
        // it is copied into the file.
        MemoryStream tableStream = new MemoryStream();
        FontWriter   tableWriter = new FontWriter(tableStream);
        
        table.Write(tableWriter);

        // The length is taken before padding, and that unpadded length goes into the directory.
        // The padding count (4 - length) & 3 turns 13 into 3, giving 16 bytes, and leaves 16
        // unchanged.
        int length = (int)tableWriter.BaseStream.Length;
        
        // pad to a 4-byte boundary
        for (int count=((4-length) & 3); --count>=0; )
          tableWriter.Write((byte)0);
        
        // The checksum is the sum of the padded data as big-endian uint32 words, wrapping on
        // overflow. For 13 bytes, (13+3)>>2 gives 4 words.
        checkSum   = 0;
        tableWriter.BaseStream.Position = 0;
        FontReader tableReader = new FontReader(tableWriter.BaseStream);
        int reads  = (length+3)>>2;
        while (--reads>=0)
          checkSum += tableReader.ReadUInt32();
        
        uint offset = (uint)tableOff; 

        // Every table is padded to a multiple of 4 and the header plus directory is 12 + 16n
        // bytes, so each table starts on a 4-byte boundary.
        writer.BaseStream.Position = tableOff;
      
        if (table is HeadTable) 
          headOff = tableOff;

        tableStream.WriteTo(writer.BaseStream);
      
        tableOff = writer.BaseStream.Position;
        
        // The entry goes in the slot given by DirectoryIndex. Update numbers these from 0 to
        // count-1, which keeps the slots inside the directory.
        writer.BaseStream.Position = firstOff + table.DirectoryIndex*16;
        writer.Write(System.Text.Encoding.ASCII.GetBytes(table.TypeName), 0, 4);
        writer.Write(checkSum);
        writer.Write(offset);
        writer.Write(length);
      }
      
      FontReader reader = new FontReader(writer.BaseStream);
      // The whole file is a multiple of 4 bytes here, so this word count covers every byte.
      int        longs  = (int)(reader.BaseStream.Length>>2);
      
      checkSum = 0;
      reader.BaseStream.Position = 0;
      while (longs-- != 0)
        checkSum += reader.ReadUInt32();

      // The writer is placed at the start of the head table's data before HeadTable writes its
      // adjustment from the whole-file sum.
      writer.BaseStream.Position = headOff;

      HeadTable.WriteCheckSumAdjustment(writer, checkSum);
    }
    
    /// <summary>
    /// Writes an XML-like text view: the header attributes, then head, hhea, cmap and glyf, then
    /// every other table in list order. Each of those four is skipped in the loop so it is not
    /// printed twice.
    /// </summary>
    public void Dump(TextWriter stream)
    {
      stream.WriteLine("<font version=\"{0}\"", version);
      stream.WriteLine("      numOffsets=\"{0}\"", numOffsets);
      stream.WriteLine("      searchRange=\"{0}\"", searchRange);
      stream.WriteLine("      entrySelector=\"{0}\"", entrySelector);
      stream.WriteLine("      rangeShift=\"{0}\">", rangeShift);

      HeadTable.Dump(stream);
      HheaTable.Dump(stream);
      CmapTable.Dump(stream);
      GlyfTable.Dump(stream);

      foreach (TableBase table in Tables) 
      {
        if (table == HeadTable) continue;
        if (table == HheaTable) continue;
        if (table == CmapTable) continue;
        if (table == GlyfTable) continue;

        table.Dump(stream);
        
      }

      stream.WriteLine();
      stream.WriteLine("</font>");
    }

    /// <summary>
    /// glyf is updated first, then loca, then hmtx, following the glyf-to-loca dependency noted in
    /// readOrder; every other remaining table is updated after those.
    /// </summary>
    public void Update()
    {
      GlyfTable.Update();
      LocaTable.Update();
      HmtxTable.Update();

      foreach (TableBase table in Tables) 
      {
        if (table == GlyfTable) continue;
        if (table == LocaTable) continue;
        if (table == HmtxTable) continue;
        table.Update();
      }

      // Removing tables leaves gaps in the DirectoryIndex values. Sorting by the old index and
      // then renumbering keeps the relative directory order and closes the gaps.
      SortTablesByDirectoryIndex();

      for (int count = 0; count < Tables.Count; ++count)
        ((TableBase)Tables[count]).DirectoryIndex = count;

      numOffsets = (ushort)Tables.Count;
      entrySelector = 0;
      // searchRange ends up as 16 times the largest power of two not above numOffsets, and
      // entrySelector as that power's exponent. For 10 tables: 1, 2, 4, 8 gives entrySelector 3,
      // searchRange 128 and rangeShift 160 - 128 = 32.
      searchRange = 1;
      // Compute the search range as the largest power of 2 that's equal to
      // or smaller than numOffsets
      while ((searchRange << 1) <= numOffsets)
      {
        searchRange <<= 1;
        entrySelector++;
      }
      searchRange *= 16;
      rangeShift  = (ushort)((numOffsets * 16) - searchRange);
    }
      
    /// <summary>
    /// Orders tables by their original file offset.
    /// </summary>
    private class DataOrderComparer : IComparer
    {
      int IComparer.Compare(Object x, Object y)
      {
        return (int)(((TableBase)x).DataOrder - ((TableBase)y).DataOrder);
      }
    }

    /// <summary>
    /// The sort orders tables by the offsets they had in the input; glyf is then moved to the end
    /// of the list, so its data is written last.
    /// </summary>
    private void SortTablesByDataOrder()
    {
      Tables.Sort(new DataOrderComparer());
      Tables.Remove(GlyfTable);
      Tables.Add(GlyfTable);  // put glyf table last for optimal properties
    }

    private class DirectoryIndexComparer : IComparer
    {
      int IComparer.Compare(Object x, Object y)
      {
        return (((TableBase)x).DirectoryIndex - ((TableBase)y).DirectoryIndex);
      }
    }

    private void SortTablesByDirectoryIndex()
    {
      Tables.Sort(new DirectoryIndexComparer());
    }

    /// <summary>
    /// Maps each table tag to a case number in Optimize's switch. It is built on first use and
    /// shared by all FontFile instances.
    /// </summary>
    private static Hashtable retainTables = null;

    /// <summary>
    /// Strips hints, names and cmap mappings, narrows the code set, drops glyphs the code set no
    /// longer uses, and removes unneeded tables. It ends with Update, so the directory fields and
    /// table contents match before Write.
    /// </summary>
    public void Optimize(Optimizations opts)
    {
      if (retainTables == null)
        retainTables = new Hashtable(22, 0.5f) {
                              {"cmap", 0},
                              {"glyf", 1},
                              {"head", 2},
                              {"hhea", 3},
                              {"hmtx", 4},
                              {"loca", 5},
                              {"name", 6},
                              {"maxp", 7},
                              {"OS/2", 8},
                              {"post", 9}
                          };

      if (!opts.Enabled)
        return;

      // True only when no bit above Default is set. With Settings = Default (0xFFFF), the maxp,
      // OS/2 and post tables are kept; with All, which Main uses when no /opts: is given, they are
      // removed.
      bool retainD3DCompatTables = (opts.Settings & ~Optimizations.SettingFlags.Default) == 0;

      //
      // Remove data from tables not needed for rendering
      //
      GlyfTable.StripHints();
      NameTable.StripNames();
      CmapTable.StripMappings();

      //
      // Adjust code set based on optimize settings.
      //
      if (opts.CodeRanges != null) 
      {
        // The code set is trimmed and given its extra mappings before StripUnusedGlyphs, so glyph
        // removal is based on the final set of codes.
        CodeSet.Trim(opts.CodeRanges);
      }
      if (opts.Mappings != null) 
      {
        CodeSet.AddMappings(opts.Mappings);
      }

      //
      // Remove glyphs not referenced in the code set
      //
      GlyfTable.StripUnusedGlyphs();

      // Each glyph's left side bearing is made equal to its minimum x, and the head table flag
      // records that this now holds.
      GlyfTable.AdjustLSBToMinX();
      HeadTable.LSBEqualsXMin = true;

      //
      // Remove unneeded tables
      //
      for (int i=0;i<Tables.Count;)
      {
        // The index only advances when a table is kept, because RemoveAt moves the next table into
        // slot i.
        TableBase t = ((TableBase)Tables[i]);

        bool retainTable;

        object index = (t.TypeName != null) ? retainTables[t.TypeName] : null;

        // Tags not in retainTables, and tables with a null tag, fall to the default case and are
        // removed.
        switch (index != null ? (int)index : -1)
        {
        case 0 : // cmap
        case 1 : // glyf
        case 2 : // head
        case 3 : // hhea
        case 4 : // hmtx
        case 5 : // loca
        case 6 : // name
          retainTable = true;
          break;
        case 7 : // maxp
        case 8 : // OS/2
        case 9 : // post
          retainTable = retainD3DCompatTables;
          break;
        default : // all others
          retainTable = false;
          break;
        }

        if (retainTable)
        {
          i++;
        }
        else
        { // remove
          Tables.RemoveAt(i);
        }
      }

      //
      // Regenerate tables
      //

      Update();
    }
  }
}
