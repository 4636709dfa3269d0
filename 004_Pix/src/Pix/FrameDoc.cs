namespace Pix
{
    /// <summary>
    /// A single-frame timing capture: a two-word header (0x1A000002 as read), then the frame's opcodes, shown by a FrameView.
    /// </summary>
    public class FrameDoc : PixDoc
    {
        public FrameDoc( MainWindow mainWin ) : base( mainWin )
        {
        }

        public override void OpenDocument( string fileName )
        {
            SetRawData( ThreadDoc.ReadWords( fileName ) );
            CreateFrameView();
        }

        public override void SaveDocument( string fileName )
        {
            ThreadDoc.WriteWords( fileName, GetRawData() );
            IsDirty = false;
        }
    }
}
