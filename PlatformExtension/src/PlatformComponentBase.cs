using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Resources;
using System.Xml.Linq;
using System.IO.IsolatedStorage;

namespace PlatformExtension
{
    /// <summary>
    /// defines the base of all components
    /// </summary>
    public abstract class PlatformComponentBase : Application, IPlatformTaskComponent, IPlatformUIComponent
    {
        private const string AppManifest = "AppManifest.xaml";
        private static readonly XNamespace DefaultNamespace = "http://schemas.microsoft.com/client/2007/deployment";
        private static readonly XNamespace XNameNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        // For singleton multi thread Safe
        private static object lockObj = new object();

        private List<CustomDll> customDllList;

        public abstract List<string> ResourceKeyList
        {
            get;
        }

        #region IPlatformTaskComponent and IPlatformUIComponent
        public abstract void CreateTask(Guid componentId);

        public abstract void DestroyTask();

        public abstract FrameworkElement CreateControl(ControlType type, Dictionary<string, string> data, Guid componentId, int id);

        public abstract void DestroyControls();
        #endregion

        #region Public Methods

        /// <summary>
        /// constructor
        /// </summary>
        protected PlatformComponentBase()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;
        }

        /// <summary>
        /// This property cannot be called, it is on the base class 
        /// and always throws because a component is not the
        /// running Application object.
        /// </summary>
        public new static Application Current
        {
            get
            {
                throw new NotSupportedException("Application.Current does not return a reference to your Application object");
            }
        }
        
        public List<CustomDll> CustomDllList
        {
            get
            {
                return this.customDllList;
            }
            set
            {
                this.customDllList = value;
            }
        }

        /// <summary>
        /// Create a platform component.  This method takes in clientData which is the
        /// result of parsing data from client manifest.  Client data contains system
        /// environment which includes XAP name (to be loaded into Xap Stream),
        /// Entry Point Name (to create instance of PlatformComponent for the app) .  
        /// The XAP is read from the installed applications folder in storage.
        /// </summary>
        /// <param name="clientData">
        /// A place holder to store relevant
        /// app info.  See ClientData for more detail.
        /// </param>
        /// <returns>PlatformComponent</returns>
        public static PlatformComponentBase CreatePlatformComponent(ClientData clientData)
        {
            PlatformComponentBase app = null;
            // The path is relative to the platform storage root, so "Foo.xap" is opened as
            // "Applications\Foo.xap".
            string installedRelativePath = "Applications\\" + clientData.XAP;
           
            // lock mutithreads. this process will save a copy of XAP into Isolated Storage 
            // that's not thread safe and it will cause file access exceptions
            // If we lock this process we would not get any exceptions
            lock (lockObj)
            {
                // The whole load runs under one static lock, so only one component package is
                // read, loaded and merged at a time across threads.
                using (var storageFile = new PlatformStorageFile(PlatformApplicationBase.Platform))
                {
                    using (Stream xapStream = storageFile.OpenReadOnlyStream(installedRelativePath))
                    {
                        // A missing package file surfaces here as a null stream, which is turned
                        // into a load exception rather than a null reference later on.
                        if (xapStream == null)
                        {
                            throw new PlatformComponentLoadException("Failed to load component - Xap stream is null for " + installedRelativePath);
                        }

                        // The content type is passed as null; the package is only used as a source
                        // for GetResourceStream lookups.
                        StreamResourceInfo xapSri = new StreamResourceInfo(xapStream, null);
                        XElement deploymentNode = GetDeploymentNode(xapSri);

                        // Reflect out app assembly object
                        Assembly appAssembly = LoadAssemblies(deploymentNode, xapSri, clientData);

                        // Pull the type from the deployment node
                        XAttribute entryPoint = deploymentNode.Attribute("EntryPointType");

                        // A null result means the entry point type is missing or does not derive
                        // from PlatformComponentBase, which is turned into a load exception.
                        app = appAssembly.CreateInstance(entryPoint.Value) as PlatformComponentBase;
                        if (app == null)
                        {
                            throw new PlatformComponentLoadException("Failed to load component - " + entryPoint.Value + " is not a PlatformComponentBase");
                        }

                        // merge resources
                        PlatformComponentBase.MergeResources(app);
                    }
                }
            }

            return app;
        }

