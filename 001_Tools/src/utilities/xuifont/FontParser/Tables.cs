using System;
using System.IO;
using System.Collections;

namespace Microsoft.TV.Tools.FontParser
{
   /// <summary>
   /// This class represents a single glyph in the 'glyf' table.
   /// </summary>
   internal class Glyph
   {
      // These constants identify the bit masks used for manipulating the point flag data.
      private const byte ONCURVE = 0x01;
      private const byte XSHORT = 0x02;
      private const byte YSHORT = 0x04;
      private const byte REPEAT_FLAGS = 0x08;
      private const byte SHORT_X_IS_POS = 0x10;
      /// <summary>
      /// The same 0x10 bit means two things. With XSHORT set it gives the sign of the one-byte
      /// delta. With XSHORT clear it means the x coordinate repeats the previous one and no bytes
      /// are stored. NEXT_Y_IS_ZERO shares 0x20 with SHORT_Y_IS_POS in the same way.
      /// </summary>
      private const byte NEXT_X_IS_ZERO = 0x10;
      private const byte SHORT_Y_IS_POS = 0x20;
      private const byte NEXT_Y_IS_ZERO = 0x20;

      public short NumberOfContours;
      public short XMin, YMin, XMax, YMax;
      public ushort AdvanceWidth;
      public short LeftSideBearing;

      public ushort Index;
      public int DataLength;
      public FontFile FontFile;
      internal int SortOrder;

      // Internal, but serialized, members.
      private short[] endPoints;           // Indices of the last points in each contour.
      private short pointCount;            // Total number of points (last element of endPoints + 1).
      private ushort hintLength;           // Number of bytes for TrueType hints (in glyph or program).
      private byte[] hintData;             // TrueType hints for a glyph (if any).
      private byte[] compressedFlagData;   // Compressed flag data as it appears in the file.
      private byte[] compressedPointData;  // Compressed point data as it appears in the file.
      private byte[] unclaimedData;        // Additional data, not otherwise accounted for.

      private ArrayList glyphComponents;   // List of GlyphComponent instances.

      private byte padByte;                // Alignment pad.

      // Internal, but derived arrays.
      private byte[] flags;                // INTERNAL: Decompressed flags.
      private GlyphPoint[] points;         // INTERNAL: Decompressed point coordinates.

      // A list of Character instances referencing this glyph.
      internal ArrayList referenceList;

      /// <summary>
      /// A negative contour count marks a composite glyph and zero marks an empty one.
      /// </summary>
      public bool IsComposite {
         get { return NumberOfContours < 0; }
      }

      public bool IsEmpty {
         get { return NumberOfContours == 0; }
      }

      public int ReferenceCount {
         get { return referenceList.Count; }
      }

      /// <summary>
      /// Creates the glyph with no data and no references. Read fills it in.
      /// </summary>
      internal Glyph(FontFile fontFile, ushort index)
      {
         this.FontFile = fontFile;
         this.Index = index;
         this.referenceList = new ArrayList();
      }

      /// <summary>
      /// Reads one glyph of the given byte length from the current position. On return the stream
      /// sits on an even offset, because a single pad byte is consumed when the glyph ends on an
      /// odd one. Empty glyphs read only the header plus whatever remains of length.
      /// </summary>
      internal void Read(FontReader fr, int length)
      {
         long startPosition = fr.BaseStream.Position;
         this.DataLength = length;

         this.NumberOfContours = fr.ReadInt16();
         this.XMin = fr.ReadInt16();
         this.YMin = fr.ReadInt16();
         this.XMax = fr.ReadInt16();
         this.YMax = fr.ReadInt16();

         if (this.IsComposite) {
            // Composite glyph case.
            this.glyphComponents = new ArrayList();
            GlyphComponent gc;

            do {
               // Create a component, read it in from the file, and
               // add it to the list of components for this glyph.
               gc = new GlyphComponent();
               gc.Read(fr);
               this.glyphComponents.Add(gc);
            } while(gc.MoreComponents == true);

            // If this glyph has hints, handle them if non-empty.
            if(gc.HasInstructions == true) {
               this.hintLength = fr.ReadUInt16();
               if(this.hintLength > 0)
                  this.hintData = fr.ReadBytes(this.hintLength);
            }

         } else if (this.NumberOfContours > 0) {
            // Simple glyph case.

            // First read in the endPoints.  These indicate the end points
            // of each contour in the glyph.
            this.endPoints = new short[this.NumberOfContours];
            for (int i = 0; i < this.NumberOfContours; i++)
               this.endPoints[i] = fr.ReadInt16();
            int lastEndPoint = this.endPoints[this.endPoints.Length - 1];
            // The upper bound keeps lastEndPoint + 1 within a short, so pointCount cannot
            // overflow.
            if (lastEndPoint < 0 || lastEndPoint >= short.MaxValue)
               throw new Exception("Bad format");
            this.pointCount = (short) (lastEndPoint + 1);

            // Read in the hints if there are any.
            this.hintLength = fr.ReadUInt16();
            if (this.hintLength > 0)
               this.hintData = fr.ReadBytes(this.hintLength);

            // Next, read in the flags.  There will be an entry for each
            // point in a glyph, and on-curve and repeat information is stored here.
            long flagDataPosition = fr.BaseStream.Position;
            this.flags = new byte[this.pointCount];

            for (int i = 0; i < this.pointCount; ) {
               byte flag = fr.ReadByte();

               // Check to see if this flag is repeated.
               bool repeatFlag = (flag & REPEAT_FLAGS) != 0;
               // The repeat bit is removed before storing, so the flags array holds one plain flag
               // per point.
               flag &= unchecked((byte) ~REPEAT_FLAGS);

               this.flags[i++] = flag;     // Set the flags in the flag array.

               if (repeatFlag == true) {
                  byte repeatCount = fr.ReadByte();
                  // The repeat count must not run past the flag array. Example: with 10 points and
                  // i already 8, a count above 2 is rejected.
                  if (repeatCount > this.pointCount - i)
                     throw new Exception("Bad format");
                  for (byte j = repeatCount; j > 0; j--)
                     this.flags[i++] = flag;
               }
            }

            // The flags are decoded first only to find how many bytes they occupy. The stream is
            // then rewound and the raw bytes are kept, so Write can emit them unchanged.
            int flagDataLength = (int) (fr.BaseStream.Position - flagDataPosition);
            fr.BaseStream.Position = flagDataPosition;

            // Next up, read in the flags when we know how much they
            // consume of the file.
            this.compressedFlagData = fr.ReadBytes(flagDataLength);

            // Next, read in the x points for the glyph.
            this.points = new GlyphPoint[this.pointCount];

            // Coordinates are decoded into points and their raw bytes are kept the same way. The
            // second read below starts from this position.
            long pointDataPosition = fr.BaseStream.Position;

            // Coordinates are stored as deltas, so each one adds to the running value. The value
            // wraps if the deltas exceed the short range.
            short lastPoint = 0;
            for (int i = 0; i < this.pointCount; i++) {
               byte flag = this.flags[i];

               if ((flag & XSHORT) != 0) {
                  // Deal with points stored as 8-bit unsigned numbers.
                  if ((flag & SHORT_X_IS_POS) != 0) {
                     lastPoint += fr.ReadByte();
                  } else {
                     lastPoint -= fr.ReadByte();
                  }
               } else {
                  // Deal with points stored as 16-bit signed numbers.
                  if ((flag & NEXT_X_IS_ZERO) == 0)
                     lastPoint += fr.ReadInt16();
               }
               this.points[i].X = lastPoint;
            }

            // Next, read in the y points for the glyph.
            lastPoint = 0;
            for (int i = 0; i < this.pointCount; i++) {
               byte flag = this.flags[i];

               if ((flag & YSHORT) != 0) {
                  // Deal with coordinates stored as 8-bit unsigned numbers.
                  if ((flag & SHORT_Y_IS_POS) != 0) {
                     lastPoint += fr.ReadByte();
                  } else {
                     lastPoint -= fr.ReadByte();
                  }
               } else {
                  // Deal with coordinates stored as 16-bit signed numbers.
                  if ((flag & NEXT_Y_IS_ZERO) == 0)
                     lastPoint += fr.ReadInt16();
               }
               this.points[i].Y = lastPoint;
            }

            int pointDataLength = (int) (fr.BaseStream.Position - pointDataPosition);
            fr.BaseStream.Position = pointDataPosition;

            this.compressedPointData = fr.ReadBytes(pointDataLength);
         }

         // Fill in the rest of the glyph data (if any).
         int remainder = length - (int) (fr.BaseStream.Position - startPosition);

         // Some files (xttschildren.xtf) appear to overestimate the number of bytes
         // in a glyph.  Accomodate this by rounding remainder down to an even number
         // of bytes.
         remainder = remainder & ~1;

         // Rounding down to even means an odd leftover byte is not taken as unclaimed data. The
         // alignment step below then picks it up as the pad byte instead. A negative remainder is
         // skipped.
         if (remainder > 0)
            this.unclaimedData = fr.ReadBytes(remainder);

         // Tricky alignment thing here.  Make sure we are aligned
         // and back up one byte if necessary.  This is to account for
         // having an odd length glyph.  The font compression recommendation
         // does not say what to do in this case, but does suggest actually
         // adjusting the loca table to account for this. (12/10/98).  Some
         // file look like they expect the first byte of the next glyph to
         // have a low order zero bit, but this excludes the entire first data byte of
         // the file.  Just store the missing bit here. (1/8/99).
         if ((fr.BaseStream.Position & 1) != 0)
            this.padByte = fr.ReadByte();
      }

