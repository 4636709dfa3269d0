/*
 * Manages a debug session with one or two consoles through XDevkit. Connect opens the default
 * console with a "PIX" connection and a standard connection, and hooks text and standard
 * notifications. The notification handlers set the response, length and reboot flags that callers
 * read. ConnectPixie picks an analysis console, which may be the same object as the main one, and
 * AddPixieConnection then opens a "pixie" connection on it. Handles are zeroed when closed, and
 * most send and receive calls test for zero before using one. Most members take lock(this) so
 * calls on the shared handles do not interleave.
 */
using System.Runtime.InteropServices;

using System;
using XDevkit;
using System.IO;

namespace Pix
{
    public class ConsoleConnection
    {
        /// <summary>
        /// Connection handles returned by OpenConnection, where 0 means not open; Disconnect and
        /// RebootAnalysis reset them to 0 after closing.
        /// </summary>
        private uint _PixConnection;
        private uint _StdConnection;
        private uint _PixieConnection;

        private XboxManager _XboxManager;
        private XboxConsole _XboxConsole;
        /// <summary>
        /// Console used by the pixie connection; ConnectPixie may set it to the very object in
        /// _XboxConsole, and DisconnectPixie tests for that case so it does not release the shared
        /// COM object.
        /// </summary>
        private XboxConsole _AnalysisConsole;
        
        [CLSCompliant( false )]
        public XboxConsole Console
        {
            get { return _XboxConsole; }
        }

    [CLSCompliant( false )]
    public XboxConsole AnalysisConsole
    {
        get { return _AnalysisConsole; }
        set { _AnalysisConsole = value; }
    }        
        /// <summary>
        /// The delegates are kept in fields so the same instances can be unsubscribed in
        /// RebootAnalysis and Disconnect, and so the text handler can be reused for the analysis
        /// console.
        /// </summary>
        private XboxEvents_OnTextNotifyEventHandler _TextNotifyHandler = null;
        private XboxEvents_OnStdNotifyEventHandler _StandardNotifyHandler = null;

        private bool _IsConnected;
        public bool IsConnected
        {
            get { return _IsConnected; }
        }
        /// <summary>
        /// Set true when a notification from source "PIX" arrives; the public setter lets callers
        /// reset it, and RebootAnalysis and Disconnect clear it.
        /// </summary>
        private bool _GotResponse;
        public bool GotResponse
        {
            get { return _GotResponse; }
            set { _GotResponse = value; }
        }

        /// <summary>
        /// Set true together with _PixieLength when a notification from source "PIXGUI" arrives.
        /// </summary>
        private bool _GotPixieResponse;
        public bool GotPixieResponse
        {
            get { return _GotPixieResponse; }
            set { _GotPixieResponse = value; }
        }

        /// <summary>
        /// Parsed from the PIXGUI notification text by int.Parse, which throws inside the handler
        /// if the text is not an integer.
        /// </summary>
        private int _PixieLength;
        public int PixieLength
        {
            get { return _PixieLength; }
        }

        /// <summary>
        /// Set by OnNotify when the console reports a title reboot; in this class only the
        /// constructor sets it to false.
        /// </summary>
        private bool _IsRebooted;
        public bool IsRebooted
        {
            get { return _IsRebooted; }
        }
        
        private MainWindow _Parent;

        public ConsoleConnection( MainWindow parent )
        {
            _Parent = parent;
            _IsConnected = false;
            _GotResponse = false;
            _GotPixieResponse = false;
            _IsRebooted = false;
            _PixConnection = 0;
            _StdConnection = 0;
            _PixieConnection = 0;
            _AnalysisConsole = null;
        }

