/*
 * Exercises the WebBrowser wrapper that Clients.Activate returns for a tab of a given browser name
 * and version. Each test checks that wrapper calls land on the paired BrowserNode and that tab
 * events come back through the wrapper's handlers. Every test opens a TestHost in a using block
 * and activates a tab inside it, so the wrapper and tab live only as long as the host. The tests
 * cover navigation, per-tab properties, cookies, domains and headers, private-mode support and
 * switching, security-center status events, and forms, auto-fill and the browser bar.
 */
using System;
using System.Collections.Generic;
using PlatformExtension;
using ToolbarHost;
using Xunit;

namespace Tests
{
    public class BrowserTests
    {
        [Fact]
        public void NavigateChecksUrlThenRaisesHandlersAndGivesTitleAndUrl()
        {
            using (var host = new TestHost())
            {
                BrowserNode tab;
                // Activate returns the wrapper and, through the out parameter, the BrowserNode it
                // drives, so the test can assert on the tab side directly.
                WebBrowser browser = Clients.Activate(host, 1, "Internet Explorer", "8.0", out tab);
                Assert.Throws<ArgumentNullException>(() => browser.Navigate(string.Empty));
                Assert.Throws<ArgumentException>(() => browser.Navigate("ftp://x"));
                Assert.Throws<ArgumentException>(() => browser.Navigate(null));
                // Rejected URLs must throw before anything reaches the tab: its Url is still null
                // after all three calls.
                Assert.Null(tab.Url);
                var seen = new List<string>();
                // The handlers are attached after the rejected calls, so only the one valid
                // navigation is recorded, and a plain Navigate is expected to report GET as the
                // method.
                browser.BeforeNavigate += (url, headers, refer, post, method, dest) => seen.Add("before " + url + " " + method);
                browser.DocumentComplete += (title, url, top) => seen.Add("complete " + title + " " + url + " " + top);
                browser.Navigate("https://secure.example/");
                // Order matters: BeforeNavigate fires before DocumentComplete, and the completion
                // reports the URL as the title too, with the top-level flag true.
                Assert.Equal(new[] { "before https://secure.example/ GET", "complete https://secure.example/ https://secure.example/ True" }, seen);
                Assert.Equal("https://secure.example/", browser.GetUrl());
                Assert.Equal("https://secure.example/", browser.GetTitle());

                // NavigateHomePage takes its target from the tab's HomePage, so the check compares
                // against that value rather than a fixed string.
                browser.NavigateHomePage();
                Assert.Equal(tab.HomePage, browser.GetUrl());
            }
        }

        [Fact]
        public void PropertiesCookiesDomainsAndHeadersReachTheTab()
        {
            using (var host = new TestHost())
            {
                BrowserNode tab;
                WebBrowser browser = Clients.Activate(host, 1, "Internet Explorer", "8.0", out tab);
                // SetProperty writes straight into the tab's Properties map, and GetProperty reads
                // back null for an absent key rather than throwing.
                browser.SetProperty("zoom", 125);
                Assert.Equal(125, tab.Properties["zoom"]);
                Assert.Equal(125, browser.GetProperty("zoom"));
                Assert.Null(browser.GetProperty("missing"));
                // Cookies are keyed by domain and name, and an unknown name in a known domain
                // gives null.
                browser.SetCookie("example.com", "id", "abc");
                Assert.Equal("abc", browser.GetCookie("example.com", "id"));
                Assert.Null(browser.GetCookie("example.com", "other"));

                // Domains are copied to the tab in the given order, and an empty array is
                // rejected.
                browser.AddDomains(new object[] { "a.example", "b.example" });
                Assert.Equal(new object[] { "a.example", "b.example" }, tab.Domains);
                Assert.Throws<ArgumentException>(() => browser.AddDomains(new object[0]));
                // Headers alternate name and value, so a three-item array is rejected and leaves
                // the two entries already stored untouched.
                browser.AddCustomHeaders(new object[] { "X-One", "1" });
                Assert.Equal(new object[] { "X-One", "1" }, tab.RequestHeaders);
                Assert.Throws<ArgumentException>(() => browser.AddCustomHeaders(new object[] { "X-Two", "2", "X-Three" }));
                Assert.Equal(2, tab.RequestHeaders.Count);
            }
        }

        /// <summary>
        /// Support depends on both name and version: by these rows 8.0 and 3.5 qualify, while 7.0,
        /// 3.0 and the 10.0 of the third browser do not.
        /// </summary>
        [Theory]
        [InlineData("Internet Explorer", "7.0", false)]
        [InlineData("Internet Explorer", "8.0", true)]
        [InlineData("Firefox", "3.0", false)]
        [InlineData("Firefox", "3.5", true)]
        [InlineData("Chrome", "10.0", false)]
        public void SupportsInPrivateModeByBrowserAndVersion(string browserName, string version, bool supported)
        {
            using (var host = new TestHost())
            {
                BrowserNode tab;
                WebBrowser browser = Clients.Activate(host, 1, browserName, version, out tab);
                Assert.Equal(supported, browser.SupportsInPrivateMode);
            }
        }

