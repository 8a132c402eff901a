using System;

namespace PlatformExtension
{
    /// <summary>
    /// A component that runs a background task for the platform application.
    /// </summary>
    public interface IPlatformTaskComponent
    {
        void CreateTask(Guid componentId);

        void DestroyTask();
    }
}