      internal void FixupGlyphIndices(ArrayList glyphList)
      {
         if (this.IsComposite) {
            // For any glyph components - convert the glyph index into a reference.
            foreach (GlyphComponent glyphComponent in this.glyphComponents)
               glyphComponent.FixupGlyphIndices(glyphList);
         }
      }

      /// <summary>
      /// Emits the bytes Read consumed, or the ones Update rebuilt. The pad byte is written
      /// whenever the output position is odd, so the glyph stays aligned only if it began on an
      /// even offset.
      /// </summary>
      internal void Write(FontWriter fw)
      {
         // Ignore empty glyphs.
         if (this.IsEmpty == true)
            return;

         fw.Write(this.NumberOfContours);
         fw.Write(this.XMin);
         fw.Write(this.YMin);
         fw.Write(this.XMax);
         fw.Write(this.YMax);

         if (this.IsComposite) {
            // This is a composite glyph and needs to be written in chunks.
            GlyphComponent glyphComponent = null;

            for (int i = 0; i < this.glyphComponents.Count; i++) {
               glyphComponent = (GlyphComponent) this.glyphComponents[i];
               glyphComponent.Write(fw);
            }

            // If this glyph has hints, handle them if non-empty.
            if (glyphComponent.HasInstructions == true) {
               fw.Write(this.hintLength);
               if (this.hintLength > 0)
                  fw.Write(this.hintData);
            }
         } else {
            // This is a simple glyph, write out its end points.
            foreach (short endPoint in this.endPoints)
               fw.Write(endPoint);

            // Next, process the hints.
            fw.Write(this.hintLength);
            if (this.hintLength > 0)
               fw.Write(this.hintData);

            // Write out the glyph point flags.
            fw.Write(this.compressedFlagData);

            // Write out the glyph points.
            fw.Write(this.compressedPointData);
         }

         // Write out any additional data.
         if (this.unclaimedData != null)
            fw.Write(this.unclaimedData);

         // If we are on an odd byte boundary, recover
         // the alignment byte and write it out.
         if ((fw.BaseStream.Position & 1) != 0)
            fw.Write(this.padByte);
      }

