using System;
using System.Windows.Browser;

namespace PlatformExtension { 
    /// <summary>
    /// Encapsulates native consumer COM object that allows the user of
    /// this class to get access to platform server functionality.
    /// </summary>
    public class NativeHost : IDisposable
    {
        #region Private/Internal Members
        private  ScriptObject nativeHost;
        private ScriptObject appNode;
        private  ScriptObject platformServicesObject;
        private EventRegistrar eventRegistrar;
        private ObjectDirectory objectDirectory;
        private Registry sharedRegistry;
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Constructor of the native host.
        /// </summary>
        /// <param name="nativeHost"> link to native host. </param>
        public NativeHost(ScriptObject nativeHost)
        {
            // The host object is required: the next line dereferences it, so a null argument
            // throws here.
            this.nativeHost = nativeHost;
            // The application node is fetched once here and later passed as the parent when
            // objects register.
            this.appNode = (ScriptObject)nativeHost.Invoke("GetRemoteObject");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Readonly link to native host.
        /// </summary>
        public ScriptObject NativeAppHost
        {
            get { return nativeHost; }
        }

        /// <summary>
        /// Readonly link to platform bridge.
        /// </summary>
        public ScriptObject Platform
        {
            get
            {
                // Fetched lazily and cached. Once Dispose clears nativeHost, the getter returns
                // null and stops fetching.
                if (platformServicesObject == null && nativeHost != null)
                {
                    platformServicesObject = (ScriptObject)nativeHost.Invoke("GetPlatformBridge");
                }
                return platformServicesObject; 
            }
        }

        /// <summary>
        /// Readonly link to object directory.
        /// </summary>
        public ObjectDirectory ObjectDirectory
        {
            get
            {
                if (objectDirectory == null)
                {
                    // ObjectDirectory's constructor reads PlatformApplicationBase.NativeHost, so
                    // that static must already be set before first access.
                    objectDirectory = new ObjectDirectory();
                }
                return objectDirectory;
            }
        }

        /// <summary>
        /// Readonly link to shared registry.
        /// </summary>
        public Registry SharedRegistry
        {
            get
            {
                if (sharedRegistry == null)
                {
                    // A registry created after Dispose is not cleared by Dispose, because Dispose
                    // does not touch it.
                    sharedRegistry = new Registry(PlatformExtensionCommon.Shared_Registry_TopLevel_Key);
                }
                return sharedRegistry;
            }
        }

        /// <summary>
        /// Readonly application node object.
        /// </summary>
        public ScriptObject ApplicationNode
        {
            get { return appNode; }
        }

        /// <summary>
        /// Readonly event registration maintenance object.
        /// </summary>
        public EventRegistrar EventRegistrar
        {
            get
            {
                if (eventRegistrar == null) 
                {
                    // Construction runs two directory lookups through
                    // PlatformApplicationBase.NativeHost, so the first access depends on the host
                    // being available.
                    eventRegistrar = new EventRegistrar();
                }
                return eventRegistrar;
            }
        }
        #endregion

        /// <summary>
        /// Get a managed remoted object.
        /// </summary>
        /// <returns> return a managed remote object. </returns>
        public ScriptObject CreateManagedRemoteObject()
        {
            return (ScriptObject)Platform.Invoke("CreateManagedRemoteObject");
        }

        /// <summary>
        /// Create a registry store.
        /// </summary>
        /// <param name="storeName"> store name to be created.</param>
        /// <returns> return a script object presents the registry store. </returns>
        public ScriptObject CreateRegistryStore(String storeName)
        {
            ScriptObject registryStore = null;
            // A null or empty name returns null and never contacts the platform.
            if (!string.IsNullOrEmpty(storeName))
            {
                registryStore = (ScriptObject)Platform.Invoke("CreateRegistryStore");
                // A store must be initialized with its name before it is handed back.
                registryStore.Invoke("Initialize", storeName);
            }
            return registryStore;
        }

        /// <summary>
        /// Dispose current instance of Native Host.
        /// </summary>
        public void Dispose()
        {
            // The directory is disposed before the registrar. Either can be lazily rebuilt
            // afterwards by its getter if accessed again.
            if (objectDirectory != null)
            {
                objectDirectory.Dispose();
                objectDirectory = null;
            }

            if (eventRegistrar != null)
            {
                eventRegistrar.Dispose();
                eventRegistrar = null;
            }

            appNode = null;
            nativeHost = null;
            platformServicesObject = null;
        }
    }
}
