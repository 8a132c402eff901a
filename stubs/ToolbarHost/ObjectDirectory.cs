// Stand-in for the native toolbar host: the object directory, its nodes, and the local event manager that
// delivers events to subscribers by calling their callback methods by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Browser;

namespace ToolbarHost
{
    /// <summary>
    /// A node of the object directory, found by its type and namespace.
    /// </summary>
    public class HostNode : ScriptObject
    {
        private readonly List<HostNode> children = new List<HostNode>();

        public HostNode(string nodeType, string nameSpace)
        {
            NodeType = nodeType;
            NameSpace = nameSpace;
        }

        public string NodeType { get; private set; }

        public string NameSpace { get; private set; }

        internal IEnumerable<HostNode> Children
        {
            get
            {
                lock (children)
                {
                    return children.ToList();
                }
            }
        }

        internal void Add(HostNode child)
        {
            lock (children)
            {
                children.Add(child);
            }
        }

        internal bool Remove(HostNode node)
        {
            lock (children)
            {
                return children.Remove(node) || children.ToList().Any(c => c.Remove(node));
            }
        }

        internal IEnumerable<HostNode> Descendants()
        {
            return Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
        }
    }

    public sealed class HostObjectDirectory : ScriptObject
    {
        private readonly HostNode root = new HostNode(string.Empty, string.Empty);

        public HostNode FindNode(string nodeType, string nameSpace)
        {
            return root.Descendants().FirstOrDefault(n => n.NodeType == nodeType && n.NameSpace == nameSpace);
        }

        public HostNode FindChild(HostNode parent, string nodeType, string nameSpace)
        {
            return parent == null ? null : parent.Children.FirstOrDefault(n => n.NodeType == nodeType && n.NameSpace == nameSpace);
        }

        /// <summary>
        /// One line a node, "type namespace", indented by two spaces a level.
        /// </summary>
        public string GetTree()
        {
            var tree = new StringBuilder();
            Write(root, 0, tree);
            return tree.ToString();
        }

        internal void Add(HostNode node)
        {
            root.Add(node);
        }

        internal void Remove(HostNode node)
        {
            root.Remove(node);
        }

        private static void Write(HostNode node, int depth, StringBuilder tree)
        {
            foreach (HostNode child in node.Children)
            {
                tree.Append(' ', depth * 2).Append(child.NodeType).Append(' ').Append(child.NameSpace).Append('\n');
                Write(child, depth + 1, tree);
            }
        }
    }

    /// <summary>
    /// Subscriptions by node type, namespace and event id. Raising an event calls each subscriber's callback
    /// method by name with the event's arguments; host-side listeners get the arguments too.
    /// </summary>
    public sealed class LocalEventManager : HostNode
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        internal LocalEventManager()
            : base("LOCALBRANCHEVENTMGR", "LOCALBRANCHEVENTMGR")
        {
        }

        public void Subscribe(ScriptObject listener, string nodeType, string nameSpace, int eventId, string callback)
        {
            Add(new Subscription { Listener = listener, NodeType = nodeType, NameSpace = nameSpace, EventId = eventId, Callback = callback });
        }

        public void Unsubscribe(ScriptObject listener, string nodeType, string nameSpace, int eventId)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Listener == listener && s.Matches(nodeType, nameSpace, eventId));
            }
        }

        public void UnsubscribeAll(ScriptObject listener)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Listener == listener);
            }
        }

        public void Notify_Subscribe(ScriptObject listener, string nodeType, string nameSpace, int eventId, string callback)
        {
            Subscribe(listener, nodeType, nameSpace, eventId, callback);
        }

        public void Notify_Unsubscribe(ScriptObject listener, string nodeType, string nameSpace, int eventId)
        {
            Unsubscribe(listener, nodeType, nameSpace, eventId);
        }

        public EventBroadcaster Notify_Broadcaster(string nodeType, string nameSpace, int eventId)
        {
            return new EventBroadcaster(this, nodeType, nameSpace);
        }

        /// <summary>
        /// Host side: the number of subscriptions of a listener.
        /// </summary>
        public int SubscriptionCount(ScriptObject listener)
        {
            lock (subscriptions)
            {
                return subscriptions.Count(s => s.Listener == listener);
            }
        }

        /// <summary>
        /// Host side: calls back every host listener and subscriber of the event, in the order they subscribed.
        /// Script numbers are passed as double.
        /// </summary>
        public void Raise(string nodeType, string nameSpace, int eventId, params object[] args)
        {
            List<Subscription> matching;
            lock (subscriptions)
            {
                matching = subscriptions.Where(s => s.Matches(nodeType, nameSpace, eventId)).ToList();
            }

            foreach (Subscription subscription in matching)
            {
                if (subscription.HostListener != null)
                {
                    subscription.HostListener(args);
                }
                else if (subscription.Listener != null)
                {
                    subscription.Listener.Invoke(subscription.Callback, args);
                }
            }
        }

        /// <summary>
        /// Host side: listens to an event as a native component would.
        /// </summary>
        public void Listen(string nodeType, string nameSpace, int eventId, Action<object[]> listener)
        {
            Add(new Subscription { HostListener = listener, NodeType = nodeType, NameSpace = nameSpace, EventId = eventId });
        }

        private void Add(Subscription subscription)
        {
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }
        }

        private sealed class Subscription
        {
            public ScriptObject Listener;
            public Action<object[]> HostListener;
            public string NodeType;
            public string NameSpace;
            public int EventId;
            public string Callback;

            public bool Matches(string nodeType, string nameSpace, int eventId)
            {
                return NodeType == nodeType && NameSpace == nameSpace && EventId == eventId;
            }
        }
    }

    /// <summary>
    /// Raises the events of one node: DispatchEvent(id, args).
    /// </summary>
    public sealed class EventBroadcaster : ScriptObject
    {
        private readonly LocalEventManager events;
        private readonly string nodeType;
        private readonly string nameSpace;

        internal EventBroadcaster(LocalEventManager events, string nodeType, string nameSpace)
        {
            this.events = events;
            this.nodeType = nodeType;
            this.nameSpace = nameSpace;
        }

        public void DispatchEvent(int eventId, object[] args)
        {
            events.Raise(nodeType, nameSpace, eventId, args);
        }
    }
}
