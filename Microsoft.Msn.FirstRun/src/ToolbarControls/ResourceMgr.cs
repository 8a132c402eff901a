using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// An application's resource files (strings, images) below its resource folder: from its
    /// storage when present there, so that an update can replace them, else from its assembly.
    /// </summary>
    [System.CLSCompliantAttribute( false )]
    public class ResourceMgr
    {
        #region Fields

        private Storage storage;
        private string resourcePath;
        private string assemblyName;

        #endregion Fields

        #region Constructors

        /// <param name="storage">The application's storage.</param>
        /// <param name="resourcePath">The resource folder, in storage and in the assembly.</param>
        /// <param name="assemblyName">The assembly that carries the resources.</param>
        /// <param name="appName">The application the resources belong to.</param>
        /// <param name="remoteResourceUrl">Not used: resources come from storage or the assembly.</param>
        /// <param name="reserved">Not used.</param>
        public ResourceMgr( Storage storage, string resourcePath, string assemblyName, string appName, string remoteResourceUrl, object reserved )
        {
            this.storage = storage;
            this.resourcePath = resourcePath;
            this.assemblyName = assemblyName;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The text of a resource file, for example "appStrings/appstrings_en-us.xml", or null when
        /// there is no such file.
        /// </summary>
        public string GetTextFile( string path )
        {
            Stream stream = OpenResource( path );
            if ( stream == null )
            {
                return null;
            }

            using ( StreamReader reader = new StreamReader( stream ) )
            {
                return reader.ReadToEnd( );
            }
        }

        /// <summary>
        /// An image resource, for example "images/en-us.png", or null when there is no such file.
        /// </summary>
        public ImageSource GetImageFile( string path )
        {
            Stream stream = OpenResource( path );
            if ( stream == null )
            {
                return null;
            }

            using ( stream )
            {
                BitmapImage image = new BitmapImage( );
                image.SetSource( stream );
                return image;
            }
        }

        private Stream OpenResource( string path )
        {
            Stream stream = storage.OpenRead( resourcePath + "\\" + path.Replace( '/', '\\' ) );
            if ( stream == null )
            {
                StreamResourceInfo resource = Application.GetResourceStream( new Uri( "/" + assemblyName + ";component/" + resourcePath + "/" + path, UriKind.Relative ) );
                if ( resource != null )
                {
                    stream = resource.Stream;
                }
            }

            return stream;
        }

        #endregion Methods
    }
}
