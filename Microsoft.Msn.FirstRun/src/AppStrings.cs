/*
 * Holds one lazily filled table of localized strings, shared through Instance, for the current
 * App.Locale. GetString returns an empty string while the locale is unknown and loads the table on
 * its first call after that. The table is never reloaded, so a later change of locale does not
 * change the strings returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Msn.FirstRun
{
    public class AppStrings
    {
        #region Constants

        private const string AppStringBase = "appStrings/appstrings_";
        private const string IdAttribute = "Id";
        private const string StringElement = "String";

        #endregion

        #region Private Fields

        private static AppStrings instance = new AppStrings( );
        /// <summary>
        /// Volatile so the unlocked check in GetString sees the write made inside the lock. It is
        /// set only after ReadAppStrings returns, so a parse exception leaves it false and the next
        /// call tries again.
        /// </summary>
        private volatile bool initialized;
        private object lockObj = new object( );
        private Dictionary<string, string> stringTable = new Dictionary<string, string>( );

        #endregion

        #region Constructors

        private AppStrings( )
        {
        }

        #endregion

        #region Properties

        internal static AppStrings Instance { get { return instance; } }

        #endregion

        #region Methods

        internal string GetString( string key )
        {
            if ( string.IsNullOrEmpty( App.Locale ) )
            {
                return string.Empty;
            }

            if ( string.IsNullOrEmpty( key ) )
            {
                throw new System.ArgumentNullException( );
            }

            if ( !initialized )
            {
                lock ( lockObj )
                {
                    if ( !initialized )
                    {
                        ReadAppStrings( );

                        initialized = true;
                    }
                }
            }

            string retVal;
            // A missing key leaves retVal null, so unknown keys return null rather than an empty
            // string.
            stringTable.TryGetValue( key, out retVal );

            return retVal;
        }

        private void ReadAppStrings( )
        {
            stringTable.Clear( );

            // For locale "en-us" this builds "appStrings/appstrings_en-us.xml".
            string fileName = AppStringBase + App.Locale + ".xml";
            string appStrings = App.ResourceMgr.GetTextFile( fileName );
            
            if ( appStrings != null )
            {
                XDocument xmlDoc = XDocument.Parse( appStrings );
                XNamespace ns = "http://schemas.microsoft.com/wix/2006/localization";

                // Descendants matches String elements at any depth in that namespace only. A
                // repeated Id keeps the last value.
                foreach ( XElement element in xmlDoc.Descendants( ns + StringElement ) )
                {
                    stringTable[ element.Attribute( IdAttribute ).Value ] = element.Value;
                }
            }
        }

        #endregion
    }
}
