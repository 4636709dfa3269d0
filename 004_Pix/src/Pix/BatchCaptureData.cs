/*
 * Collapses a list of warnings into the distinct texts of the fatal ones, each paired with how
 * many times it occurred.
 */
using System.Collections;

namespace Pix
{
    public partial class BatchCaptureData
    {
        /// <summary>
        /// Counts the frame's warnings that are fatal for analysis, one entry per distinct warning text.
        /// </summary>
        public WarningInfo GetInfo( ArrayList warnings )
        {
            ArrayList texts = new ArrayList();
            ArrayList counts = new ArrayList();
            foreach( WarningItem warning in warnings ) {
                if( !warning.FatalForAnalysis )
                    continue;
                // ArrayList.IndexOf compares with Equals, so equal strings match by value; texts
                // and counts stay parallel by index.
                int i = texts.IndexOf( warning.Text );
                if( i < 0 ) {
                    texts.Add( warning.Text );
                    counts.Add( 1 );
                }
                else
                    counts[i] = (int)counts[i] + 1;
            }
            WarningInfo info = new WarningInfo();
            // For example, fatal warnings A, B, A give FatalStr {A, B} and NumFatal {2, 1}; with
            // no fatal warning, both fields keep their WarningInfo defaults.
            if( texts.Count != 0 ) {
                info.FatalStr = (string[])texts.ToArray( typeof( string ) );
                info.NumFatal = (int[])counts.ToArray( typeof( int ) );
            }
            return info;
        }
    }
}