        /// <summary>
        /// Reads the x:Key of each direct child of the PlatformComponentBase.Resources element in
        /// the given XAML file. Children without a key are skipped, and an absent resources element
        /// gives an empty list.
        /// </summary>
        public static List<string> AppResourceKeys(string xamlFile)
        {
            List<string> resourceKeyList = new List<string>();
            // The page is read from the component's package through the runtime's resource lookup.
            XElement xmlData = XElement.Load(Application.GetResourceStream(new Uri(xamlFile, UriKind.Relative)).Stream);

            if (xmlData != null)
            {
                XNamespace appNameSpace = "clr-namespace:PlatformExtension;assembly=PlatformExtension";
                XElement appResources = xmlData.Element(appNameSpace + "PlatformComponentBase.Resources");
                if (appResources != null)
                {
                    foreach (XElement resource in appResources.Elements())
                    {
                        string key = (string)resource.Attribute(XNameNamespace + "Key");
                        if (key != null)
                        {
                            resourceKeyList.Add(key);
                        }
                    }
                }
            }

            return resourceKeyList;
        }

        /// <summary>
        /// The default configuration finishes at once by calling the callback on the caller's
        /// thread; overrides must still call it exactly once.
        /// </summary>
        public virtual void Configure(Guid componentId, ConfigureCompleteDelegate callback)
        {
            callback(componentId);
        }
        public virtual void InitializeUIComponent(Guid componentId)
        {
        }

