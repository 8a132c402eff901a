namespace PlatformExtension
{
    /// <summary>
    /// The state of one browser session (a context, that is a browser tab). It owns the WebBrowser
    /// for its session id.
    /// </summary>
    public class SessionState
    {
        private long sessionId;
        private WebBrowser browser;
        private bool activated;

        internal SessionState(long sessionId)
        {
            this.sessionId = sessionId;
            this.browser = new WebBrowser(sessionId);
        }

        public long SessionId
        {
            get { return sessionId; }
        }

        public WebBrowser Browser
        {
            get { return browser; }
        }

        /// <summary>
        /// True once the session has been active; a later activation is then a reactivation.
        /// </summary>
        internal bool Activated
        {
            get { return activated; }
            set { activated = value; }
        }

        internal void Dispose()
        {
            browser.Dispose();
        }
    }
}
