/*
 * Parses, rewrites and prints the character-to-glyph map of a TrueType font. CmapTable reads a
 * directory of subtables. It builds a MappingTable4 for each format-4 subtable and a generic
 * MappingTable for the rest, and keeps a format-4 one with platform 3 as the primary mapping.
 * Right after reading, the primary mapping's segments are expanded through GetSegmentIndices into
 * a CodeSet that pairs character codes with Glyph objects from the font's glyph list. After
 * StripMappings, Update rebuilds the primary mapping's arrays from the possibly edited CodeSet,
 * and Write then emits the directory and each subtable in list order.
 */
using System;
using System.Collections;
using System.IO;

namespace Microsoft.TV.Tools.FontParser {
	#region MappingTable4 {
	/// <summary>
	/// Holds one format-4 subtable as parallel per-segment arrays; an entry at the same position in
	/// endCodes, startCodes, idDeltas and idRangeOffsets describes one segment.
	/// </summary>
	internal class MappingTable4 : MappingTable {
		private ushort segCountX2;	// 2 x segCount
		private ushort searchRange;	// 2 * (2**floor(log2(segCount)))
		private ushort entrySelector;	// log2(searchRange/2)
		private ushort rangeShift;	// (2 * segCount) - searchRange
		private ushort[] endCodes;	
		private ushort padding;
		private ushort[] startCodes;
		private ushort[] idDeltas;
		/// <summary>
		/// After Read or Update this array holds the segCount range offsets followed directly by
		/// the glyph index array, which is why range offsets can index into it.
		/// </summary>
		private ushort[] idRangeOffsets;

		internal MappingTable4(FontFile fontFile, ushort platformID, ushort specificID)
		: base(fontFile, platformID, specificID) {
		}

		/// <summary>
		/// Must be called with the stream at the subtable's format field; savePosition lets the
		/// remaining table length be measured later.
		/// </summary>
		internal override void Read(FontReader fr) {
			long savePosition = fr.BaseStream.Position;
			this.format = fr.ReadUInt16();
			this.length = fr.ReadUInt16();
			this.version = fr.ReadUInt16();
			this.segCountX2 = fr.ReadUInt16();
			this.searchRange = fr.ReadUInt16();
			this.entrySelector = fr.ReadUInt16();
			this.rangeShift = fr.ReadUInt16();
			int segCount = this.segCountX2 >> 1;
			this.endCodes = fr.ReadUInt16s(segCount);
			this.padding = fr.ReadUInt16();
			this.startCodes = fr.ReadUInt16s(segCount);
			this.idDeltas = fr.ReadUInt16s(segCount);
			// Every word left in the table after idDeltas is read into idRangeOffsets: the
			// offsets, then the glyph index array. For example, length 48 with segCount 3 uses 14
			// + 6 + 2 + 6 + 6 = 34 bytes so far, leaving 14 bytes, so 7 words are read.
			int distToRangeOffsetArray = this.length - (int)(fr.BaseStream.Position - savePosition);
			this.idRangeOffsets = fr.ReadUInt16s(distToRangeOffsetArray >> 1);
		}

		/// <summary>
		/// Writes fields in the same order Read consumed them; length and the search fields are
		/// written as stored, so after the arrays are edited Update must run first to keep them
		/// consistent.
		/// </summary>
		internal override void Write(FontWriter fw) {
			fw.Write(this.format);
			fw.Write(this.length);
			fw.Write(this.version);
			fw.Write(this.segCountX2);
			fw.Write(this.searchRange);
			fw.Write(this.entrySelector);
			fw.Write(this.rangeShift);
			fw.Write(this.endCodes);
			fw.Write(this.padding);
			fw.Write(this.startCodes);
			fw.Write(this.idDeltas);
			fw.Write(this.idRangeOffsets);
		}

