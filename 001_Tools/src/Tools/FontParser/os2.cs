/*
 * Carries the OS/2 metrics table through a font rewrite unchanged, and prints its fields. Read and
 * Write walk the same field sequence: a 78-byte block common to every version, then, for any
 * nonzero version, two 32-bit code page masks and any remaining bytes kept raw. Keeping that tail
 * as raw bytes lets the table round-trip even when it has fields beyond those parsed here. Update
 * does nothing, so first and last character and average width stay as read even after glyphs or
 * mappings are stripped.
 */
using System.IO;

namespace Microsoft.TV.Tools.FontParser {
	#region OS2Table
	internal class OS2Table : TableBase {
		private ushort version;
		private short xAvgCharWidth;
		private ushort usWeightClass;
		private ushort usWidthClass;
		private short fsType;
		private short ySubscriptXSize;
		private short ySubscriptYSize;
		private short ySubscriptXOffset;
		private short ySubscriptYOffset;
		private short ySuperScriptXSize;
		private short ySuperScriptYSize;
		private short ySuperScriptXOffset;
		private short ySuperScriptYOffset;
		private short yStrikeOutSize;
		private short yStrikeOutPosition;
		private short sFamilyClass;
		/// <summary>
		/// Ten bytes, read and written whole.
		/// </summary>
		private byte[] panose;
		/// <summary>
		/// Four 32-bit masks, read and written as an array.
		/// </summary>
		private uint[] ulCharRange;
		private byte[] achVendID;
		private ushort usSelection;
		private ushort usFirstChar;
		private ushort usLastChar;
		private short sTypoAscender;
		private short sTypoDescender;
		private short sTypoLineGap;
		private short sWinAscent;
		private short sWinDescent;
		private uint ulCodePageRange1;
		private uint ulCodePageRange2;
		/// <summary>
		/// Bytes past offset 86 in versions above 0; null when the table ends there or for version
		/// 0.
		/// </summary>
		private byte[] trailing;
		
		internal OS2Table(FontFile fontFile) 
			: base("OS/2", fontFile) { 
		}
		
		#region Read
		/// <summary>
		/// Length matters only for the trailing bytes of versions above 0; version 0 reads exactly
		/// the 78-byte block.
		/// </summary>
		internal override void Read(FontReader fr, int length) {
			this.version = fr.ReadUInt16();
			this.xAvgCharWidth = fr.ReadInt16();
			this.usWeightClass = fr.ReadUInt16();
			this.usWidthClass = fr.ReadUInt16();
			this.fsType = fr.ReadInt16();
			this.ySubscriptXSize = fr.ReadInt16();
			this.ySubscriptYSize = fr.ReadInt16();
			this.ySubscriptXOffset = fr.ReadInt16();
			this.ySubscriptYOffset = fr.ReadInt16();
			this.ySuperScriptXSize = fr.ReadInt16();
			this.ySuperScriptYSize = fr.ReadInt16();
			this.ySuperScriptXOffset = fr.ReadInt16();
			this.ySuperScriptYOffset = fr.ReadInt16();
			this.yStrikeOutSize = fr.ReadInt16();
			this.yStrikeOutPosition = fr.ReadInt16();
			this.sFamilyClass = fr.ReadInt16();
			this.panose = fr.ReadBytes(10);
			this.ulCharRange = fr.ReadUInt32s(4);
			this.achVendID = fr.ReadBytes(4);
			this.usSelection = fr.ReadUInt16();
			this.usFirstChar = fr.ReadUInt16();
			this.usLastChar = fr.ReadUInt16();
			this.sTypoAscender = fr.ReadInt16();
			this.sTypoDescender = fr.ReadInt16();
			this.sTypoLineGap = fr.ReadInt16();
			this.sWinAscent = fr.ReadInt16();
			this.sWinDescent = fr.ReadInt16();
			// Fields up to sWinDescent total 78 bytes; the two code page masks bring that to 86.
			if (this.version != 0) {
				this.ulCodePageRange1 = fr.ReadUInt32();
				this.ulCodePageRange2 = fr.ReadUInt32();
				// For example, a 96-byte table keeps 10 trailing bytes.
				if (length > 86) {
					this.trailing = fr.ReadBytes(length - 86);
				}
			}
		}
		#endregion
		
