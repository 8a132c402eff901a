namespace PlatformExtension
{
    /// <summary>
    /// The browser of a session. Unknown also means not yet looked up (see WebBrowser.GetBrowserType).
    /// </summary>
    public enum WebBrowserType
    {
        Unknown,
        InternetExplorer,
        Firefox
    }
}
