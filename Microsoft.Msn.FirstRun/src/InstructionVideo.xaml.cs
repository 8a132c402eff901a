/*
 * Shows the closing first-run panel, with a locale-specific logo, a localized tip and a fly-in
 * animation; when the toolbar video ends, it broadcasts false on App.FirstRunLoaded and reloads
 * applications for the component.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.FirstRun
{
    [System.CLSCompliantAttribute( false )]
    public partial class InstructionVideo : UserControl
    {
        public InstructionVideo( )
        {
            InitializeComponent( );

            // The path is built from App.Locale, so "en-us" gives "images/en-us.png"; App must
            // already have set its locale and ResourceMgr.
            string logoPath = "images/" + App.Locale + ".png";
            welcomeLogo.Source = App.ResourceMgr.GetImageFile( logoPath );

            // Load last wordings telling how to bring up toolbar
            TipMsg.Text = AppStrings.Instance.GetString( "TipMsg" );

            FlipButtonFlyIn.Begin( );

            Tracing.Instance.LogTrace( "TraceInfo", "FirstRun", "Video started" );
        }

        private void ToolbarVideo_Ended( object sender, EventArgs e )
        {
            if ( App.FirstRunLoaded != null )
            {
                App.FirstRunLoaded.RaiseEvent( ( int )BroadcastEventType.RetroactiveBroadcast, new object[ ] { false } );
                Tracing.Instance.LogTrace( "TraceInfo", "FirstRun", "ReloadApplications event fired for UI" );
                App.AppBaseCurrent.ReloadApplications( App.ComponentGuid );
            }
        }
    }
}
