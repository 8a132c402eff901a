namespace PlatformExtension
{
    /// <summary>
    /// The kinds of control a component provides. All but SideBar have a short code in the
    /// ComponentType attribute of the client manifest (see ClientData).
    /// </summary>
    public enum ControlType
    {
        Task,
        Dummy,
        Jewel,
        Flyout,
        Search,
        Panel,
        SignIn,
        FirstRun,
        Options,
        Security,
        SideBar
    }
}
