using System.ComponentModel;
using System.Windows.Controls;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.FirstRun
{
    /// <summary>
    /// The progress page of the first-run panel: App.DownloadStatus's message and status, shown as
    /// they change. FadeOut ends the page once configuration is complete.
    /// </summary>
    [System.CLSCompliantAttribute( false )]
    public partial class DownloadPage : UserControl
    {
        public DownloadPage( )
        {
            InitializeComponent( );

            App.DownloadStatus.PropertyChanged += DownloadStatus_PropertyChanged;
            ShowStatus( App.DownloadStatus );
        }

        private void DownloadStatus_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            ShowStatus( ( DownloadInfo )sender );
        }

        private void ShowStatus( DownloadInfo status )
        {
            MsgText.Text = status.MsgText;
            StatusText.Text = status.StatusText;
        }
    }
}
