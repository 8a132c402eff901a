/*
 * Covers how the platform gets client data and components. It reads the app manager's manifest
 * from platform storage, creates ClientData and CustomDll objects for a registered client, and
 * loads the first-run component from its package. Each test first writes files into the host's
 * storage folder, then makes the call, then inspects the host's application or files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using PlatformExtension;
using Xunit;

namespace Tests
{
    public class ComponentLoadingTests
    {
        [Fact]
        public void GetClientInfoReadsManifestOfPlatformStorageWaitsForLockedFileAndGivesUpOnMissingOne()
        {
            using (var host = new TestHost())
            {
                host.Write("AppManager/CM.xml", "<ClientManifest><Applications><Toolbar>" + Clients.App("Mail", 3, string.Empty) +
                    Clients.App("News") + "</Toolbar></Applications></ClientManifest>");
                Dictionary<string, ClientData> clients;
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // The file is opened with FileShare.None and a timer closes it after 300 ms, so
                // ClientInfo can only succeed by waiting and retrying; the 250 ms check leaves
                // room for timer slack.
                using (var locked = new FileStream(Path.Combine(host.Storage, "AppManager", "CM.xml"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                using (new Timer(_ => locked.Dispose(), null, 300, Timeout.Infinite))
                {
                    clients = TestPlatformApplication.ClientInfo();
                }

                Assert.True(watch.ElapsedMilliseconds >= 250);

                // Keys come back in manifest order, and News, built with Clients.App defaults,
                // reads back with version 1.0.0.0.
                Assert.Equal(new[] { "Mail", "News" }, clients.Keys);
                Assert.Equal("Mail.xap", clients["Mail"].XAP);
                Assert.Equal(3, clients["Mail"].Quota);
                Assert.Equal(new Version(1, 0, 0, 0), clients["News"].Version);

                File.Delete(Path.Combine(host.Storage, "AppManager", "CM.xml"));
                // With the file gone, ClientInfo must fail rather than wait forever. It runs on a
                // task with a 10-second limit, and Wait wraps the FileNotFoundException in an
                // AggregateException.
                Task<Dictionary<string, ClientData>> missing = Task.Run(() => TestPlatformApplication.ClientInfo());
                Assert.IsType<FileNotFoundException>(Assert.Throws<AggregateException>(() => missing.Wait(TimeSpan.FromSeconds(10))).InnerException);
            }
        }

        [Fact]
        public void CreatorsAnswerOnlyTheAppManager()
        {
            using (var host = new TestHost())
            {
                // Register gives each client a Guid; only the client registered as AppManager may
                // create objects, and any other caller gets null back.
                Dictionary<string, Guid> ids = Clients.Register(host, Clients.App("AppManager"), Clients.App("Mail"));
                var types = new List<ControlType> { ControlType.Flyout };
                // Version and quota are taken from the arguments: "2.1" becomes Version(2, 1), and
                // the last argument, 7, becomes Quota.
                ClientData made = ClientData.CreateClientDataObject(ids["AppManager"], "New", "2.1", "new", "new.xap", 4, "en-us", "b", "d",
                    true, new List<CustomDll>(), false, "1.0", "3.0", types, 7);
                Assert.Equal("New", made.Name);
                Assert.Equal(new Version(2, 1), made.Version);
                Assert.Equal(7, made.Quota);
                Assert.Null(ClientData.CreateClientDataObject(ids["Mail"], "New", "2.1", "new", "new.xap", 4, "en-us", "b", "d",
                    true, new List<CustomDll>(), false, "1.0", "3.0", types, 7));

                CustomDll dll = CustomDll.CreateCustomDll(ids["AppManager"], "ext", "new\\ext.dll");
                Assert.Equal("ext", dll.Name);
                Assert.Equal("new\\ext.dll", dll.Path);
                Assert.Null(CustomDll.CreateCustomDll(ids["Mail"], "ext", "new\\ext.dll"));
            }
        }

        [Fact]
        public void CreatePlatformComponentLoadsFirstRunAndMergesItsResources()
        {
            using (var host = new TestHost())
            {
                host.InstallFirstRun("Locale", "en-us");
                Guid id;
                PlatformComponentBase component = host.LoadFirstRun(out id);
                Assert.Equal("App", component.GetType().Name);
                Assert.Equal("FirstRun", component.GetType().Assembly.GetName().Name);
                // Loading merges the component's resources into the application's, and the merged
                // entry is the same object the component holds.
                Assert.True(host.App.Resources.Contains("FirstRunTextBrush"));
                Assert.NotNull(host.App.Resources["FirstRunTextBrush"]);
                Assert.Same(component.Resources["FirstRunTextBrush"], host.App.Resources["FirstRunTextBrush"]);
            }
        }

        [Theory]
        [InlineData("missing xap")]
        [InlineData("other version")]
        [InlineData("no manifest")]
        public void CreatePlatformComponentRefusesBadPackage(string fault)
        {
            using (var host = new TestHost())
            {
                host.InstallFirstRun("Locale", "en-us");
                string xap = Path.Combine(host.Storage, "Applications", "FirstRun.xap");
                // Each fault breaks the package in its own way: the xap is removed, the manifest's
                // version no longer matches the package, or AppManifest.xaml is deleted from the
                // xap. Every case must throw PlatformComponentLoadException.
                if (fault == "missing xap")
                {
                    File.Delete(xap);
                }
                else if (fault == "other version")
                {
                    host.Write("AppManager/CM.xml", TestHost.FirstRunManifest.Replace("Version=\"1.0.0.0\"", "Version=\"1.0.0.1\""));
                }
                else
                {
                    using (ZipArchive zip = ZipFile.Open(xap, ZipArchiveMode.Update))
                    {
                        zip.GetEntry("AppManifest.xaml").Delete();
                    }
                }

                Guid id;
                Assert.Throws<PlatformComponentLoadException>(() => host.LoadFirstRun(out id));
                // A failed load must leave the application's resources without the component's
                // entries.
                Assert.False(host.App.Resources.Contains("FirstRunTextBrush"));
            }
        }
    }
}
