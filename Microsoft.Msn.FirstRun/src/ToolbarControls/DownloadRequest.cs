using System;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// How a download is to be trusted. WebKnownCA: a web server whose certificate, if any, is
    /// issued by a known authority.
    /// </summary>
    public enum DownloadType
    {
        WebKnownCA
    }

    /// <summary>
    /// Called with a download request when its response has arrived or the download has failed.
    /// </summary>
    public delegate void DownloadResponseProcessingDelegate( IDownloadRequest request );

    /// <summary>
    /// A download request as its response processing delegate sees it.
    /// </summary>
    public interface IDownloadRequest : IDisposable
    {
        /// <summary>
        /// The downloaded content, or null when the download failed.
        /// </summary>
        object DownloadResponse { get; }
    }

    /// <summary>
    /// A request for DownloadManager.DownloadContentOnDemand.
    /// </summary>
    public class DownloadRequest : IDownloadRequest
    {
        #region Fields

        private Uri uri;
        private DownloadResponseProcessingDelegate responseProcessingDelegate;

        #endregion Fields

        #region Constructors

        /// <param name="uri">What to download.</param>
        /// <param name="downloadType">Not used: DownloadManager trusts what WebClient trusts.</param>
        /// <param name="responseProcessingDelegate">Called when the response has arrived or the download has failed.</param>
        public DownloadRequest( Uri uri, DownloadType downloadType, DownloadResponseProcessingDelegate responseProcessingDelegate )
        {
            this.uri = uri;
            this.responseProcessingDelegate = responseProcessingDelegate;
        }

        #endregion Constructors

        #region Properties

        public Uri Uri
        {
            get { return uri; }
        }

        public DownloadResponseProcessingDelegate ResponseProcessingDelegate
        {
            get { return responseProcessingDelegate; }
        }

        public object DownloadResponse { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Drops the response.
        /// </summary>
        public void Dispose( )
        {
            DownloadResponse = null;
        }

        #endregion Methods
    }
}