        [Fact]
        public void StartPrivateModeByBrowser()
        {
            using (var host = new TestHost())
            {
                BrowserNode firefoxTab;
                WebBrowser firefox = Clients.Activate(host, 1, "Firefox", "3.5", out firefoxTab);
                var changes = new List<PrivateBrowsingMode>();
                // PrivateChanged reports each mode change, so one start and one stop give exactly
                // two entries.
                firefox.PrivateChanged += changes.Add;
                Assert.Equal(PrivateBrowsingMode.Not_InPrivate, firefox.GetInPrivateMode());
                firefox.StartPrivateMode();
                // For this browser the mode is set on the tab itself, and the platform's
                // private-browsing counter stays at 0.
                Assert.Equal(1, firefoxTab.InPrivateMode);
                Assert.Equal((PrivateBrowsingMode)1, firefox.GetInPrivateMode());
                firefox.StopPrivateMode();
                Assert.Equal(new[] { (PrivateBrowsingMode)1, PrivateBrowsingMode.Not_InPrivate }, changes);
                Assert.Equal(0, host.Native.Platform.PrivateBrowsingStarts);

                BrowserNode ieTab;
                WebBrowser ie = Clients.Activate(host, 2, "Internet Explorer", "8.0", out ieTab);
                // This browser takes the other route: the platform counter goes to 1 while the
                // tab's InPrivateMode stays 0.
                ie.StartPrivateMode();
                Assert.Equal(1, host.Native.Platform.PrivateBrowsingStarts);
                Assert.Equal(0, ieTab.InPrivateMode);
            }
        }

        [Fact]
        public void SecurityCenterOfInternetExplorer6PostsNoPhishingFilter()
        {
            using (var host = new TestHost())
            {
                BrowserNode tab;
                WebBrowser browser = Clients.Activate(host, 1, "Internet Explorer", "6.0", out tab);
                var phishing = new List<SecurityStatus>();
                var popups = new List<SecurityStatus>();
                browser.PhishingFilterChanged += phishing.Add;
                browser.PopupBlockerChanged += popups.Add;
                // The phishing status is posted rather than raised at once. Nothing arrives until
                // host.Settle runs the queued work, and then DoesNotExist is reported for this
                // version.
                browser.InitializeSecurityCenter();
                Assert.Empty(phishing);
                host.Settle();
                Assert.Equal(new[] { SecurityStatus.DoesNotExist }, phishing);

                // Later changes arrive as host events on the security-center node; each double
                // payload is cast to SecurityStatus, so 1.0 and 2.0 reach the matching handler as
                // statuses 1 and 2.
                host.Native.Events.Raise("SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS", PlatformEvents.DISPID_SECCENTER_IE_POPUPCHANGE, 1.0);
                host.Native.Events.Raise("SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS", PlatformEvents.DISPID_SECCENTER_IE_PHISHINGCHANGE, 2.0);
                Assert.Equal(new[] { (SecurityStatus)1 }, popups);
                Assert.Equal(new[] { SecurityStatus.DoesNotExist, (SecurityStatus)2 }, phishing);
            }
        }

        [Fact]
        public void SecurityCenterOfInternetExplorer8AsksForPhishingSite()
        {
            using (var host = new TestHost())
            {
                BrowserNode tab;
                WebBrowser browser = Clients.Activate(host, 1, "Internet Explorer", "8.0", out tab);
                // The tab's PhishingSite value is read during InitializeSecurityCenter and raised
                // synchronously, so unlike the 6.0 case no Settle is needed.
                tab.PhishingSite = 3;
                var sites = new List<SecurityStatus>();
                browser.PhishingSite += sites.Add;
                browser.InitializeSecurityCenter();
                Assert.Equal(new[] { (SecurityStatus)3 }, sites);
            }
        }

        [Fact]
        public void FormsAutoFillAndBrowserBarGoThroughTheTab()
        {
            using (var host = new TestHost())
            {
                BrowserNode tab;
                // The 5 passed here comes back as the session value in both form events, as the
                // expected strings show.
                WebBrowser browser = Clients.Activate(host, 5, "Internet Explorer", "8.0", out tab);
                tab.Forms = "<forms><form name=\"login\" /></forms>";
                Assert.Equal(tab.Forms, browser.GetForms());

                var seen = new List<string>();
                browser.FormsDetected += (url, session, data) => seen.Add("detected " + url + " " + session + " " + data);
                browser.FormDataPost += (session, url) => seen.Add("post " + session + " " + url);
                // The tab raises the field data before the URL; the wrapper's handler receives
                // them as URL, session, data.
                tab.Raise(PlatformEvents.OnFormsDetected, "fields", "http://forms.example/");
                // The recorded auto-fill pairs the URL from the preceding forms event with the
                // given data, so this call has to follow the detection event.
                browser.AutoFill("user=me");
                Assert.Equal(new[] { "http://forms.example/ user=me" }, tab.AutoFills);
                tab.Raise(PlatformEvents.OnFormDataPost, "http://post.example/");
                Assert.Equal(new[] { "detected http://forms.example/ 5 fields", "post 5 http://post.example/" }, seen);

                browser.ShowBrowserBar(true);
                Assert.True(tab.BrowserBarVisible);
            }
        }
    }
}
