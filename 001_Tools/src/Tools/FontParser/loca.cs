/*
 * Converts between the loca table and an Offsets array in bytes, choosing the short or long form
 * from the head table's IndexToLocFormat.
 */
using System;
using System.Collections;

namespace Microsoft.TV.Tools.FontParser {
	#region LocaTable
	internal class LocaTable : TableBase {
		public int[] Offsets;

		internal LocaTable(FontFile fontFile) 
			: base("loca", fontFile) { 
		}

		internal override void Read(FontReader fr, int length) {
			short indexToLocFormat = this.FontFile.HeadTable.IndexToLocFormat;
			if (indexToLocFormat == 0) {
				// The short form stores half offsets, so a stored 0x1234 means byte 0x2468.
				int numOffsets = length >> 1;
				this.Offsets = new int[numOffsets];
				for (int i = 0; i < numOffsets; i++)
					this.Offsets[i] = fr.ReadUInt16() << 1;
			}
			else if (indexToLocFormat == 1)
				this.Offsets = fr.ReadInt32s(length >> 2);
			else
				throw new Exception(String.Format("Unknown IndexToLocFormat {0}", indexToLocFormat));
		}

		internal override void Write(FontWriter fw) {
			short indexToLocFormat = this.FontFile.HeadTable.IndexToLocFormat;
			if (indexToLocFormat == 0) {
				// A halved offset must fit in 16 bits, so the largest offset allowed is 0x1FFFE.
				if (this.Offsets[this.Offsets.Length - 1] >= 0x20000)
					throw new Exception("LocaTable: small offsets used on large table");
				for (int i = 0; i < this.Offsets.Length; i++)
					fw.Write((ushort)(this.Offsets[i] >> 1));
			}
			else if (indexToLocFormat == 1)
				fw.Write(this.Offsets);
			else
				throw new Exception(String.Format("Bad IndexToLocFormat {0}", indexToLocFormat));
		}

		internal override void Update() {
			ArrayList glyphList = this.FontFile.GlyphList;
			// Offsets has one more entry than there are glyphs, each the running sum of
			// DataLength. The last entry selects the short form when it is below 0x20000, and
			// LocaTable sets the head table format to match.
			this.Offsets = new int[glyphList.Count + 1];
			this.Offsets[0] = 0;
			for (int i = 0; i < glyphList.Count; i++) {
				Glyph g = (Glyph)glyphList[i];
				this.Offsets[i + 1] = this.Offsets[i] + g.DataLength;
			}
			if (this.Offsets[this.Offsets.Length - 1] < 0x20000)
				this.FontFile.HeadTable.IndexToLocFormat = 0;
			else
				this.FontFile.HeadTable.IndexToLocFormat = 1;
		}
	}
	#endregion
}
