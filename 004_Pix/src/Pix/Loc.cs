using System;
using System.Resources;

namespace Pix
{
    /// <summary>
    /// Static access to localized resources. Both getters return null until StringResources is set,
    /// and ResourceManager also returns null for a missing key.
    /// </summary>
    public class Loc
    {
        // This property has to be set before any calls to get.
        // Typically we use this on EntryPoint.
        private static ResourceManager _StringResources;
        public static ResourceManager StringResources
        {
            get { return _StringResources; }
            set { _StringResources = value; }
        }

        // returns a string.
        public static String Get( String message )
        {
            if ( _StringResources != null )
                return _StringResources.GetString( message );
            else
                return null;
        }

        // returns objects like images or icons.
        public static Object GetObject( String name )
        {
            if ( _StringResources != null )
                return _StringResources.GetObject( name );
            else
                return null;
        }
    }
}