      /// <summary>
      /// Must run after any change to points or hints so that the compressed data and DataLength
      /// match what Write will emit. Empty glyphs report a length of 0 because Write emits nothing
      /// for them.
      /// </summary>
      internal void Update()
      {
         // Component lengths are those measured when the component was read, because
         // GlyphComponent.Update leaves DataLength as it is.
         if (this.IsComposite) {
            // Header, components and (if the last component says so) hints.
            this.DataLength = 10;
            GlyphComponent glyphComponent = null;
            foreach (GlyphComponent gc in this.glyphComponents) {
               glyphComponent = gc;
               glyphComponent.Update();
               this.DataLength += glyphComponent.DataLength;
            }
            // Only the last component's flags decide whether hint length and hint bytes follow the
            // component list. This matches Read and Write.
            if (glyphComponent.HasInstructions == true)
               this.DataLength += 2 + this.hintLength;
         } else if (this.NumberOfContours > 0) {
            // Re-encode the point flags and coordinate deltas as Write emits them.
            MemoryStream flagStream = new MemoryStream();
            FontWriter pointWriter = new FontWriter(new MemoryStream());
            for (int i = 0; i < this.pointCount; i++) {
               // Keep the on-curve bit and any other bits, but clear every bit that describes how
               // the coordinates are stored, because those bits are recomputed from the current
               // points.
               byte flag = (byte) (this.flags[i] & ~(XSHORT | YSHORT | SHORT_X_IS_POS | SHORT_Y_IS_POS | REPEAT_FLAGS));
               flag |= DeltaFlag(this.points[i].X - (i > 0 ? this.points[i - 1].X : 0), XSHORT, SHORT_X_IS_POS);
               flag |= DeltaFlag(this.points[i].Y - (i > 0 ? this.points[i - 1].Y : 0), YSHORT, SHORT_Y_IS_POS);
               this.flags[i] = flag;
            }
            // All x deltas come before all y deltas, matching the order Read consumes them. Deltas
            // are taken from the previous point, and from 0 for the first point.
            for (int i = 0; i < this.pointCount; i++)
               WriteDelta(pointWriter, this.points[i].X - (i > 0 ? this.points[i - 1].X : 0), this.flags[i], XSHORT, NEXT_X_IS_ZERO);
            for (int i = 0; i < this.pointCount; i++)
               WriteDelta(pointWriter, this.points[i].Y - (i > 0 ? this.points[i - 1].Y : 0), this.flags[i], YSHORT, NEXT_Y_IS_ZERO);

            // Compress runs of equal flags with a repeat count.
            for (int i = 0; i < this.pointCount; ) {
               // A run is capped at 255 repeats because the count is stored in one byte. Up to 256
               // equal flags therefore take two bytes. Example: five equal flags become flag|0x08
               // followed by 4.
               byte flag = this.flags[i++];
               int repeatCount = 0;
               while (i < this.pointCount && this.flags[i] == flag && repeatCount < 255) {
                  repeatCount++;
                  i++;
               }
               // A flag that occurs exactly twice is written twice rather than as flag plus count.
               // Both forms take two bytes, and this one avoids a repeat entry.
               if (repeatCount > 1) {
                  flagStream.WriteByte((byte) (flag | REPEAT_FLAGS));
                  flagStream.WriteByte((byte) repeatCount);
               } else {
                  flagStream.WriteByte(flag);
                  if (repeatCount == 1)
                     flagStream.WriteByte(flag);
               }
            }
            this.compressedFlagData = flagStream.ToArray();
            this.compressedPointData = ((MemoryStream) pointWriter.BaseStream).ToArray();
            // Header 10 bytes, 2 per contour end point, 2 for the hint length, then hints, flags
            // and coordinates. Example: 2 contours, no hints, 5 flag bytes, 12 coordinate bytes
            // give 10 + 4 + 2 + 0 + 5 + 12 = 33, which rounds up to 34 below.
            this.DataLength = 10 + 2 * this.NumberOfContours + 2 + this.hintLength
                              + this.compressedFlagData.Length + this.compressedPointData.Length;
         } else {
            // Write ignores empty glyphs.
            this.DataLength = 0;
            return;
         }

         if (this.unclaimedData != null)
            this.DataLength += this.unclaimedData.Length;

         // Write pads each glyph to an even length.
         this.DataLength = (this.DataLength + 1) & ~1;
      }

      /// <summary>
      /// Chooses the encoding bits for one coordinate delta. A zero delta gets only the "same" bit
      /// (0x10 or 0x20), so no bytes are written. A magnitude up to 255 gets the short bit, plus
      /// the positive bit when the delta is above zero. Anything larger gets no bits and is stored
      /// as a 16-bit value. Examples: 0 gives 0x10, -5 gives XSHORT alone, 300 gives 0.
      /// </summary>
      private static byte DeltaFlag(int delta, byte shortFlag, byte positiveFlag)
      {
         // The positive bit doubles as the "same as previous" bit when the short bit is clear.
         if (delta == 0)
            return positiveFlag;     // same as the previous coordinate: no data.
         if (delta > -256 && delta < 256)
            return (byte) (delta > 0 ? shortFlag | positiveFlag : shortFlag);
         return 0;
      }

      /// <summary>
      /// Must see the flags DeltaFlag produced. Short deltas store only the magnitude because the
      /// sign lives in the flag. That is why -5 is written as the byte 5.
      /// </summary>
      private static void WriteDelta(FontWriter fw, int delta, byte flag, byte shortFlag, byte zeroFlag)
      {
         if ((flag & shortFlag) != 0)
            fw.Write((byte) Math.Abs(delta));
         else if ((flag & zeroFlag) == 0)
            fw.Write((short) delta);
      }

      internal void Dump(TextWriter stream)
      {
         char[] ca = new char[this.referenceList.Count];
         for (int i = 0; i < this.referenceList.Count; i++) {
            ca[i] = (char) ((Character) this.referenceList[i]).Code;
         }
         string charString = new string(ca);

         stream.WriteLine("    <glyph index=\"{0}\"", this.Index);
         stream.WriteLine("           contours=\"{0}\"", NumberOfContours);
         stream.WriteLine("           xMin=\"{0}\"", XMin);
         stream.WriteLine("           yMin=\"{0}\"", YMin);
         stream.WriteLine("           xMax=\"{0}\"", XMax);
         stream.WriteLine("           yMax=\"{0}\"", YMax);
         stream.WriteLine("           advanceWidth=\"{0}\"", AdvanceWidth);
         stream.WriteLine("           leftSideBearing=\"{0}\">", LeftSideBearing);
     
         if (this.IsComposite) {
            foreach(GlyphComponent glyphComponent in glyphComponents)
               glyphComponent.Dump(stream);
         } else if (NumberOfContours > 0) {
            for (int i = 0; i < points.Length; i++) {
               GlyphPoint glyphPoint = this.points[i];
               stream.WriteLine("        <point x=\"{0}\" y=\"{1}\" flags=\"0x{2:X2}\" />",
                  glyphPoint.X, glyphPoint.Y, this.flags[i]);
            }
         }

         stream.WriteLine("    </glyph>");
      }