        /// <summary>
        /// Connects to the default console unless connected: opens the PIX and standard connections and
        /// subscribes the console's notifications. False when the console cannot be reached.
        /// </summary>
        public bool Connect()
        {
            // Returns early when already connected, so a second call opens no further connections.
            if ( _IsConnected ) return true;
            string name = string.Empty;
            try
            {
                // The manager is created once and kept across reconnects. If creating it or
                // reading DefaultConsole throws, name is still empty, and the CannotConnect status
                // gets an empty name.
                if ( _XboxManager == null ) _XboxManager = new XboxManagerClass();
                name = _XboxManager.DefaultConsole;
                _Parent.SetConnectionStatus( MainWindow.StatusMessage.Connecting, name );
                lock( this )
                {
                    // _IsConnected becomes true only after the console, both connections and both
                    // subscriptions succeed; a throw at any step leaves it false.
                    _XboxConsole = _XboxManager.OpenConsole( name );
                    _PixConnection = _XboxConsole.OpenConnection( "PIX" );
                    // A null name opens the standard connection, which SendGenericTextCommand and
                    // ReceiveGenericBinary use.
                    _StdConnection = _XboxConsole.OpenConnection( null );
                    _TextNotifyHandler = new XboxEvents_OnTextNotifyEventHandler( xboxConsole_OnTextNotify );
                    _StandardNotifyHandler = new XboxEvents_OnStdNotifyEventHandler( OnNotify );
                    _XboxConsole.OnTextNotify += _TextNotifyHandler;
                    _XboxConsole.OnStdNotify += _StandardNotifyHandler;
                    _IsConnected = true;
                }
            }
            catch ( Exception )
            {
                // Disconnect tests each handle against 0 and the console against null, so it
                // closes only what was opened before the throw. Its finally sets the Clear status,
                // and the next line then overrides that with CannotConnect.
                Disconnect();
                _Parent.SetConnectionStatus( MainWindow.StatusMessage.CannotConnect, name );
                return false;
            }
            // The window's target name is updated only on success.
            _Parent.XboxTarget = name;
            _Parent.SetConnectionStatus( MainWindow.StatusMessage.Connected, name );
            return true;
        }

        /// <summary>
        /// Picks the console Pixie runs on: the analysis target (-a) or else the connected console.
        /// </summary>
        public bool ConnectPixie()
        {
            // With no analysis target, the pixie side shares the main console object. Otherwise a
            // separate console is opened, either on the first call or when the current one is the
            // main console. It gets the same text handler, so its PIXGUI notifications reach
            // xboxConsole_OnTextNotify.
            lock( this )
            {
                try
                {
                    if ( _Parent.AnalysisTarget == string.Empty )
                        _AnalysisConsole = _XboxConsole;
                    else if ( _AnalysisConsole == null || _AnalysisConsole == _XboxConsole )
                    {
                        _AnalysisConsole = _XboxManager.OpenConsole( _Parent.AnalysisTarget );
                        _AnalysisConsole.OnTextNotify += _TextNotifyHandler;
                    }
                }
                catch ( Exception )
                {
                    // Clearing the field on failure makes the next call try to open the console
                    // again.
                    _AnalysisConsole = null;
                    return false;
                }
            }
            // False when the chosen console is null, for example with no analysis target and no
            // main console yet.
            return _AnalysisConsole != null;
        }

        public void DisconnectPixie()
        {
            // For a shared console, only the pixie handle is closed and the COM object stays live
            // for the main connections. The handle is copied and zeroed first, so the field reads
            // 0 even if CloseConnection throws.
            if ( _AnalysisConsole == _XboxConsole )
            {
                uint pixieConnection = _PixieConnection;
                _PixieConnection = 0;
                if ( pixieConnection != 0 && _AnalysisConsole != null )
                    _AnalysisConsole.CloseConnection( pixieConnection );
                return;
            }

            if ( _AnalysisConsole != null )
            {
                try
                {
                    // For a separate console, the handle is closed first. The loop then calls
                    // ReleaseComObject until the count reaches 0, so the runtime wrapper drops all
                    // of its references before the field is cleared.
                    if ( _PixieConnection != 0 )
                    {
                        _AnalysisConsole.CloseConnection( _PixieConnection );
                        _PixieConnection = 0;
                    }
                    while ( Marshal.IsComObject( _AnalysisConsole ) && Marshal.ReleaseComObject( _AnalysisConsole ) > 0 ) ;
                    
                    _AnalysisConsole = null;
                }
                catch(Exception e)
                {
                    // Only exceptions whose exact type is Exception or SystemException are
                    // rethrown. Derived types such as COMException are swallowed, leaving the
                    // fields as they were at the throw.
                    if (e.GetType() == typeof(Exception) || e.GetType() == typeof(SystemException))
                        throw e;
                }
            }
        }

