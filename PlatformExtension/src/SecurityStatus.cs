namespace PlatformExtension
{
    /// <summary>
    /// A pop-up blocker or phishing filter status as the native browser reports it. The native codes
    /// are passed through as they come.
    /// </summary>
    public enum SecurityStatus
    {
        DoesNotExist
    }
}
