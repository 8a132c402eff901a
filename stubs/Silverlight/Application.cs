// Stand-in for the Silverlight 4 plug-in runtime: System.Windows.Application and the types around it, as the
// project's files call them, plus the host side (Start, Stop) that the plug-in itself would perform.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// What the plug-in tells the application about where it was loaded from.
    /// </summary>
    public class SilverlightHost
    {
        public Uri Source { get; internal set; }
    }

    public class Application
    {
        private static Application current;
        private SynchronizationContext previousContext;

        public event EventHandler<StartupEventArgs> Startup;

        public event EventHandler Exit;

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static Application Current
        {
            get { return current; }
        }

        public UIElement RootVisual { get; set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public SilverlightHost Host { get; } = new SilverlightHost();

        /// <summary>
        /// Gives an entry of a package (a zip such as a .xap), or null when the package has no such entry.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource)
        {
            Stream package = zipPackageStreamResourceInfo.Stream;
            package.Seek(0, SeekOrigin.Begin);
            using (var zip = new ZipArchive(package, ZipArchiveMode.Read, true))
            {
                string name = uriResource.OriginalString.TrimStart('/').Replace('\\', '/');
                ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, name, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    return null;
                }

                var copy = new MemoryStream();
                using (Stream data = entry.Open())
                {
                    data.CopyTo(copy);
                }

                copy.Position = 0;
                return new StreamResourceInfo(copy, null);
            }
        }

        /// <summary>
        /// Reads "/Assembly;component/path" from that assembly's embedded resources, or gives null.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string[] parts = uriResource.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            if (parts.Length != 2)
            {
                return null;
            }

            string path = parts[1].Replace('\\', '/');
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == parts[0]).Reverse())
            {
                string name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
                if (name != null)
                {
                    return new StreamResourceInfo(assembly.GetManifestResourceStream(name), null);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the element tree of a .xaml page onto the component that InitializeComponent passes.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            StreamResourceInfo page = GetResourceStream(resourceLocator);
            if (page == null)
            {
                throw new XamlParseException("No page at " + resourceLocator);
            }

            using (page.Stream)
            {
                XamlReader.Load(XElement.Load(page.Stream), component);
            }
        }

        /// <summary>
        /// Host side: what the plug-in does when it has loaded the application from source. The calling
        /// thread becomes the UI thread, with a new dispatcher, and Startup is raised on it.
        /// </summary>
        public void Start(Uri source)
        {
            BufferingWebRequestCreator.Register();
            current = this;
            Host.Source = source;
            previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.StartNew()));
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs());
            }
        }

        /// <summary>
        /// Host side: what the plug-in does when it unloads the application.
        /// </summary>
        public void Stop()
        {
            if (Exit != null)
            {
                Exit(this, EventArgs.Empty);
            }

            SynchronizationContext.SetSynchronizationContext(previousContext);
            if (current == this)
            {
                current = null;
            }
        }

        /// <summary>
        /// Reports an exception that UI-thread work threw; true when a handler marked it handled.
        /// </summary>
        internal static bool ReportUnhandled(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (current != null && current.UnhandledException != null)
            {
                current.UnhandledException(current, args);
            }

            return args.Handled;
        }
    }

    /// <summary>
    /// Loads a package's assembly from its bytes. References of such assemblies resolve to the assemblies that are
    /// already loaded, as they did inside the plug-in.
    /// </summary>
    public class AssemblyPart
    {
        private static int resolverAdded;

        public Assembly Load(Stream assemblyStream)
        {
            if (Interlocked.Exchange(ref resolverAdded, 1) == 0)
            {
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => AppDomain.CurrentDomain.GetAssemblies()
                    .LastOrDefault(a => a.GetName().Name == new AssemblyName(e.Name).Name);
            }

            var bytes = new MemoryStream();
            assemblyStream.CopyTo(bytes);
            return Assembly.Load(bytes.ToArray());
        }
    }

    /// <summary>
    /// The plug-in's web requests read the whole response before they complete, so a response stream can be
    /// measured and rewound. WebClient asks WebRequest for its requests; this makes them do the same.
    /// </summary>
    internal class BufferingWebRequestCreator : IWebRequestCreate
    {
        private static int registered;

        public static void Register()
        {
            if (Interlocked.Exchange(ref registered, 1) == 0)
            {
                WebRequest.RegisterPrefix("http://", new BufferingWebRequestCreator());
            }
        }

        public WebRequest Create(Uri uri)
        {
            HttpWebRequest request = WebRequest.CreateHttp(uri);
            request.AllowReadStreamBuffering = true;
            return request;
        }
    }

    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();

        /// <summary>
        /// A missing key gives null.
        /// </summary>
        public object this[object key]
        {
            get
            {
                object value;
                items.TryGetValue(key, out value);
                return value;
            }
        }

        public void Add(object key, object value)
        {
            items.Add(key, value);
        }

        public bool Contains(object key)
        {
            return items.ContainsKey(key);
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; private set; }

        public string ContentType { get; private set; }
    }
}