        [CLSCompliant( false )]
        public bool RebootAnalysis( string one, string two, string three, XboxRebootFlags flags )
        {            
            // Closes the main PIX and standard handles, unhooks both events and clears the
            // connected and response flags. It then closes the pixie handle and reboots the
            // analysis console with the given arguments. Afterwards IsConnected is false, so a
            // later Connect opens the console and its connections again.
            lock( this )
            {
                try
                {
                    // Returns false only when there is no main console. With no analysis console,
                    // the main side is still torn down, nothing reboots, and the result is true.
                    if ( ( _XboxConsole ) != null )
                    {
                        if ( _PixConnection != 0 )
                        {
                            _XboxConsole.CloseConnection( _PixConnection );
                            _PixConnection = 0;
                        }

                        if ( _StdConnection != 0 )
                        {
                            _XboxConsole.CloseConnection( _StdConnection );
                            _StdConnection = 0;
                        }

                        _XboxConsole.OnTextNotify -= _TextNotifyHandler;
                        _XboxConsole.OnStdNotify -= _StandardNotifyHandler;
                        _IsConnected = false;
                        _GotResponse = false;
                        _GotPixieResponse = false;

                        //Reboot the analysis connection.
                        if ( _AnalysisConsole != null )
                        {
                            //Remove the old pixie connection when rebooting
                            if (_PixieConnection != 0 )
                            {
                                _AnalysisConsole.CloseConnection( _PixieConnection );
                                _PixieConnection = 0;
                            }
                            _AnalysisConsole.Reboot( one, two, three, flags );
                        }
                    }
                    else
                        return false;
                }
                catch(Exception e)
                {
                    // Same rethrow rule as DisconnectPixie; a swallowed exception still leads to a
                    // true result.
                    if(e.GetType() == typeof(Exception) || e.GetType() == typeof(SystemException))
					 throw e;   
                }
            }
            return true;
        }

        /// <summary>
        /// Runs outside lock(this) and only sets fields; notifications from any other source are
        /// ignored.
        /// </summary>
        private void xboxConsole_OnTextNotify( string Source, string Notification )
        {
            if ( Source == "PIX" )
            {
                //Pix response
                _GotResponse = true;
            }
            else if ( Source == "PIXGUI" )
            {
                // The length is stored before the flag is raised, so a caller that sees the flag
                // reads the new length.
                _PixieLength = int.Parse( Notification );
                _GotPixieResponse = true;
            }
        }

        /// <summary>
        /// Sets IsRebooted when an ExecStateChange event reports RebootingTitle. On every path the
        /// event info object is then released by looping ReleaseComObject until its count is 0.
        /// </summary>
        private void OnNotify( XboxDebugEventType Event, IXboxEventInfo eventInfo )
        {
            //This lets us know a reboot just occured
            if ( Event == XboxDebugEventType.ExecStateChange )
                if ( eventInfo.Info.ExecState == XboxExecutionState.RebootingTitle )
                    _IsRebooted = true;
            do {}
            while ( Marshal.IsComObject( eventInfo ) && 0 != Marshal.ReleaseComObject( eventInfo ) );
        }

        /// <summary>
        /// Returns an empty response without calling the console when the PIX handle is 0, for
        /// example after Disconnect or RebootAnalysis.
        /// </summary>
        public void SendTextCommand( string cmd, out string response )
        {
            lock( this )
            {
                if ( _PixConnection != 0 )
                    _XboxConsole.SendTextCommand( _PixConnection, cmd, out response );
                else
                    response = String.Empty;
            }
        }

        /// <summary>
        /// Same pattern on the analysis console's pixie handle, which AddPixieConnection must have
        /// opened.
        /// </summary>
        public void SendPixieCommand( string cmd, out string response )
        {
            lock( this )
            {
                if ( _PixieConnection != 0 )
                    _AnalysisConsole.SendTextCommand( _PixieConnection, cmd, out response );
                else
                    response = String.Empty;
            }
        }

        /// <summary>
        /// Sends nothing when the pixie handle is 0.
        /// </summary>
        [CLSCompliant( false )]
        public void SendPixieBinary( byte[] data, uint count )
        {
            lock( this )
            {
                if ( _PixieConnection != 0 )
                    _AnalysisConsole.SendBinary( _PixieConnection, data, count );
            }
        }

        [CLSCompliant( false )]
        public void ReceivePixieBinary( byte[] data, uint count )
        {
            // The received count is not passed back to the caller, and the buffer is filled in
            // place. An OutOfMemoryException shows the localized PixieDataOOM error, and the
            // method then returns normally.
            uint bytesReceived;
            lock( this )
            {
                try
                {
                    if ( _PixieConnection != 0 )
                        _AnalysisConsole.ReceiveBinary( _PixieConnection, data, count, out bytesReceived );
                }
                catch( OutOfMemoryException )
                {
                    PixMessageBox.Error( Loc.Get( "PixieDataOOM" ), String.Empty );
                }
            }
        }

        /// <summary>
        /// Uses the standard handle without a zero check, so it relies on a successful Connect.
        /// </summary>
        public void SendGenericTextCommand( string cmd, out string response )
        {
            lock( this )
            {
                _XboxConsole.SendTextCommand( _StdConnection, cmd, out response );
            }
        }
        
