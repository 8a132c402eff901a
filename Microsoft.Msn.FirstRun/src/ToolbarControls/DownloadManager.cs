using System.Net;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Downloads content for the toolbar's applications.
    /// </summary>
    public sealed class DownloadManager
    {
        #region Fields

        private static DownloadManager instance = new DownloadManager( );

        #endregion Fields

        #region Properties

        public static DownloadManager Instance
        {
            get { return instance; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Downloads the request's Uri as text over HTTP. WebClient completes on the thread that
        /// started it, so a request made on the UI thread is processed there: its
        /// DownloadResponse is set to the text, or to null when the download failed, and its
        /// response processing delegate is called.
        /// </summary>
        public void DownloadContentOnDemand( DownloadRequest request )
        {
            WebClient webClient = new WebClient( );
            webClient.DownloadStringCompleted += ( sender, e ) =>
            {
                request.DownloadResponse = ( e.Error == null && !e.Cancelled ) ? e.Result : null;
                request.ResponseProcessingDelegate( request );
            };
            webClient.DownloadStringAsync( request.Uri );
        }

        #endregion Methods
    }
}