		internal override void Dump(TextWriter stream) {
			stream.WriteLine("    <mapping format=\"{0}\"", this.format);
			stream.WriteLine("             length=\"{0}\"", this.length);
			stream.WriteLine("             version=\"{0}\"", this.version);
			stream.WriteLine("             segCountX2=\"{0}\"", this.segCountX2);
			stream.WriteLine("             searchRange=\"{0}\"", this.searchRange);
			stream.WriteLine("             entrySelector=\"{0}\"", this.entrySelector);
			stream.WriteLine("             rangeShift=\"{0}\">", this.rangeShift);
			// Every segment is expanded, including the final one; a segment with a bad index
			// throws from GetSegmentIndices and is not caught here.
			for (int segment = 0; segment < this.segCountX2 / 2; segment++) {
				stream.WriteLine("        <segment index=\"{0}\">", segment);
				int[] indices = this.GetSegmentIndices(segment);
				for (int i = 0; i < indices.Length; i++) {
					// Codes run consecutively from the segment's start code, in the same order
					// GetSegmentIndices fills the indices.
					ushort code = (ushort)(this.startCodes[segment] + i);
					int glyphIndex = indices[i];
					stream.WriteLine("            <character code=\"0x{0:X4}\" glyphIndex=\"{1}\" />",
						code, glyphIndex);
				}
				stream.WriteLine("        </segment>");
			}
			stream.WriteLine("    </mapping>");
		}

		/// <summary>
		/// Maps each code of every segment but the last to the Glyph at the computed index in
		/// glyphList.
		/// </summary>
		internal CodeSet BuildCodeSet(ArrayList glyphList) {
			CodeSet codeSet = new CodeSet();
			int numSegments = (this.segCountX2 >> 1) - 1;	// don't process 0xFFFF mapping
			for (int segment = 0; segment < numSegments; segment++) {
				// Both a bad segment (the IndexOutOfRangeException rethrown by GetSegmentIndices)
				// and a glyph index past the end of glyphList (ArgumentOutOfRangeException from
				// ArrayList) only skip the rest of that segment; codes already added from it stay
				// in the set.
				try {
					int[] indices = this.GetSegmentIndices(segment);
					for (int i = 0; i < indices.Length; i++) {
						Glyph glyph = (Glyph)glyphList[indices[i]];
						codeSet.Add((ushort)(this.startCodes[segment] + i), glyph);
					}
				}
				catch(System.IndexOutOfRangeException e) {
					Console.WriteLine(e.Message);
					Console.WriteLine("WARNING: Skipping segment");
				}
				catch(System.ArgumentOutOfRangeException e) {
					Console.WriteLine(e.Message);
					Console.WriteLine("WARNING: Skipping segment");
				}
			}
			return codeSet;
		}
		
		/// <summary>
		/// Returns one glyph index per code from startCode to endCode of one segment; position c
		/// holds the glyph for startCode + c.
		/// </summary>
		private int[] GetSegmentIndices(int segment) {
			ushort startCode = 0;
			ushort endCode = 0;
			ushort rangeOffset = 0;
			ushort idDelta = 0;
			int[] indices = null;
			try {
				// based on TrueType/OpenType Overview in MSDN CD

				// 1. If idRangeOffset is 0, the idDelta value is added directly to the
				// character code to get the corresponding glyph index.
				//
				// 2. If the idRangeOffset is not 0, the value in idRangeOffset is used as an index
				// into the glyphIndexArray. Because the glyphIndexArray immediately follows the
				// idRangeOffset array in font file, you can use idRangeOffset as a direct index into
				// glyphIndexArray.
				//
				// glyphIndex = GlyphIndexArray[ cCode - startCode + idRangeOffset[i]/2
				// - (segCount - i) ]
				//
				// 3. If this value obtained in step 2 is not 0, this value is added to idDelta[i]
				// to get the desired glyphIndex. The modulo 65536 ( MOD 65536 ) operator is
				// applied to ensure that the glyph index is a value from 0 to 65,535.
				//
				// glyphIndex =( glyphIndex + idDelta[i] ) MOD 65536

				startCode = this.startCodes[segment];
				endCode = this.endCodes[segment];
				rangeOffset = this.idRangeOffsets[segment];
				idDelta = this.idDeltas[segment];

				// Both ends are inclusive, so start 0x41 and end 0x43 give 3 entries.
				int t = endCode - startCode + 1;
				indices = new int[t];

				// In the direct case the ushort cast supplies the mod-65536 wrap, so start 0x41
				// with idDelta 65507 yields glyph 36 for the first code.
				if (rangeOffset == 0) {
					for (int c = 0; c < t; c++)
						indices[c] = (ushort)(startCode + c + idDelta);
				}
				else {
					for (int c = 0; c < t; c++) {
						// The byte offset is halved and added to the segment's own slot, which
						// lands on the glyph for startCode; e.g. segment 0 with rangeOffset 6
						// reads slots 3, 4, ... for c = 0, 1, ....
						ushort temp = this.idRangeOffsets[segment + (rangeOffset >> 1) + c];
						// A zero entry means no glyph and stays 0 instead of being shifted by
						// idDelta.
						if (temp != 0)
							temp += idDelta;
						indices[c] = temp;
					}
				}
			}
			catch (System.IndexOutOfRangeException ioore) {
				// Rethrows with the segment's values in the message and keeps the first exception
				// as the inner one; BuildCodeSet catches this exception type.
				string error = "WARNING: Segment Mapping Table index out of range\nSegment {0}: startCode={1}   endCode={2}   delta={3}   rangeOffset={4}";
				throw new System.IndexOutOfRangeException(String.Format(error, segment, startCode, endCode, idDelta, rangeOffset), ioore);
			}
			return indices;
		}

