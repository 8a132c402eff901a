using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using PlatformExtension;
using ToolbarHost;

namespace Tests
{
    /// <summary>
    /// The host's part for a test: the native host stand-in on a new storage folder, and a started
    /// platform application that has had PlatformLoaded and CreateInstance.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public const string FirstRunManifest =
            "<ClientManifest><Applications><Toolbar><Application Name=\"FirstRun\" Path=\"FirstRun\" Version=\"1.0.0.0\" " +
            "XAP=\"FirstRun.xap\" Locale=\"en-us\" Brand=\"default\" Dist=\"default\" Enabled=\"1\" UiRank=\"0\" LanguageAgnostic=\"1\" " +
            "PlatformLowVersion=\"1.0\" PlatformHighVersion=\"9.0\" Quota=\"0\" ComponentType=\"T,FR\" /></Toolbar></Applications></ClientManifest>";

        public TestHost()
        {
            Storage = Path.Combine(Path.GetTempPath(), "firstrun-tests-" + Guid.NewGuid().ToString("N"));
            Native = new NativeToolbarHost(Storage);
            Native.UseAsProxy();
            App = new TestPlatformApplication();
            App.Start(new Uri("http://appfiles.example/Applications/Platform.xap"));
            Dispatcher = Dispatcher.CurrentDispatcher;
            App.PlatformLoaded(Native.NativeApp);
            App.CreateInstance(0, string.Empty, 7);
        }

        public string Storage { get; private set; }

        public NativeToolbarHost Native { get; private set; }

        public TestPlatformApplication App { get; private set; }

        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Writes a file of platform storage; the path uses forward slashes.
        /// </summary>
        public void Write(string path, string text)
        {
            string file = Path.Combine(Storage, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        /// <summary>
        /// Installs FirstRun.xap and a CM.xml naming it, and writes SystemInformation.xml with the values.
        /// </summary>
        public void InstallFirstRun(params string[] nameValuePairs)
        {
            Directory.CreateDirectory(Path.Combine(Storage, "Applications"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FirstRun.xap"), Path.Combine(Storage, "Applications", "FirstRun.xap"));
            Write("AppManager/CM.xml", FirstRunManifest);
            var values = new System.Text.StringBuilder("<SystemInformation>");
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                values.Append("<Value Name=\"" + nameValuePairs[i] + "\">" + nameValuePairs[i + 1] + "</Value>");
            }

            Write("SystemInformation.xml", values.Append("</SystemInformation>").ToString());
        }

        /// <summary>
        /// Registers the clients of CM.xml and loads the first one, as the platform application does.
        /// </summary>
        public PlatformComponentBase LoadFirstRun(out Guid componentId)
        {
            ClientData client = new List<ClientData>(TestPlatformApplication.ClientInfo().Values)[0];
            componentId = App.Add(client);
            client.Component = PlatformComponentBase.CreatePlatformComponent(client);
            return client.Component;
        }

        public void Settle()
        {
            if (!Dispatcher.RunUntilIdle(TimeSpan.FromSeconds(20)))
            {
                throw new TimeoutException("The dispatcher did not settle");
            }
        }

        public void Dispose()
        {
            App.Stop();
            Native.Dispose();
            Directory.Delete(Storage, true);
        }
    }

    /// <summary>
    /// The platform application of the tests: it records reload requests and opens the protected
    /// calls that a platform application makes.
    /// </summary>
    internal sealed class TestPlatformApplication : PlatformApplicationBase
    {
        public List<Guid> Reloads { get; } = new List<Guid>();

        public PlatformApplicationRootVisual Root
        {
            get { return RootVisual; }
        }

        public static Dictionary<string, ClientData> ClientInfo()
        {
            return GetClientInfo(ClientManifestPath);
        }

        public static PlatformStorageFile Storage(string rootFolder)
        {
            return GetApplicationStorage(rootFolder);
        }

        public static SystemInformation SystemInformation(string rootPath)
        {
            return GetSysInformation(rootPath);
        }

        public static Flyout NewFlyout(string data)
        {
            return CreateFlyout(data);
        }

        public override void ReloadApplications(Guid compGuid)
        {
            Reloads.Add(compGuid);
        }

        public Guid Add(ClientData data)
        {
            return AddComponentData(data);
        }

        public void Flip()
        {
            FireFlippy();
        }
    }
}
