using System;
using System.Collections.Generic;
using System.Windows;

namespace PlatformExtension
{
    /// <summary>
    /// A component that builds controls for the platform application to show.
    /// </summary>
    public interface IPlatformUIComponent
    {
        FrameworkElement CreateControl(ControlType type, Dictionary<string, string> data, Guid componentId, int id);

        void DestroyControls();
    }
}