		#region Write
		/// <summary>
		/// Mirrors Read field for field, so version 0 writes 78 bytes and other versions 86 plus
		/// any trailing bytes.
		/// </summary>
		internal override void Write(FontWriter fw) {
			fw.Write(this.version);
			fw.Write(this.xAvgCharWidth);
			fw.Write(this.usWeightClass);
			fw.Write(this.usWidthClass);
			fw.Write(this.fsType);
			fw.Write(this.ySubscriptXSize);
			fw.Write(this.ySubscriptYSize);
			fw.Write(this.ySubscriptXOffset);
			fw.Write(this.ySubscriptYOffset);
			fw.Write(this.ySuperScriptXSize);
			fw.Write(this.ySuperScriptYSize);
			fw.Write(this.ySuperScriptXOffset);
			fw.Write(this.ySuperScriptYOffset);
			fw.Write(this.yStrikeOutSize);
			fw.Write(this.yStrikeOutPosition);
			fw.Write(this.sFamilyClass);
			fw.Write(this.panose);
			fw.Write(this.ulCharRange);
			fw.Write(this.achVendID);
			fw.Write(this.usSelection);
			fw.Write(this.usFirstChar);
			fw.Write(this.usLastChar);
			fw.Write(this.sTypoAscender);
			fw.Write(this.sTypoDescender);
			fw.Write(this.sTypoLineGap);
			fw.Write(this.sWinAscent);
			fw.Write(this.sWinDescent);
			// The version read from the input decides both the read and the write layout, so the
			// two stay in step.
			if (this.version != 0) {
				fw.Write(this.ulCodePageRange1);
				fw.Write(this.ulCodePageRange2);
				if (this.trailing != null) {
					fw.Write(this.trailing);
				}
			}
		}
		#endregion
		
		#region Update
		/// <summary>
		/// No field is recomputed, so the table is written as read.
		/// </summary>
		internal override void Update() {
		}
		#endregion

		#region Dump
		internal override void Dump(TextWriter stream) {
			stream.WriteLine();
			stream.WriteLine("<OS_2 version=\"{0}\"", this.version);
			stream.WriteLine("      xAvgCharWidth=\"{0}\"", this.xAvgCharWidth);
			stream.WriteLine("      usWeightClass=\"{0}\"", this.usWeightClass);
			stream.WriteLine("      usWidthClass=\"{0}\"", this.usWidthClass);
			stream.WriteLine("      fsType=\"{0}\"", this.fsType);
			stream.WriteLine("      ySubscriptXSize=\"{0}\"", this.ySubscriptXSize);
			stream.WriteLine("      ySubscriptYSize=\"{0}\"", this.ySubscriptYSize);
			stream.WriteLine("      ySubscriptXOffset=\"{0}\"", this.ySubscriptXOffset);
			stream.WriteLine("      ySubscriptYOffset=\"{0}\"", this.ySubscriptYOffset);
			stream.WriteLine("      ySuperScriptXSize=\"{0}\"", this.ySuperScriptXSize);
			stream.WriteLine("      ySuperScriptYSize=\"{0}\"", this.ySuperScriptYSize);
			stream.WriteLine("      ySuperScriptXOffset=\"{0}\"", this.ySuperScriptXOffset);
			stream.WriteLine("      ySuperScriptYOffset=\"{0}\"", this.ySuperScriptYOffset);
			stream.WriteLine("      yStrikeOutSize=\"{0}\"", this.yStrikeOutSize);
			stream.WriteLine("      yStrikeOutPosition=\"{0}\"", this.yStrikeOutPosition);
			stream.WriteLine("      sFamilyClass=\"{0}\"", this.sFamilyClass);
			stream.WriteLine("      panose=\"{0}\"", this.panose);
			stream.WriteLine("      ulCharRange=\"{0}\"", this.ulCharRange);
			stream.WriteLine("      achVendID=\"{0}\"", this.achVendID);
			stream.WriteLine("      usSelection=\"{0}\"", this.usSelection);
			// Character bounds print as four-digit hex codes, and the code page masks below print
			// as eight-digit hex.
			stream.WriteLine("      usFirstChar=\"0x{0:X4}\"", this.usFirstChar);
			stream.WriteLine("      usLastChar=\"0x{0:X4}\"", this.usLastChar);
			stream.WriteLine("      sTypoAscender=\"{0}\"", this.sTypoAscender);
			stream.WriteLine("      sTypoDescender=\"{0}\"", this.sTypoDescender);
			stream.WriteLine("      sTypoLineGap=\"{0}\"", this.sTypoLineGap);
			stream.WriteLine("      sWinAscent=\"{0}\"", this.sWinAscent);
			stream.WriteLine("      sWinDescent=\"{0}\"", this.sWinDescent);
			if (this.version != 0) {
				stream.WriteLine("      ulCodePageRange1=\"0x{0:X8}\"", this.ulCodePageRange1);
				stream.WriteLine("      ulCodePageRange2=\"0x{0:X8}\"", this.ulCodePageRange2);
			}
			stream.WriteLine("/>");
		}
		#endregion
	}
	#endregion
}
