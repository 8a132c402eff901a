/*
 * Tests the native-host services that PlatformApplicationBase.NativeHost exposes: event
 * subscription and broadcasting, the object directory and the shared registry. StatusListener is a
 * scriptable object registered as a node, so host events reach its OnStatus method through
 * scripting. Each test checks both the managed call and what the host's event manager, object tree
 * or store holds afterwards.
 */
using System.Collections.Generic;
using System.Windows.Browser;
using PlatformExtension;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ScriptableType and ScriptableMember make OnStatus callable from script; a host payload of
    /// 42.0 arrives as the int 42.
    /// </summary>
    [ScriptableType]
    public class StatusListener
    {
        public List<string> Calls { get; } = new List<string>();

        [ScriptableMember]
        public void OnStatus(int value, string text)
        {
            Calls.Add(value + " " + text);
        }
    }

    public class EventTests
    {
        [Fact]
        public void SubscribedListenerIsCalledUntilUnsubscribed()
        {
            using (var host = new TestHost())
            {
                var listener = new StatusListener();
                var remote = new ManagedRemoteObject();
                // Register publishes the listener under this node and namespace, and subscriptions
                // are counted against that node.
                remote.Register(listener, "TestListenerNode", "TestListenerNamespace");
                Assert.True(remote.HasNativeObject);
                ScriptObject node = host.Native.Objects.FindNode("TestListenerNode", "TestListenerNamespace");
                Assert.NotNull(node);

                EventRegistrar registrar = PlatformApplicationBase.NativeHost.EventRegistrar;
                // Subscribe and Notify_Subscribe each add one subscription for a different event
                // id, 5 and 6, and both route to OnStatus.
                registrar.Subscribe(remote, "OnStatus", "TestEventNode", "TestEventNamespace", 5);
                registrar.Notify_Subscribe(remote, "OnStatus", "TestEventNode", "TestEventNamespace", 6);
                Assert.Equal(2, host.Native.Events.SubscriptionCount(node));
                host.Native.Events.Raise("TestEventNode", "TestEventNamespace", 5, 42.0, "five");
                host.Native.Events.Raise("TestEventNode", "TestEventNamespace", 6, 7.0, "six");
                Assert.Equal(new[] { "42 five", "7 six" }, listener.Calls);

                // Unsubscribe removes only the named id: event 5 is then dropped while event 6
                // still arrives.
                registrar.Unsubscribe(remote, "TestEventNode", "TestEventNamespace", 5);
                host.Native.Events.Raise("TestEventNode", "TestEventNamespace", 5, 1.0, "gone");
                host.Native.Events.Raise("TestEventNode", "TestEventNamespace", 6, 2.0, "kept");
                Assert.Equal(new[] { "42 five", "7 six", "2 kept" }, listener.Calls);

                // UnsubscribeAll clears every subscription of the remote object in one call.
                registrar.UnsubscribeAll(remote);
                Assert.Equal(0, host.Native.Events.SubscriptionCount(node));

                registrar.Subscribe(remote, "OnStatus", "TestEventNode", "TestEventNamespace", 5);
                // Disposing the remote object ends its remaining subscription and removes its node
                // from the directory, with no separate unsubscribe.
                remote.Dispose();
                Assert.Equal(0, host.Native.Events.SubscriptionCount(node));
                Assert.Null(host.Native.Objects.FindNode("TestListenerNode", "TestListenerNamespace"));
            }
        }

        [Fact]
        public void BroadcasterReachesHostListenersUntilDisposed()
        {
            using (var host = new TestHost())
            {
                var received = new List<object[]>();
                host.Native.Events.Listen("TestBroadcastNode", "TestBroadcastNamespace", 3, args => received.Add(args));
                // The broadcaster raises events from the named node to host listeners, and the
                // argument array arrives unchanged.
                Broadcaster broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster("TestBroadcastNode", "TestBroadcastNamespace", 3);
                broadcaster.RaiseEvent(3, new object[] { "loaded", true });
                Assert.Equal(new object[] { "loaded", true }, Assert.Single(received));

                // After Dispose, RaiseEvent does not throw, but nothing reaches the listener.
                broadcaster.Dispose();
                broadcaster.RaiseEvent(3, new object[] { "late" });
                Assert.Single(received);
            }
        }

        [Fact]
        public void ObjectDirectoryFindsNodesAndGivesTree()
        {
            using (var host = new TestHost())
            {
                ObjectDirectory directory = PlatformApplicationBase.NativeHost.ObjectDirectory;
                ScriptObject hostNode = directory.FindNode("HOST", "MSVDS/Server/Host");
                Assert.NotNull(hostNode);
                // FindChild looks up a named child under a node found earlier; here it returns the
                // host's event manager object itself.
                Assert.Same(host.Native.Events, directory.FindChild(hostNode, "LOCALBRANCHEVENTMGR", "LOCALBRANCHEVENTMGR"));
                Assert.Null(directory.FindNode("HOST", "elsewhere"));
                // GetTree writes each node as name and namespace on its own line, with children
                // indented by two spaces.
                Assert.Contains("HOST MSVDS/Server/Host\n  LOCALBRANCHEVENTMGR LOCALBRANCHEVENTMGR\n", directory.GetTree().ToString());
            }
        }

        [Fact]
        public void SharedRegistrySetsGetsAndDeletesSharedValues()
        {
            using (var host = new TestHost())
            {
                Registry registry = PlatformApplicationBase.NativeHost.SharedRegistry;
                registry.SetStringValue("Sub", "Name", "value");
                string value;
                Assert.True(registry.GetStringValue("Sub", "Name", out value));
                Assert.Equal("value", value);
                // A registry store created as Shared sees the same value, so SharedRegistry reads
                // and writes that store.
                ScriptObject sameStore = PlatformApplicationBase.NativeHost.CreateRegistryStore("Shared");
                Assert.Equal("value", sameStore.Invoke("GetStringValue", "Sub", "Name"));

                registry.DeleteValue("Sub", "Name");
                // After deletion, GetStringValue returns false and sets the out value to null.
                Assert.False(registry.GetStringValue("Sub", "Name", out value));
                Assert.Null(value);
            }
        }
    }
}