        public void ReceiveFile( string filename1, string filename2 )
        {
            lock( this )
            {
                _XboxConsole.ReceiveFile( filename1, filename2 );
            }
        }

        /// <summary>
        /// Reads the whole file with one ReadFileBytes call sized by the console's reported Size
        /// cast to uint. The buffer is then wrapped in a read-only MemoryStream.
        /// </summary>
        public Stream OpenRead( string filename )
        {
            lock( this )
            {
                IXboxFile file = _XboxConsole.GetFileObject( filename );
                uint fileSize = ( uint ) ( file.Size );
                byte[] data = new byte[ fileSize ];
                uint bytesReceived;
                _XboxConsole.ReadFileBytes( filename, 0, fileSize, data, out bytesReceived );

                //We'll just trust the 360 to give us fileSize bytes.

                return new MemoryStream( data, false );
            }
        }

        [CLSCompliant( false )]
        public void ReceiveBinary( byte[] data, uint count, out uint bytesReceived )
        {
            lock( this )
            {
                // Reports 0 bytes when the PIX handle is closed.
                if ( _PixConnection != 0 )
                    _XboxConsole.ReceiveBinary( _PixConnection, data, count, out bytesReceived );
                else
                    bytesReceived = 0;
            }
        }

        /// <summary>
        /// Reads from the standard handle with no zero check, unlike ReceiveBinary.
        /// </summary>
        [CLSCompliant( false )]
        public void ReceiveGenericBinary( byte[] data, uint count, out uint bytesReceived )
        {
            lock( this )
            {
                _XboxConsole.ReceiveBinary( _StdConnection, data, count, out bytesReceived );
            }
        }
               
        public void SendFile( string filename1, string filename2)
        {
            lock( this )
            {
                _XboxConsole.SendFile( filename1, filename2 );
            }
        }

        /// <summary>
        /// Targets the analysis console set by ConnectPixie, while the other file calls target the
        /// main console.
        /// </summary>
        public void SendFileAnalysis( string filename1, string filename2 )
        {
            lock( this )
            {
                _AnalysisConsole.SendFile( filename1, filename2 );
            }
        }
              
        public void DeleteFile( string filename )
        {
            lock( this )
            {
                _XboxConsole.DeleteFile( filename );
            }
        }

        /// <summary>
        /// The handle is tested before the lock is taken, so an open connection returns true at
        /// once. Otherwise a "pixie" connection is opened on the analysis console.
        /// </summary>
        public bool AddPixieConnection()
        {
            if ( _PixieConnection != 0 ) return true;
            lock( this )
            {
                try
                {
                    _PixieConnection = _AnalysisConsole.OpenConnection( "pixie" );
                }
                catch(Exception e)
                {
                    // Exact Exception or SystemException types are rethrown; any other failure
                    // makes the result false.
                    if(e.GetType() == typeof(Exception) || e.GetType() == typeof(SystemException))
                      throw e;
                    return false;
                }
            }
            return true;
        }

        public void Disconnect()
        {
            try
            {
                lock ( this )
                {
                    // The pixie side is torn down first because DisconnectPixie compares against
                    // _XboxConsole to spot a shared console. If that field were nulled first, a
                    // shared console would be released as if it were separate.
                    if ( _AnalysisConsole != null )
                        DisconnectPixie();

                    if ( _XboxConsole != null )
                    {
                        if ( _PixConnection != 0 )
                        {
                            _XboxConsole.CloseConnection( _PixConnection );
                            _PixConnection = 0;
                        }

                        if ( _StdConnection != 0 )
                        {
                            _XboxConsole.CloseConnection( _StdConnection );
                            _StdConnection = 0;
                        }

                        // Handlers are removed before the release loop; once the loop finishes,
                        // the wrapper holds no references and the field is cleared.
                        _XboxConsole.OnTextNotify -= _TextNotifyHandler;
                        _XboxConsole.OnStdNotify -= _StandardNotifyHandler;
                        while ( Marshal.IsComObject( _XboxConsole ) && Marshal.ReleaseComObject( _XboxConsole ) > 0 ) ;
                        _XboxConsole = null;
                    }

                    _IsConnected = false;
                    _GotResponse = false;
		    _GotPixieResponse = false;
                }
            }
            catch(Exception e)
            {
                // Same rethrow rule as DisconnectPixie; in either case the finally clears the
                // status line.
                if(e.GetType() == typeof(Exception) || e.GetType() == typeof(SystemException))
		  throw e;
            }
            finally // always bump status line down when you close the connection...
            {
                _Parent.SetConnectionStatus(MainWindow.StatusMessage.Clear, string.Empty);
            }
        }
        }
}
