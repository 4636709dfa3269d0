/*
 * Turns a float into display text in one of three forms, chosen by a Debugger.FloatFormatEnum
 * value: the raw 32-bit pattern in hex, six fixed decimals, or the general format.
 */
using System;

namespace Pix
{
    /// <summary>
    /// Formats float values for display in the format the user picked (Debugger.FloatFormatEnum).
    /// </summary>
    public static class FormatUtil
    {
        public static uint Bits( float value )
        {
            // Both calls use the machine's byte order, so the result is the float's IEEE bit
            // pattern; for example, 1.0f gives 0x3F800000.
            return BitConverter.ToUInt32( BitConverter.GetBytes( value ), 0 );
        }

        public static string ToString( float value )
        {
            return ToString( value, (int)Debugger.FloatFormatEnum.Default );
        }

        public static string ToString( float value, string format )
        {
            return value.ToString( format );
        }

        public static string ToString( float value, int floatFormat )
        {
            switch( (Debugger.FloatFormatEnum)floatFormat )
            {
                case Debugger.FloatFormatEnum.Hex:   return "0x" + Bits( value ).ToString( "x8" );
                case Debugger.FloatFormatEnum.Fixed: return value.ToString( "F6" );
                // Any format value not listed above falls back to "G".
                default:                             return value.ToString( "G" );
            }
        }
    }
}
