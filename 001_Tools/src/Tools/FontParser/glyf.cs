/*
 * Holds every glyph of the font in index order and applies whole-font edits to the glyphs. Read
 * slices the glyph data using the offsets LocaTable already loaded, then resolves composite
 * references once all glyphs exist. Update refreshes each glyph and re-sorts the list so glyph 0
 * comes first and the rest follow their lowest mapped character code, renumbering indices to
 * match.
 */
using System;
using System.Collections;
using System.IO;

namespace Microsoft.TV.Tools.FontParser {
	#region GlyfTable
	internal class GlyfTable : TableBase {
		public ArrayList GlyphList;
		
		internal GlyfTable(FontFile fontFile) 
		: base("glyf", fontFile) { 
		}
		
		internal override void Read(FontReader fr, int length) {
			this.GlyphList = new ArrayList();
			int[] offsets = this.FontFile.LocaTable.Offsets;
			int numGlyphs = offsets.Length - 1;
			for (int i = 0; i < numGlyphs; i++) {
				Glyph glyph = new Glyph(this.FontFile, (ushort)i);
				int glyphDataLength = offsets[i + 1] - offsets[i];
				// A zero-length span is an empty glyph; its Glyph is added without reading any
				// data.
				if (glyphDataLength > 0) {
					long basePosition = fr.BaseStream.Position;
					glyph.Read(fr, glyphDataLength);
					long consumedLength = fr.BaseStream.Position - basePosition;
					// Bytes the glyph left unread are skipped so the next glyph starts at its own
					// offset.
					if (consumedLength != glyphDataLength) {
						Console.WriteLine("### didn't consume all data");
						fr.ReadBytes((int)(glyphDataLength - consumedLength));
					}
				}
				this.GlyphList.Add(glyph);
			}

			// compute base index of composite glyphs
			foreach (Glyph g in this.GlyphList)
				g.FixupGlyphIndices(this.GlyphList);
		}
		
		internal override void Write(FontWriter fw) {
			int[] offsets = this.FontFile.LocaTable.Offsets;
			int i = 0;
			foreach (Glyph g in this.GlyphList) {
				long basePosition = fw.BaseStream.Position;
				g.Write(fw);
				long consumedLength = fw.BaseStream.Position - basePosition;
				// Compared against loca offsets, which only match if LocaTable was updated after
				// the glyphs changed.
				long glyphDataLength = offsets[i + 1] - offsets[i];
				i++;
				if (consumedLength != glyphDataLength)
					Console.WriteLine("### didn't write all data");
			}
		}
		
		internal override void Dump(TextWriter stream) {
			stream.WriteLine();
			stream.WriteLine("<glyf count=\"{0}\">", this.GlyphList.Count);
			foreach (Glyph g in this.GlyphList)
				g.Dump(stream);
			stream.WriteLine("</glyf>");
		}
		
		internal override void Update() {
			foreach (Glyph g in this.GlyphList)
				g.Update();
			this.SortAndRenumber();
		}
		
		internal void StripHints() {
			foreach (Glyph g in this.GlyphList)
				g.StripHints();
		}
		
		internal void StripUnusedGlyphs() {
			int i = 0;
			while (i < this.GlyphList.Count) {
				Glyph g = (Glyph)this.GlyphList[i];
				// Glyph 0 is kept even when nothing refers to it.
				if (g.ReferenceCount == 0 && g.Index != 0)
					this.GlyphList.RemoveAt(i);
				else
					i++;
			}
		}

		internal void ForcePositiveMinX() {
			foreach (Glyph g in this.GlyphList)
				g.ForcePositiveMinX();
		}

		internal void AdjustLSBToMinX() {
			foreach (Glyph g in this.GlyphList)
				g.AdjustLSBToMinX();
		}

		/// <summary>
		/// Sort key is -1 for glyph 0. Otherwise it is the smallest character code mapped to the
		/// glyph, or 0x10000 plus the old index when no code is lower, so unmapped glyphs come
		/// after mapped ones in their old order.
		/// </summary>
		private void SortAndRenumber() {
			Glyph zeroGlyph = (Glyph)this.GlyphList[0];
			foreach (Glyph g in this.GlyphList) {
				if (g.Index == 0)
					g.SortOrder = -1;
				else
					g.SortOrder = 0x10000 + g.Index;
				// find the first glyph with a smaller reference code
				foreach (Character c in g.referenceList) {
					if (c.Glyph == g && c.Code < g.SortOrder)
						g.SortOrder = c.Code;
				}
			}
			this.GlyphList.Sort(new GlyphSortOrderComparer());
			ushort i = 0;
			foreach (Glyph g in this.GlyphList)
				g.Index = i++;		// renumber
		}

		private class GlyphSortOrderComparer : IComparer {
			int IComparer.Compare(Object x, Object y)
			{
				Glyph gx = (Glyph)x;
				Glyph gy = (Glyph)y;
				// Keys lie between -1 and about 0x1FFFF, so the subtraction cannot overflow.
				return gx.SortOrder - gy.SortOrder;
			} 
		}
	}
	#endregion
}
