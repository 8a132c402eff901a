/*
 * Integer identifiers for events raised by the native host, grouped by range. Browser events sit
 * in the 1000s and application and first-run status in the 3000s and 4000s. Identity, mail and
 * messenger events use the 5000s, the toolbar host the 7000s and security center changes the
 * 9000s.
 */
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PlatformExtension
{
    /// <summary>
    /// This is intended to encapsulate the constants for what we
    /// define as native events.
    /// </summary>
    public class PlatformEvents
    {
        public const int OnApplicationLoaded = 3001;
        public const int OnFirstRunFinishing = 3002;

        public const int OnAppUpdateStatus = 4001;
        public const int OnFirstRunComplete = 4002;

        public const int OnDocumentComplete = 1000;
        public const int OnBeforeNavigate = 1010;
        /// <summary>
        /// These six browser ids are static fields rather than const. They can therefore be
        /// reassigned at run time and cannot be used as case labels in a switch, unlike
        /// OnDocumentComplete and OnBeforeNavigate above.
        /// </summary>
        public static int OnWindowStateChange = 1020;
        public static int OnPropertyChange = 1040;
        public static int OnPropertyChangeEx = 1050;
        public static int OnFormsDetected = 1100;
        public static int OnFormsAutoPopulate = 1105;
        public static int OnFormDataPost = 1110;

        public const int OnSearchClientLoaded = 5000;

        public const int WindowsLiveLoginComplete = 5001;
        public const int WindowsLiveLoginFailed = 5002;
        public const int WindowsLiveLogoutComplete = 5003;
        public const int WindowsLiveUserDisplayNameAvailable = 5004;
        public const int WindowsLiveUserTileAvailable = 5005;
        public const int IdentityInProgress = 5006;

        public const int MailDataRefreshComplete = 5100;
        public const int MailDataRefreshFailed = 5101;

        public const int MsngrContactStatusChanged = 5200;
        public const int MsngrMyStatusChanged = 5201;
        public const int MsngrUnreadMailChanged = 5202;
        public const int MsngrClientUserOnline = 5203;
        #region TasklbarHost events

        /// <summary>
        /// The DISPID_ names are kept as they stand. Their values run 7000 to 7006, with the
        /// toolbar and theater ids in the same sequence.
        /// </summary>
        public const int DISPID_TLH_MOVEDSIZED = 7000;
        public const int DISPID_TLH_MOVINGSIZING = 7001;
        public const int DISPID_TAB_CLOSED = 7002;
        public const int ToolbarHidden = 7003;
        public const int ToolbarVisible = 7004;

        public const int CatastrophicUIVisible = 7005;
        public const int TheaterMode = 7006;

        #endregion

        #region Security Center Events

        public const int DISPID_SECCENTER_FF_POPUPCHANGE = 9000;
        public const int DISPID_SECCENTER_FF_PHISHINGCHANGE = 9001;
        public const int DISPID_SECCENTER_FF_INPRIVATECHANGE = 9002;
        public const int DISPID_SECCENTER_IE_POPUPCHANGE = 9003;
        public const int DISPID_SECCENTER_IE_PHISHINGCHANGE = 9004;
        public const int DISPID_SECCENTER_IE_PHISHINGSITE = 9005;
        #endregion

        /// <summary>
        /// Both constants hold the same string, so the event manager's name and its type compare
        /// equal.
        /// </summary>
        public const string DistributeEventManagerName = "DISTRIBUTEDEVENTMANAGER";
        public const string DistributeEventManagerType = "DISTRIBUTEDEVENTMANAGER";
    }
}
