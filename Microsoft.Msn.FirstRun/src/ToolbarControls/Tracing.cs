using System.Diagnostics;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// The toolbar's trace log. Lines go to System.Diagnostics.Trace, whose listeners the host
    /// chooses.
    /// </summary>
    public sealed class Tracing
    {
        #region Fields

        private static Tracing instance = new Tracing( );

        #endregion Fields

        #region Properties

        public static Tracing Instance
        {
            get { return instance; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Writes "level: component: message" as one trace line.
        /// </summary>
        public void LogTrace( string level, string component, string message )
        {
            Trace.WriteLine( component + ": " + message, level );
        }

        #endregion Methods
    }
}
