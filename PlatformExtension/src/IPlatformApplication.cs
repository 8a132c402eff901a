using System;

namespace PlatformExtension
{
    /// <summary>
    /// The platform application as its components see it.
    /// </summary>
    public interface IPlatformApplication
    {
        /// <summary>
        /// Asks the platform application to reload its applications; compGuid is the component asking.
        /// </summary>
        void ReloadApplications(Guid compGuid);
    }
}
