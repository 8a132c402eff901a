/*
 * Drives the first-run component loaded from FirstRun.xap through its task and its panel. The task
 * reads list URLs from system values, fetches each list and stores its per-application entries,
 * then pings metrics and asks the application to reload; bad lists are retried on the host
 * dispatcher's clock. The panel follows download and configure progress events from the host and
 * switches to a tip screen when setup is done. Start installs the package with the test's system
 * values and records the component's own broadcasts in firstRunLoaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PlatformExtension;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The first-run component as the platform application drives it: loaded from FirstRun.xap,
    /// its events delivered by the host stand-in.
    /// </summary>
    public class FirstRunTests
    {
        /// <summary>
        /// The tests fill these lists with host.Write to Config/distrib.xml and Config/instance.xml
        /// before loading the component.
        /// </summary>
        private const string DistribList = "http://appfiles.example/Config/distrib.xml";
        private const string InstanceList = "http://appfiles.example/Config/instance.xml";

        /// <summary>
        /// Payloads of the first-run node's event 1, one entry per broadcast; the listener is
        /// attached in Start.
        /// </summary>
        private readonly List<object> firstRunLoaded = new List<object>();
        /// <summary>
        /// Guid of the loaded component, set by LoadFirstRun and passed back to CreateTask and
        /// CreateControl.
        /// </summary>
        private Guid id;

        [Fact]
        public void TaskStoresBothListsPingsAndReloads()
        {
            // DistribXml and MSNTBAppConfigInstanceXml are the system values that name the two
            // list URLs.
            using (TestHost host = Start("DistribXml", DistribList, "MSNTBAppConfigInstanceXml", InstanceList))
            {
                host.Write("Config/distrib.xml", "<Applications><Application Name=\"Search\" DistribURL=\"http://d.example/\" /></Applications>");
                host.Write("Config/instance.xml", "<Applications><Application Name=\"Search\" DistribURL=\"http://i.example/\" /></Applications>");
                PlatformComponentBase firstRun = host.LoadFirstRun(out id);
                firstRun.CreateTask(id);
                // Fetching is queued, so Settle has to run it before the results are checked.
                host.Settle();

                Assert.Contains("http://metrics.example/b/ss/", Assert.Single(host.Native.Server.MetricsPings));
                Assert.Equal(new[] { id }, host.App.Reloads);
                using (var values = new SystemInformation(id))
                {
                    // Each entry is stored under the application's Name plus DistribConfig or
                    // InstanceConfig, holding the DistribURL attribute read from that list.
                    Assert.Equal("http://d.example/", values.ReadAppIsolated("SearchDistribConfig"));
                    Assert.Equal("http://i.example/", values.ReadAppIsolated("SearchInstanceConfig"));
                }

                firstRun.DestroyTask();
            }
        }

        [Fact]
        public void MissingOrMalformedListUrlCountsAsDone()
        {
            // An unparsable URL counts as done at once: the reload happens without any Settle.
            using (TestHost host = Start("DistribXml", "not a url"))
            {
                PlatformComponentBase firstRun = host.LoadFirstRun(out id);
                firstRun.CreateTask(id);
                Assert.Equal(new[] { id }, host.App.Reloads);
            }
        }

        [Fact]
        public void ListEntriesMissingAnAttributeAreSkippedAndTheLastDuplicateWins()
        {
            using (TestHost host = Start("DistribXml", DistribList))
            {
                // The second A replaces the first, B has no DistribURL and the last entry has no
                // Name, so only ADistribConfig is stored.
                host.Write("Config/distrib.xml", "<Applications><Application Name=\"A\" DistribURL=\"u1\" /><Application Name=\"A\" DistribURL=\"u2\" />" +
                    "<Application Name=\"B\" /><Application DistribURL=\"u3\" /></Applications>");
                host.LoadFirstRun(out id).CreateTask(id);
                host.Settle();

                Assert.Single(host.App.Reloads);
                using (var values = new SystemInformation(id))
                {
                    Assert.Equal("u2", values.ReadAppIsolated("ADistribConfig"));
                    Assert.Null(values.ReadAppIsolated("BDistribConfig"));
                }
            }
        }

        /// <summary>
        /// A wrong root element, unclosed XML and an empty file all count as failed fetches.
        /// </summary>
        [Theory]
        [InlineData("<Apps><Application Name=\"A\" DistribURL=\"u\" /></Apps>")]
        [InlineData("<Applications>")]
        [InlineData("")]
        public void ABadListIsRetriedAfterAMinute(string badList)
        {
            using (TestHost host = Start("DistribXml", DistribList))
            {
                host.Write("Config/distrib.xml", badList);
                host.LoadFirstRun(out id).CreateTask(id);
                host.Settle();
                Assert.Empty(host.App.Reloads);

                host.Write("Config/distrib.xml", "<Applications />");
                // The retry fires at exactly 60 seconds: nothing after 59, then the reload one
                // second later, once the list is valid.
                host.Dispatcher.AdvanceClock(TimeSpan.FromSeconds(59));
                host.Settle();
                Assert.Empty(host.App.Reloads);
                host.Dispatcher.AdvanceClock(TimeSpan.FromSeconds(1));
                host.Settle();
                Assert.Single(host.App.Reloads);
            }
        }

        [Fact]
        public void AfterFiveFailuresTheRetryWaitsHalfAnHour()
        {
            using (TestHost host = Start("DistribXml", DistribList))
            {
                host.LoadFirstRun(out id).CreateTask(id);
                host.Settle();
                // No list was written, so the first attempt and five 60-second retries all fail.
                for (int retry = 0; retry < 5; retry++)
                {
                    host.Dispatcher.AdvanceClock(TimeSpan.FromSeconds(60));
                    host.Settle();
                }

                host.Write("Config/distrib.xml", "<Applications />");
                host.Dispatcher.AdvanceClock(TimeSpan.FromSeconds(60));
                host.Settle();
                Assert.Empty(host.App.Reloads);
                // After those failures a 60-second step no longer brings a retry; the reload comes
                // only when 30 minutes have passed in total.
                host.Dispatcher.AdvanceClock(TimeSpan.FromSeconds(30 * 60 - 60));
                host.Settle();
                Assert.Single(host.App.Reloads);
            }
        }

        [Fact]
        public void DestroyTaskStopsAPendingRetry()
        {
            using (TestHost host = Start("DistribXml", DistribList))
            {
                PlatformComponentBase firstRun = host.LoadFirstRun(out id);
                firstRun.CreateTask(id);
                host.Settle();
                // DestroyTask cancels the retry that the failed first attempt scheduled, so a
                // valid list and a full minute still bring no reload.
                firstRun.DestroyTask();

                host.Write("Config/distrib.xml", "<Applications><Application Name=\"A\" DistribURL=\"u\" /></Applications>");
                host.Dispatcher.AdvanceClock(TimeSpan.FromSeconds(60));
                host.Settle();
                Assert.Empty(host.App.Reloads);
            }
        }

        [Fact]
        public void PanelShowsDownloadAndConfigureProgressThenTheTipScreen()
        {
            using (TestHost host = Start("Brand", "acme"))
            {
                PlatformComponentBase firstRun = host.LoadFirstRun(out id);
                // Asking for a SideBar control returns a Panel wrapper, and creating it broadcasts
                // true on the first-run node.
                var panel = (PlatformControlWrapper)firstRun.CreateControl(ControlType.SideBar, new Dictionary<string, string>(), id, 7);
                Assert.Equal(ControlType.Panel, panel.Type);
                Assert.Equal(new object[] { true }, firstRunLoaded);
                FrameworkElement page = panel.ControlRootVisual;
                Assert.Equal("DownloadPage", page.GetType().Name);

                // Download progress sets the status line as a percentage; -1 shows the failure
                // text with a blank status, and 100 switches the message to setup.
                Download(host, 50);
                Assert.Equal(new[] { "Downloading the toolbar's applications...", "50%." }, Texts(page));
                Download(host, -1);
                Assert.Equal(new[] { "The toolbar's applications could not be downloaded. They will be installed the next time the browser starts.", " " }, Texts(page));
                Download(host, 100);
                Assert.Equal(new[] { "Setting up the toolbar...", " " }, Texts(page));
                Configure(host, 40);
                Assert.Equal(new[] { "Setting up the toolbar...", "40%." }, Texts(page));

                // Configure values above 100 show as 100%, and the page is not replaced until
                // queued work runs.
                Configure(host, 1000);
                Assert.Equal("100%.", Texts(page)[1]);
                Assert.Same(page, panel.ControlRootVisual);
                // Settle runs the switch to the tip screen, which broadcasts false and requests
                // the reload.
                host.Settle();

                FrameworkElement tips = panel.ControlRootVisual;
                Assert.Equal("InstructionVideo", tips.GetType().Name);
                Assert.StartsWith("The toolbar is ready.", ((TextBlock)tips.FindName("TipMsg")).Text);
                Assert.NotEmpty(((BitmapImage)((Image)tips.FindName("welcomeLogo")).Source).Data);
                Assert.Equal(new object[] { true, false }, firstRunLoaded);
                Assert.Equal(new[] { id }, host.App.Reloads);

                // Progress after completion no longer changes the old page, and a new control
                // starts on the tip screen, even with null properties.
                Configure(host, 10);
                Assert.Equal("100%.", Texts(page)[1]);
                Assert.Equal("InstructionVideo", ((PlatformControlWrapper)firstRun.CreateControl(ControlType.SideBar, null, id, 7)).ControlRootVisual.GetType().Name);
            }
        }

        [Fact]
        public void ListedBrandsSkipTheTipScreen()
        {
            // For the HPD brand the tip screen is skipped: the download page stays, while the
            // false broadcast and the reload still happen.
            using (TestHost host = Start("Brand", "HPD"))
            {
                PlatformComponentBase firstRun = host.LoadFirstRun(out id);
                var panel = (PlatformControlWrapper)firstRun.CreateControl(ControlType.SideBar, new Dictionary<string, string>(), id, 7);
                Configure(host, 1000);
                host.Settle();

                Assert.Equal("DownloadPage", panel.ControlRootVisual.GetType().Name);
                Assert.Equal(new object[] { true, false }, firstRunLoaded);
                Assert.Equal(new[] { id }, host.App.Reloads);
            }
        }

        [Fact]
        public void DestroyControlsEndsTheSubscriptionsAndTheBroadcaster()
        {
            using (TestHost host = Start())
            {
                PlatformComponentBase firstRun = host.LoadFirstRun(out id);
                var panel = (PlatformControlWrapper)firstRun.CreateControl(ControlType.SideBar, new Dictionary<string, string>(), id, 7);
                // The panel registers the first-run event node in the host's object tree; the
                // teardown below must remove it.
                Assert.Contains("FirstRunEventNode FirstRunEventNameSpace", host.Native.Objects.GetTree());
                firstRun.DestroyControls();
                firstRun.DestroyTask();

                // After teardown, download events no longer update the panel, so both texts stay
                // empty.
                Download(host, 50);
                Assert.Equal(new[] { string.Empty, string.Empty }, Texts(panel.ControlRootVisual));
                Assert.DoesNotContain("FirstRunEventNode", host.Native.Objects.GetTree());
            }
        }

        [Fact]
        public void AHandlerFailureShowsTheCatastrophicUiOnlyAfterSetup()
        {
            using (TestHost host = Start())
            {
                PlatformComponentBase firstRun = host.LoadFirstRun(out id);
                ScriptObject script = ScriptObject.FromManagedObject(firstRun);
                // A handler invoked through script before any control exists throws, but it does
                // not show the catastrophic UI.
                Assert.Throws<NullReferenceException>(() => script.Invoke("GetDownloadStatus", 5.0));
                Assert.Empty(host.Native.NativeApp.CatastrophicUiCalls);

                // A truncated strings file makes the panel's next text load fail. With a control
                // present, the XmlException is rethrown and reported once to the native app, with
                // the message in the third argument.
                host.Write("IsolatedStorage/FirstRun/Resources/appStrings/appstrings_en-us.xml", "<WixLocalization");
                firstRun.CreateControl(ControlType.SideBar, new Dictionary<string, string>(), id, 7);
                Assert.Throws<System.Xml.XmlException>(() => Download(host, 5));
                Assert.Contains("XmlException", (string)Assert.Single(host.Native.NativeApp.CatastrophicUiCalls)[2]);
            }
        }

        private static void Download(TestHost host, double status)
        {
            // Download progress arrives as event 1 on the app manager's node, while Configure
            // below uses event 1 on the Highlander node.
            host.Native.Events.Raise("AppManagerEventNode", "AppManagerEventNamespace", 1, status);
        }

        private static void Configure(TestHost host, double status)
        {
            host.Native.Events.Raise("HighlanderEventNode", "HighlanderEventNamespace", 1, status);
        }

        private static string[] Texts(FrameworkElement page)
        {
            // Reads the page's message and status lines, in that order.
            return new[] { ((TextBlock)page.FindName("MsgText")).Text, ((TextBlock)page.FindName("StatusText")).Text };
        }

        private TestHost Start(params string[] systemValues)
        {
            var host = new TestHost();
            // Locale en-us is always added after the test's own name-value pairs.
            var values = new List<string>(systemValues) { "Locale", "en-us" };
            host.InstallFirstRun(values.ToArray());
            // The listener is attached before the component loads, so its first broadcast is
            // caught.
            host.Native.Events.Listen("FirstRunEventNode", "FirstRunEventNameSpace", 1, args => firstRunLoaded.Add(args[0]));
            return host;
        }
    }
}
