namespace PlatformExtension
{
    /// <summary>
    /// The private browsing mode of a session as the native browser reports it. The native codes are
    /// passed through as they come; Not_InPrivate is 0.
    /// </summary>
    public enum PrivateBrowsingMode
    {
        Not_InPrivate
    }
}
