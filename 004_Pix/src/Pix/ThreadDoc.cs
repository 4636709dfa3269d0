using System;
using System.IO;

namespace Pix
{
    /// <summary>
    /// A timing capture (Record Timing): its first word is the ThreadedTiming opcode (0x44000001 as read), then the events,
    /// context swaps and GPU writebacks of the six hardware threads, which a ThreadView lays out on timelines.
    /// </summary>
    public class ThreadDoc : PixDoc
    {
        public ThreadDoc( MainWindow mainWin ) : base( mainWin )
        {
        }

        public override void OpenDocument( string fileName )
        {
            SetRawData( ReadWords( fileName ) );
            CreateThreadView();
        }

        public override void SaveDocument( string fileName )
        {
            WriteWords( fileName, GetRawData() );
            IsDirty = false;
        }

        public override void ExportToCSV( StreamWriter outStream, bool leavesOnly )
        {
            foreach ( View view in ViewList )
            {
                if ( view.GetType() == typeof( ThreadView ) )
                {
                    ( (ThreadView) view ).TreeGridPanel.ExportToCSV( outStream, leavesOnly );
                    return;
                }
            }
        }

        // The file's 32-bit words as stored (the opcodes are big-endian; OpcodeInfo swaps them as it reads).
        [CLSCompliant( false )]
        public static uint[] ReadWords( string fileName )
        {
            byte[] bytes = File.ReadAllBytes( fileName );
            uint[] words = new uint[bytes.Length / 4];
            Buffer.BlockCopy( bytes, 0, words, 0, words.Length * 4 );
            return words;
        }

        [CLSCompliant( false )]
        public static void WriteWords( string fileName, uint[] words )
        {
            byte[] bytes = new byte[words.Length * 4];
            Buffer.BlockCopy( words, 0, bytes, 0, bytes.Length );
            File.WriteAllBytes( fileName, bytes );
        }
    }
}
