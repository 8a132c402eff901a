using System;

namespace PlatformExtension
{
    /// <summary>
    /// The native window style bits of a flyout window, passed on to the host as an int.
    /// </summary>
    [CLSCompliant(false)]
    public enum WindowStyle : uint
    {
    }

    /// <summary>
    /// The native extended window style bits of a flyout window, passed on to the host as an int.
    /// </summary>
    [CLSCompliant(false)]
    public enum WindowStyleExtended : uint
    {
    }
}
