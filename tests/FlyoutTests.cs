/*
 * Checks that Flyout forwards its work to the test host's native objects. Prepare has to run
 * first, because an instance Flyout takes its component from the registered "Mail" id and its
 * session from the active context 12. Instance calls create or move one window on
 * host.Native.CustomBridge, and the static members act directly on host.Native.NativeApp.
 * CurrentState is read back from the native window's RenderState, and the last test relies on real
 * sleeps, so it takes more than five seconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using PlatformExtension;
using ToolbarHost;
using Xunit;

namespace Tests
{
    public class FlyoutTests
    {
        /// <summary>
        /// Registers the component "Mail" and activates session 12; the component's id.
        /// </summary>
        private static Guid Prepare(TestHost host)
        {
            // Register returns the registered ids keyed by application name, so indexing "Mail"
            // picks the only entry.
            Guid id = Clients.Register(host, Clients.App("Mail"))["Mail"];
            BrowserNode tab;
            // The tab is opened only so that context 12 exists and becomes the active session; the
            // out value itself is never used.
            Clients.Activate(host, 12, "Internet Explorer", "8.0", out tab);
            return id;
        }

        [Fact]
        public void CreateAndCreateModalReachTheCustomBridge()
        {
            using (var host = new TestHost())
            {
                Guid id = Prepare(host);
                // The dictionary is flattened into the window's Data string after the component
                // name, which gives "Mail|k|v" for one pair.
                var flyout = new Flyout(id, new Dictionary<string, string> { { "k", "v" } });
                // The first four arguments are left, top, width and height; the bridge stores
                // right and bottom, so 10 + 100 = 110 and 20 + 50 = 70.
                flyout.Create(10, 20, 100, 50, 0, 0);
                NativeFlyout window = Assert.Single(host.Native.CustomBridge.Flyouts);
                Assert.Equal(new double[] { 10, 20, 110, 70 }, new[] { window.Left, window.Top, window.Right, window.Bottom });
                Assert.Equal("Mail|k|v", window.Data);
                Assert.Equal(12, window.SessionId);
                Assert.Equal(7, window.GlobalId);
                Assert.False(window.Modal);

                // Rect is x, y, width, height, so the window becomes right 1 + 30 = 31 and bottom
                // 2 + 40 = 42.
                flyout.SetWindowPos(new Rect(1, 2, 30, 40));
                Assert.Equal(new double[] { 1, 2, 31, 42 }, new[] { window.Left, window.Top, window.Right, window.Bottom });
                flyout.CloseFlyout();
                // CloseFlyout leaves the window in Flyouts and only moves its RenderState to 4.
                Assert.Equal(4, window.RenderState);

                // A flyout built from a raw data string keeps that string as it is, with no
                // component name put in front.
                Flyout modal = TestPlatformApplication.NewFlyout("Raw|x|y");
                modal.CreateModal(new Rect(5, 6, 7, 8), new Size(300, 200), 0, 0);
                // Index 1, because the modal window is added to Flyouts after the first one.
                NativeFlyout modalWindow = host.Native.CustomBridge.Flyouts[1];
                Assert.True(modalWindow.Modal);
                Assert.Equal("Raw|x|y", modalWindow.Data);
                // The Rect gives right 5 + 7 = 12 and bottom 6 + 8 = 14, and the Size becomes
                // MaxWidth and MaxHeight.
                Assert.Equal(new double[] { 5, 6, 12, 14, 300, 200 },
                    new[] { modalWindow.Left, modalWindow.Top, modalWindow.Right, modalWindow.Bottom, modalWindow.MaxWidth, modalWindow.MaxHeight });
            }
        }

        [Fact]
        public void StaticCallsReachTheHostWindow()
        {
            using (var host = new TestHost())
            {
                NativeApp app = host.Native.NativeApp;
                // The static members need no registered component or session; each one changes the
                // host window state that is asserted right after it.
                Flyout.Show();
                Assert.True(app.WindowVisible);
                Flyout.SetActive();
                Assert.True(app.WindowActive);
                Flyout.Hide();
                Assert.False(app.WindowVisible);
                Flyout.Resize(300, 200);
                Assert.Equal(300, Flyout.GetWindowWidth);
                Assert.Equal(200, Flyout.GetWindowHeight);
                // The arguments are x, y, width and height; the height is not read back here.
                Flyout.MoveWindow(15, 25, 400, 350);
                Assert.Equal(15, Flyout.GetScreenX);
                Assert.Equal(25, Flyout.GetScreenY);
                Assert.Equal(400, Flyout.GetWindowWidth);
                Flyout.Close();
                Assert.True(app.WindowClosed);
            }
        }

        [Fact]
        public void CurrentStateFollowsRenderStateAndRenderingCountsAsRenderedAfterFiveSeconds()
        {
            using (var host = new TestHost())
            {
                var flyout = new Flyout(Prepare(host), new Dictionary<string, string>());
                // Before Create there is no native window, and the state reads Destroyed.
                Assert.Equal(FlyoutState.Destroyed, flyout.CurrentState);
                flyout.Create(0, 0, 10, 10, 0, 0);
                NativeFlyout window = host.Native.CustomBridge.Flyouts[0];
                // RenderState 2 maps to Rendered and 3 maps to Destroying.
                window.RenderState = 2;
                Assert.Equal(FlyoutState.Rendered, flyout.CurrentState);
                window.RenderState = 3;
                Assert.Equal(FlyoutState.Destroying, flyout.CurrentState);

                window.RenderState = 1;
                Assert.Equal(FlyoutState.Rendering, flyout.CurrentState);
                // State 1 still reads Rendering after 3 s, and reads Rendered after about 5.1 s in
                // total, so the switch comes somewhere between those two points.
                Thread.Sleep(3000);
                Assert.Equal(FlyoutState.Rendering, flyout.CurrentState);
                Thread.Sleep(2100);
                Assert.Equal(FlyoutState.Rendered, flyout.CurrentState);
            }
        }
    }
}
