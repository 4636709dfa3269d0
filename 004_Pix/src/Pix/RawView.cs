using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Pix
{
    /// <summary>
    /// The document's raw 32-bit words in hexadecimal as the console wrote them (big-endian), eight to a line after the word offset.
    /// </summary>
    public class RawView : View
    {
        public RawView( PixDoc doc, MainWindow parent ) : base( doc, parent )
        {
            StringBuilder dump = new StringBuilder();
            uint[] words = doc.GetRawData();
            for ( int i = 0; i < words.Length; i++ )
            {
                if ( i % 8 == 0 )
                    dump.AppendFormat( i == 0 ? "{0:x8}:" : "\r\n{0:x8}:", i );
                dump.AppendFormat( " {0:x8}", OpcodeInfo.EndianSwap( words[i] ) );
            }

            Controls.Add( TextPanel( dump.ToString() ) );

            ViewName = "Raw Data";
            SetWindowText();
        }

        /// <summary>
        /// A read-only, monospaced text box filling its view.
        /// </summary>
        internal static TextBox TextPanel( string contents )
        {
            TextBox text = new TextBox();
            text.Multiline = true;
            text.ReadOnly = true;
            text.WordWrap = false;
            text.ScrollBars = ScrollBars.Both;
            text.Font = new Font( FontFamily.GenericMonospace, 9 );
            text.Dock = DockStyle.Fill;
            text.Text = contents;
            return text;
        }
    }
}
