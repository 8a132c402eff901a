using System;

namespace PlatformExtension
{
    /// <summary>
    /// This exception is thrown when client loading fails.
    /// </summary>
    public class PlatformComponentLoadException : Exception
    {
        /// <summary>
        /// Simple constructor for creating exceptions
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        public PlatformComponentLoadException(string message) : base(message)
        {
        }
    }
}