      /// <summary>
      /// References are pushed down to the component glyphs. A glyph used only inside composites
      /// then still has a nonzero ReferenceCount.
      /// </summary>
      internal void AddReference(Character character)
      {
         this.referenceList.Add(character);

         // If we are a composite glyph, must pass this on to the composite component code.
         if (this.IsComposite) {
            foreach (GlyphComponent glyphComponent in this.glyphComponents)
               glyphComponent.AddReference(character);
         }
      }

      /// <summary>
      /// ArrayList.Remove drops one occurrence. A character added twice, for example through two
      /// components that use the same glyph, needs two removals, which the recursion below
      /// provides.
      /// </summary>
      internal void RemoveReference(Character character)
      {
         // This removal can be deferred if there are no references remaining.
         this.referenceList.Remove(character);
         if (this.IsComposite) {
            foreach (GlyphComponent glyphComponent in this.glyphComponents)
               glyphComponent.RemoveReference(character);
         }
      }

      /// <summary>
      /// Shifts the outline right so that XMin becomes 0. Example: XMin -20 and XMax 300 become 0
      /// and 320, with every x increased by 20. LeftSideBearing is not changed.
      /// </summary>
      public void ForcePositiveMinX()
      {
         // Does this glyph have negative X?
         if (XMin < 0) {
            // Does this contour consist of points?
            if (points != null) {
               // Adjust all of the x coordinates.
               for (int i = 0; i < this.points.Length; i++)
                  this.points[i].X -= XMin;
            }

            // Compute new min and max values for the contour.
            this.XMax -= XMin;
            // XMax must be adjusted before XMin is reset, because the adjustment reads the old
            // XMin.
            this.XMin = 0;
         }
      }

      /// <summary>
      /// Shifts the outline so that XMin equals LeftSideBearing. Example: LSB 15 and XMin 10 move
      /// every x and XMax by 5.
      /// </summary>
      public void AdjustLSBToMinX()
      {
         // Do we need to do anything?
         if (LeftSideBearing != XMin) {
            // Does this contour consist of points?
            if (this.points != null) {
               // Adjust all of the x coordinates.
               for (int i = 0; i < this.points.Length; i++)
                  this.points[i].X += (short) (LeftSideBearing - XMin);
            }

            // Compute new min and max values for the contour.
            this.XMax += (short) (LeftSideBearing - XMin);
            // This must come after XMax, because once XMin changes the shift computed from it
            // becomes zero.
            this.XMin += (short) (LeftSideBearing - XMin);

            // Fix up the lsb
            LeftSideBearing = XMin;
         }
      }

      public void StripHints()
      {
         // Ignore any hint data on this glyph.
         hintLength = 0;
         hintData = null;

         // If this is a composite glyph, make sure hints aren't used.
         if (IsComposite) {
            // Only the last component's instruction bit controls whether a hint length is read or
            // written. Clearing it keeps Write from emitting the now-empty hints. This assumes at
            // least one component.
            GlyphComponent gc = ((GlyphComponent) glyphComponents[glyphComponents.Count - 1]);
            gc.HasInstructions = false;
         }
      }

      // A global point in a glyph.
      private struct GlyphPoint
      {
         public short X, Y;
      }
   }

   /// <summary>
   /// A character in a font, mapping a 16-bit code to a glyph image.
   /// </summary>
   internal class Character
   {
      // Code is a number in the Unicode address space.
      private ushort code;

      // This is a reference to one of the glyphs in this FontFile.
      private Glyph glyph;

      internal Character(ushort code, Glyph glyph)
      {
         this.code = code;
         this.Glyph = glyph;           // Invoke slow path to establish reference link.
      }

      public ushort Code
      {
         get { return this.code; }
      }

      public Glyph Glyph
      {
         get { return this.glyph; }
         // Moves the character's entry from the old glyph's reference list to the new one. Setting
         // null only unlinks it.
         set {
            if (this.glyph != null)
               this.glyph.RemoveReference(this);
            this.glyph = value;
            if (this.glyph != null)
               this.glyph.AddReference(this);
         }
      }
   }

   /// <summary>
   /// Composite glyphs are made up of several component glyphs.
   /// </summary>
   internal class GlyphComponent
   {
      public Glyph Glyph;           // Reference to a local glyph this component represents.
      public int DataLength;        // Number of bytes in this component.

      // Bit masks for the flags field.
      private const ushort ARG_1_AND_2_ARE_WORDS     = 0x0001;
      private const ushort ARGS_ARE_XY_VALUES        = 0x0002;
      private const ushort ROUND_XY_TO_GRID          = 0x0004;
      private const ushort WE_HAVE_A_SCALE           = 0x0008;
      private const ushort NON_OVERLAPPING           = 0x0010;  // obsolete.
      private const ushort MORE_COMPONENTS           = 0x0020;
      private const ushort WE_HAVE_AN_X_AND_Y_SCALE  = 0x0040;
      private const ushort WE_HAVE_A_TWO_BY_TWO      = 0x0080;
      private const ushort WE_HAVE_INSTRUCTIONS      = 0x0100;

#pragma warning disable 414
      private const ushort USE_MY_METRICS            = 0x0200;
#pragma warning restore 414

      // Saved instance data for this structure.
      private ushort flags;
      private ushort glyphIndex;
      private int moveX, moveY;
      private short scaleX;
      private short scaleY;
      private short skewX;
      private short skewY;

      public bool MoreComponents {
         get { return (this.flags & MORE_COMPONENTS) != 0; }
      }

      public bool HasInstructions {
         get { return (this.flags & WE_HAVE_INSTRUCTIONS) != 0; }
         set { if (value == true) this.flags |= WE_HAVE_INSTRUCTIONS;
               else this.flags &= unchecked((ushort) ~WE_HAVE_INSTRUCTIONS); }
      }

