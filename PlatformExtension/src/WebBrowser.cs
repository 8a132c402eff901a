/*
 * Wraps one native browser session, found in the host's object directory by its session id, so
 * managed code can navigate it, read and write its properties and cookies, drive form autofill and
 * security features, and receive its events. The constructor finds the WEBBROWSER node and its
 * WEBBROWSER_INFO child, then Register subscribes this object's scriptable On* callbacks with the
 * host's event registrar under the same session id. Commands go to nativeBrowser, mostly through
 * its DispInvokeAsync entry point, while queries go to nativeBrowserInfo. The browser name and
 * version are cached on first read and decide which Internet Explorer or Firefox paths run.
 * Dispose unsubscribes and drops the native references, after which IsValid is false, queries
 * return null or empty results, and Navigate throws.
 */
namespace PlatformExtension
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Browser;

    public class WebBrowser
    {
        public const string InternetExplorerBrowserTypeName = "Internet Explorer";
        public const string FirefoxBrowserTypeName = "Firefox";

        /// <summary>
        /// Captured at construction and set to null by Dispose; Dispose uses a non-null host as the
        /// sign that the main subscriptions are still live.
        /// </summary>
        private NativeHost host;
        private long sessionId;
        private ScriptObject nativeBrowser;
        private ScriptObject nativeBrowserInfo;
        private ManagedRemoteObject managedRemoteObject;
        /// <summary>
        /// Created only by InitializeSecurityCenter for Internet Explorer, so it stays null for
        /// other browsers and Dispose skips it.
        /// </summary>
        private ManagedRemoteObject secCenterRemoteObj;
        /// <summary>
        /// Cache for GetBrowserInfo; it is refilled on the next call whenever it is null or empty.
        /// </summary>
        private string browserName;
        private string browserVersion;
        /// <summary>
        /// GetBrowserType treats Unknown as not yet resolved and asks again on each call until a
        /// known name is seen.
        /// </summary>
        private WebBrowserType browserType;
        /// <summary>
        /// Last page URL reported by form events; AutoFill and OnFormsAutoPopulate send it back to
        /// the native side.
        /// </summary>
        private string url;

        /// <summary>
        /// These handler fields start null, so each matching On* callback checks for null before
        /// raising.
        /// </summary>
        private DocumentCompleteEventHandler documentComplete;
        private BeforeNavigateEventHandler beforeNavigate;
        private PropertyChangeEventHandler propertyChange;
        private PropertyChangeEventHandlerEx propertyChangeEx;
        private FormsDetectedEventHandler formsDetected;
        private FormsAutoPopulateEventHandler formsAutoPopulate;
        private FormDataPostEventHandler formDataPost;
        private SizeMove sizedMoved;
        private SizeMove sizingMoving;

        /// <summary>
        /// These start as empty delegates, so their On* callbacks invoke them directly without a
        /// null check.
        /// </summary>
        private Action theaterMode = delegate { };
        private Action toolbarHidden = delegate { };
        private Action toolbarVisible = delegate { };
        private Action catastrophicUIVisible = delegate { };
        private Action closed = delegate { };
        private Action<SecurityStatus> phishingFilterChanged = delegate { };
        private Action<SecurityStatus> popupBlockerChanged = delegate { };
        private Action<PrivateBrowsingMode> privateChanged = delegate { };
        private Action<SecurityStatus> phishingSite = delegate { };

        /// <summary>
        /// Throws InvalidOperationException when either directory node is missing. Register runs
        /// last because it needs managedRemoteObject and, through GetBrowserType,
        /// nativeBrowserInfo.
        /// </summary>
        internal WebBrowser(long sessionId)
        {
            this.sessionId = sessionId;
            this.host = PlatformApplicationBase.NativeHost;
            browserName = null;

            nativeBrowser = host.ObjectDirectory.FindNode("WEBBROWSER", sessionId.ToString());
            if (nativeBrowser == null)
            {
                throw new InvalidOperationException("Cannot find native browser in object directory");
            }

            nativeBrowserInfo = host.ObjectDirectory.FindChild(nativeBrowser, "WEBBROWSER_INFO", "WEBBROWSER_INFO");
            if (nativeBrowserInfo == null)
            {
                throw new InvalidOperationException("Cannot find native browser information in object directory");
            }

            managedRemoteObject = new ManagedRemoteObject();
            Register();
        }

        /// <summary>
        /// Synchronized accessors lock on this instance, so adding and removing handlers from
        /// different threads cannot lose an update; every event below follows the same pattern.
        /// </summary>
        public event DocumentCompleteEventHandler DocumentComplete
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { documentComplete += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { documentComplete -= value; }
        }

        public event BeforeNavigateEventHandler BeforeNavigate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { beforeNavigate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { beforeNavigate -= value; }
        }

        public event PropertyChangeEventHandler PropertyChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { propertyChange += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { propertyChange -= value; }
        }

        public event PropertyChangeEventHandlerEx PropertyChangeEx
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { propertyChangeEx += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { propertyChangeEx -= value; }
        }

        public event FormsDetectedEventHandler FormsDetected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { formsDetected += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { formsDetected -= value; }
        }

        public event FormsAutoPopulateEventHandler FormsAutoPopulate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { formsAutoPopulate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { formsAutoPopulate -= value; }
        }

        public event FormDataPostEventHandler FormDataPost
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { formDataPost += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { formDataPost -= value; }
        }

        public event SizeMove SizedMoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { sizedMoved += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { sizedMoved -= value; }
        }

        public event SizeMove SizingMoving
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { sizingMoving += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { sizingMoving -= value; }
        }

        public event Action TheaterMode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { theaterMode += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { theaterMode -= value; }
        }
        public event Action ToolbarHidden
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { toolbarHidden += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { toolbarHidden -= value; }
        }

        public event Action ToolbarVisible
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { toolbarVisible += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { toolbarVisible -= value; }
        }

        public event Action CatastrophicUIVisible
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { catastrophicUIVisible += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { catastrophicUIVisible -= value; }
        }

        public event Action Closed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { closed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { closed -= value; }
        }

        public event Action<SecurityStatus> PhishingFilterChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { phishingFilterChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { phishingFilterChanged -= value; }
        }

        public event Action<SecurityStatus> PopupBlockerChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { popupBlockerChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { popupBlockerChanged -= value; }
        }

        public event Action<PrivateBrowsingMode> PrivateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { privateChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { privateChanged -= value; }
        }

        public event Action<SecurityStatus> PhishingSite
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { phishingSite += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { phishingSite -= value; }
        }

        /// <summary>
        /// True from construction until Dispose clears both native references.
        /// </summary>
        public bool IsValid
        {
            get { return nativeBrowser != null && nativeBrowserInfo != null; }
        }

        /// <summary>
        /// The Conditional attributes drop calls to this method unless DEBUG or TEST is defined. It
        /// stores the current time in invariant format under PerfTime, as StartPrivate or
        /// StopPrivate, for TracePrivateBrowsingTime to read back.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("TEST")]
        public static void SetPrivateBrowsingTime(bool start)
        {
            if (start)
            {
                PlatformApplicationBase.NativeHost.SharedRegistry.SetStringValue("PerfTime", "StartPrivate", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                PlatformApplicationBase.NativeHost.SharedRegistry.SetStringValue("PerfTime", "StopPrivate", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Conditional("DEBUG")]
        [Conditional("TEST")]
        public static void TracePhishingPerf()
        {
            // DateTime.Now is already local, so ToLocalTime leaves it unchanged. The milliseconds
            // are appended because the invariant default format stops at seconds.
            DateTime dateTime = DateTime.Now.ToLocalTime();
            PlatformApplicationBase.NativeHost.SharedRegistry.SetStringValue("PerfTime", "Phishing", dateTime.ToString(CultureInfo.InvariantCulture) + ":" + dateTime.Millisecond);
        }

        /// <summary>
        /// Example "4.0b3pre": splitting on "." gives "4" and "0b3pre", so major is 4; splitting
        /// "0b3pre" on 'b' gives "0", so minor is 0 and the result is true. "3.6.13" gives 3 and 6,
        /// ignoring later parts. "3" gives 3 and 0. Null or empty gives false with both values 0.
        /// </summary>
        public static bool TryParseVersionString(string version, out int majorVersion, out int minorVersion)
        {
            // version parsing of 4.0b3pre
            bool parsedOk = false;
            int minorVersionTemp = 0;
            int majorVersionTemp = 0;
            if (!string.IsNullOrEmpty(version))
            {
                string[] versionParts = version.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);

                if (versionParts.Length >= 1)
                {
                    // If the major part parses but the minor part does not, the result is false
                    // while majorVersion keeps the parsed number.
                    parsedOk = int.TryParse(versionParts[0], out majorVersionTemp);
                    if (parsedOk && versionParts.Length >= 2)
                    {
                        // minor version needs to terminate beta string
                        string[] minorVersionParts = versionParts[1].Split('b');
                        parsedOk = int.TryParse(minorVersionParts[0], out minorVersionTemp);
                    }
                }
            }

            majorVersion = majorVersionTemp;
            minorVersion = minorVersionTemp;
            return parsedOk;
        }

        /// <summary>
        /// False when the version cannot be parsed or the browser type is Unknown. Examples: IE
        /// "8.0" is true and "7.0" is false; Firefox "3.6" is true, "3.0" is false, and "4.0b3pre"
        /// is true.
        /// </summary>
        public bool SupportsInPrivateMode
        {
            get
            {
                bool supportsPrivateMode = false;

                string version = GetBrowserVersion();
                int majorVersion;
                int minorVersion;
                if (WebBrowser.TryParseVersionString(version, out majorVersion, out minorVersion))
                {
                    switch (GetBrowserType())
                    {
                        case WebBrowserType.InternetExplorer:
                            if (majorVersion >= 8)
                            {
                                // IE only supports inprivate mode after release of IE8
                                supportsPrivateMode = true;
                            }
                            break;
                        case WebBrowserType.Firefox:
                            // FF 3.5 supports private browsing and later versions
                            if ((majorVersion == 3 && minorVersion >= 5) ||
                                majorVersion >= 4)
                            {
                                supportsPrivateMode = true;
                            }
                            break;
                    }
                }

                return supportsPrivateMode;
            }
        }

        //  Start Collecting Performance data 
        [Conditional("TEST")]
        [Conditional("DEBUG")]
        public void TracePrivateBrowsingTime()
        {
            string timetrace;
            DateTime timeresult;

            PrivateBrowsingMode? mode = GetInPrivateMode();
            // A null mode means the native side gave no numeric answer, and then nothing is
            // touched.
            if (mode.HasValue)
            {
                if (mode.Value != PrivateBrowsingMode.Not_InPrivate && PlatformApplicationBase.NativeHost.SharedRegistry.GetStringValue("PerfTime", "StartPrivate", out timetrace))
                {
                    if (DateTime.TryParse(timetrace, CultureInfo.InvariantCulture, DateTimeStyles.None, out timeresult))
                    {
                        PlatformApplicationBase.NativeHost.SharedRegistry.DeleteValue("PerfTime", "StartPrivate");
                    }
                }
                else if (PlatformApplicationBase.NativeHost.SharedRegistry.GetStringValue("PerfTime", "StopPrivate", out timetrace))
                {
                    if (DateTime.TryParse(timetrace, CultureInfo.InvariantCulture, DateTimeStyles.None, out timeresult))
                    {
                        PlatformApplicationBase.NativeHost.SharedRegistry.DeleteValue("PerfTime", "StopPrivate");
                    }
                }

            }
            
            
        }
        
        public void Navigate(string url)
        {
            Navigate(url, 0);
        }

        /// <summary>
        /// An empty string throws ArgumentNullException. Null passes that check but fails
        /// SupportedProtocol, so it throws ArgumentException. The native call's return value is
        /// discarded; page progress comes back only through callbacks such as OnDocumentComplete.
        /// </summary>
        public void Navigate(string url, long flags)
        {
            if (url == string.Empty)
            {
                throw new ArgumentNullException("url", "Cannot be null");
            }

            if (!SupportedProtocol(url))
            {
                throw new ArgumentException("Protocol not supported", "url");
            }

            if (nativeBrowser != null)
            {
                // The native method name and its arguments are packed into one array for the
                // DispInvokeAsync dispatcher; the other commands in this class use the same
                // pattern.
                nativeBrowser.Invoke("DispInvokeAsync", "Navigate", new object[] { url, flags });
            }
            else
            {
                throw new InvalidOperationException("Internal Browser not set");
            }
        }

        public void NavigateHomePage()
        {
            NavigateHomePage(0);
        }

        /// <summary>
        /// Unlike Navigate, no URL is checked; only a disposed browser throws.
        /// </summary>
        public void NavigateHomePage(long flags)
        {
            if (nativeBrowser != null)
            {
                nativeBrowser.Invoke("DispInvokeAsync", "NavigateHomePage", new object[] { flags });
            }
            else
            {
                throw new InvalidOperationException("Internal Browser not set");
            }
        }

        /// <summary>
        /// Returns false after Dispose. The cast to bool throws if the native side returns anything
        /// other than a boolean.
        /// </summary>
        public bool GetTheateMode()
        {
            return nativeBrowserInfo != null && (bool)nativeBrowserInfo.Invoke("GetTheaterMode");
        }

        /// <summary>
        /// Returns null after Dispose, as GetTitle and GetCookie do.
        /// </summary>
        public string GetUrl()
        {
            if (nativeBrowserInfo != null)
            {
                return (string)nativeBrowserInfo.Invoke("GetUrl");
            }
            return null;
        }

        public string GetTitle()
        {
            if (nativeBrowserInfo != null)
            {
                return (string)nativeBrowserInfo.Invoke("GetTitle");
            }
            return null;
        }

        /// <summary>
        /// Any exception from the native call is swallowed, so callers get null both after Dispose
        /// and when the invocation fails, and cannot tell these apart.
        /// </summary>
        public object GetProperty(string prop)
        {
            try
            {
                if (nativeBrowserInfo != null)
                {
                    return nativeBrowserInfo.Invoke("GetProperty", prop);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string rather than null after Dispose.
        /// </summary>
        public string GetBrowserLanguage()
        {
            string language = string.Empty;
            if (nativeBrowserInfo != null)
            {
                language = (string)nativeBrowserInfo.Invoke("GetBrowserLanguage");
            }
            return language;
        }
        /// <summary>
        /// For major version 6, phishingFilterChanged is raised with DoesNotExist on the root
        /// visual's dispatcher. For other versions, the native side is asked for GetPhishSite and
        /// its answer is not returned here. An unparsable version does nothing, and the browser
        /// type is not checked.
        /// </summary>
        public void RaisePhishSiteStatus()
        {
            string sVersion = GetBrowserVersion();
            int majorVersion;
            int minorVersion;
            if (TryParseVersionString(sVersion, out majorVersion, out minorVersion))
            {
                if (majorVersion == 6)
                {
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(delegate { phishingFilterChanged(SecurityStatus.DoesNotExist); });
                }
                else
                {
                    if (nativeBrowser != null)
                    {
                        nativeBrowser.Invoke("DispInvokeAsync", "GetPhishSite", new object[] { 0 });
                    }
                }
            }
        }

        /// <summary>
        /// The value is wrapped in a one-element array as PutProperty's argument list, and nothing
        /// happens after Dispose.
        /// </summary>
        public void SetProperty(string prop, object objvalue)
        {
            if (nativeBrowserInfo != null)
            {
                nativeBrowserInfo.Invoke("PutProperty", prop, new object[] { objvalue });
            }
        }

        /// <summary>
        /// Passes true, the array and its count to the native AddDomains. Null throws
        /// ArgumentNullException and an empty array throws ArgumentException.
        /// </summary>
        public void AddDomains(object[] domains)
        {
            if (domains == null)
            {
                throw new ArgumentNullException("domains", "Cannot be null");
            }

            if (domains.Length <= 0)
            {
                throw new ArgumentException("Parameter cannot be zero length", "domains");
            }

            nativeBrowser.Invoke("AddDomains", true, domains, domains.Length);
        }

        public void AddCustomHeaders(object[] headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException("headers", "Cannot be null");
            }

            // The header array must be non-empty with an even count: four elements pass, three or
            // zero throw ArgumentException.
            if (headers.Length <= 0 || headers.Length % 2 != 0)
            {
                throw new ArgumentException("zero length or invalid length", "headers");
            }

            nativeBrowser.Invoke("AddRequestHeaders", true, headers, headers.Length);
        }

        /// <summary>
        /// Caches the version on first read. A null or empty native answer is not kept, so the next
        /// call asks again.
        /// </summary>
        public string GetBrowserVersion()
        {
            if (nativeBrowserInfo != null)
            {
                if (string.IsNullOrEmpty(browserVersion))
                {
                    browserVersion = (string)nativeBrowserInfo.Invoke("GetBrowserVersion");
                }
                return browserVersion;
            }
            return null;
        }

        public string GetBrowserInfo()
        {
            if (nativeBrowserInfo != null)
            {
                if (string.IsNullOrEmpty(browserName))
                {
                    browserName = (string)nativeBrowserInfo.Invoke("GetBrowserInfo");
                }
                return browserName;
            }
            return null;
        }

        /// <summary>
        /// Name matching is exact and case-sensitive against the two constants. For example
        /// "Firefox" resolves to Firefox once and is then served from the field, while any other
        /// name leaves Unknown and is checked again on later calls.
        /// </summary>
        public WebBrowserType GetBrowserType()
        {
            if (browserType == WebBrowserType.Unknown)
            {
                var browserTypeString = GetBrowserInfo();
                switch (browserTypeString)
                {
                    case InternetExplorerBrowserTypeName:
                        browserType = WebBrowserType.InternetExplorer;
                        break;
                    case FirefoxBrowserTypeName:
                        browserType = WebBrowserType.Firefox;
                        break;
                    default:
                        browserType = WebBrowserType.Unknown;
                        break;
                }
            }
            return browserType;
        }

        /// <summary>
        /// Script numbers arrive as double, so any non-double answer, null included, yields null.
        /// Example: 1.0 is truncated to 1 and cast to PrivateBrowsingMode.
        /// </summary>
        public PrivateBrowsingMode? GetInPrivateMode()
        {
            PrivateBrowsingMode? inPrivateStatus = null;
            if (nativeBrowserInfo != null)
            {
                var result = nativeBrowserInfo.Invoke("GetInPrivateMode") as double?;

                if (result != null && result.HasValue)
                {
                    inPrivateStatus = (PrivateBrowsingMode)(int)result;
                }
            }
            return inPrivateStatus;
        }

        public string GetCookie(string domain, string name)
        {
            if (nativeBrowserInfo != null)
            {
                return (string)nativeBrowserInfo.Invoke("GetCookie", domain, name);
            }
            return null;
        }

        public void SetCookie(string domain, string name, string data)
        {
            if (nativeBrowserInfo != null)
            {
                nativeBrowserInfo.Invoke("SetCookie", domain, name, data);
            }
        }

        /// <summary>
        /// Compares the cached browser name string rather than GetBrowserType, and does nothing for
        /// other browsers or after Dispose.
        /// </summary>
        public void EnableFFPopUpBlocker()
        {
            if (nativeBrowser != null && GetBrowserInfo() == FirefoxBrowserTypeName)
            {
                nativeBrowser.Invoke("DispInvokeAsync", "EnablePopupBlocker", new object[] { 0 });
            }
        }

        public void EnableFFPhishing()
        {
            if (nativeBrowser != null && GetBrowserInfo() == FirefoxBrowserTypeName)
            {
                nativeBrowser.Invoke("DispInvokeAsync", "EnablePhishingFilter", new object[] { 0 });
            }
        }

        /// <summary>
        /// Firefox is told through its own browser object, while Internet Explorer goes through the
        /// platform object, which still requires nativeBrowser to be set. Unknown browsers are
        /// ignored.
        /// </summary>
        public void StartPrivateMode()
        {
            if (nativeBrowser != null && GetBrowserType() == WebBrowserType.Firefox)
            {
                nativeBrowser.Invoke("DispInvokeAsync", "StartPrivateBrowsing", new object[] { 0 });
            }
            else if (nativeBrowser != null && GetBrowserType() == WebBrowserType.InternetExplorer)
            {
                PlatformApplicationBase.Platform.Invoke("StartPrivateBrowsing");
            }
        }

        /// <summary>
        /// Only Firefox has a stop path, so this does nothing for Internet Explorer.
        /// </summary>
        public void StopPrivateMode()
        {
            if (nativeBrowser != null && GetBrowserType() == WebBrowserType.Firefox)
            {
                nativeBrowser.Invoke("DispInvokeAsync", "StopPrivateBrowsing", new object[] { 0 });
            }
        }

        public void OpenSettings()
        {
            if (nativeBrowser != null)
            {
                nativeBrowser.Invoke("DispInvokeAsync", "OpenSettings", new object[] { 0 });
            }
        }

        public void AutoFill(string data)
        {
            try
            {
                if (nativeBrowser != null)
                {
                    if (string.IsNullOrEmpty(url))
                    {
                        url = "http://local";
                    }
                    nativeBrowser.Invoke("DispInvokeAsync", "AutoFill", new object[] { url, data });
                }
            }
            catch (Exception)
            {
            }
        }

        public void ShowBrowserBar(bool show)
        {
            try
            {
                if (nativeBrowser != null)
                {
                    nativeBrowser.Invoke("DispInvokeAsync", "ShowBrowserBar", new object[] { show });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns an empty string after Dispose or when the native call throws, and null if the
        /// native side returns null.
        /// </summary>
        public string GetForms()
        {
            string data = string.Empty;
            try
            {
                if (nativeBrowser != null)
                {
                    data = (string)nativeBrowser.Invoke("GetForms");
                }
            }
            catch (Exception)
            {
            }
            return data;
        }

        /// <summary>
        /// ScriptableMember exposes this to the native side through the registered remote object;
        /// the callback names in Register must match these method names.
        /// </summary>
        [ScriptableMember]
        public void OnDocumentComplete(string title, string url, bool topLevelContainer)
        {
            if (documentComplete != null)
            {
                documentComplete(title, url, topLevelContainer);
            }
        }

        [ScriptableMember]
        public void OnBeforeNavigate(string url, string httpheaders, string refer, string postdata, string method, string urldest)
        {
            if (beforeNavigate != null)
            {
                beforeNavigate(url, httpheaders, refer, postdata, method, urldest);
            }
        }

        [ScriptableMember]
        public void OnPropertyChange(string prop)
        {
            if (propertyChange != null)
            {
                propertyChange(prop);
            }
        }

        [ScriptableMember]
        public void OnPropertyChangeEx(string name, object objectValue)
        {
            if (propertyChangeEx != null)
            {
                propertyChangeEx(name, objectValue);
            }
        }

        [ScriptableMember]
        public void OnFormsDetected(string data, string url)
        {
            if (formsDetected != null)
            {
                if (string.IsNullOrEmpty(url))
                {
                    this.url = "http://local";
                    formsDetected(this.url, sessionId, data);
                }
                else
                {
                    this.url = url;
                    formsDetected(url, sessionId, data);
                }
            }
        }

        [ScriptableMember]
        public void OnFormsAutoPopulate(string data)
        {
            // Sends the stored URL, which is null if no form event has set it yet.
            if (formsAutoPopulate != null)
            {
                formsAutoPopulate(url, sessionId, data);
            }
        }

        /// <summary>
        /// Unlike OnFormsDetected, the URL is stored even when no handler is attached, and a null
        /// or empty value is kept as it is.
        /// </summary>
        [ScriptableMember]
        public void OnFormDataPost(string url)
        {
            this.url = url;
            if (formDataPost != null)
            {
                formDataPost(sessionId, url);
            }
        }

        [ScriptableMember]
        public void OnMovedSized(int x, int y, int width, int height)
        {
            if (sizedMoved != null)
            {
                sizedMoved(x, y, width, height);
            }
        }

        [ScriptableMember]
        public void OnMovingSizing(int x, int y, int width, int height)
        {
            if (sizingMoving != null)
            {
                sizingMoving(x, y, width, height);
            }
        }

        /// <summary>
        /// These callbacks run their handlers on whatever thread the native host calls in on; no
        /// dispatcher is used here.
        /// </summary>
        [ScriptableMember]
        public void OnTheaterMode()
        {
            theaterMode();
        }

        [ScriptableMember]
        public void OnToolbarVisible()
        {
            toolbarVisible();
        }

        [ScriptableMember]
        public void OnToolbarHidden()
        {
            toolbarHidden();
        }

        /// <summary>
        /// The string argument is not used; closing is reported with no data.
        /// </summary>
        [ScriptableMember]
        public void OnClose(string str)
        {
            closed();
        }

        [ScriptableMember]
        public void OnCatastrophicUIVisible()
        {
            catastrophicUIVisible();
        }

        /// <summary>
        /// Subscribed for Firefox in Register, and for Internet Explorer through secCenterRemoteObj
        /// in InitializeSecurityCenter.
        /// </summary>
        [ScriptableMember]
        public void OnPopupChange(SecurityStatus status)
        {
            popupBlockerChanged(status);
        }

        [ScriptableMember]
        public void OnPhishingChange(SecurityStatus status)
        {
            phishingFilterChanged(status);
        }

        [ScriptableMember]
        public void OnPrivateChange(PrivateBrowsingMode status)
        {
            privateChanged(status);
        }

        [ScriptableMember]
        public void OnPhishingSite(SecurityStatus status)
        {
            phishingSite(status);
        }

        /// <summary>
        /// For Internet Explorer, a second remote object is registered under the security-center
        /// node, popup and phishing changes are subscribed to, and the current phishing status is
        /// requested. For Firefox, the native side is only told to initialize. Unknown browsers do
        /// nothing.
        /// </summary>
        public void InitializeSecurityCenter()
        {
            switch (GetBrowserType())
            {
                case WebBrowserType.InternetExplorer:
                    secCenterRemoteObj = new ManagedRemoteObject();
                    secCenterRemoteObj.Register(this, "SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS");

                    PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(secCenterRemoteObj, "OnPopupChange", "SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS", PlatformEvents.DISPID_SECCENTER_IE_POPUPCHANGE);
                    PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(secCenterRemoteObj, "OnPhishingChange", "SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS", PlatformEvents.DISPID_SECCENTER_IE_PHISHINGCHANGE);
                    RaisePhishSiteStatus();
                    break;
                case WebBrowserType.Firefox:
                    nativeBrowser.Invoke("DispInvokeAsync", "InitializeSecurityCenter", new object[] { 0 });
                    break;
            }
        }

        /// <summary>
        /// The host check lets only the first call unsubscribe the main listener, because host is
        /// then cleared. The security-center object is unsubscribed through the static NativeHost
        /// for that reason. Cached version and type are kept, but queries return null once the
        /// native references are gone.
        /// </summary>
        internal void Dispose()
        {
            if (managedRemoteObject != null && host != null)
            {
                host.EventRegistrar.UnsubscribeAll(managedRemoteObject);
                managedRemoteObject.Unregister();
                managedRemoteObject = null;
                host = null;
            }

            if (secCenterRemoteObj != null)
            {
                PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll(secCenterRemoteObj);
                secCenterRemoteObj.Unregister();
                secCenterRemoteObj = null;
            }

            nativeBrowserInfo = null;
            nativeBrowser = null;
            browserName = null;
        }

        /// <summary>
        /// A new GUID gives each instance its own registration name under WebBrowserEventListener.
        /// </summary>
        private void Register()
        {
            managedRemoteObject.Register(this, "WebBrowserEventListener", Guid.NewGuid().ToString());

            // An exception stops the remaining subscriptions and is swallowed, so construction
            // still succeeds with only some events wired.
            try
            {
                Subscribe("OnDocumentComplete", PlatformEvents.OnDocumentComplete);
                Subscribe("OnBeforeNavigate", PlatformEvents.OnBeforeNavigate);
                Subscribe("OnPropertyChange", PlatformEvents.OnPropertyChange);
                Subscribe("OnMovedSized", PlatformEvents.DISPID_TLH_MOVEDSIZED);
                Subscribe("OnMovingSizing", PlatformEvents.DISPID_TLH_MOVINGSIZING);
                Subscribe("OnToolbarHidden", PlatformEvents.ToolbarHidden);
                Subscribe("OnToolbarVisible", PlatformEvents.ToolbarVisible);
                Subscribe("OnTheaterMode", PlatformEvents.TheaterMode);
                Subscribe("OnClose", PlatformEvents.DISPID_TAB_CLOSED);
                Subscribe("OnCatastrophicUIVisible", PlatformEvents.CatastrophicUIVisible);
                Subscribe("OnPropertyChangeEx", PlatformEvents.OnPropertyChangeEx);
                Subscribe("OnFormsDetected", PlatformEvents.OnFormsDetected);
                Subscribe("OnFormDataPost", PlatformEvents.OnFormDataPost);
                Subscribe("OnFormsAutoPopulate", PlatformEvents.OnFormsAutoPopulate);

                // Internet Explorer gets only the phishing-site event here, and its popup and
                // phishing changes come from InitializeSecurityCenter. Firefox gets all three
                // security events on the browser node.
                if (GetBrowserType() == WebBrowserType.InternetExplorer)
                {
                    Subscribe("OnPhishingSite", PlatformEvents.DISPID_SECCENTER_IE_PHISHINGSITE);
                }
                else if (GetBrowserType() == WebBrowserType.Firefox)
                {
                    Subscribe("OnPopupChange", PlatformEvents.DISPID_SECCENTER_FF_POPUPCHANGE);
                    Subscribe("OnPhishingChange", PlatformEvents.DISPID_SECCENTER_FF_PHISHINGCHANGE);
                    Subscribe("OnPrivateChange", PlatformEvents.DISPID_SECCENTER_FF_INPRIVATECHANGE);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Binds a callback name to a native event id on this session's WEBBROWSER node, using the
        /// shared managedRemoteObject.
        /// </summary>
        private void Subscribe(string callback, int id)
        {
            host.EventRegistrar.Subscribe(managedRemoteObject, callback, "WEBBROWSER", sessionId.ToString(), id);
        }

        private bool SupportedProtocol(string url)
        {
            bool supported = false;
            if (!string.IsNullOrEmpty(url))
            {
                if (url.StartsWith(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) || url.StartsWith(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
                {
                    supported = true;
                }
            }
            return supported;
        }

        public delegate void BeforeNavigateEventHandler(string url, string httpheaders, string refer, string postdata, string method, string urldest);
        public delegate void DocumentCompleteEventHandler(string title, string url, bool topLevelContainer);
        /// <summary>
        /// OnFormDataPost passes the posted page URL as the second argument, which is named data
        /// here.
        /// </summary>
        public delegate void FormDataPostEventHandler(long sessionId, string data);
        public delegate void FormsAutoPopulateEventHandler(string url, long sessionId, string data);
        public delegate void FormsDetectedEventHandler(string url, long sessionId, string data);
        public delegate void PropertyChangeEventHandler(string prop);
        public delegate void PropertyChangeEventHandlerEx(string prop, object objectValue);
        public delegate void SizeMove(int x, int y, int width, int height);
    }
}
