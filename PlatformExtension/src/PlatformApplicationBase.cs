/*
 * Silverlight application base that serves as the managed end of the native host bridge. The
 * constructor stores the instance in a static field and registers it with the page as "App", so
 * native code can call its [ScriptableMember] methods. PlatformLoaded must come first, because it
 * creates the NativeHost and custom bridge that the static accessors and ShowCatUi dereference.
 * CreateInstance and the context calls follow, and DestroyInstance and PlatformUnloaded come last.
 * Component data lives in a Guid-keyed dictionary that derived classes fill and
 * PlatformStorageFile reads to find a component's root path and quota. Startup builds the root
 * visual and takes its dispatcher, while the StateManager load and save hooks attach and detach
 * browser handlers per session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;

namespace PlatformExtension
{
    /// <summary>
    /// This class is used to provide specific implementation to
    /// the general purpose C++ bridge.
    /// </summary>
    public abstract class PlatformApplicationBase : Application, IPlatformApplication
    {
        protected const string ClientManifestPath = @"AppManager\CM.xml";

        /// <summary>
        /// GetClientInfo tries to open the client manifest this many times, 5 to 15 ms apart
        /// (about two seconds), before the last IOException reaches its caller.
        /// </summary>
        private const int ClientManifestOpenAttempts = 200;

        private const string GetPlatformBridge = "GetPlatformBridge";
        /// <summary>
        /// The most recently constructed instance. Every static accessor reads through it, so they
        /// all throw NullReferenceException until a derived application has been constructed.
        /// </summary>
        private static PlatformApplicationBase current;
        /// <summary>
        /// Taken from the root visual in Application_Startup, so the Dispatcher property returns
        /// null before startup has run.
        /// </summary>
        private System.Windows.Threading.Dispatcher dispatcher;
        /// <summary>
        /// Null until PlatformLoaded. NativeHost, Platform, NativeApp and ShowCatUi all dereference
        /// it, so none of them may be used before that call.
        /// </summary>
        private NativeHost nativeHost;
        private ScriptObject customBridge;

        /// <summary>
        /// Zero means no instance is live, and CreateInstance treats any other value as an instance
        /// still in use. Passing 0 as the id therefore leaves the guard open, so the next
        /// CreateInstance is accepted.
        /// </summary>
        private int globalId;

        /// <summary>
        /// Created in Application_Startup. DestroyInstance calls Clear on it, so it depends on
        /// startup having run.
        /// </summary>
        private PlatformApplicationRootVisual rootVisual;

        public abstract void ReloadApplications(Guid compGuid);
        
        // This contains the Silverlight components that are dynamically
        // added to the host.
        private Dictionary<Guid, ClientData> componentData =
            new Dictionary<Guid, ClientData>();

        // This contains the list of active applications, we need this
        // so we remember which applications to reload on a refresh
        private List<Guid> activeComponents =
            new List<Guid>();

        /// <summary>
        /// Subscribed to in the constructor and unsubscribed in Application_Exit. Its LoadState and
        /// SaveState handlers keep the browser event handlers attached only to sessions that are in
        /// use.
        /// </summary>
        private StateManager stateManager = new StateManager();

        #region Flippy

        /// <summary>
        /// This is the flippy action.
        /// </summary>
        public event Action Flippy
        {
            // Synchronized takes a lock on this instance for add and remove, so concurrent
            // subscriptions cannot lose each other's delegate while the multicast delegate is
            // rebuilt.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { OnFlippy += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { OnFlippy -= value; }
        }

        // This is an action received from the LTH.
        private Action OnFlippy = new Action(() => { });

        #endregion Flippy

        #region CloseFlyout

        /// <summary>
        /// Stays null until something subscribes, and FireCloseFlyoutEvent uses that to choose
        /// between the subscribers and the Flyout fallback.
        /// </summary>
        private Action closeFlyoutHandler;

        /// <summary>
        /// This event is intended to handle closing our flyout.
        /// </summary>
        public event Action CloseFlyoutEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { closeFlyoutHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { closeFlyoutHandler -= value; }
        }

        /// <summary>
        /// This function is intended to be called to actually
        /// fire the flyout close event
        /// </summary>
        public void FireCloseFlyoutEvent()
        {
            // Any subscriber takes over closing completely. Flyout.Close runs only when nobody has
            // subscribed or every subscriber has been removed again.
            if (closeFlyoutHandler != null)
            {
                closeFlyoutHandler();
            }
            else
            {
                Flyout.Close();
            }
        }

        #endregion CloseFlyout

        public static PlatformApplicationBase Current
        {
            get { return current; }
        }

        public static NativeHost NativeHost
        {
            get { return current.nativeHost; }
        }

        public static StateManager StateManager
        {
            get { return current.stateManager; }
        }

        public static int GlobalId
        {
            get { return current.globalId; }
        }

        /// <summary>
        /// The three Seaport logging accessors forward to protected virtual properties on the
        /// current instance, which throw NotImplementedException unless the derived application
        /// overrides them.
        /// </summary>
        internal static string SeaportLoggingDestination
        {
            get { return current.SeaportLoggingDestinationProtected; }
        }

        internal static int SeaportLoggingInteractionLinkId
        {
            get { return current.SeaportLoggingInteractionLinkIdProtected; }
        }

        internal static bool SeaportLoggingEnabled
        {
            get { return current.SeaportLoggingEnabledProtected; }
        }

        /// <summary>
        /// Reads the static current instance's dispatcher rather than this object's; the two are
        /// the same while only one application instance exists.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return Current.dispatcher; }
        }

        internal static ScriptObject Platform
        {
            get { return current.nativeHost.Platform; }
        }

        internal static ScriptObject NativeApp
        {
            get { return current.nativeHost.NativeAppHost; }
        }

        internal static ScriptObject CustomBridge
        {
            get { return current.customBridge; }
        }

        protected PlatformApplicationRootVisual RootVisual
        {
            get { return rootVisual; }
        }

        protected List<Guid> ActiveComponents
        {
            get { return activeComponents; }
        }

        /// <summary>
        /// Specific platform application must override this method to support
        /// seaport logging
        /// </summary>
        protected virtual string SeaportLoggingDestinationProtected
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Specific platform application must override this method to support
        /// seaport logging
        /// </summary>
        protected virtual int SeaportLoggingInteractionLinkIdProtected
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Specific platform application must override this method to support
        /// seaport logging
        /// </summary>
        protected virtual bool SeaportLoggingEnabledProtected
        {
            get { throw new NotImplementedException(); }
        }

        protected PlatformApplicationBase()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            // Assigned here, so the last application constructed replaces any earlier one and all
            // static accessors route to it.
            current = this;

            // Exposes this object's [ScriptableMember] methods to page script under the name
            // "App", which is how the native side reaches PlatformLoaded and the instance and
            // context calls.
            HtmlPage.RegisterScriptableObject("App", this);

            stateManager.LoadState += StateManager_LoadState;
            stateManager.SaveState += StateManager_SaveState;
        }

        public static void ShowCatUi(Exception ex)
        {
            // Passes the host source URI, the executing assembly's version string, the full
            // exception text and the fixed value 2003 to the native InvokeCatastrophicUI method.
            // It needs PlatformLoaded to have run, and a null exception throws
            // NullReferenceException while the argument array is built.
            current.nativeHost.NativeAppHost.Invoke(
                "InvokeCatastrophicUI",
                new object[]{Current.Host.Source, (new System.Reflection.AssemblyName(System.Reflection.Assembly.GetExecutingAssembly().FullName)).Version.ToString(), ex.ToString(), 2003u,
                });
        }

        #region SilverlightControlInterface

        /// <summary>
        /// Called by C++ code to strip out the platform bridge from
        /// the native app and store with local platform variable.
		/// </summary>
		[ScriptableMember]
		public virtual void PlatformLoaded(ScriptObject nativeApp)
		{
            // The NativeHost wrapper is created before GetCustomBridge is invoked. If that call
            // throws, the platform accessors already work while CustomBridge keeps its previous
            // value.
            nativeHost = new NativeHost(nativeApp);
            customBridge =
                (ScriptObject)nativeApp.Invoke("GetCustomBridge");
        }

        /// <summary>
        /// This should be called when the platform is leaving, so
        /// that the application can clean up the reference to the
        /// platform bridge.
        /// </summary>
        [ScriptableMember]
        public virtual void PlatformUnloaded()
        {
            // Disposes the NativeHost created in PlatformLoaded and drops the custom bridge.
            // Calling this before PlatformLoaded throws NullReferenceException.
            nativeHost.Dispose();
            customBridge = null;
        }

        /// <summary>
        /// This is the instance creation function that gets called when
        /// the platform is initialized.  We need to see if we need to
        /// create any new instances of applications.
        /// </summary>
        /// <param name="type">The type of the component being hosted,
        /// allowed values are ControlType::PlatformControl and ControlType::TestControl.</param>
        /// <param name="data"> XML data passed into the Silverlight control</param>
        /// <param name="globalId">The instance ID of this control.</param>
        [ScriptableMember]
        public virtual void CreateInstance(int type, string data, int globalId)
        {
            // Example: CreateInstance(t, d, 42) stores 42, and a second call before
            // DestroyInstance finds 42 and throws. DestroyInstance resets the id to 0 and lets the
            // next call through. This base implementation does not use the type and data
            // arguments.
            if (this.globalId != 0)
            {
                throw new InvalidOperationException(
                    "Received a second CreateInstance call on the same Silverlight control " +
                    "without calling DestroyInstance or properly finishing DestroyInstance");
            }

            this.globalId = globalId;
        }

        /// <summary>
        /// Tells the application to create a new context for us. Contexts are
        /// basically browser tabs.
        /// </summary>
        [ScriptableMember]
        public virtual void CreateContext(long contextId)
        {
            // Passes 0 for the two remaining session arguments. The same context id is what
            // ActivateContext and DestroyContext later hand to the StateManager.
            StateManager.CreateNewSession(contextId, 0, 0);
        }

        /// <summary>
        /// Tells the application to activate a context.
        /// </summary>
        [ScriptableMember]
        public virtual void ActivateContext(long contextId)
        {
            StateManager.ActivateSession(contextId);
        }

        /// <summary>
        /// Tells the application to destroy an existing context.
        /// </summary>
        [ScriptableMember]
        public virtual void DestroyContext(long contextId)
        {
            StateManager.DestroySession(contextId);
        }

        /// <summary>
        /// This function gets called when the client instance is destroyed.
        /// </summary>
        [ScriptableMember]
        public virtual void DestroyInstance()
        {
            // The id is reset first, so the CreateInstance guard is open again even if destroying
            // the sessions or clearing the root visual throws afterwards.
            globalId = 0;

            stateManager.DestroyAllSessions();

            rootVisual.Clear();
        }

        #endregion SilverlightControlInterface

        /// <summary>
        /// ExpandSearchSlider, CollapseSearchSlider and OpenSettingsFlyout throw
        /// NotImplementedException unless a derived application overrides them.
        /// </summary>
        public virtual double ExpandSearchSlider(double desiredWidth)
        {
            throw new System.NotImplementedException();
        }

        public virtual void CollapseSearchSlider()
        {
            throw new System.NotImplementedException();
        }

        public virtual void OpenSettingsFlyout()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Subset of client data.
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        internal ClientData GetComponentData(Guid componentId)
        {
            // An id that was never added through AddComponentData or UpdateComponentData throws
            // KeyNotFoundException from the indexer. The PlatformStorageFile component constructor
            // depends on this lookup.
            return componentData[componentId];
        }

        #region Protected Methods

        /// <summary>
        /// This function is provided so the client can retrieve their own
        /// isolated storage location.
        /// </summary>
        [CLSCompliant(false)]
        protected static PlatformStorageFile GetApplicationStorage(string rootFolder)
        {
            // The RootPath setter appends a trailing backslash, so
            // GetApplicationStorage(string.Empty) yields a root of "\", and ClientManifestPath
            // then combines to "\AppManager\CM.xml".
            return new PlatformStorageFile(NativeHost.Platform) { RootPath = rootFolder };
        }

        /// <summary>
        /// This function provides an interface to get the system information. 
        /// </summary>
        /// <param name="rootPath">The folder that SystemInformation.xml is stored</param>
        /// <returns>SystemInformation object</returns>
        protected static SystemInformation GetSysInformation(string rootPath)
        {
            return new SystemInformation(NativeHost.Platform,
                CustomBridge) { RootPath = rootPath };
        }

        /// <summary>
        /// This method provides an interface to create a new flyout.
        /// </summary>
        /// <param name="data">The data for the side bar.</param>
        /// <returns>A newly created Flyout.</returns>
        protected static Flyout CreateFlyout(string data)
        {
            return new Flyout(data);
        }

        /// <summary>
        /// This method provides a way to populate the application load object
        /// and return to the client application populated client objects.
        /// </summary>
        /// <param name="clientManifestPath">The path to the client manifest.</param>
        /// <returns>A dictionary that maps client Id to client data.</returns>
        protected static Dictionary<string, ClientData> GetClientInfo(string clientManifestPath)
        {
            // Starts empty and is replaced only once the manifest has been read and parsed. If
            // every attempt fails, the method throws instead of returning it.
            Dictionary<string, ClientData> inDataStructure =
                new Dictionary<string, ClientData>();
            XElement clientManifestRoot;
            using (PlatformStorageFile appStorage = GetApplicationStorage(string.Empty))
            {
                // We need to take care of the IOException. Since we're only
                // reading from the file, we want to just wait a little while and
                // try to open the file again, but not forever.
                int attempts = 0;
                while (true)
                {
                    // The try covers both opening the file and parsing it, so an IOException
                    // raised while PopulateClientDataStructure reads the stream is retried the
                    // same way as a failed open.
                    try
                    {
                        using (PlatformStorageFileStream clientManifestStream =
                            appStorage.OpenFile(clientManifestPath,
                            FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            inDataStructure =
                                ClientManifest.PopulateClientDataStructure(clientManifestStream,
                                out clientManifestRoot);
                        }
                        break;
                    }
                    catch (IOException)
                    {
                        // attempts becomes 1 on the first failure and the 200th failure rethrows,
                        // so there are at most 199 sleeps. Exceptions other than IOException are
                        // not caught and leave the loop at once.
                        if (++attempts == ClientManifestOpenAttempts)
                        {
                            throw;
                        }

                        // Random.Next excludes its upper bound, so each pause is 5 to 14 ms, and
                        // it blocks the calling thread.
                        System.Threading.Thread.Sleep(new Random().Next(5, 15));
                    }
                }
            }

            return inDataStructure;
        }

        #endregion

        #region Protected Methods

        protected void FireFlippy()
        {
            // The field starts as an empty delegate that no subscriber can remove, so this call
            // needs no null check even when nobody has subscribed.
            OnFlippy();
        }

        /// <summary>
        /// This method is intended to retrieve the client data for all of the clients
        /// of the application.
        /// </summary>
        /// <returns>The client data.</returns>
        protected IEnumerable<ClientData> GetComponents()
        {
            // Returns the dictionary's live value collection, so later Add or Update calls show up
            // in it. Changing the dictionary while a caller enumerates it throws
            // InvalidOperationException.
            return componentData.Values;
        }

        /// <summary>
        /// This method retrieves the client data for a single client.
        /// </summary>
        /// <param name="componentId">The client id to retrieve data for.</param>
        /// <returns>The client data for the given client id.</returns>
        protected ClientData GetComponentClientData(Guid componentId)
        {
            return GetComponentData(componentId);
        }

        /// <summary>
        /// This method is intended to set client data on a client.
        /// </summary>
        /// <param name="data">The client data to set.</param>
        /// <returns>The client id assigned to the client.</returns>
        protected Guid AddComponentData(ClientData data)
        {
            // Every call creates a fresh Guid and stamps it onto the data. Adding the same
            // ClientData object twice therefore creates two entries and leaves its Id equal to the
            // second key.
            var id = Guid.NewGuid();
            data.Id = id;
            componentData[id] = data;
            return id;
        }


        /// <summary>
        /// This method is intended to update client data on a client.
        /// </summary>
        /// <param name="componentId">The client id of the client to be updated.</param>
        /// <param name="data">The new client data to associate with the client.</param>
        protected void UpdateComponentData(Guid componentId, ClientData data)
        {
            // Inserts or replaces the entry. Stamping the Id keeps each stored ClientData's Id
            // equal to its dictionary key.
            data.Id = componentId;
            componentData[componentId] = data;
        }

        #endregion Protected Methods

        #region Framework Event Handlers

        /// <summary>
        /// Called when the application starts, connected to
        /// application event.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The root visual is created before the dispatcher is read from it. The Dispatcher
            // property and DestroyInstance both depend on this having run.
            rootVisual = new PlatformApplicationRootVisual();
            base.RootVisual = rootVisual;
            dispatcher = rootVisual.Dispatcher;
        }

        /// <summary>
        /// Called when the application exits, connected to
        /// application event.
        /// </summary>
        private void Application_Exit(object sender, System.EventArgs e)
        {
            // Removes every handler the constructor attached, including the StateManager hooks, so
            // later state events no longer reach this instance.
            stateManager.LoadState -= StateManager_LoadState;
            stateManager.SaveState -= StateManager_SaveState;

            this.Startup -=
                this.Application_Startup;
            this.Exit -=
                this.Application_Exit;
            this.UnhandledException -=
                this.Application_UnhandledException;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Mirrors StateManager_LoadState. Activation attaches both browser handlers and
        /// destruction removes both, while a reactivation pair toggles only BeforeNavigate, so
        /// DocumentComplete stays attached between reactivations. Example: activate (+2), save
        /// between reactivations (−1), reactivate (+1), destroy (−2) ends with no handlers.
        /// Changing one side without the other leaves handlers attached twice or missing.
        /// </summary>
        private void StateManager_SaveState(SessionState state, StateManager.SaveHint hint)
        {
            if (hint == StateManager.SaveHint.SessionBeingDestroyed)
            {
                state.Browser.DocumentComplete -= Browser_DocumentComplete;
                state.Browser.BeforeNavigate -= Browser_BeforeNavigate;
            }
            else if (hint == StateManager.SaveHint.BetweenSessionReactivations)
            {
                state.Browser.BeforeNavigate -= Browser_BeforeNavigate;
            }
        }

        private void StateManager_LoadState(SessionState state, StateManager.LoadHint hint)
        {
            if (hint == StateManager.LoadHint.Activation)
            {
                state.Browser.DocumentComplete += Browser_DocumentComplete;
                state.Browser.BeforeNavigate += Browser_BeforeNavigate;
            }
            else if (hint == StateManager.LoadHint.Reactivated)
            {
                state.Browser.BeforeNavigate += Browser_BeforeNavigate;
            }
        }

        void Browser_BeforeNavigate(string url, string httpheaders, string refer,
            string postdata, string method, string urldest)
        {
        }

        void Browser_DocumentComplete(string title, string url, bool topLevelContainer)
        {
        }

        /// <summary>
        /// Function for handling all the unhanded exceptions
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            string message = "PlatformApplicationBase Unhandled Exception!!!\r\n";
            if (e != null && e.ExceptionObject != null)
            {
                message += String.Format("\r\nMessage:\r\n{0}\r\n\r\nStackTrace:\r\n{1}",
                    e.ExceptionObject.Message, e.ExceptionObject.StackTrace);
            }
        }

        #endregion Private Methods
    }
}
