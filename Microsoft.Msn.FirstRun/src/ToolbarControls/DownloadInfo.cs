/*
 * Keeps a message text and a status text, and raises PropertyChanged with the property's name
 * after each assignment so that a view can show the new values. Dispose clears the subscriber
 * list.
 */
using System;
using System.ComponentModel;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// The texts of a progress display: a message and a status. Listeners are told when either
    /// changes.
    /// </summary>
    public class DownloadInfo : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Both texts start empty rather than null, so a view that reads them before the first set
        /// shows blank text.
        /// </summary>
        private string msgText = string.Empty;
        private string statusText = string.Empty;

        #endregion Fields

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        public string MsgText
        {
            get { return msgText; }
            set
            {
                msgText = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged( "MsgText" );
            }
        }

        public string StatusText
        {
            get { return statusText; }
            set
            {
                statusText = value;
                OnPropertyChanged( "StatusText" );
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Drops the listeners; later changes tell no one.
        /// </summary>
        public void Dispose( )
        {
            // Handlers added after this call are still notified.
            PropertyChanged = null;
        }

        private void OnPropertyChanged( string propertyName )
        {
            // Copying to a local means a Dispose between the check and the call cannot leave the
            // handler null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if ( handler != null )
            {
                handler( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        #endregion Methods
    }
}
