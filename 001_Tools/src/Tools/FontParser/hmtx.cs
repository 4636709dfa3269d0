/*
 * Moves horizontal metrics between the hmtx table and each glyph's AdvanceWidth and
 * LeftSideBearing, so the glyph list must be loaded first.
 */
using System;

namespace Microsoft.TV.Tools.FontParser {
	#region HmtxTable
	internal class HmtxTable : TableBase {
		internal HmtxTable(FontFile fontFile) 
			: base("hmtx", fontFile) { 
		}

		internal override void Read(FontReader fr, int length) {
			ushort lastAdvanceWidth = 0;
			short lastLeftSideBearing = 0;
			int numberOfLongHMetrics = this.FontFile.HheaTable.NumberOfLongHMetrics;
			// The count taken from hhea is capped at the glyph count.
			if (numberOfLongHMetrics > this.FontFile.GlyphList.Count)
				numberOfLongHMetrics = this.FontFile.GlyphList.Count;
			for (int i = 0; i < numberOfLongHMetrics; i++) {
				Glyph g = (Glyph)this.FontFile.GlyphList[i];
				g.AdvanceWidth = fr.ReadUInt16();
				g.LeftSideBearing = fr.ReadInt16();
				lastAdvanceWidth = g.AdvanceWidth;
				lastLeftSideBearing = g.LeftSideBearing;
			}

			// fill in remaining glyphs
			if (numberOfLongHMetrics < this.FontFile.GlyphList.Count) {
				for (int i = numberOfLongHMetrics; i < this.FontFile.GlyphList.Count; i++) {
					Glyph g = (Glyph)this.FontFile.GlyphList[i];
					g.AdvanceWidth = lastAdvanceWidth;
					g.LeftSideBearing = lastLeftSideBearing;
				}
			}
		}

		internal override void Write(FontWriter fw) {
			foreach (Glyph g in this.FontFile.GlyphList) {
				fw.Write(g.AdvanceWidth);
				fw.Write(g.LeftSideBearing);
			}
		}

		/// <summary>
		/// Write emits a full pair for every glyph, so the hhea count is set to the glyph count to
		/// match.
		/// </summary>
		internal override void Update() {
			this.FontFile.HheaTable.NumberOfLongHMetrics = (ushort)this.FontFile.GlyphList.Count;
		}
	}
	#endregion {
}
