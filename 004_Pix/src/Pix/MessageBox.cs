/*
 * Shows user dialogs with titles cached from a ResourceManager and an optional MainWindow owner.
 * Each method called off the owner's thread re-enters itself there through Invoke. If the owner
 * has ScriptEnabled, no dialog is shown: OK returns, Error and Warning write to the owner's error
 * log, and the yes/no dialogs return the caller's scriptDefault. When the _NTROOT environment
 * variable exists, Error and Warning add moreInfo after a blank line.
 */
using System;
using System.Resources;
using System.Windows.Forms;

namespace Pix
{
    public sealed class PixMessageBox
    {
        // The string used for names and dialog titles.
        private static string _ExecutableName;
        private static string _ExecutableError;
        private static string _ExecutableWarning;

        // The property to be set before any of these are called
        private static ResourceManager _StringResources;
        /// <summary>
        /// The setter caches the three title strings, so it must run before any dialog is shown; a
        /// null value throws inside the setter.
        /// </summary>
        public static ResourceManager StringResources
        {
            get { return _StringResources; }
            set
            {
                _StringResources = value;
                // OK and the yes/no dialogs use the ExecutableName title, Error uses
                // ExecutableError and Warning uses ExecutableWarning.
                _ExecutableName = _StringResources.GetString( "ExecutableName" );
                _ExecutableError = _StringResources.GetString( "ExecutableError" );
                _ExecutableWarning = _StringResources.GetString( "ExecutableWarning" );
            }
        }

        private static MainWindow _Owner = null;
        public static MainWindow Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }

        /// <summary>
        /// The private constructor means only the static members are used.
        /// </summary>
        private PixMessageBox()
        {
        }

        // OK to display this info to the user.
        public static void OK( string message )
        {
            // Invoke blocks until OK has run on the owner's thread, where InvokeRequired is false
            // and the dialog branch runs.
            if ( _Owner != null && _Owner.InvokeRequired )
                _Owner.Invoke( new OneStringDelegate( OK ), new object[] { message } );
            else
            {
                if ( _Owner != null && _Owner.ScriptEnabled )
                    return;

                MessageBox.Show( _Owner, message, _ExecutableName, MessageBoxButtons.OK );
            }
        }

        // Failed on my behalf
        public static void Error( string message, string moreInfo )
        {
            if ( _Owner != null && _Owner.InvokeRequired )
            {
                _Owner.Invoke( new TwoStringDelegate( Error ), new object[] { message, moreInfo } );
                return;
            }
            if ( _Owner != null && _Owner.ScriptEnabled )
            {
                // Only the variable's presence is tested, not its value. For example, message "A"
                // with moreInfo "B" becomes "A\n\nB" when the variable is set and "A" when it is
                // not.
                if ( Environment.GetEnvironmentVariable( "_NTROOT" ) != null )
                    _Owner.LogError( message + "\n\n" + moreInfo );
                else
                    _Owner.LogError( message );
                return;
            }
            if ( Environment.GetEnvironmentVariable( "_NTROOT" ) != null )
            {
                MessageBox.Show( _Owner, message + "\n\n" + moreInfo, _ExecutableError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
            }
            else
            {
                MessageBox.Show( _Owner, message, _ExecutableError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
            }
        }

        // Something bad happened, show a warning (could block user).
        // There might also be some more information as to what happened.
        public static void Warning( string message, string moreInfo )
        {
            // Same flow as Error, but with the warning title.
            if ( _Owner != null && _Owner.InvokeRequired )
            {
                _Owner.Invoke( new TwoStringDelegate( Warning ), new object[] { message, moreInfo } );
                return;
            }
            if ( _Owner != null && _Owner.ScriptEnabled )
            {
                if ( Environment.GetEnvironmentVariable( "_NTROOT" ) != null )
                    _Owner.LogError( message + "\n\n" + moreInfo );
                else
                    _Owner.LogError( message );
                return;
            }
            if ( Environment.GetEnvironmentVariable( "_NTROOT" ) != null )
            {
                MessageBox.Show( _Owner, message + "\n\n" + moreInfo, _ExecutableWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
            }
            else
            {
                MessageBox.Show( _Owner, message, _ExecutableWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
            }
        }

        // Generic yes/no/cancel dialog
        private delegate DialogResult ScriptDelegate( string str1, DialogResult dr );
        public static DialogResult YesNoCancel( string message, DialogResult scriptDefault )
        {
            // Invoke returns object, so the DialogResult from the owner-thread call is unboxed
            // here.
            if ( _Owner != null && _Owner.InvokeRequired )
                return ( DialogResult ) _Owner.Invoke( new ScriptDelegate( YesNoCancel ), new object[] { message, scriptDefault } );
            else
            {
                // In this branch InvokeRequired is already false, so the owner check in the Show
                // call passes _Owner, or null when no owner is set.
                if ( _Owner != null && _Owner.ScriptEnabled )
                    return scriptDefault;
                else
                    return MessageBox.Show( ( _Owner != null && _Owner.InvokeRequired ) ? null : _Owner, message, _ExecutableName, MessageBoxButtons.YesNoCancel );
            }
        }

        // Generic YES/NO dialog
        public static DialogResult YesNo( string message, DialogResult scriptDefault )
        {
            if ( _Owner != null && _Owner.InvokeRequired )
                return ( DialogResult ) _Owner.Invoke( new ScriptDelegate( YesNo ), new object[] { message, scriptDefault } );
            else
            {
                if ( _Owner != null && _Owner.ScriptEnabled )
                    return scriptDefault;
                else
                    return MessageBox.Show( ( _Owner != null && _Owner.InvokeRequired ) ? null : _Owner, message, _ExecutableName, MessageBoxButtons.YesNo );
            }
        }

        /// <summary>
        /// Delegate shapes that let Invoke call OK, Error and Warning back on the owner's thread.
        /// </summary>
        private delegate void OneStringDelegate( string str1 );
        private delegate void TwoStringDelegate( string str1, string str2 );
    }
}
