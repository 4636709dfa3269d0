/*
 * Reads and writes the maxp table's version and fourteen 16-bit counts and limits in a fixed
 * order, and prints them for inspection. Read takes all fifteen fields regardless of version or
 * the given length, and Write emits them in the same order. Update refreshes only numGlyphs from
 * the glyph list. The point, contour and instruction maxima keep the values read, even after
 * glyphs or hints are stripped.
 */
using System.IO;

namespace Microsoft.TV.Tools.FontParser {
	#region MaxpTable
	internal class MaxpTable : TableBase {
		/// <summary>
		/// Read with ReadFixed and written back unchanged.
		/// </summary>
		private Fixed version;
		private ushort numGlyphs;
		private ushort maxPoints;
		private ushort maxContours;
		private ushort maxCompositePoints;
		private ushort maxCompositeContours;
		private ushort maxElements;
		private ushort maxTwilightPoints;
		private ushort maxStorage;
		private ushort maxFunctionDefs;
		private ushort maxInstructionDefs;
		private ushort maxStackElements;
		private ushort maxSizeOfInstructions;
		private ushort maxComponentElements;
		private ushort maxComponentDepth;
		
		internal MaxpTable(FontFile fontFile) 
			: base("maxp", fontFile) { 
		}
				
		#region Read
		/// <summary>
		/// The length argument is not consulted, so the stream advances by exactly these fields.
		/// </summary>
		internal override void Read(FontReader fr, int length) {
			this.version = fr.ReadFixed();
			this.numGlyphs = fr.ReadUInt16();
			this.maxPoints = fr.ReadUInt16();
			this.maxContours = fr.ReadUInt16();
			this.maxCompositePoints = fr.ReadUInt16();
			this.maxCompositeContours = fr.ReadUInt16();
			this.maxElements = fr.ReadUInt16();
			this.maxTwilightPoints = fr.ReadUInt16();
			this.maxStorage = fr.ReadUInt16();
			this.maxFunctionDefs = fr.ReadUInt16();
			this.maxInstructionDefs = fr.ReadUInt16();
			this.maxStackElements = fr.ReadUInt16();
			this.maxSizeOfInstructions = fr.ReadUInt16();
			this.maxComponentElements = fr.ReadUInt16();
			this.maxComponentDepth = fr.ReadUInt16();
		}
		#endregion
		
		#region Write
		/// <summary>
		/// The order must stay identical to Read for the table to round-trip.
		/// </summary>
		internal override void Write(FontWriter fw) {
			fw.Write(this.version);
			fw.Write(this.numGlyphs);
			fw.Write(this.maxPoints);
			fw.Write(this.maxContours);
			fw.Write(this.maxCompositePoints);
			fw.Write(this.maxCompositeContours);
			fw.Write(this.maxElements);
			fw.Write(this.maxTwilightPoints);
			fw.Write(this.maxStorage);
			fw.Write(this.maxFunctionDefs);
			fw.Write(this.maxInstructionDefs);
			fw.Write(this.maxStackElements);
			fw.Write(this.maxSizeOfInstructions);
			fw.Write(this.maxComponentElements);
			fw.Write(this.maxComponentDepth);
		}
		#endregion
		
		#region Update
		internal override void Update() {
			// Must run after glyph stripping so the count written matches the glyph list written.
			this.numGlyphs = (ushort)this.FontFile.GlyphList.Count;
		}
		#endregion

		#region Dump
		/// <summary>
		/// Prints an XML-like element with one attribute per field.
		/// </summary>
		internal override void Dump(TextWriter stream) {
			stream.WriteLine();
			stream.WriteLine("<maxp version=\"{0}\"", this.version);
			stream.WriteLine("      numGlyphs=\"{0}\"", this.numGlyphs);
			stream.WriteLine("      maxPoints=\"{0}\"", this.maxPoints);
			stream.WriteLine("      maxContours=\"{0}\"", this.maxContours);
			stream.WriteLine("      maxCompositePoints=\"{0}\"", this.maxCompositePoints);
			stream.WriteLine("      maxCompositeContours=\"{0}\"", this.maxCompositeContours);
			stream.WriteLine("      maxElements=\"{0}\"", this.maxElements);
			stream.WriteLine("      maxTwilightPoints=\"{0}\"", this.maxTwilightPoints);
			stream.WriteLine("      maxStorage=\"{0}\"", this.maxStorage);
			stream.WriteLine("      maxFunctionDefs=\"{0}\"", this.maxFunctionDefs);
			stream.WriteLine("      maxInstructionDefs=\"{0}\"", this.maxInstructionDefs);
			stream.WriteLine("      maxStackElements=\"{0}\"", this.maxStackElements);
			stream.WriteLine("      maxSizeOfInstructions=\"{0}\"", this.maxSizeOfInstructions);
			stream.WriteLine("      maxComponentElements=\"{0}\"", this.maxComponentElements);
			stream.WriteLine("      maxComponentDepth=\"{0}\"", this.maxComponentDepth);
			stream.WriteLine("/>");
		}
		#endregion
	}
	#endregion
}
