using PlatformExtension;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// The event id that FirstRun raises its broadcasts with: RetroactiveBroadcast is the
    /// FirstRunLoaded event.
    /// </summary>
    public enum BroadcastEventType
    {
        RetroactiveBroadcast = PlatformExtensionCommon.FirstRunLoadedEventId
    }

    /// <summary>
    /// The event id that FirstRun subscribes with: RetroactiveEvent is both the download status
    /// and the configure status event.
    /// </summary>
    public enum NotifyRegisterFlagBits
    {
        RetroactiveEvent = PlatformExtensionCommon.DownloadStatusEventId
    }
}
