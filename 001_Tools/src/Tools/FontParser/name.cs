/*
 * Loads, filters and rewrites the font's naming records. Read fetches the whole string storage
 * first, then each 12-byte record copies its own bytes out of it. StripNames keeps only records
 * for platform 3 with primary language 9 that hold the family name. Update then recomputes count
 * and the storage offset, and Write lays out the records followed by freshly packed string
 * storage.
 */
using System;
using System.Collections;
using System.IO;

namespace Microsoft.TV.Tools.FontParser {
	#region NameTable
	internal class NameTable : TableBase {
		private ushort format;
		private ushort count;
		private ushort stringOffset;
		private byte[] stringData;
		private ArrayList nameList;

		internal NameTable(FontFile fontFile) 
			: base("name", fontFile) { 
		}

		#region Read
		internal override void Read(FontReader fr, int length) {
			long basePosition = fr.BaseStream.Position;
			this.format = fr.ReadUInt16();
			this.count = fr.ReadUInt16();
			this.stringOffset = fr.ReadUInt16();
			// String storage runs from stringOffset to the end of the table.
			int stringDataLength = length - this.stringOffset;
			fr.BaseStream.Position = basePosition + this.stringOffset;
			this.stringData = fr.ReadBytes(stringDataLength);
			// Records start right after the three header fields.
			fr.BaseStream.Position = basePosition + 6;	// restore to 6 bytes beyond start
			this.nameList = new ArrayList();
			for (int i = 0; i < this.count; i++) {
				NameRecord nr = new NameRecord();
				nr.Read(fr, this.stringData);
				this.nameList.Add(nr);
			}
			// Advances by the storage size from the end of the records.
			fr.BaseStream.Position += stringDataLength;	// skip over last bit
		}
		#endregion
		
		#region Write
		internal override void Write(FontWriter fw) {
			fw.Write(this.format);
			fw.Write(this.count);
			fw.Write(this.stringOffset);
			// Strings go to a separate buffer so each record can record its final offset before
			// the buffer is appended after all the records.
			MemoryStream stringStream = new MemoryStream();
			FontWriter strings = new FontWriter(stringStream);
			foreach (NameRecord nr in this.nameList)
				nr.Write(fw, strings);
			stringStream.WriteTo(fw.BaseStream);
		}
		#endregion

		#region Update
		internal override void Update() {
			foreach (NameRecord nr in this.nameList)
				nr.Update();
			this.count = (ushort)this.nameList.Count;
			// The header is 6 bytes plus 12 per record, so storage follows the records directly;
			// e.g. 2 records give 30.
			this.stringOffset = (ushort)(6 + (this.count * 12));
		}

		internal void StripNames() {
			int i = 0; 
			while (i < this.nameList.Count) {
				NameRecord nr = (NameRecord)this.nameList[i];
				bool keep = false;
				// The low 10 bits hold the primary language, so any sublanguage of language 9
				// passes.
				if (nr.PlatformID == 3 && (nr.LanguageID & 0x3FF) == 9) {
					switch ((NameID)nr.NameID) {
						case NameID.Family:
							keep = true;
							break;
						// These IDs leave keep false, so they are removed like any other record.
						case NameID.Subfamily:
						case NameID.Copyright:
						case NameID.UniqueName:
						case NameID.FullName:
						case NameID.Version:
						case NameID.Postscript:
							break;
					}
				}
				if (keep)
					i++;
				else
					this.nameList.RemoveAt(i);
			}
		}
		#endregion
	}
	#endregion

	#region NameRecord
	internal class NameRecord {
		public ushort PlatformID;
		public ushort SpecificID;
		public ushort LanguageID;
		public ushort NameID;
		public ushort Length;
		public ushort Offset;
		private byte[] nameData;

		
		#region Read
		internal void Read(FontReader fr, byte[] stringData) {
			this.PlatformID = fr.ReadUInt16();
			this.SpecificID = fr.ReadUInt16();
			this.LanguageID = fr.ReadUInt16();
			this.NameID = fr.ReadUInt16();
			this.Length = fr.ReadUInt16();
			this.Offset = fr.ReadUInt16();
			// Offset is relative to the start of string storage.
			this.nameData = new byte[this.Length];
			for (int i = 0; i < this.Length; i++)
				this.nameData[i] = stringData[this.Offset + i];
		}
		#endregion
		
		#region Update
		internal void Update() {
		}
		#endregion

		#region Write
		internal void Write(FontWriter fw, FontWriter strings) {
			// Length and Offset are recomputed so they point into the newly packed storage.
			this.Length = (ushort)this.nameData.Length;
			this.Offset = (ushort)strings.BaseStream.Position;
			fw.Write(this.PlatformID);
			fw.Write(this.SpecificID);
			fw.Write(this.LanguageID);
			fw.Write(this.NameID);
			fw.Write(this.Length);
			fw.Write(this.Offset);
			strings.Write(this.nameData);
		}
		#endregion
	}
	#endregion
}
