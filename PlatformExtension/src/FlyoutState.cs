namespace PlatformExtension
{
    /// <summary>
    /// The state of a flyout window, as Flyout.CurrentState reports it.
    /// </summary>
    public enum FlyoutState
    {
        Rendering,
        Rendered,
        Destroying,
        Destroyed
    }
}