      public void Read(FontReader fr)
      {
         // Record the starting point in the file.
         long startPosition = fr.BaseStream.Position;

         this.flags = fr.ReadUInt16();
         this.glyphIndex = fr.ReadUInt16();

         if ((this.flags & ARG_1_AND_2_ARE_WORDS) != 0) {
            // The arguments are read unsigned first. They are sign-extended below only when they
            // are x,y offsets; otherwise they stay unsigned point numbers. Example: byte 0xFF
            // becomes -1 as an offset and 255 as a point number.
            this.moveX = fr.ReadUInt16();
            this.moveY = fr.ReadUInt16();
         } else {
            this.moveX = fr.ReadByte();
            this.moveY = fr.ReadByte();
         }

         if ((this.flags & ARGS_ARE_XY_VALUES) != 0) {
            // Handle the x,y case.
            if ((this.flags & ARG_1_AND_2_ARE_WORDS) != 0) {
               this.moveX = (short) this.moveX;
               this.moveY = (short) this.moveY;
            } else {
               this.moveX = (sbyte) this.moveX;
               this.moveY = (sbyte) this.moveY;
            }
         }

         // Handle the affine case.
         if ((this.flags & WE_HAVE_A_SCALE) != 0 ||
             (this.flags & WE_HAVE_AN_X_AND_Y_SCALE) != 0 ||
             (this.flags & WE_HAVE_A_TWO_BY_TWO) != 0) {

            this.scaleX = fr.ReadInt16();
            // With a single scale, both axes use the same value. The later branches overwrite
            // scaleY when the flags supply more values.
            this.scaleY = this.scaleX;
         }

         if ((this.flags & WE_HAVE_AN_X_AND_Y_SCALE) != 0)
            this.scaleY = fr.ReadInt16();

         // In a two-by-two matrix the file order is scaleX, skewX, skewY, scaleY. Write emits the
         // same order.
         if ((this.flags & WE_HAVE_A_TWO_BY_TWO) != 0) {
            // Note, the skew values are read before scaleY to make
            // all cases work.
            this.skewX = fr.ReadInt16();
            this.skewY = fr.ReadInt16();
            this.scaleY = fr.ReadInt16();
         }

         // Calculate the data length here.
         this.DataLength = (int) (fr.BaseStream.Position - startPosition);
      }

      public void FixupGlyphIndices(ArrayList glyphList)
      {
         // Swaps the raw index for a reference to the glyph. Writing then follows the glyph even
         // if glyph indices change. The list must be in glyph index order.
         this.Glyph = (Glyph) glyphList[(int) this.glyphIndex];
         this.glyphIndex = 0;
      }

      public void Write(FontWriter fw)
      {
         fw.Write(this.flags);
         // Writes the index of the referenced glyph rather than the stored glyphIndex.
         // FixupGlyphIndices must have run first, and renumbered glyphs are written with their new
         // index.
         fw.Write(this.Glyph.Index);

         if ((flags & ARG_1_AND_2_ARE_WORDS) != 0) {
            fw.Write((ushort) moveX);
            fw.Write((ushort) moveY);
         } else {
            fw.Write((byte) moveX);
            fw.Write((byte) moveY);
         }

         if ((flags & WE_HAVE_A_TWO_BY_TWO) != 0) {
            fw.Write(this.scaleX);
            fw.Write(this.skewX);
            fw.Write(this.skewY);
            fw.Write(this.scaleY);
         } else if ((flags & WE_HAVE_AN_X_AND_Y_SCALE) != 0) {
            fw.Write(this.scaleX);
            fw.Write(this.scaleY);
         } else if ((flags & WE_HAVE_A_SCALE) != 0) {
            fw.Write(this.scaleX);
         }
      }

      public void Dump(TextWriter stream)
      {
         // Get the affine part right - write out the affine subset to a text string.
         string affinePart;
         if ((flags & WE_HAVE_A_TWO_BY_TWO) != 0) {
            affinePart = String.Format("{0} {1} {2} {3} {4} {5}", moveX, moveY, scaleX, skewX, skewY, scaleY);
         } else if ((flags & WE_HAVE_AN_X_AND_Y_SCALE) != 0) {
            affinePart = String.Format("{0} {1} {2} {3}", moveX, moveY, scaleX, scaleY);
         } else if ((flags & WE_HAVE_A_SCALE) != 0) {
            affinePart = String.Format("{0} {1} {2}", moveX, moveY, scaleX);
         } else {
            affinePart = String.Format("{0} {1}", moveX, moveY);
         }

         stream.WriteLine("        <component flags=\"0x{0:X4}\" glyphIndex=\"{1}\">", flags, this.Glyph.Index);
         stream.WriteLine("            <transform>" + affinePart + "</transform>");
         stream.WriteLine("        </component>");
      }

      public void Update()
      {
      }

      public void AddReference(Character character)
      {
         this.Glyph.AddReference(character);
      }

      public void RemoveReference(Character character)
      {
         this.Glyph.RemoveReference(character);
      }
   }

   /// <summary>
   /// TableBase defines the minimal behavior of all tables in
   /// an OpenType file.
   /// </summary>
   internal class TableBase
   {
      public string TypeName;
      public uint DataOrder;
      public int DirectoryIndex;
      public FontFile FontFile;

      private byte[] data;
      private int length;

      internal TableBase(string typeName, FontFile fontFile)
      {
         this.FontFile = fontFile;
         this.TypeName = typeName;
      }

      /// <summary>
      /// Keeps the table bytes as read. Write emits them unchanged.
      /// </summary>
      internal virtual void Read(FontReader fr, int length)
      {
         data = fr.ReadBytes(length);
         this.length = length;
      }

      internal virtual void Write(FontWriter fw)
      {
         fw.Write(this.data, 0, this.length);
      }

      internal virtual void Dump(TextWriter stream)
      {
         stream.WriteLine();
         if (data != null)
            stream.WriteLine("<{0} length=\"{1}\" />", TypeName, data.Length);
         else
            stream.WriteLine("<{0} />", TypeName);
      }

      internal virtual void Update()
      {
      }
   }

   /// <summary>
   /// This class represents the 'head' table in an OpenType file.
   /// </summary>
   internal class HeadTable : TableBase
   {
      // Data comprising the table image.
      private Fixed version;
      private Fixed fontRevision;
      private uint checkSumAdjustment;
      private uint magicNumber;
      private ushort flags;
      private ushort unitsPerEm;
      private BigDate created;
      private BigDate modified;
      private FUnit xMin, yMin, xMax, yMax;
      private ushort macStyle;
      private ushort lowestRecPPEM;
      private short fontDirectionHint;
      private short indexToLocFormat;
      private short glyphDataFormat;

      public short IndexToLocFormat {
         get { return this.indexToLocFormat; }
         set { this.indexToLocFormat = value; }
      }

      public bool LSBEqualsXMin {
         get { return (this.flags & 0x2) != 0; }
         set { this.flags |= 0x2; }
      }

      internal HeadTable(FontFile fontFile) : base("head", fontFile)
      {
      }

