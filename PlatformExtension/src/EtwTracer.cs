using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Browser;
using System.Windows.Threading;

namespace PlatformExtension
{
    /// <summary>
    /// Wrapper Class for Etw Tracing.
    /// This object samples data that is useful for Performance Analysis
    /// </summary>
    public class EtwTracer : IDisposable
    {
        private ScriptObject etwTracer = null;

        #region Constructors

        /// <summary>
        /// Initialize instance of EtwTracer
        /// </summary>
        public EtwTracer()
        {
        }
        #endregion

        #region Traces
        public ScriptObject EtwTraceObject
        {
            get { return etwTracer; }
        }

        /// <summary>
        /// Actual method that sends the tracing calls to automation object.
        /// This method will not start or end a trace, instead tries to trace with 
        /// existing automation object. This can be used to trace something that is 
        /// happening between an already created trace.
        /// </summary>
        /// <param name="traceMessage">The trace message to be logged.</param>
        [Conditional("TEST")]
        [Conditional("DEBUG")]
        public void Trace(string traceMessage)
        {
            Dispatcher dispatcher = PlatformApplicationBase.Current.Dispatcher;
            // Off the UI thread, the caller blocks until the dispatcher has run the trace. Calling
            // from a thread the dispatcher is waiting on would therefore deadlock.
            if(!dispatcher.CheckAccess())
            {
                using (AutoResetEvent waitEvent = new AutoResetEvent(false))
                {
                    dispatcher.BeginInvoke(new TracingDelegate(InvokeTrace), waitEvent, traceMessage);
                    waitEvent.WaitOne();
                }
            }
            else
            {
                InvokeTrace(traceMessage);
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases all the resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // Nothing in the code shown assigns etwTracer, so every trace stays a no-op until
            // something does.
            etwTracer = null;
        }
        #endregion
        #region Private Helpers

        private delegate void TracingDelegate(AutoResetEvent waitEvent, string message);

        /// <summary>
        /// Invoke the trace!
        /// </summary>
        private void InvokeTrace(AutoResetEvent waitEvent, string message)
        {
            InvokeTrace(message);
            // The event is set after the trace call returns, but not if InvokeTrace throws, which
            // leaves the waiting caller blocked.
            waitEvent.Set();
        }
        private void InvokeTrace(string message)
        {
            if (null != etwTracer)
            {
                etwTracer.Invoke("TraceToEtw", message);
            }
           
        }

        #endregion
    }
}
