using System;

namespace PlatformExtension
{
    /// <summary>
    /// Class for Etw Tracing.
    /// User should create this object before the code for which trace has to be logged.
    /// The constructor should be passed with the Messsage that has to be logged in Etw.
    /// EndTrace method can be used to close the Trace block for logging.
    /// </summary>
    public class EtwTrace : IDisposable
    {
        #region Variables
        private EtwTracer etwTracer;
        private DateTime startTime;
        private bool disposed;
        private string traceMessage;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of EtwTrace object.
        /// </summary>
        /// <param name="etwTracer">EtwTracer instance that was returned by BeginTrace method in Browser class.</param>
        public EtwTrace(EtwTracer etwTracer)
        {
            // The tracer is required; without it Trace would have nothing to send to.
            if (null != etwTracer)
            {
                this.etwTracer = etwTracer;
            }

            else
            {
                throw new ArgumentNullException("etwTracer is null");
            }
        }

        /// <summary>
        /// Creates an instance of EtwTrace object and logs trace for the passed message.
        /// </summary>
        /// <param name="etwTracer">EtwTracer instance that was returned by BeginTrace method in Browser class.</param>
        /// <param name="message">Trace Message that should be logged in ETW.</param>
        public EtwTrace(EtwTracer etwTracer, string message): this(etwTracer)
        {
            this.BeginTrace(message);
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            // Disposing only drops the reference to the tracer; the tracer itself is not disposed.
            if (!disposed)
            {
                EndTrace();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Begins a Trace for the passed trace message.
        /// This method will not log the trace to ETW until Trace method is called.
        /// </summary>
        /// <param name="traceMessage">The trace message that has to be logged.</param>
        public void BeginTrace(string traceMessage)
        {
            this.traceMessage = traceMessage;
            // The start time is recorded but not used in anything shown here.
            startTime = DateTime.Now;
        }

        /// <summary>
        /// Logs the trace to ETW without ending this object's lifetime and keeping it ready to send the next trace.
        /// User has to call BeginTrace for that.
        /// </summary>
        public void Trace()
        {
            // After EndTrace or Dispose, Trace does nothing.
            if (null != this.etwTracer)
            {
                this.etwTracer.Trace(traceMessage);
            }
        }

        /// <summary>
        /// Releases all the resources used by this object.
        /// </summary>
        public void EndTrace()
        {
            // Nullify disposable
            if (null != etwTracer)
            {
                this.etwTracer = null;
            }

            disposed = true;
        }
        #endregion
    }
}
