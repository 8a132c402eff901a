using System.Windows.Browser;

namespace PlatformExtension
{
    /// <summary>
    /// This class is a send through mechanism for events to be
    /// raised in javascript.  An app registers for a message by
    /// calling Browser.RegisterCallback with an int (to be 
    /// received back in CreateUIControls as eventId) and an IEventHandler  
    /// It is expented that it is unnecessary to unregister for the message 
    /// because hte component will not exist as of the next time the page is 
    /// loaded.  Subsequently, this object should come into play and
    /// it will be accessible through <see cref="PlatformApplicationBase.Broadcaster"/>
    /// <see cref="PlatformApplicationBase.NativeApp"/> by calling "dispatchEvent"
    /// </summary>
    public class Broadcaster : System.IDisposable
    {
        private ScriptObject nativeEventSubscriber = null;

        /// <summary>
        /// A null subscriber is allowed; RaiseEvent then does nothing.
        /// </summary>
        internal Broadcaster(ScriptObject nativeEventSubscriber)
        {
            this.nativeEventSubscriber = nativeEventSubscriber;
        }

        /// <summary>
        /// When an apps wants to raise an event that may be of interest
        /// to other apps running, it will call this method.  The argument
        /// should be the eventId and an object array.
        /// </summary>
        /// <param name="eventId">When in doubt, use this for your event
        /// string replacement.</param>
        /// <param name="args">Arguments as an object per key.</param>
        public void RaiseEvent(int eventId, object[] args)
        {
            if (null != nativeEventSubscriber)
            {
                nativeEventSubscriber.Invoke("DispatchEvent", new object[] { eventId, args });
            }
        }

        #region IDisposeable
        /// <summary>
        /// free resource
        /// </summary>
        public void Dispose()
        {
            // After Dispose, later RaiseEvent calls are silently dropped instead of throwing.
            nativeEventSubscriber = null;
        }
        #endregion
    }
}