      internal override void Read(FontReader fr, int length)
      {
         this.version = fr.ReadFixed();
         this.fontRevision = fr.ReadFixed();
         this.checkSumAdjustment = fr.ReadUInt32();
         this.magicNumber = fr.ReadUInt32();

         // a bit of validation...
         if (this.magicNumber != 0x5f0f3cf5)
            throw new Exception("Bad format");

         // Any other magic number rejects the file before the rest of the table is read.
         this.flags = fr.ReadUInt16();
         this.unitsPerEm = fr.ReadUInt16();
         this.created = fr.ReadBigDate();
         this.modified = fr.ReadBigDate();
         this.xMin = fr.ReadFUnit();
         this.yMin = fr.ReadFUnit();
         this.xMax = fr.ReadFUnit();
         this.yMax = fr.ReadFUnit();

         this.macStyle = fr.ReadUInt16();
         this.lowestRecPPEM = fr.ReadUInt16();
         this.fontDirectionHint = fr.ReadInt16();
         this.indexToLocFormat = fr.ReadInt16();
         this.glyphDataFormat = fr.ReadInt16();
      }

      internal override void Write(FontWriter fw)
      {
         fw.Write(this.version);
         fw.Write(this.fontRevision);
         // The field is written as zero because the whole-file checksum has to be computed with it
         // zero. WriteCheckSumAdjustment patches it afterwards.
         fw.Write((uint) 0);           // checkSumAdjustment;
         fw.Write(this.magicNumber);
         fw.Write(this.flags);
         fw.Write(this.unitsPerEm);
         fw.Write(this.created);
         fw.Write(this.modified);
         fw.Write(this.xMin);
         fw.Write(this.yMin);
         fw.Write(this.xMax);
         fw.Write(this.yMax);

         fw.Write(this.macStyle);
         fw.Write(this.lowestRecPPEM);
         fw.Write(this.fontDirectionHint);
         fw.Write(this.indexToLocFormat);
         fw.Write(this.glyphDataFormat);
      }

      /// <summary>
      /// Expects the writer to be positioned at the start of this table. The stored value is
      /// 0xB1B0AFBA minus the whole-file checksum.
      /// </summary>
      internal void WriteCheckSumAdjustment(FontWriter fw, uint checksum)
      {
         fw.BaseStream.Position += 8;     // Skip past the version and fontRevision fields.
         fw.Write(0xB1B0AFBA - checksum);
      }

      internal override void Dump(TextWriter stream)
      {
         stream.WriteLine();
         stream.WriteLine("<head version=\"{0}\"", this.version);
         stream.WriteLine("      fontRevision=\"{0}\"", this.fontRevision);
         stream.WriteLine("      checkSumAdjustment=\"0x{0:X8}\"", this.checkSumAdjustment);
         stream.WriteLine("      magicNumber=\"0x{0:X8}\"", this.magicNumber);
         stream.WriteLine("      flags=\"0x{0:X4}\"", this.flags);
         stream.WriteLine("      unitsPerEm=\"{0}\"", this.unitsPerEm);
         stream.WriteLine("      created=\"{0}\"", this.created);
         stream.WriteLine("      modified=\"{0}\"", this.modified);
         stream.WriteLine("      xMin=\"{0}\"", this.xMin);
         stream.WriteLine("      yMin=\"{0}\"", this.yMin);
         stream.WriteLine("      xMax=\"{0}\"", this.xMax);
         stream.WriteLine("      yMax=\"{0}\"", this.yMax);

         stream.WriteLine("      macStyle=\"{0}\"", this.macStyle);
         stream.WriteLine("      lowestRecPPEM=\"{0}\"", this.lowestRecPPEM);
         stream.WriteLine("      fontDirectionHint=\"{0}\"", this.fontDirectionHint);
         stream.WriteLine("      indexToLocFormat=\"{0}\"", this.indexToLocFormat);
         stream.WriteLine("      glyphDataFormat=\"{0}\">", this.glyphDataFormat);
         stream.WriteLine("</head>");
      }
   }

   /// <summary>
   /// This class represents the 'hhea' table in an OpenType file.
   /// </summary>
   internal class HheaTable : TableBase
   {
      // Data comprising the table image.
      private Fixed version;
      private FUnit yAscender;
      private FUnit yDescender;
      private FUnit yLineGap;
      private UFUnit advanceWidthMax;
      private FUnit minLeftSideBearing;
      private FUnit minRightSideBearing;
      private FUnit xMaxExtent;
      private short horizontalCaretSlopeNumerator;
      private short horizontalCaretSlopeDenominator;
      private ushort reserved0;
      private ushort reserved1;
      private ushort reserved2;
      private ushort reserved3;
      private ushort reserved4;
      private short metricDataFormat;
      private ushort numberOf_LongHorMetrics;

      public ushort NumberOfLongHMetrics
      {
         get { return this.numberOf_LongHorMetrics; }
         set { this.numberOf_LongHorMetrics = value; }
      }

      internal HheaTable(FontFile fontFile) : base("hhea", fontFile)
      {
      }

      internal override void Read(FontReader fr, int length)
      {
         this.version = fr.ReadFixed();
         this.yAscender = fr.ReadFUnit();
         this.yDescender = fr.ReadFUnit();
         this.yLineGap = fr.ReadFUnit();
         this.advanceWidthMax = fr.ReadUFUnit();
         this.minLeftSideBearing = fr.ReadFUnit();
         this.minRightSideBearing = fr.ReadFUnit();
         this.xMaxExtent = fr.ReadFUnit();
         this.horizontalCaretSlopeNumerator = fr.ReadInt16();
         this.horizontalCaretSlopeDenominator = fr.ReadInt16();
         this.reserved0 = fr.ReadUInt16();
         this.reserved1 = fr.ReadUInt16();
         this.reserved2 = fr.ReadUInt16();
         this.reserved3 = fr.ReadUInt16();
         this.reserved4 = fr.ReadUInt16();
         this.metricDataFormat = fr.ReadInt16();
         this.numberOf_LongHorMetrics = fr.ReadUInt16();
      }

