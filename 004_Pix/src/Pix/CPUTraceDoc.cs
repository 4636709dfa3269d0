/*
 * Opens an instruction trace file with the TraceDumpEngine reader and builds one text view from
 * it. The view shows the instruction total, each nonzero big counter with its share, and a map of
 * memory accesses. The file's raw words are kept so that SaveDocument can write the same content
 * back.
 */
using System;
using System.Text;
using System.Windows.Forms;
using TraceDumpEngine;

namespace Pix
{
    /// <summary>
    /// A CPU instruction trace (Record CPU Trace; the file starts with "TRAC"), read with the TraceDumpEngine library: the
    /// view lists how many instructions ran, the instruction families counted, and the map of the memory read and written.
    /// </summary>
    public class CPUTraceDoc : PixDoc
    {
        public CPUTraceDoc( MainWindow mainWin ) : base( mainWin )
        {
        }

        public override void OpenDocument( string fileName )
        {
            // The raw words are stored before parsing, which lets SaveDocument write the file out
            // unchanged even though the trace is only summarised here.
            SetRawData( ThreadDoc.ReadWords( fileName ) );
            TraceReader reader = new TraceReader();
            if ( !reader.OpenTrace( fileName ) )
            {
                // On failure, the user is shown an error and no view is created.
                PixMessageBox.Error( Loc.Get( "DoesNotContainCapture" ), fileName );
                return;
            }

            TraceDumpEngine.Globals globals = reader.GetGlobals();
            Memory memory = new Memory();
            InstructionExecution instruction = new InstructionExecution();
            // Each instruction adds to the instruction total and to the count for its access kind,
            // and feeds its data address and size into the memory map.
            while ( reader.ReadInstruction( ref instruction ) )
            {
                globals.g_instructionCount++;
                globals.g_memoryAccessCounts[(int)instruction.Access]++;
                memory.AddMemoryAccess( instruction.DataAddress, instruction.DataSize, instruction.Access, instruction.InstructionAddress );
            }

            StringBuilder summary = new StringBuilder();
            summary.AppendLine( String.Format( "{0,14:d} instructions", globals.g_instructionCount ) );
            for ( int i = 0; i < (int)BigCounters.BC_Count; i++ )
            {
                // Zero counters are skipped. The share is counter / (0.01 × total), so 250 of 1000
                // instructions shows 25.00%, and Substring(3) drops the first three characters of
                // the counter's enum name.
                if ( globals.g_bigCounters[i] != 0 )
                    summary.AppendLine( String.Format( "{0,14:d} {1,7:f2}% {2}", globals.g_bigCounters[i],
                        globals.g_bigCounters[i] / (0.01 * globals.g_instructionCount), ((BigCounters)i).ToString().Substring( 3 ) ) );
            }
            summary.Append( memory.DumpMemAccessMapString( globals ) );


            View view = new View( this, Parent );
            view.ViewName = "CPU Trace";
            view.SetWindowText();
            view.IsAnchorView = true;
            view.Controls.Add( RawView.TextPanel( summary.ToString() ) );
            ViewList.Add( view );
            view.Show();
        }

        public override void SaveDocument( string fileName )
        {
            ThreadDoc.WriteWords( fileName, GetRawData() );
            IsDirty = false;
        }
    }
}
