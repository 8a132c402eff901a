// Stand-in for the native toolbar host: a browser tab's WEBBROWSER node and its WEBBROWSER_INFO child. The tab
// keeps its state here; calls that change it raise the tab's events to its subscribers, as the browser would.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ToolbarHost
{
    public sealed class BrowserNode : HostNode
    {
        private readonly LocalEventManager events;

        internal BrowserNode(LocalEventManager events, long sessionId, string browserName, string browserVersion)
            : base("WEBBROWSER", sessionId.ToString(CultureInfo.InvariantCulture))
        {
            this.events = events;
            BrowserName = browserName;
            BrowserVersion = browserVersion;
            Language = "en-us";
            HomePage = "http://home.example/";
            Forms = string.Empty;
            Add(new BrowserInfoNode(this));
        }

        public string BrowserName { get; set; }

        public string BrowserVersion { get; set; }

        public string Language { get; set; }

        public string HomePage { get; set; }

        public string Url { get; set; }

        public string Title { get; set; }

        public bool TheaterMode { get; set; }

        public double InPrivateMode { get; set; }

        public double PopupBlocker { get; set; }

        public double PhishingFilter { get; set; }

        public double PhishingSite { get; set; }

        public string Forms { get; set; }

        public bool BrowserBarVisible { get; set; }

        public bool SettingsOpened { get; set; }

        public List<string> AutoFills { get; } = new List<string>();

        public List<object> Domains { get; } = new List<object>();

        public List<object> RequestHeaders { get; } = new List<object>();

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public Dictionary<string, string> Cookies { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Runs a browser command by name.
        /// </summary>
        public void DispInvokeAsync(string name, object[] args)
        {
            switch (name)
            {
                case "Navigate":
                    Navigate((string)args[0]);
                    break;
                case "NavigateHomePage":
                    Navigate(HomePage);
                    break;
                case "StartPrivateBrowsing":
                case "StopPrivateBrowsing":
                    InPrivateMode = name == "StartPrivateBrowsing" ? 1 : 0;
                    Raise(9002, InPrivateMode);
                    break;
                case "EnablePopupBlocker":
                    PopupBlocker = 1;
                    Raise(9000, PopupBlocker);
                    break;
                case "EnablePhishingFilter":
                    PhishingFilter = 1;
                    Raise(9001, PhishingFilter);
                    break;
                case "InitializeSecurityCenter":
                    Raise(9000, PopupBlocker);
                    Raise(9001, PhishingFilter);
                    break;
                case "GetPhishSite":
                    Raise(9005, PhishingSite);
                    break;
                case "AutoFill":
                    AutoFills.Add((string)args[0] + " " + (string)args[1]);
                    break;
                case "ShowBrowserBar":
                    BrowserBarVisible = (bool)args[0];
                    break;
                case "OpenSettings":
                    SettingsOpened = true;
                    break;
                default:
                    throw new InvalidOperationException("The browser has no command " + name);
            }
        }

        public void AddDomains(bool add, object[] domains, int count)
        {
            Domains.AddRange(domains);
        }

        public void AddRequestHeaders(bool add, object[] headers, int count)
        {
            RequestHeaders.AddRange(headers);
        }

        public string GetForms()
        {
            return Forms;
        }

        /// <summary>
        /// Host side: raises an event of this tab to its subscribers.
        /// </summary>
        public void Raise(int eventId, params object[] args)
        {
            events.Raise(NodeType, NameSpace, eventId, args);
        }

        private void Navigate(string url)
        {
            Raise(1010, url, string.Empty, string.Empty, string.Empty, "GET", url);
            Url = url;
            Title = url;
            Raise(1000, Title, Url, true);
        }
    }

    /// <summary>
    /// What the tab tells about itself.
    /// </summary>
    public sealed class BrowserInfoNode : HostNode
    {
        private readonly BrowserNode tab;

        internal BrowserInfoNode(BrowserNode tab)
            : base("WEBBROWSER_INFO", "WEBBROWSER_INFO")
        {
            this.tab = tab;
        }

        public bool GetTheaterMode()
        {
            return tab.TheaterMode;
        }

        public string GetUrl()
        {
            return tab.Url;
        }

        public string GetTitle()
        {
            return tab.Title;
        }

        /// <summary>
        /// A property of the page, or null.
        /// </summary>
        public override object GetProperty(string name)
        {
            object value;
            return tab.Properties.TryGetValue(name, out value) ? value : null;
        }

        public void PutProperty(string name, object[] values)
        {
            tab.Properties[name] = values[0];
        }

        public string GetBrowserLanguage()
        {
            return tab.Language;
        }

        public string GetBrowserVersion()
        {
            return tab.BrowserVersion;
        }

        public string GetBrowserInfo()
        {
            return tab.BrowserName;
        }

        public double GetInPrivateMode()
        {
            return tab.InPrivateMode;
        }

        public string GetCookie(string domain, string name)
        {
            string data;
            return tab.Cookies.TryGetValue(domain + "|" + name, out data) ? data : null;
        }

        public void SetCookie(string domain, string name, string data)
        {
            tab.Cookies[domain + "|" + name] = data;
        }
    }
}