      internal override void Write(FontWriter fw)
      {
         fw.Write(this.version);
         fw.Write(this.yAscender);
         fw.Write(this.yDescender);
         fw.Write(this.yLineGap);
         fw.Write(this.advanceWidthMax);
         fw.Write(this.minLeftSideBearing);
         fw.Write(this.minRightSideBearing);
         fw.Write(this.xMaxExtent);
         fw.Write(this.horizontalCaretSlopeNumerator);
         fw.Write(this.horizontalCaretSlopeDenominator);
         fw.Write(this.reserved0);
         fw.Write(this.reserved1);
         fw.Write(this.reserved2);
         fw.Write(this.reserved3);
         fw.Write(this.reserved4);
         fw.Write(this.metricDataFormat);
         fw.Write(this.numberOf_LongHorMetrics);
      }

      internal override void Dump(TextWriter stream)
      {
         stream.WriteLine();
         stream.WriteLine("<hhea version=\"{0}\"", this.version);
         stream.WriteLine("      yAscender=\"{0}\"", this.yAscender);
         stream.WriteLine("      yDescender=\"{0}\"", this.yDescender);
         stream.WriteLine("      yLineGap=\"{0}\"", this.yLineGap);
         stream.WriteLine("      advanceWidthMax=\"{0}\"", this.advanceWidthMax);
         stream.WriteLine("      minLeftSideBearing=\"{0}\"", this.minLeftSideBearing);
         stream.WriteLine("      minRightSideBearing=\"{0}\"", this.minRightSideBearing);
         stream.WriteLine("      xMaxExtent=\"{0}\"", this.xMaxExtent);
         stream.WriteLine("      horizontalCaretSlopeNumerator=\"{0}\"", this.horizontalCaretSlopeNumerator);
         stream.WriteLine("      horizontalCaretSlopeDenominator=\"{0}\"", this.horizontalCaretSlopeDenominator);
         stream.WriteLine("      reserved0=\"{0}\"", this.reserved0);
         stream.WriteLine("      reserved1=\"{0}\"", this.reserved1);
         stream.WriteLine("      reserved2=\"{0}\"", this.reserved2);
         stream.WriteLine("      reserved3=\"{0}\"", this.reserved3);
         stream.WriteLine("      reserved4=\"{0}\"", this.reserved4);
         stream.WriteLine("      metricDataFormat=\"{0}\"", this.metricDataFormat);
         stream.WriteLine("      numberOfLongHMetrics=\"{0}\">", this.numberOf_LongHorMetrics);
         stream.WriteLine("</hhea>");
      }

      internal override void Update()
      {
         // Compute the overall ascent and descent of the font's glyphs.
         short yAscender = 0;
         short yDescender = 0;
         foreach (Glyph glyph in this.FontFile.GlyphList) {
            if (glyph.YMax > yAscender)
               yAscender = glyph.YMax;
            if (glyph.YMin < yDescender)
               yDescender = glyph.YMin;
         }
      }
   }

   internal class CodeMap
   {
      private ArrayList entryList;

      public ArrayList Entries
      {
         get { return this.entryList; }
      }

      public CodeMap(CodeSet codeSet)
      {
         Build(codeSet);
         Optimize();
      }

      /// <summary>
      /// Expects characters sorted by code. Each run of consecutive codes becomes one entry.
      /// Example: codes 0x41, 0x42, 0x43, 0x61 give entries 0x41 to 0x43 and 0x61 to 0x61.
      /// </summary>
      private void Build(CodeSet codeSet)
      {
         this.entryList = new ArrayList();

         ArrayList characterList = codeSet.BuildCharacterList();

         // Find code runs.
         int runMin = -1;
         int runMinIndex = 0;
         for (int i = 0; i < characterList.Count; i++) {
            Character thisCharacter = (Character) characterList[i];
            if (runMin == -1) {
               runMin = thisCharacter.Code;
               runMinIndex = i;
            }

            // If this is the last element or this character and the next one are discontinuous.
            if (i == characterList.Count - 1 ||
                thisCharacter.Code + 1 != ((Character) characterList[i + 1]).Code) {
               // Within a run codes are consecutive, so offset j from runMinIndex maps to code
               // runMin + j.
               int count = thisCharacter.Code - runMin + 1;
               ushort[] glyphIndices = new ushort[count];
               for (int j = 0; j < count; j++)
                  glyphIndices[j] = ((Character) characterList[runMinIndex + j]).Glyph.Index;

               CodeMapEntry codeMapEntry = new CodeMapEntry((ushort) runMin, (ushort) thisCharacter.Code, glyphIndices);
               this.entryList.Add(codeMapEntry);

               // Reset the loop variables.
               runMin = -1;
            }
         }
      }

      /// <summary>
      /// When an entry's longest run of consecutive glyph indices is at its start, the run stays in
      /// this entry. Otherwise the entry is cut where the run begins. The inserted tail is examined
      /// on the next iteration, so a run in the middle is split off from both sides.
      /// </summary>
      private void Optimize()
      {
         // Look for runs of 8 sequential (+1) glyphs inside code ranges .  If a clean cut can
         // be found, split the run at that point.  Too small a number results in excessive fragmentation.  A value
         // of 8 appears to work well.  Value less than 4 are of little or no value.
         for (int i = 0; i < this.entryList.Count; i++) {
            CodeMapEntry codeMapEntry = (CodeMapEntry) this.entryList[i];

            if (codeMapEntry.IsSequential == false) {

               // Find the longest sequential run.
               int longestRun = 0;
               int longestRunMin = 0;
               int runMin = 0;
               // A run ends at the last index or where the next glyph index is not one more than
               // this one. Example: indices 5,6,7,2 give runs of 3 and 1.
               for (int j = 0; j < codeMapEntry.GlyphIndices.Length; j++) {
                  if (j == codeMapEntry.GlyphIndices.Length - 1 ||
                      codeMapEntry.GlyphIndices[j] + 1 != codeMapEntry.GlyphIndices[j + 1]) {
                     int runLength = j - runMin + 1;
                     if (runLength > longestRun) {
                        longestRun = runLength;
                        longestRunMin = runMin;
                     }
                     runMin = j + 1;
                  }
               }

               // Split or Insert.
               if (longestRun >= 8) {
                  CodeMapEntry newCodeMapEntry;
                  if (longestRunMin == 0)
                     newCodeMapEntry = codeMapEntry.Split((ushort) (codeMapEntry.StartCode + longestRun));
                  else
                     newCodeMapEntry = codeMapEntry.Split((ushort) (codeMapEntry.StartCode + longestRunMin));

                  // Inserting right after i makes the loop visit the new entry next. Example:
                  // codes 100 to 111 with the run at offsets 2 to 9 split at 102, and the new
                  // entry 102 to 111 then splits at 110.
                  this.entryList.Insert(i + 1, newCodeMapEntry);
               }
            }
         }
      }
   }

