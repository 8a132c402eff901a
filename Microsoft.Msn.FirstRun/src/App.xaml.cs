/*
 * Runs the first-run component in two roles: the UI role, where CreateControl builds a sidebar
 * panel that shows download and configure progress and then an instruction video, and the task
 * role, where CreateTask downloads up to two config XML files, stores their entries and then
 * reloads applications. The native host calls the script-callable GetDownloadStatus and
 * GetConfigureStatus with progress from subscribed events. These write text into the shared
 * DownloadInfo and move the static Stage from DownLoad to Configure to Video. Reaching Video fades
 * out the DownloadPage, and FadeOut_Completed then either reloads applications or swaps in
 * InstructionVideo. Other classes read this state through static properties backed by the instance
 * saved in the constructor. Config downloads that fail or return no usable XML are retried on
 * DispatcherTimers, which the Destroy methods stop.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Browser;
using System.Globalization;
using System.Windows.Threading;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using PlatformExtension;

namespace Microsoft.Msn.FirstRun
{
    [System.CLSCompliantAttribute( false )]
    public partial class App : PlatformComponentBase
    {
        #region Fields

        /// <summary>
        /// Progress phases, stored as their int values in stage; the code only moves them forward,
        /// from DownLoad to Configure to Video.
        /// </summary>
        internal enum StageId { DownLoad, Configure, Video }
        /// <summary>
        /// Method names handed to Notify_Subscribe; they must match the ScriptableMember methods
        /// below, which the host invokes by name.
        /// </summary>
        internal const string DownloadEventHandler = "GetDownloadStatus";
        internal const string ConfigureEventHandler = "GetConfigureStatus";
        private const string LocalAssemblyName = "FirstRun";
        private const string AppName = "FirstRun";
        private const string ResourcePath = "Resources";
        private const string DistribXmlRegValue = "DistribXml";
        private const string InstanceXmlRegValue = "MSNTBAppConfigInstanceXml";
        /// <summary>
        /// Configure status that marks configuration as finished; every other configure status is
        /// shown as a percentage.
        /// </summary>
        private const int ConfigureCompleteInt = 1000;
        /// <summary>
        /// Retry schedule: the first five retries wait RetryFirstInterval seconds, and later ones
        /// wait RetrySecondInterval seconds (1800, that is 30 minutes).
        /// </summary>
        private const int MaxNumFirstRetries = 4;
        private const int RetryFirstInterval = 60;
        private const int RetrySecondInterval = 30 * 60;
        /// <summary>
        /// Set by the constructor; every static property below dereferences it, so they throw
        /// NullReferenceException until an App has been constructed.
        /// </summary>
        private static App appInstance;

        private int stage;
        private Guid componentGuid;
        private DownloadInfo downloadStatus;
        private Broadcaster firstRunLoadedEvent;
        private ManagedRemoteObject managedRemoteObject;
        private PlatformControlWrapper panelControl;
        private ResourceMgr resourceMgr;
        private Storage storage;
        private SystemInformation systemInfo;

        private string locale = string.Empty;
        /// <summary>
        /// True until CreateControl has run its one-time setup, and set back to true by
        /// DestroyControls; the handlers also use it to decide whether to show the error UI.
        /// </summary>
        private bool initialLoad = true;
        /// <summary>
        /// Each flag becomes true when its config XML has been stored, has no URL, or has a
        /// malformed URL; preconfiguration completes only once both are true.
        /// </summary>
        private bool distribConfigComplete;
        private bool instanceConfigComplete;
        /// <summary>
        /// Set when the system brand matches one of the listed codes; it decides whether the UI
        /// ends by reloading applications or by showing InstructionVideo.
        /// </summary>
        private bool hpbrand;
        private string distribConfigUrl;
        private string instanceConfigUrl;
        /// <summary>
        /// Failure counters that decide when the matching timer switches to the longer interval;
        /// nothing resets them.
        /// </summary>
        private int distribXmlRetryCount;
        private int instanceXmlRetryCount;
        private DispatcherTimer distribTimer;
        private DispatcherTimer instanceTimer;
        private DownloadPage downloadPageInstance;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Each construction overwrites appInstance, so the static properties reflect the most
        /// recently constructed App.
        /// </summary>
        public App( )
        {
            appInstance = this;
            InitializeComponent( );
        }

        #endregion Constructors

        #region Properties

        public string NodeName
        {
            get { return AppName; }
        }

        public override List<string> ResourceKeyList
        {
            get { return AppResourceKeys( "/FirstRun;component/App.xaml" ); }
        }

        /// <summary>
        /// Empty until CreateControl reads it from SystemInfo; GetDownloadStatus fills it lazily if
        /// it is still empty.
        /// </summary>
        internal static string Locale
        {
            get { return appInstance.locale; }
        }

        internal static Broadcaster FirstRunLoaded
        {
            get { return appInstance.firstRunLoadedEvent; }
        }

        /// <summary>
        /// Settable so other classes can change the phase; the value is the int form of StageId.
        /// </summary>
        internal static int Stage
        {
            get { return appInstance.stage; }
            set { appInstance.stage = value; }
        }

        internal static PlatformApplicationBase AppBaseCurrent
        {
            get { return PlatformApplicationBase.Current; }
        }

        internal static DownloadInfo DownloadStatus
        {
            get { return appInstance.downloadStatus; }
        }

        internal static Guid ComponentGuid
        {
            get { return appInstance.componentGuid; }
        }

        internal static Broadcaster FirstRunLoadedEvent
        {
            get { return appInstance.firstRunLoadedEvent; }
        }

        internal static ManagedRemoteObject ManagedRemoteObject
        {
            get { return appInstance.managedRemoteObject; }
        }

        internal static PlatformControlWrapper PanelControl
        {
            get { return appInstance.panelControl; }
        }

        internal static ResourceMgr ResourceMgr
        {
            get { return appInstance.resourceMgr; }
        }

        internal static Storage Storage
        {
            get { return appInstance.storage; }
        }

        internal static SystemInformation SystemInfo
        {
            get { return appInstance.systemInfo; }
        }

        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// Host callback for download progress: a negative status shows the error message, 100
        /// switches to the Configure stage, and any other value is shown as a percentage, so 42
        /// becomes "42%.".
        /// </summary>
        [ScriptableMember( )]
        public void GetDownloadStatus( int status )
        {
            try
            {
                Tracing.Instance.LogTrace( "TraceInfo", AppName, "Download Status: " + status.ToString( ) );
                // The host can call in before CreateControl has set the locale, so it is read on
                // demand here.
                if ( string.IsNullOrEmpty( locale ) )
                {
                    locale = SystemInfo.ReadAppIsolated( "locale" );
                }

                if ( status < 0 )
                {
                    string message = AppStrings.Instance.GetString( "DownloadError" );
                    DownloadStatus.MsgText = message;
                    DownloadStatus.StatusText = " ";
                    Tracing.Instance.LogTrace( "TraceInfo", AppName, "Download Error " );
                }
                else if ( status == 100 )
                {
                    DownloadStatus.StatusText = "100%.";
                    DownloadStatus.MsgText = AppStrings.Instance.GetString( "ConfigureMsg" );
                    DownloadStatus.StatusText = " ";
                    // Switching to Configure here means the first GetConfigureStatus call finds
                    // the stage already set.
                    Stage = ( int )StageId.Configure;
                    Tracing.Instance.LogTrace( "TraceInfo", AppName, "Configure animation started" );
                }
                else
                {
                    DownloadStatus.MsgText = AppStrings.Instance.GetString( "DownloadMsg" );
                    DownloadStatus.StatusText = status.ToString( CultureInfo.CurrentCulture ) + "%.";
                }

            }
            catch ( Exception ex )
            {
                Tracing.Instance.LogTrace( "TraceInfo", AppName, "GetDownloadStatus Failure: Type = " + ex.GetType( ).ToString( ) + "; Message = " + ex.Message + "; Stack = " + ex.StackTrace );

                // Before CreateControl has run its setup, the failure is only logged; in both
                // cases the exception is rethrown so the host sees it.
                if ( !initialLoad )
                {
                    PlatformApplicationBase.ShowCatUi( ex );
                }

                throw;
            }
        }

        /// <summary>
        /// Host callback for configure progress; ConfigureCompleteInt (1000) ends configuration and
        /// starts the fade-out, and any other value is shown as a percentage.
        /// </summary>
        [ScriptableMember( )]
        public void GetConfigureStatus(int status)
        {
            try
            {
                // Once Video is reached, late or repeated notifications are ignored, so the
                // fade-out is started only once.
                if (Stage == (int)StageId.Video)
                {
                    return;
                }

                Tracing.Instance.LogTrace("TraceInfo", AppName, "Configure Status: " + status.ToString());
                // Configure progress can arrive before download reports 100, so the stage and
                // message are switched here as well.
                if( Stage != ( int )StageId.Configure )
                {
                    Stage = ( int )StageId.Configure;
                    DownloadStatus.MsgText = AppStrings.Instance.GetString("ConfigureMsg");
                }

                if ( status == ConfigureCompleteInt )
                {
                    Stage = ( int )StageId.Video;
                    DownloadStatus.StatusText = "100%.";
                    // Uses the DownloadPage that CreateControl created for the sidebar; the fade's
                    // Completed handler, FadeOut_Completed, decides what comes next.
                    downloadPageInstance.FadeOut.Begin(); 
                }
                else
                {
                    DownloadStatus.MsgText = AppStrings.Instance.GetString("ConfigureMsg");
                    DownloadStatus.StatusText = status.ToString(CultureInfo.CurrentCulture) + "%.";
                }
            }
            catch (Exception ex)
            {
                Tracing.Instance.LogTrace("TraceInfo", AppName, "GetConfigureStatus Failure: Type = " + ex.GetType().ToString() + "; Message = " + ex.Message + "; Stack = " + ex.StackTrace);

                if (!initialLoad)
                {
                    PlatformApplicationBase.ShowCatUi(ex);
                }

                throw;
            }
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Returns the sidebar panel; for any other control type it builds nothing and returns the
        /// panel built last, which is null before the first sidebar request.
        /// </summary>
        public override FrameworkElement CreateControl( ControlType type, Dictionary<string, string> data, Guid componentId, int id )
        {
            Tracing.Instance.LogTrace( "TraceInfo", AppName, "CreateControl called, initLoad = " + initialLoad.ToString( ) );

            // One-time setup per load: the helper objects, brand and locale, event subscriptions
            // and the FirstRunLoaded broadcaster; DestroyControls resets initialLoad so this runs
            // again.
            if ( initialLoad )
            {
                componentGuid = componentId;

                downloadStatus = new DownloadInfo( );
                systemInfo = new SystemInformation( componentId );
                PlatformStorageFile storageFile = new PlatformStorageFile( componentId );
                storage = new Storage( storageFile );

                // Initializes ResourceMgr with FirstRun resources
                resourceMgr = new ResourceMgr( storage, ResourcePath, LocalAssemblyName, AppName, string.Empty, null );

                if ( SystemInfo != null )
                {
                    string brand = SystemInfo.Brand;

                    if ( !string.IsNullOrEmpty( brand ) )
                    {
                        // ToLower makes the comparison case-insensitive, and a match on any of the
                        // eight codes sets hpbrand.
                        if ( brand.ToLower( ) == "cpd" || brand.ToLower( ) == "cpn" ||
                            brand.ToLower( ) == "hpd" || brand.ToLower( ) == "hpn" ||
                            brand.ToLower( ) == "cmd" || brand.ToLower( ) == "cmn" ||
                            brand.ToLower( ) == "ipg" || brand.ToLower( ) == "ip2" )
                        {
                            hpbrand = true;
                        }
                    }

                    locale = SystemInfo.Locale;
                }

                managedRemoteObject = new ManagedRemoteObject( );
                // Registering this instance exposes its ScriptableMember methods; the two
                // subscriptions then route download events to GetDownloadStatus and configure
                // events to GetConfigureStatus.
                managedRemoteObject.Register<App>( this, "FirstRunEventNode", "FirstRunEventNameSpace" );
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe( managedRemoteObject, DownloadEventHandler, "AppManagerEventNode", "AppManagerEventNamespace", ( int )NotifyRegisterFlagBits.RetroactiveEvent );
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe( managedRemoteObject, ConfigureEventHandler, "HighlanderEventNode", "HighlanderEventNamespace", ( int )NotifyRegisterFlagBits.RetroactiveEvent );
                // This broadcaster backs FirstRunLoaded; it is raised with true below and with
                // false when first run ends.
                firstRunLoadedEvent = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster( "FirstRunEventNode", "FirstRunEventNameSpace", ( int )NotifyRegisterFlagBits.RetroactiveEvent );

                // Every setup resets the stage to DownLoad, so a reloaded UI starts its progress
                // from the beginning.
                stage = ( int )StageId.DownLoad;
                initialLoad = false;

                // Trigger FirstRunLoaded event to tell Highlander, PlatformMgr and AppMgr to load their subcomponents
                firstRunLoadedEvent.RaiseEvent( ( int )BroadcastEventType.RetroactiveBroadcast, new object[ ] { true } );
                Tracing.Instance.LogTrace( "TraceInfo", AppName, "FirstRunLoaded event fired" );
            }

            if ( ControlType.SideBar == type )
            {
                panelControl = new PlatformControlWrapper( );
                // A panel requested after configuration has finished goes straight to
                // InstructionVideo instead of the progress page.
                if ( Stage != ( int )StageId.Video )
                {
                    downloadPageInstance = new DownloadPage( );
                    downloadPageInstance.FadeOut.Completed += FadeOut_Completed;
                    panelControl.ControlRootVisual = downloadPageInstance;
                }
                else
                {
                    panelControl.ControlRootVisual = new InstructionVideo( );
                }

                // The wrapper is returned typed as Panel even though it was requested as SideBar.
                panelControl.Type = ControlType.Panel;
            }

            return panelControl;
        }

        /// <summary>
        /// Undoes CreateControl: sets initialLoad so the next CreateControl repeats setup, disposes
        /// the objects it created, drops every event subscription and stops the retry timers. The
        /// timers are unhooked but kept, and the retry counters are not reset.
        /// </summary>
        public override void DestroyControls( )
        {
            initialLoad = true;

            if ( systemInfo != null )
            {
                systemInfo.Dispose( );
                systemInfo = null;
            }

            if ( downloadStatus != null )
            {
                downloadStatus.Dispose( );
                downloadStatus = null;
            }

            PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll( managedRemoteObject );
            managedRemoteObject.Dispose( );
            managedRemoteObject = null;

            firstRunLoadedEvent.Dispose( );
            firstRunLoadedEvent = null;

            if ( distribTimer != null )
            {
                distribTimer.Stop( );
                distribTimer.Tick -= DistribTimer_Tick;
            }

            if ( instanceTimer != null )
            {
                instanceTimer.Stop( );
                instanceTimer.Tick -= InstanceTimer_Tick;
            }
        }

        /// <summary>
        /// Entry point for the task role; componentGuid must be set before AppPreconfigTask, which
        /// uses it to create SystemInformation.
        /// </summary>
        public override void CreateTask( Guid componentId )
        {
            Tracing.Instance.LogTrace( "TraceInfo", AppName, "CreateTask called" );
            componentGuid = componentId;

            // Do Config Xml download first
            AppPreconfigTask( );
        }

        /// <summary>
        /// Stops the retry timers so no download restarts after teardown; the completion flags and
        /// counters are left as they are.
        /// </summary>
        public override void DestroyTask( )
        {
            if ( systemInfo != null )
            {
                systemInfo.Dispose( );
                systemInfo = null;
            }

            if ( distribTimer != null )
            {
                distribTimer.Stop( );
                distribTimer.Tick -= DistribTimer_Tick;
            }

            if ( instanceTimer != null )
            {
                instanceTimer.Stop( );
                instanceTimer.Tick -= InstanceTimer_Tick;
            }
        }

        internal string GetOmnitureAcct( )
        {
            return "YOUR_OMNITURE_ACCOUNT";
        }

        /// <summary>
        /// Builds a tracking URL from a local timestamp and system fields. The timestamp fields are
        /// unpadded and in day/month/year order, followed by the weekday number (Sunday is 0) and
        /// the UTC offset in minutes, so UTC+2 gives 120.
        /// </summary>
        internal void PerformOmniturePing( )
        {
            DateTime nowTime = DateTime.Now;
            string omnitureTime = nowTime.Day + "/" +
                                         nowTime.Month + "/" +
                                         nowTime.Year + " " +
                                         nowTime.Hour + ":" +
                                         nowTime.Minute + ":" +
                                         nowTime.Second + " " +
                                         Convert.ToString( ( int )nowTime.DayOfWeek, CultureInfo.InvariantCulture ) + " " +
                                         DateTimeOffset.Now.Offset.TotalMinutes.ToString( CultureInfo.InvariantCulture );

            string url = "http://metrics.example/b/ss/" + GetOmnitureAcct( ) +
                         "?[AQB]&ndh=1&t=" + Uri.EscapeDataString( omnitureTime ) +
                         "&ns=" + Uri.EscapeDataString( GetOmnitureAcct( ) ) +
                         "&pageName=install:FRComplete&c1=" + "complete" +
                         "&c2=" + SystemInfo.Locale + "&c3=" + "FRComplete" +
                         "&c4=" + SystemInfo.PlatformVersion + "&c5=" + "" + "&c6=" + "" + "&c7=" + "" + "&c10=" + SystemInfo.Brand +
                         "&c11=" + SystemInfo.Distributor + "&c12=" + "" + "&c13=" + "" + "&c14=" + "" + "&c15=" + "" + "&[AQE]";
           
            // The download is started and not awaited; its response and errors are not handled
            // here.
            WebClient webClient = new WebClient( );
            webClient.DownloadStringAsync( new Uri( url) );
        }

        /// <summary>
        /// Runs after the DownloadPage fade. For matching brands it broadcasts false on
        /// FirstRunLoaded and reloads applications; otherwise it swaps in InstructionVideo, whose
        /// video end does the same broadcast and reload.
        /// </summary>
        void FadeOut_Completed(object sender, EventArgs e)
        {
            if (FirstRunLoaded != null)
            {
                if( hpbrand )
                {
                    Tracing.Instance.LogTrace( "TraceInfo", AppName, "ReloadApplications event fired for UI" );
                    FirstRunLoaded.RaiseEvent((int)BroadcastEventType.RetroactiveBroadcast, new object[] { false });
                    AppBaseCurrent.ReloadApplications(ComponentGuid); 
                }
                else
                {
                    panelControl.ControlRootVisual = new InstructionVideo( );
                }
                
            }
        }

        /// <summary>
        /// Last step of the task role, reached once both config flags are true.
        /// </summary>
        private void AppPreconfigComplete( )
        {
            Tracing.Instance.LogTrace( "TraceInfo", AppName, "ReloadApplications event fired for task" );
            PlatformApplicationBase.Current.ReloadApplications( componentGuid );
        }

        /// <summary>
        /// Pre-config work - download datadrive xml
        /// </summary>
        private void AppPreconfigTask( )
        {
            // The task role creates its own SystemInformation because it does not pass through
            // CreateControl.
            systemInfo = new SystemInformation( componentGuid );
            PerformOmniturePing( );

            // An empty value means there is nothing to download, so the flag is set at once and
            // completion depends only on the other file.
            distribConfigUrl = systemInfo.Read( DistribXmlRegValue );
            if ( !string.IsNullOrEmpty( distribConfigUrl ) )
            {
                DownloadDistribConfigXml( );
            }
            else
            {
                distribConfigComplete = true;
            }

            instanceConfigUrl = systemInfo.Read( InstanceXmlRegValue );
            if ( !string.IsNullOrEmpty( instanceConfigUrl ) )
            {
                DownloadInstanceConfigXml( );
            }
            else
            {
                instanceConfigComplete = true;
            }

            // Covers the case where both flags were set synchronously, through missing or
            // malformed URLs; otherwise the download callbacks make this check.
            if ( distribConfigComplete && instanceConfigComplete )
            {
                AppPreconfigComplete( );
            }
        }

        /// <summary>
        /// Queues a download whose response goes to DistribConfigXmlDownloadComplete; a malformed
        /// URL counts as done and is not retried.
        /// </summary>
        private void DownloadDistribConfigXml( )
        {
            Tracing.Instance.LogTrace( "TraceInfo", AppName, "Downloading Distrib Config Xml" );

            try
            {
                DownloadManager.Instance.DownloadContentOnDemand( new DownloadRequest( new Uri( distribConfigUrl ), DownloadType.WebKnownCA, new DownloadResponseProcessingDelegate( DistribConfigXmlDownloadComplete ) ) );
            }
            catch ( UriFormatException )
            {
                distribConfigComplete = true;
            }
        }

        private void DownloadInstanceConfigXml( )
        {
            Tracing.Instance.LogTrace( "TraceInfo", AppName, "Downloading Instance Config Xml" );

            try
            {
                DownloadManager.Instance.DownloadContentOnDemand( new DownloadRequest( new Uri( instanceConfigUrl ), DownloadType.WebKnownCA, new DownloadResponseProcessingDelegate( InstanceConfigXmlDownloadComplete ) ) );
            }
            catch ( UriFormatException )
            {
                instanceConfigComplete = true;
            }
        }

        /// <summary>
        /// Stores each parsed entry under the app name plus "DistribConfig", so Name="Foo" is
        /// written as "FooDistribConfig"; a null parse result schedules a retry instead.
        /// </summary>
        private void DistribConfigXmlDownloadComplete( IDownloadRequest request )
        {
            Tracing.Instance.LogTrace( "TraceInfo", AppName, "Downloading Distrib Config Xml completed" );

            Dictionary<string, string> datadriveValues = ParseConfigXml( request.DownloadResponse as string );
            if ( datadriveValues != null )
            {
                foreach ( KeyValuePair<string, string> keyValue in datadriveValues )
                {
                    systemInfo.WriteAppIsolated( keyValue.Key + "DistribConfig", keyValue.Value );
                }

                distribConfigComplete = true;
                Tracing.Instance.LogTrace( "TraceInfo", AppName, "Distrib Config complete." );
            }
            else
            {
                Tracing.Instance.LogTrace( "TraceInfo", AppName, "Distrib Config Xml failed or empty" );
                // The timer is created once with the short interval and reused for every later
                // retry.
                if ( distribTimer == null )
                {
                    distribTimer = new DispatcherTimer( );
                    distribTimer.Interval = new TimeSpan( 0, 0, RetryFirstInterval );
                    distribTimer.Tick += DistribTimer_Tick;
                }

                // The post-increment compares the old count: failures one to five keep 60 seconds,
                // and from the sixth failure (old count 5 > 4) the interval becomes 30 minutes.
                if ( distribXmlRetryCount++ > MaxNumFirstRetries )
                {
                    if ( distribTimer.Interval.Seconds != RetrySecondInterval )
                    {
                        distribTimer.Interval = new TimeSpan( 0, 0, RetrySecondInterval );
                    }
                }

                Tracing.Instance.LogTrace( "TraceInfo", AppName, "Downloading Distrib Config Xml retry " + distribXmlRetryCount );
                distribTimer.Start( );
            }

            if ( request != null )
            {
                // The request is disposed whether or not parsing succeeded.
                request.Dispose( );
            }

            // Whichever callback finishes second triggers completion; if the other flag is still
            // false, nothing happens yet.
            if ( distribConfigComplete && instanceConfigComplete )
            {
                AppPreconfigComplete( );
            }
        }

        /// <summary>
        /// Same flow as DistribConfigXmlDownloadComplete but with its own timer and counter, and
        /// keys are stored with the suffix "InstanceConfig".
        /// </summary>
        private void InstanceConfigXmlDownloadComplete( IDownloadRequest request )
        {
            Tracing.Instance.LogTrace( "TraceInfo", AppName, "Downloading Instance Config Xml completed" );

            Dictionary<string, string> datadriveValues = ParseConfigXml( request.DownloadResponse as string );
            if ( datadriveValues != null )
            {
                foreach ( KeyValuePair<string, string> keyValue in datadriveValues )
                {
                    systemInfo.WriteAppIsolated( keyValue.Key + "InstanceConfig", keyValue.Value );
                }

                instanceConfigComplete = true;
                Tracing.Instance.LogTrace( "TraceInfo", AppName, "Instance Config complete." );
            }
            else
            {
                Tracing.Instance.LogTrace( "TraceInfo", AppName, "Instance Config Xml failed or empty" );
                if ( instanceTimer == null )
                {
                    instanceTimer = new DispatcherTimer( );
                    instanceTimer.Interval = new TimeSpan( 0, 0, RetryFirstInterval );
                    instanceTimer.Tick += InstanceTimer_Tick;
                }

                if ( instanceXmlRetryCount++ > MaxNumFirstRetries )
                {
                    if ( instanceTimer.Interval.Seconds != RetrySecondInterval )
                    {
                        instanceTimer.Interval = new TimeSpan( 0, 0, RetrySecondInterval );
                    }
                }

                Tracing.Instance.LogTrace( "TraceInfo", AppName, "Downloading Instance Config Xml retry " + instanceXmlRetryCount );
                instanceTimer.Start( );
            }

            if ( request != null )
            {
                request.Dispose( );
            }

            if ( instanceConfigComplete && distribConfigComplete )
            {
                AppPreconfigComplete( );
            }
        }

        /// <summary>
        /// The timer is stopped before downloading again, so each failure schedules one new attempt
        /// through the Start call in the completion handler.
        /// </summary>
        private void DistribTimer_Tick( object sender, EventArgs e )
        {
            distribTimer.Stop( );
            DownloadDistribConfigXml( );
        }

        private void InstanceTimer_Tick( object sender, EventArgs e )
        {
            instanceTimer.Stop( );
            DownloadInstanceConfigXml( );
        }

        /// <summary>
        /// Returns null for empty text, XML that fails to parse, or a root other than Applications,
        /// and callers treat null as a failure to retry. An Applications root yields a dictionary,
        /// possibly empty, which counts as success.
        /// </summary>
        private Dictionary<string, string> ParseConfigXml( string configXmlData )
        {
            Dictionary<string, string> datadriveValues = null;
            XDocument appConfigXml = null;

            if ( !string.IsNullOrEmpty( configXmlData ) )
            {
                try
                {
                    appConfigXml = XDocument.Parse( configXmlData );
                }
                catch ( XmlException )
                {
                    return null;
                }

                if ( appConfigXml != null )
                {
                    XElement applications = appConfigXml.Element( "Applications" );
                    if ( applications != null )
                    {
                        datadriveValues = new Dictionary<string, string>( );

                        // Find all the applications, create list of datadrive
                        IEnumerable<XElement> appList = applications.Elements( "Application" );
                        foreach ( XElement app in appList )
                        {
                            XAttribute appName = app.Attribute( "Name" );
                            XAttribute distribUrl = app.Attribute( "DistribURL" );
                            // Application elements without a Name or DistribURL are skipped, and
                            // for a repeated Name the last DistribURL wins.
                            if ( appName != null && distribUrl != null )
                            {
                                datadriveValues[ appName.Value ] = distribUrl.Value;
                            }
                        }
                    }
                }
            }

            return datadriveValues;
        }

        #endregion Methods
    }
}
