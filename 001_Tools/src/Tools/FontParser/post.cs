/*
 * Reads and writes the font's "post" table. Read loads the fixed header fields and, when at least
 * two bytes remain in the table, the glyph count and all remaining bytes as name data. Write emits
 * the same fields in the same order. StripNames drops the name bytes; a later Update then zeroes
 * the glyph count, so Write emits only the header and a zero count.
 */
namespace Microsoft.TV.Tools.FontParser
{
	class PostTable : TableBase
	{
		private Fixed version;
		private Fixed italicAngle;
		private FUnit underlinePosition;
		private FUnit underlineThickness;
		private uint isFixedPitch;
		private uint minMemType42;
		private uint maxMemType42;
		private uint minMemType1;
		private uint maxMemType1;
		private ushort numberGlyphs;
		private byte[] nameData;

		internal PostTable(FontFile fontFile)
			: base("post", fontFile)
		{
		}

		internal override void Read(FontReader fr, int length)
		{
			// The start offset lets the code work out how many bytes of the table have been used,
			// since the fields are read through the stream.
			long position = fr.BaseStream.Position;

			version = fr.ReadFixed();
			italicAngle = fr.ReadFixed();
			underlinePosition = fr.ReadFUnit();
			underlineThickness = fr.ReadFUnit();
			isFixedPitch = fr.ReadUInt32();
			minMemType42 = fr.ReadUInt32();
			maxMemType42 = fr.ReadUInt32();
			minMemType1 = fr.ReadUInt32();
			maxMemType1 = fr.ReadUInt32();
			// Fewer than two leftover bytes means the table has no glyph count, so the count stays
			// zero and nameData stays null.
			if(length - (int)(fr.BaseStream.Position - position) >= 2)
			{
				numberGlyphs = fr.ReadUInt16();
				nameData = fr.ReadBytes(length - (int)(fr.BaseStream.Position - position)); 
			}
		}

		internal override void Write(FontWriter fw)
		{
			fw.Write(version);
			fw.Write(italicAngle);
			fw.Write(underlinePosition);
			fw.Write(underlineThickness);
			fw.Write(this.isFixedPitch);
			fw.Write(this.minMemType42);
			fw.Write(this.maxMemType42);
			fw.Write(this.minMemType1);
			fw.Write(this.maxMemType1);
			// This is written even when Read found no count, so such a table is written back two
			// bytes longer, with a zero count.
			fw.Write(this.numberGlyphs);

			if(nameData != null)
				fw.Write(this.nameData);
		}

		internal override void Update()
		{
			// StripNames must come before Update for the count to be cleared; without that, a
			// nonzero count would be written with no name bytes after it.
			if(nameData == null)
				numberGlyphs = 0;
		}

		internal void StripNames()
		{
			nameData = null;
		}
	}
}
