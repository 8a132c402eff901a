using System.IO;
using PlatformExtension;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Files of an application's own platform storage.
    /// </summary>
    [System.CLSCompliantAttribute( false )]
    public class Storage
    {
        #region Fields

        private PlatformStorageFile storageFile;

        #endregion Fields

        #region Constructors

        public Storage( PlatformStorageFile storageFile )
        {
            this.storageFile = storageFile;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Opens a file for reading, or gives null when the storage does not have it. The path
        /// uses backslashes.
        /// </summary>
        public Stream OpenRead( string path )
        {
            if ( !storageFile.FileExists( path ) )
            {
                return null;
            }

            return storageFile.OpenFile( path, FileMode.Open, FileAccess.Read );
        }

        #endregion Methods
    }
}
