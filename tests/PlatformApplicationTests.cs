/*
 * Provides the Clients helpers and tests the host lifecycle calls on host.App. Clients writes a
 * CM.xml manifest from generated Application elements, registers every client that
 * TestPlatformApplication.ClientInfo reads back from it, and activates a browser context. A
 * context must have a native tab with the same id and be created before it is activated, and
 * ActiveSession stays null until it is. The tests follow contexts, instance teardown and
 * recreation, and platform unload through StateManager and NativeHost, and then check the
 * catastrophic UI, close-flyout and Flippy paths.
 */
using System;
using System.Collections.Generic;
using PlatformExtension;
using ToolbarHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Clients registered from a written CM.xml, and an active browser session.
    /// </summary>
    internal static class Clients
    {
        /// <summary>
        /// Builds one Application element by joining strings, with no escaping. Its Path attribute
        /// is the lower-cased name, which storage tests rely on as the component folder "mail".
        /// customDlls is placed inside the element as raw child XML.
        /// </summary>
        public static string App(string name, int quota, string customDlls)
        {
            return "<Application Name=\"" + name + "\" Path=\"" + name.ToLowerInvariant() + "\" Version=\"1.0.0.0\" XAP=\"" + name +
                ".xap\" Locale=\"en-us\" Brand=\"default\" Dist=\"default\" Enabled=\"1\" UiRank=\"0\" LanguageAgnostic=\"1\" " +
                "PlatformLowVersion=\"1.0\" PlatformHighVersion=\"9.0\" Quota=\"" + quota + "\" ComponentType=\"T\">" + customDlls + "</Application>";
        }

        /// <summary>
        /// Quota 0 with no custom DLLs; StorageTests shows that quota 0 gives the 50 MB default.
        /// </summary>
        public static string App(string name)
        {
            return App(name, 0, string.Empty);
        }

        /// <summary>
        /// Writes CM.xml with the applications and registers each of them; the ids by name.
        /// </summary>
        public static Dictionary<string, Guid> Register(TestHost host, params string[] applications)
        {
            // Every application goes under the Toolbar element of one manifest.
            host.Write("AppManager/CM.xml", "<ClientManifest><Applications><Toolbar>" + string.Concat(applications) + "</Toolbar></Applications></ClientManifest>");
            var ids = new Dictionary<string, Guid>();
            // ClientInfo reads the manifest that was just written, so the clients come from the
            // XML above.
            foreach (ClientData client in TestPlatformApplication.ClientInfo().Values)
            {
                // If two clients share a name, the later id replaces the earlier one in the
                // result.
                ids[client.Name] = host.App.Add(client);
            }

            return ids;
        }

        /// <summary>
        /// Opens a tab in the host and makes its context the active one; the session's browser.
        /// </summary>
        public static WebBrowser Activate(TestHost host, long contextId, string browserName, string version, out BrowserNode tab)
        {
            tab = host.Native.OpenTab(contextId, browserName, version);
            // The native tab must already exist for this context id; creating the context does not
            // make it active, so a separate activation follows.
            host.App.CreateContext(contextId);
            host.App.ActivateContext(contextId);
            return PlatformApplicationBase.StateManager.ActiveSession.Browser;
        }
    }

    public class PlatformApplicationTests
    {
        [Fact]
        public void InstanceAndContextsFollowTheHostCalls()
        {
            using (var host = new TestHost())
            {
                // While the host's instance exists, CreateInstance throws
                // InvalidOperationException; after DestroyInstance further down, the same call
                // succeeds.
                Assert.Throws<InvalidOperationException>(() => host.App.CreateInstance(0, string.Empty, 8));
                var loads = new List<string>();
                // Each activation raises LoadState with the session id and a hint, which records
                // lines such as "3 Activation".
                PlatformApplicationBase.StateManager.LoadState += (state, hint) => loads.Add(state.SessionId + " " + hint);

                BrowserNode first = host.Native.OpenTab(3, "Internet Explorer", "8.0");
                host.Native.OpenTab(4, "Internet Explorer", "8.0");
                host.App.CreateContext(3);
                host.App.CreateContext(4);
                // Creating contexts never selects a session by itself.
                Assert.Null(PlatformApplicationBase.StateManager.ActiveSession);
                host.App.ActivateContext(3);
                SessionState session = PlatformApplicationBase.StateManager.ActiveSession;
                Assert.Equal(3, session.SessionId);
                // The session browser drives the native tab opened for the same context id.
                session.Browser.Navigate("http://example.com/page");
                Assert.Equal("http://example.com/page", first.Url);

                host.App.ActivateContext(4);
                host.App.ActivateContext(3);
                // A context's first activation gives "Activation", and returning to a context that
                // was already activated gives "Reactivated".
                Assert.Equal(new[] { "3 Activation", "4 Activation", "3 Reactivated" }, loads);

                int completions = 0;
                session.Browser.DocumentComplete += (title, url, top) => completions++;
                // Destroying the active context clears ActiveSession and invalidates its browser,
                // so a later event raised on the old tab reaches no handler.
                host.App.DestroyContext(3);
                Assert.Null(PlatformApplicationBase.StateManager.ActiveSession);
                Assert.False(session.Browser.IsValid);
                first.Raise(PlatformEvents.OnDocumentComplete, "t", "http://example.com/", true);
                Assert.Equal(0, completions);

                host.App.ActivateContext(4);
                WebBrowser other = PlatformApplicationBase.StateManager.ActiveSession.Browser;
                // DestroyInstance also drops the active session, here context 4, and invalidates
                // its browser.
                host.App.DestroyInstance();
                Assert.Null(PlatformApplicationBase.StateManager.ActiveSession);
                Assert.False(other.IsValid);
                host.App.CreateInstance(0, string.Empty, 9);
                // The third CreateInstance argument becomes the global id.
                Assert.Equal(9, PlatformApplicationBase.GlobalId);

                // After unload, NativeHost keeps no Platform or NativeAppHost reference.
                host.App.PlatformUnloaded();
                Assert.Null(PlatformApplicationBase.NativeHost.Platform);
                Assert.Null(PlatformApplicationBase.NativeHost.NativeAppHost);
            }
        }

        [Fact]
        public void ShowCatUiReachesTheHost()
        {
            using (var host = new TestHost())
            {
                // The host receives the source, this assembly's version, a message that contains
                // the exception text, and the number 2003.0 as its fourth argument.
                PlatformApplicationBase.ShowCatUi(new InvalidOperationException("broken part"));
                object[] call = Assert.Single(host.Native.NativeApp.CatastrophicUiCalls);
                Assert.Equal(host.App.Host.Source, call[0]);
                Assert.Equal(typeof(PlatformApplicationBase).Assembly.GetName().Version.ToString(), call[1]);
                Assert.Contains("broken part", (string)call[2]);
                Assert.Equal(2003.0, call[3]);
            }
        }

        [Fact]
        public void CloseFlyoutEventGoesToHandlerElseClosesWindowAndFlipRaisesFlippy()
        {
            using (var host = new TestHost())
            {
                int handled = 0;
                Action handler = () => handled++;
                host.Native.NativeApp.ToolTip = "tip";
                host.App.CloseFlyoutEvent += handler;
                // While a CloseFlyoutEvent handler is attached, firing the event only calls the
                // handler and leaves the window open.
                host.App.FireCloseFlyoutEvent();
                Assert.Equal(1, handled);
                Assert.False(host.Native.NativeApp.WindowClosed);

                host.App.CloseFlyoutEvent -= handler;
                // With no handler attached, firing the event closes the host window and clears its
                // tooltip.
                host.App.FireCloseFlyoutEvent();
                Assert.Equal(1, handled);
                Assert.True(host.Native.NativeApp.WindowClosed);
                Assert.Null(host.Native.NativeApp.ToolTip);

                int flips = 0;
                host.App.Flippy += () => flips++;
                // Flip raises Flippy once per call.
                host.App.Flip();
                Assert.Equal(1, flips);
            }
        }
    }
}
