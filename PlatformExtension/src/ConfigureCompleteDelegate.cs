using System;

namespace PlatformExtension
{
    /// <summary>
    /// Called once when a component has finished PlatformComponentBase.Configure.
    /// </summary>
    /// <param name="componentId">The component that was configured.</param>
    public delegate void ConfigureCompleteDelegate(Guid componentId);
}
