using System;
using System.Windows.Browser;

namespace PlatformExtension
{
    /// <summary>
    /// Provide event registration and publication functionalities.
    /// </summary>
    public class EventRegistrar  : IDisposable
    {
        private ScriptObject nativeLocalEventManager;
        private NativeHost host;

        /// <summary>
        /// Constructor of EventRegistrar.
        /// </summary>
        public EventRegistrar()
        {
            host = PlatformApplicationBase.NativeHost;
            // Finds the host node first; the local event manager is looked up as its child.
            ScriptObject platform = host.ObjectDirectory.FindNode("HOST", "MSVDS/Server/Host");
            // If either lookup fails, this is null, and every later Invoke on it throws
            // NullReferenceException.
            nativeLocalEventManager = host.ObjectDirectory.FindChild(platform, "LOCALBRANCHEVENTMGR", "LOCALBRANCHEVENTMGR");
        }

        /// <summary>
        /// Subscribe method registration.
        /// </summary>
        /// <param name="listener"> listener of the event. </param>
        /// <param name="callbackMethodName">remote call back method name.</param>
        /// <param name="nodeType">node type.</param>
        /// <param name="nameSpace">namespace.</param>
        /// <param name="eventId">event id.</param>
        public void Subscribe(ManagedRemoteObject listener, string callbackMethodName, string nodeType, string nameSpace, int eventId)
        {
            // The native side receives the arguments in this order: proxy, type, namespace, id,
            // callback.
            object[] args = new object[] { listener.NativeObjectProxy, nodeType, nameSpace, eventId, callbackMethodName };
            nativeLocalEventManager.Invoke("Subscribe", args);
        }

        /// <summary>
        /// Unsubscribe method registration.
        /// </summary>
        /// <param name="listener"> listener of the event. </param>
        /// <param name="nodeType">node type.</param>
        /// <param name="nameSpace">namespace.</param>
        /// <param name="eventId"> event id. </param>
        public void Unsubscribe(ManagedRemoteObject listener, string nodeType, string nameSpace, int eventId)
        {
            // The callback name is left out; a subscription is matched by listener, type,
            // namespace and id.
            object[] args = new object[] { listener.NativeObjectProxy, nodeType, nameSpace, eventId};
            nativeLocalEventManager.Invoke("Unsubscribe", args);
        }

        /// <summary>
        /// Unsubscribe all methods.
        /// </summary>
        /// <param name="listener"> listener of the even. </param>
        public void UnsubscribeAll(ManagedRemoteObject listener)
        {
            object[] args = new object[] { listener.NativeObjectProxy };
            // A listener that was never registered, or was already unregistered, has no proxy and
            // is skipped.
            if (listener.NativeObjectProxy != null)
            { 
                nativeLocalEventManager.Invoke("UnsubscribeAll", args);
            }
        }

        /// <summary>
        /// Notify the server that an object has subscribed to event.
        /// </summary>
        /// <param name="listener">Listener</param>
        /// <param name="callbackMethodName">Callback method name</param>
        /// <param name="nodeType">Node type</param>
        /// <param name="nameSpace">Namespace</param>
        /// <param name="eventId">Event id</param>
        public void Notify_Subscribe(ManagedRemoteObject listener, string callbackMethodName, string nodeType, string nameSpace, int eventId)
        {
            object[] args = new object[] { listener.NativeObjectProxy, nodeType, nameSpace, eventId, callbackMethodName };
            nativeLocalEventManager.Invoke("Notify_Subscribe", args);
        }

        /// <summary>
        /// Notify the server that an object has unsubscribed from event.
        /// </summary>
        /// <param name="listener">Listener</param>
        /// <param name="nodeType">Node type</param>
        /// <param name="nameSpace">Namespace</param>
        /// <param name="eventId">Event id</param>
        public void Notify_Unsubscribe(ManagedRemoteObject listener, string nodeType, string nameSpace, int eventId)
        {
            object[] args = new object[] { listener.NativeObjectProxy, nodeType, nameSpace, eventId };
            nativeLocalEventManager.Invoke("Notify_Unsubscribe", args);
        }

        /// <summary>
        /// Retrieve the broadcaster of the current event of current node type/name space.
        /// </summary>
        /// <param name="nodeType"> node type.</param>
        /// <param name="nameSpace"> nameSpace.</param>
        /// <param name="eventId"> event id. </param>
        /// <returns> broadcaster for broadcacsting won't be null.</returns>
        public Broadcaster Notify_Broadcaster(string nodeType, string nameSpace, int eventId)
        {
            object[] args = new object[] { nodeType, nameSpace, eventId };
            // Returns a native object that is wrapped in a managed Broadcaster.
            return new Broadcaster((ScriptObject)this.nativeLocalEventManager.Invoke("Notify_Broadcaster", args));
        }
        
        /// <summary>
        /// Dispose the current object.
        /// </summary>
        public void Dispose()
        {
            // The class declares no finalizer, so this call has no effect on anything shown.
            GC.SuppressFinalize(this);
            this.nativeLocalEventManager = null;
            this.host = null;
        }
    }
}
