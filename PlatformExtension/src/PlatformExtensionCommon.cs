/*
 * String node types and namespaces, plus integer event ids, used when registering with the native
 * host and when telling events apart. Every member is a compile-time constant except a few static
 * readonly strings. Several ids repeat across groups, so an id value alone does not single out one
 * event.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PlatformExtension
{
    public class PlatformExtensionCommon
    {
        // Event Manager constants
        public const string LocalEventManagerType = "LOCALBRANCHEVENTMGR";
        /// <summary>
        /// The namespace strings here and for WEBBROWSER_INFO equal their node type strings, so
        /// either constant gives the same value.
        /// </summary>
        public const string LocalEventManagerNamespace = "LOCALBRANCHEVENTMGR";
        public const string LocalWebBrowesrType = "WEBBROWSER";

        // Node type needs to match with WebBrowserInfo in the native code
        public const string LocalWebBrowesrInfoType = "WEBBROWSER_INFO";
        public const string LocalWebBrowesrInfoNamespace = "WEBBROWSER_INFO";
        
        // Constants used to register with LTH
        public const string NodeType_Host = "HOST";
        public const string NodeType_WindowsLiveEvents = "WINDOWSLIVE_EVENTS_NODE";
        public const string Namespace_WindowsLiveEvents = "WINDOWSLIVE_EVENTS";

        public const string NodeType_SecurityCenterEvents = "SECURITYCENTER_EVENTS_NODE";
        public const string Namespace_SecurityCenterEvents = "SECURITYCENTER_EVENTS";

        public const string NodeType_Contacts = "CONTACTS";
        public const string Namespace_Contacts = "CONTACTS_ROOT";

        public const string NodeType_Identity = "IDENTITY";
        public const string Namespace_Identity = "IDENTITY_ROOT";

        public const string NodeType_DeltaSync = "DELTASYNC";
        public const string Namespace_DeltaSync = "DELTASYNC_ROOT";

        // Constants defined for ConfigC2 binary
        public const string EnableCEIPString = "EnableCEIP";
        public const string PrimaryUserKey = "PrimaryUser";
        public const string ChameleonEventNodeType = "ChameleonEventNode";
        public const string FirstRunEventNameSpace = "FirstRunEventNameSpace";
        public const string FirstRunEventNodeType = "FirstRunEventNode";
        public const string ChameleonEventNameSpace = "ChameleonEventNameSpace";
        public const string HighlanderEventNodeType = "HighlanderEventNode";
        public const string HighlanderEventNamespace = "HighlanderEventNamespace";
        public const string ObsidianEventNodeType = "ObsidianEventNode";
        public const string ObsidianEventNamespace = "ObsidianEventNamespace";
        public const int ConfigureStatusEventId = 1;

        // Constants defined for AppManager binary
        public const string AppManagerEventNodeType = "AppManagerEventNode";
        public const string AppManagerEventNamespace = "AppManagerEventNamespace";

        // Constants defined for Search App
        public const string SearchAppEventNodeType = "SearchAppEventNode";
        public const string SearchAppEventNamespace = "SearchAppEventNamespace";
        public const string SearchAppNodeType = "NODETYPE_SEARCHAPP";
        public const string SearchAppNamespace = "NAMESPACE_SEARCHAPP";
        public const string ForceDefaultSearch = "ForceDefaultSearch";
        public const string ForceDefaultHomePage = "ForceDefaultHomePage";


        // Constants defined for AppManager
        public const int ClientManifestUpdatedEventId = 2;

        // Constants defined for events exposed by AppManager
        public const int DownloadStatusEventId = 1;
        /// <summary>
        /// ConfigureStatusEventId, DownloadStatusEventId and FirstRunLoadedEventId all equal 1. No
        /// switch can list two of them as case labels, and a handler cannot tell them apart by
        /// value alone.
        /// </summary>
        public const int FirstRunLoadedEventId = 1;
        public const int ConfiureClientsEventId = 5;

        // Constants defined for events exposed by ConfigC2 Binary
        public const int ChameleonBinaryUpdateEventId = 101;
        public const int ChameleonCEIPChangedEventId = 102;
        public const int FirstContactCEIPChangedEventId = 103;
        public const int FirstContactProgressChangedEventId = 104;
        public const int ShowBrowserBarEventId = 105;

        // Required length for the featurecode.
        public const int FeatureCodeRequiredLength = 2;

        /// <summary>
        /// These are static readonly rather than const, so callers read the value at run time
        /// instead of having it copied into their own assemblies when compiled. The same applies to
        /// Shared_Registry_TopLevel_Key.
        /// </summary>
        public static readonly string FeatureEngagementStateSubKey = "FeatureEnagement";

        public const string OptionsControlTypeKey = "OptionsControlType";
        public const string AutoFillOptionsControlId = "AutoFill";

        public const string DailyPingSubKey = "DailyPing";

        // Constants for Data Announcement
        internal static readonly string Shared_Registry_TopLevel_Key = "Shared";
        /// <summary>
        /// Ends in a backslash, so appending an application name gives a relative path such as
        /// "Applications\Name" with no separator to add.
        /// </summary>
        internal const string AppLocation = @"Applications\";
    }
}