        public virtual void DisposeUIComponent()
        {
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Parse app manifest using deployment node to get the entry point, where
        /// enty point is per registered per app during installation.  Entry point is
        /// usually named after the app itself.
        /// </summary>
        /// <param name="deploymentNode">deploymentNode stores information related to entry
        /// point</param>
        /// <param name="xapSri">resource stream of the XAP, which contains either 1 or 2
        /// assemblies.  The extra assembly contains wraper code to create real app implementation.</param>
        /// <param name="clientData">cm record</param>
        /// <returns>assembly of entry point</returns>
        private static Assembly LoadAssemblies(XElement deploymentNode, StreamResourceInfo xapSri, ClientData clientData)
        {
            // Stays null until the entry point assembly is loaded and its version has been
            // checked.
            Assembly entryPointAssembly = null;

            // Load assemblies until we find the entry point assembly, we need the
            // entry point info from the manifest.
            XAttribute epAssembly = deploymentNode.Attribute("EntryPointAssembly");
            XAttribute epType = deploymentNode.Attribute("EntryPointType");
            XElement assemblyParts = deploymentNode.Element(DefaultNamespace + "Deployment.Parts");

            // All three manifest entries are needed: the parts to load, the assembly name to match
            // and the type name used later by CreatePlatformComponent.
            if (assemblyParts == null || epAssembly == null || epType == null)
            {
                throw new PlatformComponentLoadException("Failed to load component, AppManifest.xaml missing information");
            }

            var parts = assemblyParts.Elements(DefaultNamespace + "AssemblyPart");

            // Every listed part is loaded, not only the entry point, so that its dependencies are
            // available when the entry type is created.
            foreach (var part in parts)
            {
                XAttribute name = part.Attribute(XNameNamespace + "Name");
                XAttribute source = part.Attribute("Source");

                if (name != null && source != null)
                {
                    // Each lookup reads the package from its current position, so the stream is
                    // rewound before every part.
                    if (xapSri.Stream.Position != 0)
                    {
                        xapSri.Stream.Seek(0, SeekOrigin.Begin);
                    }

                    // Get assemblypart and check if it is entry point assembly
                    StreamResourceInfo sri = Application.GetResourceStream(xapSri, new Uri(source.Value, UriKind.Relative));

                    // GetResourceStream returns NULL if the resource was already loaded.  This happens when the 
                    // xap file comes from different server even though the file with same name when PF loads
                    // xap from two servers.  There's no known solution for the issue, but we found retry the **same
                    // sleep time** would work most of the time.
                    if (sri == null)
                    {
                        // A single retry after a pause of 50 to 69 ms; a second null result fails
                        // the whole load.
                        System.Threading.Thread.Sleep(new Random().Next(50, 70));
                        sri = Application.GetResourceStream(xapSri, new Uri(source.Value, UriKind.Relative));
                    }
                    if (sri == null)
                    {
                        throw new PlatformComponentLoadException("Failed to get resource stream from" + source.Value);
                    }

                    AssemblyPart assemblyPart = new AssemblyPart();
                    Assembly assembly = assemblyPart.Load(sri.Stream);

                    // The assembly name from the manifest is compared with a case-sensitive
                    // ordinal match against the part's x:Name.
                    if (assembly != null && epAssembly.Value == name.Value)
                    {
                        // Check if the asmbly version is same with version in CM                        
                        AssemblyName asmName = new AssemblyName(assembly.FullName);
                        if (asmName.Version == clientData.Version)
                        {
                            entryPointAssembly = assembly;
                        }
                        else
                        {
                            throw new PlatformComponentLoadException("Assembly version for " + clientData.Name + "does not match CM.xml");
                        }
                    }
                }
            }

            // Reached when no part carries the entry point name, or when that part lacks a name or
            // source.
            if (entryPointAssembly == null)
            {
                throw new PlatformComponentLoadException("No entry point assembly loaded from " + clientData.XAP);
            }

            return entryPointAssembly;
        }

        /// <summary>
        /// Merge the app resource with app manager resource since all apps would use the 
        /// same Resource
        /// </summary>
        /// <param name="newComponent">App to merge resource</param>
        private static void MergeResources(PlatformComponentBase newComponent)
        {
            // Keys already in the host application's resources are kept, so the first component
            // loaded wins for a shared key. A key missing from the component's own resources is
            // added with a null value.
            List<string> keyList = newComponent.ResourceKeyList;
            foreach (var key in keyList)
            {
                if (!PlatformApplicationBase.Current.Resources.Contains(key))
                    PlatformApplicationBase.Current.Resources.Add(key, newComponent.Resources[key]);
            }

        }

        /// <summary>
        /// Get deployment node.  Deployment node contains information on what assemblies
        /// to load and what is the entry point assembly
        /// </summary>
        /// <param name="xapSri">Resource stream containing each xap</param>
        /// <returns>Deployment node</returns>
        private static XElement GetDeploymentNode(StreamResourceInfo xapSri)
        {
            // AppManifest.xaml sits at the package root; the deployment node from it drives which
            // assemblies get loaded.
            StreamResourceInfo manifestStream = Application.GetResourceStream(xapSri, new Uri(PlatformComponentBase.AppManifest, UriKind.Relative));

            if (manifestStream == null)
            {
                throw new PlatformComponentLoadException("Failed to load AppManifest.xaml");
            }

            XDocument xmlDoc = XDocument.Load(manifestStream.Stream);

            XElement deploymentNode = xmlDoc.Element(DefaultNamespace + "Deployment");

            if (deploymentNode == null)
            {
                throw new PlatformComponentLoadException("Failed to load component - No deployment node found in AppManifest.xaml");
            }
            
            return deploymentNode;
        }      
        #endregion

        #region Event Handlers

        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The message is built but not reported or stored, and the exception is not marked
        /// handled.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            string strErrorMessage = "PlatformComponentBase Unhandled Exception!!!\r\n";
            if (e != null)
            { 
                if (e.ExceptionObject != null)
                { 
                    strErrorMessage += String.Format("\r\nMessage:\r\n{0}\r\n\r\nStackTrace:\r\n{1}", 
                                                     e.ExceptionObject.Message, 
                                                     e.ExceptionObject.StackTrace);
                }
            }
        }
        #endregion
    }
}
