// Stand-in for the native toolbar host: the platform bridge, its registry stores and the native part of managed
// remote objects.
using System.Collections.Generic;
using System.Windows.Browser;

namespace ToolbarHost
{
    public sealed class PlatformBridge : ScriptObject
    {
        private readonly NativeToolbarHost host;

        internal PlatformBridge(NativeToolbarHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// How often StartPrivateBrowsing was called.
        /// </summary>
        public int PrivateBrowsingStarts { get; private set; }

        /// <summary>
        /// A datastore on the host's storage folder, with its own wait event.
        /// </summary>
        public Datastore GetDatastore()
        {
            return new Datastore(host.StorageFolder);
        }

        public NativeManagedObject CreateManagedRemoteObject()
        {
            return new NativeManagedObject(host);
        }

        public HostObjectDirectory GetObjectDirectory()
        {
            return host.Objects;
        }

        public RegistryStore CreateRegistryStore()
        {
            return new RegistryStore(host);
        }

        public void StartPrivateBrowsing()
        {
            PrivateBrowsingStarts++;
        }
    }

    /// <summary>
    /// String values by sub key and name. Stores initialized with the same name share their values.
    /// </summary>
    public sealed class RegistryStore : ScriptObject
    {
        private readonly NativeToolbarHost host;
        private Dictionary<string, string> values;

        internal RegistryStore(NativeToolbarHost host)
        {
            this.host = host;
        }

        public void Initialize(string name)
        {
            values = host.Registry(name);
        }

        public void SetStringValue(string subKey, string name, string value)
        {
            lock (values)
            {
                values[subKey + "\\" + name] = value;
            }
        }

        public string GetStringValue(string subKey, string name)
        {
            lock (values)
            {
                string value;
                return values.TryGetValue(subKey + "\\" + name, out value) ? value : null;
            }
        }

        public void DeleteValue(string subKey, string name)
        {
            lock (values)
            {
                values.Remove(subKey + "\\" + name);
            }
        }
    }

    /// <summary>
    /// The native part of a managed remote object: it holds the managed object and registers a node for it in
    /// the object directory, whose proxy reaches the managed object's scriptable members.
    /// </summary>
    public sealed class NativeManagedObject : ScriptObject
    {
        private readonly NativeToolbarHost host;
        private ManagedNode node;

        internal NativeManagedObject(NativeToolbarHost host)
        {
            this.host = host;
        }

        public object ManagedObject { get; set; }

        public ManagedNode Register(HostNode parent, string nodeType, string nameSpace)
        {
            node = new ManagedNode(nodeType, nameSpace, ManagedObject);
            parent.Add(node);
            return node;
        }

        public void Unregister()
        {
            if (node != null)
            {
                host.Objects.Remove(node);
                node = null;
            }
        }
    }

    /// <summary>
    /// The node of a registered managed object. Calls on it go to the managed object by name.
    /// </summary>
    public sealed class ManagedNode : HostNode
    {
        private readonly object managedObject;

        internal ManagedNode(string nodeType, string nameSpace, object managedObject)
            : base(nodeType, nameSpace)
        {
            this.managedObject = managedObject;
        }

        public override object Invoke(string name, params object[] args)
        {
            return FromManagedObject(managedObject).Invoke(name, args);
        }
    }
}
