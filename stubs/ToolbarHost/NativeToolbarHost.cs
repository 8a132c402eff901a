// Stand-in for the native toolbar host, which is a whole native program and is not rebuilt. It gives the script
// objects that the platform extension library calls, answering them by the names the library uses and keeping
// their state: the native application object, the platform bridge, a datastore on a real folder, the object
// directory with its event manager and browser tabs, the custom bridge for flyouts, registry stores, and a local
// HTTP server on 127.0.0.1 for application files and metrics pings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Browser;

namespace ToolbarHost
{
    public sealed class NativeToolbarHost : IDisposable
    {
        private readonly Dictionary<string, Dictionary<string, string>> registries = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// A host whose platform storage is the folder (made when missing).
        /// </summary>
        public NativeToolbarHost(string storageFolder)
        {
            StorageFolder = Path.GetFullPath(storageFolder);
            Directory.CreateDirectory(StorageFolder);
            Objects = new HostObjectDirectory();
            Events = new LocalEventManager();
            var hostNode = new HostNode("HOST", "MSVDS/Server/Host");
            hostNode.Add(Events);
            Objects.Add(hostNode);
            ApplicationNode = new HostNode("APPLICATION", "PlatformApplication");
            Objects.Add(ApplicationNode);
            Platform = new PlatformBridge(this);
            CustomBridge = new CustomBridge();
            NativeApp = new NativeApp(this);
            Server = new AppFileServer(StorageFolder);
        }

        public string StorageFolder { get; private set; }

        /// <summary>
        /// The native application object that the host hands to PlatformLoaded.
        /// </summary>
        public NativeApp NativeApp { get; private set; }

        public PlatformBridge Platform { get; private set; }

        public CustomBridge CustomBridge { get; private set; }

        public HostObjectDirectory Objects { get; private set; }

        /// <summary>
        /// The node that the native application gives as its remote object; managed objects register below it.
        /// </summary>
        public HostNode ApplicationNode { get; private set; }

        public LocalEventManager Events { get; private set; }

        public AppFileServer Server { get; private set; }

        /// <summary>
        /// Opens a browser tab: its WEBBROWSER node, named by the session id, with its WEBBROWSER_INFO child.
        /// </summary>
        public BrowserNode OpenTab(long sessionId, string browserName, string browserVersion)
        {
            var tab = new BrowserNode(Events, sessionId, browserName, browserVersion);
            Objects.Add(tab);
            return tab;
        }

        /// <summary>
        /// Sends the requests of WebClient and WebRequest to the host's server; loopback addresses bypass it.
        /// </summary>
        public void UseAsProxy()
        {
            WebRequest.DefaultWebProxy = new WebProxy(Server.Address) { BypassProxyOnLocal = true };
        }

        public void Dispose()
        {
            Server.Dispose();
        }

        internal Dictionary<string, string> Registry(string name)
        {
            lock (registries)
            {
                Dictionary<string, string> values;
                if (!registries.TryGetValue(name, out values))
                {
                    values = new Dictionary<string, string>();
                    registries[name] = values;
                }

                return values;
            }
        }
    }

    /// <summary>
    /// The native application object: the host's window, its bridges, extensions, drag and drop, and the
    /// catastrophic error UI.
    /// </summary>
    public sealed class NativeApp : ScriptObject
    {
        private readonly NativeToolbarHost host;

        internal NativeApp(NativeToolbarHost host)
        {
            this.host = host;
            WindowWidth = 800;
            WindowHeight = 600;
        }

        /// <summary>
        /// Each call of InvokeCatastrophicUI: source, version, error text and code.
        /// </summary>
        public List<object[]> CatastrophicUiCalls { get; } = new List<object[]>();

        public double ScreenX { get; set; }

        public double ScreenY { get; set; }

        public double WindowWidth { get; set; }

        public double WindowHeight { get; set; }

        public bool WindowVisible { get; set; }

        public bool WindowActive { get; set; }

        public bool WindowClosed { get; set; }

        public string ToolTip { get; set; }

        public object DragDropBridge { get; set; }

        public string DragData { get; set; }

        public int[] DragImage { get; set; }

        public HostNode GetRemoteObject()
        {
            return host.ApplicationNode;
        }

        public PlatformBridge GetPlatformBridge()
        {
            return host.Platform;
        }

        public CustomBridge GetCustomBridge()
        {
            return host.CustomBridge;
        }

        public void InvokeCatastrophicUI(object source, string version, string error, double code)
        {
            CatastrophicUiCalls.Add(new object[] { source, version, error, code });
        }

        /// <summary>
        /// A script object for a DLL that exists at the path (below platform storage), else null.
        /// </summary>
        public Extension LoadExtension(string name, string path)
        {
            return File.Exists(Path.Combine(host.StorageFolder, path.Replace('\\', '/'))) ? new Extension(name, path) : null;
        }

        public void SetDragDropBridge(object bridge)
        {
            DragDropBridge = bridge;
        }

        public void RevokeDragDropBridge()
        {
            DragDropBridge = null;
        }

        public void BeginDragDrop(string data)
        {
            DragData = data;
        }

        public void CaptureDragImage(int x, int y, int width, int height)
        {
            DragImage = new[] { x, y, width, height };
        }

        public double GetScreenX()
        {
            return ScreenX;
        }

        public double GetScreenY()
        {
            return ScreenY;
        }

        public double GetWindowWidth()
        {
            return WindowWidth;
        }

        public double GetWindowHeight()
        {
            return WindowHeight;
        }

        public void CloseWindow()
        {
            WindowClosed = true;
            WindowVisible = false;
        }

        public void ShowWindow()
        {
            WindowVisible = true;
        }

        public void SetActive()
        {
            WindowActive = true;
        }

        public void HideWindow()
        {
            WindowVisible = false;
        }

        public void ResizeWindow(int width, int height)
        {
            WindowWidth = width;
            WindowHeight = height;
        }

        public void MoveWindow(int x, int y, int width, int height)
        {
            ScreenX = x;
            ScreenY = y;
            ResizeWindow(width, height);
        }

        public void ClearToolTip()
        {
            ToolTip = null;
        }
    }

    /// <summary>
    /// A custom DLL that the host loaded for an application.
    /// </summary>
    public sealed class Extension : ScriptObject
    {
        internal Extension(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; private set; }

        public string Path { get; private set; }
    }
}
