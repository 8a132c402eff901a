using System.Windows.Browser;

namespace PlatformExtension
{
    /// <summary>
    /// Calls on the window of the native host.
    /// </summary>
    public static class WindowEvents
    {
        /// <summary>
        /// Clears the tooltip that the host shows; does nothing without a native app.
        /// </summary>
        public static void ClearToolTip()
        {
            ScriptObject server = PlatformApplicationBase.NativeApp;
            if (server != null)
            {
                server.Invoke("ClearToolTip");
            }
        }
    }
}
