using System;
using System.Collections.Generic;
using System.Windows.Browser;

namespace PlatformExtension
{
    /// <summary>
    /// Event Source class to support local events registration.
    /// </summary>
    public class EventSource : IDisposable
    {
        /// <summary>
        /// Set by the constructor and cleared on dispose; nothing in this class reads it when
        /// raising events.
        /// </summary>
        ScriptObject remoteObjectOfControl = null;
        /// <summary>
        /// Maps an event id to the sinks listening for it; created lazily by the EventSinks getter.
        /// </summary>
        Dictionary<int, List<ScriptObject>> eventSinks = null;

        /// <summary>
        /// Owner of the event source.
        /// </summary>
        public ScriptObject Owner
        {
            get
            {
                return remoteObjectOfControl;
            }
            set
            {
                remoteObjectOfControl = value;
            }
        }

        /// <summary>
        /// Holds all event sinks.
        /// </summary>
        public Dictionary<int, List<ScriptObject>> EventSinks
        {
            get
            {
                // Lazy creation means the getter never returns null, so callers need no null
                // check.
                if (eventSinks == null)
                {
                    eventSinks = new Dictionary<int, List<ScriptObject>>();
                }
                return eventSinks;
            }
        }

        /// <summary>
        /// Constructor of the Event Source.
        /// </summary>
        /// <param name="remoteObject"> the owner event source. </param>
        public EventSource(ScriptObject remoteObject)
        {
            Owner = remoteObject;
        }
        
        /// <summary>
        /// To add the listen sink to the source.
        /// </summary>
        /// <param name="sink"> listen sink to add. </param>
        /// <param name="eventId"> event is interested. </param>
        private void AddSink(ScriptObject sink, int eventId)
        {
            // The first sink for an id creates its list. Adding the same sink twice stores it
            // twice, and it is then invoked twice per raise.
            if (!EventSinks.ContainsKey(eventId))
            {
                EventSinks[eventId] = new List<ScriptObject>();
            }
            EventSinks[eventId].Add(sink);
        }

        /// <summary>
        /// To remove the listen sink out of the source.
        /// </summary>
        /// <param name="sink"> listen sink to remove. </param>
        /// <param name="eventId"> event is interested. </param>
        private void RemoveSink(ScriptObject sink,int eventId)
        {        
            // Removing from an unknown id is a no-op. An emptied list stays in the dictionary
            // under its id.
            if (EventSinks.ContainsKey(eventId))
            { 
                EventSinks[eventId].Remove(sink);       
            }    
        }

        /// <summary>
        /// To remove all the listen sinks.
        /// </summary>
        private void RemoveAllSinks()
        {
            EventSinks.Clear();
        }

        /// <summary>
        /// Calls the script method "RaiseEvent" on every sink registered for the id, in the order
        /// they were added, passing args through.
        /// </summary>
        private void RaiseEvent(int eventId, object[] args)
        {
            // The indexer throws KeyNotFoundException if no sink was ever added for eventId.
            foreach (ScriptObject sink in EventSinks[eventId])
            {      
                sink.Invoke("RaiseEvent", args);    
            }
        }

        /// <summary>
        /// Dispose current object.
        /// </summary>
        void IDisposable.Dispose()
        {
            // The getter recreates the dictionary when it is null, so this test always passes.
            if (EventSinks != null)
            {
                EventSinks.Clear();
            }
            if (remoteObjectOfControl != null)
            {
                remoteObjectOfControl = null;
            }
        }
    }
}