   internal class CodeMapEntry
   {
      private ushort startCode;
      private ushort endCode;
      private ushort[] glyphIndices;
      private bool sequential;

      public ushort StartCode
      {
         get { return this.startCode; }
      }

      public ushort EndCode
      {
         get { return this.endCode; }
      }

      public ushort[] GlyphIndices
      {
         get { return this.glyphIndices; }
      }

      public bool IsSequential
      {
         get { return this.sequential; }
      }

      internal CodeMapEntry(ushort startCode, ushort endCode, ushort[] glyphIndices)
      {
         this.startCode = startCode;
         this.endCode = endCode;
         this.glyphIndices = glyphIndices;

         UpdateSequential();
      }

      /// <summary>
      /// An entry with zero or one glyph index counts as sequential.
      /// </summary>
      private void UpdateSequential()
      {
         sequential = true;
         for (int i = 0; i < glyphIndices.Length - 1; i++) {
            if (glyphIndices[i] + 1 != glyphIndices[i + 1]) {
               sequential = false;
               break;
            }
         }
      }

      /// <summary>
      /// newStartCode must lie after startCode and no later than endCode. This entry keeps
      /// startCode to newStartCode - 1 and the returned entry covers the rest. Example: 100 to 111
      /// split at 104 gives lengths 4 and 8.
      /// </summary>
      internal CodeMapEntry Split(ushort newStartCode)
      {
         // First create two new arrays to contain the glyph indices of the two code map spans.
         int oldRunLength = (int) newStartCode - this.startCode;
         ushort[] oldGlyphIndices = new ushort[oldRunLength];
         for (int i = 0; i < oldRunLength; i++)
            oldGlyphIndices[i] = this.glyphIndices[i];

         int newRunLength = endCode - (int) newStartCode + 1;
         ushort[] newGlyphIndices = new ushort[newRunLength];
         for (int i = 0; i < newRunLength; i++)
            newGlyphIndices[i] = this.glyphIndices[oldRunLength + i];

         // Create the new code map entry, adjust this code map entry to reflect
         // the changed run.
         CodeMapEntry newCodeMapEntry = new CodeMapEntry(newStartCode, endCode, newGlyphIndices);
         this.endCode = (ushort) (newStartCode - 1);
         this.glyphIndices = oldGlyphIndices;

         UpdateSequential();
         return newCodeMapEntry;
      }
   }

   internal class CodeSet
   {
      private Hashtable hash;

      public CodeSet()
      {
         hash = new Hashtable();
      }

      public void Add(ushort code, Glyph glyph)
      {
         Character character = new Character(code, glyph);
         // Hashtable.Add throws when the code is already present, so each code maps to at most one
         // character.
         hash.Add(code, character);
      }

      /// <summary>
      /// Row i maps new code mappings[i,0] onto the glyph already used by code mappings[i,1]. Rows
      /// whose source code is absent are skipped. Length / 2 counts the rows because each row has
      /// two columns.
      /// </summary>
      public void AddMappings(ushort[,] mappings)
      {
         for (int i = 0; i < mappings.Length / 2; i++) {
            Character character = GetCharacter(mappings[i, 1]);
            if (character != null)
               Add(mappings[i, 0], character.Glyph);
         }
      }

      /// <summary>
      /// Returns null for a code that is not present.
      /// </summary>
      public Character GetCharacter(ushort code)
      {
         return (Character) hash[code];
      }

      internal ArrayList BuildCharacterList()
      {
         ArrayList list = new ArrayList();
         foreach (DictionaryEntry entry in hash)
            list.Add((Character) entry.Value);
         // Hashtable enumeration has no defined order, so the list is sorted by code here.
         list.Sort(new CodeComparer());

         return list;
      }

      /// <summary>
      /// Keeps only characters whose code falls inside one of the inclusive [low, high] rows.
      /// Deletions are collected first because the hashtable cannot be modified while it is
      /// enumerated.
      /// </summary>
      public void Trim(ushort[,] rangeArray)
      {
         ArrayList deleteList = new ArrayList();
         foreach (DictionaryEntry entry in hash) {
            Character character = (Character) entry.Value;
            // Is this character in a defined range.
            bool deleteCharacter = true;
            for (int i = 0; i < rangeArray.Length / 2; i++) {
               if (character.Code >= rangeArray[i, 0] && character.Code <= rangeArray[i, 1]) {
                  deleteCharacter = false;
                  break;
               }
            }
            if (deleteCharacter)
               deleteList.Add(character);
         }
         foreach (Character character in deleteList) {
            // The character is unlinked from its glyph first, so the glyph's reference count drops
            // as well.
            character.Glyph = null;
            hash.Remove(character.Code);
         }
      }

      private class CodeComparer : IComparer
      {
         int IComparer.Compare(object x, object y)
         {
            // Both codes are widened to int before subtracting, so the difference cannot overflow.
            return ((Character) x).Code - ((Character) y).Code;
         }
      }
   }

   internal class MappingTable
   {
      protected ushort format;
      protected ushort length;
      protected ushort version;
      private byte[] mappingData;
      public FontFile FontFile;

      public ushort PlatformID;
      public ushort SpecificID;

      internal MappingTable(FontFile fontFile, ushort platformID, ushort specificID)
      {
         this.FontFile = fontFile;
         this.PlatformID = platformID;
         this.SpecificID = specificID;
      }

      internal virtual void Read(FontReader fr)
      {
         this.format = fr.ReadUInt16();
         this.length = fr.ReadUInt16();
         this.version = fr.ReadUInt16();
         // The length field includes the six header bytes just read. Anything smaller would give a
         // negative byte count.
         if (this.length < 6)
            throw new Exception("Bad format");
         this.mappingData = fr.ReadBytes(this.length - 6);
      }

      internal virtual void Write(FontWriter fw)
      {
         fw.Write(this.format);
         fw.Write(this.length);
         fw.Write(this.version);
         fw.Write(this.mappingData);
      }

      internal virtual void Dump(TextWriter stream)
      {
         stream.WriteLine("<mapping format=\"{0}\"", this.format);
         stream.WriteLine("         length=\"{0}\"", this.length);
         stream.WriteLine("         version=\"{0}\"", this.version);
         stream.WriteLine("/>");
      }
   }
}
