using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Pix
{
    /// <summary>
    /// Provides raw and scaled bitmap generations functions from arrays of uints.
    /// </summary>
    public class BitmapUtilities
    {
        /// <summary>
        /// Create a bitmap out of a given set of colors.  NOTE: the software assumes there is no "loss"
        /// of color information and that the given bitmap to create is exactly what's sent to the screen.
        /// </summary>
        [CLSCompliant(false)]
        unsafe public static Bitmap CreateBitmap(UInt32[] buffer, Int32 width, Int32 height, PixelFormat format, uint mask)
        {
            // Counted in long so width times height cannot overflow. The limit is 4 * 3840 * 2160
            // = 33,177,600 pixels.
            long pixels = (long)width * height;
            if (width < 0 || height < 0 || pixels * 4 > (4L * 4 * 3840 * 2160))
            {
                PixMessageBox.Error(Loc.Get("SizeExceeds"), "");
                return null;
            }

            // A short or missing buffer returns null without the size message.
            if (buffer == null || buffer.LongLength < pixels)
            {
                return null;
            }

            Bitmap image = new Bitmap(width, height, format);
            // Pixels are always written as 32bpp ARGB, whatever format the bitmap was created
            // with.
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            fixed (UInt32* v = buffer)
            {
                UInt32* src = v;
                
                UInt32* dst = (UInt32*)data.Scan0;

                // For 32bpp the stride is exactly width * 4, so rows are written back to back.
                // Alpha is forced opaque.
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        *(dst++) = ((*(src++)) & mask) | 0xFF000000;                
                    }
                }
            }
            image.UnlockBits(data);
            return image;
        }

        /// <summary>
        /// Create a bitmap out of a given set of colors.  NOTE: the software assumes there is no "loss"
        /// of color information and that the given bitmap to create is exactly what's sent to the screen.
        /// </summary>
        [CLSCompliant(false)]
        unsafe public static Bitmap CreateScaledBitmap(UInt32[] buffer, Int32 width, Int32 height, PixelFormat format, Int32 scale, uint mask, uint or)
        {
            const long maxBytes = 4L * 4 * 3840 * 2160;
            long pixels = (long)width * height;
            long scaleArea = (long)scale * scale;
            // The division keeps width * height * scale² * 4 within maxBytes without overflowing.
            // For example, 1920x1080 allows a quotient of 16, so a scale up to 4.
            if (width < 0 || height < 0 || scale < 0 || pixels * 4 > maxBytes ||
                (pixels > 0 && scaleArea > maxBytes / (pixels * 4)))
            {
                PixMessageBox.Error(Loc.Get("SizeExceeds"), "");
                return null;
            }

            if (buffer == null || buffer.LongLength < pixels)
            {
                return null;
            }

            /// make the texture map as loseless as possible
            while (scale > 1 && (scale * width > 16384 || scale * height > 16384)) scale /= 2;

            // The scale is first halved until both sides fit 16384. For example, width 5000 at
            // scale 8 drops to 2, giving 10000.
            Int32 newWidth = Math.Min(scale * width, 16384);
            Int32 newHeight = Math.Min(scale * height, 16384);


            Bitmap image = new Bitmap(newWidth, newHeight, format);
            BitmapData data = image.LockBits(new Rectangle(0, 0, newWidth, newHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            fixed (UInt32* v = buffer)
            {
                UInt32* src = v;
                UInt32* dst = (UInt32*)data.Scan0;

                for (Int32 y = 0; y < height; y++)
                {
                    // Each source row is rewound and repeated scale times; each pixel is repeated
                    // scale times across. Here or replaces the forced alpha.
                    UInt32* line = src;
                    for (Int32 i = 0; i < scale; i++)
                    {
                        src = line;
                        for (Int32 x = 0; x < width; x++)
                        {
                            for (Int32 j = 0; j < scale; j++)
                            {
                                if (x < 16384 && y < 16384)
                                {
                                    *(dst++) = ((*src) & mask) | or;
                                }
                            }
                            ++src;
                        }
                    }
                }
            }
            image.UnlockBits(data);
            return image;
        }
    }
}