		/// <summary>Updates the mapping table based on the current code set.</summary>
		internal void Update(CodeSet codeSet) {
			// CodeMap groups the set into entries with a start code, an end code and glyph
			// indices; one extra segment is reserved for the closing 0xFFFF entry.
			CodeMap codeMap = new CodeMap(codeSet);
			int t = codeMap.Entries.Count + 1;
			this.endCodes = new ushort[t];
			this.startCodes = new ushort[t];
			this.idDeltas = new ushort[t];
			this.idRangeOffsets = new ushort[t];

			// build a temp int array for adding to the idRangeOffsets table
			ArrayList tempRangeOffsets = new ArrayList();

			int p = 0;
			while (p < t-1) {
				CodeMapEntry  entry = (CodeMapEntry)codeMap.Entries[p];
				ushort idDelta = 0;
				// A sequential entry stores only a delta: glyph 36 at code 0x41 gives (36 - 65) as
				// ushort = 65507, which GetSegmentIndices adds back mod 65536.
				if (entry.IsSequential) {
					// all glyph indices are sequential
					this.idRangeOffsets[p] = (ushort)0;
					idDelta = (ushort)(entry.GlyphIndices[0] - entry.StartCode);
				}
				else {
					// Byte distance from this slot to where the entry's glyphs will sit: t - p
					// slots to the end of the offsets, plus the glyphs already queued. With t = 3,
					// p = 0 and nothing queued it is 6, and GetSegmentIndices then reads slots 0 +
					// 3 + c.
					this.idRangeOffsets[p] = (ushort)((t - p + tempRangeOffsets.Count) * 2);
					// store the glyph indices
					for (int i = 0; i < entry.GlyphIndices.Length; i++)
						tempRangeOffsets.Add(entry.GlyphIndices[i]);
					// With idDelta 0, the listed indices are used unchanged.
					idDelta = (ushort)0;
				}
				this.endCodes[p] = entry.EndCode;
				this.startCodes[p] = entry.StartCode;
				this.idDeltas[p] = idDelta;
				p += 1;
			}

			// add last segment mapping - 0xFFFF
			this.endCodes[p] = 0xFFFF;
			this.startCodes[p] = 0xFFFF;
			// The sentinel keeps idRangeOffsets[p] at its zero default; BuildCodeSet never expands
			// this last segment.
			this.idDeltas[p] = 0;

			// copy rangeOffsets and the glyph indices from array list to
			// int array. Add the rangeOffsets table length to the rangeOffset array
			ushort[] rangeOffsets = new ushort[t  + tempRangeOffsets.Count];
			// The first t slots are the segment offsets and the rest are the queued glyph indices,
			// the same layout Read produces and GetSegmentIndices expects.
			this.idRangeOffsets.CopyTo(rangeOffsets, 0);
			for (int i = 0; i < tempRangeOffsets.Count; i++)
				rangeOffsets[t + i] = (ushort)tempRangeOffsets[i];
			
			// The length below then counts seven header words, the padding word and all four
			// arrays including the glyph indices, doubled to bytes.
			this.idRangeOffsets = rangeOffsets;

			// set values
			this.length = (ushort)((7 + this.endCodes.Length 
					+ 1 + this.startCodes.Length + this.idDeltas.Length
					+ this.idRangeOffsets.Length) * 2);	// bytes not words
			this.entrySelector = (ushort) 0;
			this.searchRange = (ushort) 1;
			// Finds the largest power of two not above the segment count. For t = 5, searchRange
			// goes 1, 2, 4 and entrySelector reaches 2; doubling gives 8, and rangeShift becomes
			// 10 - 8 = 2.
			while (((this.searchRange << 1) <= (ushort)t)) {
				entrySelector++;
				this.searchRange <<= 1;
			}
			this.searchRange *= 2;

			this.segCountX2 = (ushort)(t * 2);
			this.rangeShift = (ushort)(this.segCountX2 - this.searchRange);
		}
	}
	#endregion

	#region CmapTable
	/// <summary>
	/// CodeSet is the editable code-to-glyph set taken from the primary mapping, and didStrip
	/// decides whether Update rebuilds that mapping.
	/// </summary>
	internal class CmapTable : TableBase {
		private ushort version;
		private ushort numTables;
		public CodeSet CodeSet;
		private MappingTable4 primaryMapping;
		private ArrayList tableList;
		private bool didStrip;

		internal CmapTable(FontFile fontFile)
		: base("cmap", fontFile) { 
		}

		/// <summary>
		/// Directory records are 8 bytes each after the 4-byte header, and subtable offsets are
		/// relative to the table start, so the stream is repositioned explicitly for both.
		/// </summary>
		internal override void Read(FontReader fr, int length) {
			long basePosition = fr.BaseStream.Position;
			this.version = fr.ReadUInt16();
			this.numTables = fr.ReadUInt16();
			this.tableList = new ArrayList();
			for (int i = 0; i < this.numTables; i++) {
				fr.BaseStream.Position = basePosition + 4 + (i * 8);
				ushort platformID = fr.ReadUInt16();
				ushort specificID = fr.ReadUInt16();
				uint offset = fr.ReadUInt32();
				fr.BaseStream.Position = basePosition + offset;
				ushort format = fr.ReadUInt16();
				// Steps back over the format field so each subtable's Read starts at its first
				// field.
				fr.BaseStream.Position -= 2;
				MappingTable mapping;
				if (format == 4) {
					mapping = new MappingTable4(this.FontFile, platformID, specificID);
					// If several format-4 subtables use platform 3, the last one read becomes
					// primary.
					if (platformID == 3)
						this.primaryMapping = (MappingTable4)mapping;
				}
				else
					mapping = new MappingTable(this.FontFile, platformID, specificID);
				mapping.Read(fr);
				tableList.Add(mapping);
				}

			// The code set indexes FontFile.GlyphList, so glyphs must be loaded before cmap is
			// read; without a primary mapping, CodeSet stays null.
			if (this.primaryMapping != null)
				this.CodeSet = primaryMapping.BuildCodeSet(FontFile.GlyphList);
		}

		#region Write
		/// <summary>
		/// The directory and subtables are written interleaved. Each record goes to its fixed slot,
		/// and its subtable goes to a running offset that starts just past the directory; the next
		/// offset is wherever that subtable ended.
		/// </summary>
		internal override void Write(FontWriter fw) {
			long basePosition = fw.BaseStream.Position;
			fw.Write(this.version);
			fw.Write(this.numTables);
			// The first subtable is placed using numTables, not tableList.Count, so Update must
			// have synced the two after StripMappings.
			long offsetPosition = fw.BaseStream.Position + (this.numTables * 8);
			for (int i = 0; i < this.tableList.Count; i++) {
				MappingTable table = (MappingTable)this.tableList[i];
				fw.BaseStream.Position = basePosition + 4 + (i * 8);
				fw.Write(table.PlatformID);
				fw.Write(table.SpecificID);
				fw.Write((uint)(offsetPosition - basePosition));
				fw.BaseStream.Position = offsetPosition;
				table.Write(fw);
				offsetPosition = fw.BaseStream.Position;
			}
		}
		#endregion

		#region Dump
		internal override void Dump(TextWriter stream) {
			stream.WriteLine();
			stream.WriteLine("<cmap version=\"{0}\">", this.version);
			foreach (MappingTable table in this.tableList)
				table.Dump(stream);
			stream.WriteLine("</cmap>");
		}
		#endregion

		#region Update
		internal override void Update() {
			// Without a strip, the tables are written back exactly as read.
			if (this.didStrip) {
				this.numTables = (ushort)this.tableList.Count;
				this.primaryMapping.Update(this.CodeSet);
			}
		}
		#endregion

		#region StripMappings
		/// <summary>
		/// Keeps only the primary format-4 mapping, and throws when there is none, since Update
		/// needs it.
		/// </summary>
		internal void StripMappings() {
			if (this.primaryMapping == null)
				throw new Exception("Bad format");
			this.tableList.Clear();
			this.tableList.Add(this.primaryMapping);
			this.didStrip = true;
		}
		#endregion
	}
	#endregion
}
