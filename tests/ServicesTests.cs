/*
 * Tests the services that pass through the test host: loading custom DLLs listed in the manifest,
 * drag and drop, ETW tracing and its dispatcher hand-off, SystemInformation values, and creation
 * of the managed objects. System values come from the shared SystemInformation.xml. App-isolated
 * values are written to a separate store that outlives Dispose; for a component that store is
 * AppIsolated.xml in the component's storage folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Browser;
using PlatformExtension;
using ToolbarHost;
using Xunit;

namespace Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// Has no members; the drag and drop test only checks that this same object reaches the
        /// host.
        /// </summary>
        private class DropTarget : IDragDropBridge
        {
        }

        [Fact]
        public void CustomDllLoadsFromApplicationsFolder()
        {
            using (var host = new TestHost())
            {
                // Only the first DLL's file is written below, so the second entry is listed but
                // has no file.
                Clients.Register(host, Clients.App("Mail", 0,
                    "<CustomDll Name=\"ext\" Path=\"mail\\ext.dll\" /><CustomDll Name=\"gone\" Path=\"mail\\gone.dll\" />"));
                ClientData mail = TestPlatformApplication.ClientInfo()["Mail"];
                host.Write("Applications/mail/ext.dll", "MZ");
                // Load resolves the manifest path below the Applications folder and returns an
                // Extension that carries the manifest name and the resolved relative path.
                var extension = (Extension)mail.CustomDLL[0].Load();
                Assert.Equal("ext", extension.Name);
                Assert.Equal("Applications\\mail\\ext.dll", extension.Path);
                // A listed DLL whose file is absent passes registration and fails only when Load
                // is called.
                Assert.Throws<FileNotFoundException>(() => mail.CustomDLL[1].Load());
            }
        }

        [Fact]
        public void DragDropCallsReachTheHost()
        {
            using (var host = new TestHost())
            {
                NativeApp app = host.Native.NativeApp;
                var bridge = new DropTarget();
                // Setting the bridge hands it to the host app, and RevokeDragDropBridge clears it
                // again to null.
                DragDrop.SetDragDropBridge(bridge);
                Assert.Same(bridge, app.DragDropBridge);
                DragDrop.BeginDragDrop("dragged");
                Assert.Equal("dragged", app.DragData);
                DragDrop.CaptureDragImage(1, 2, 30, 40);
                Assert.Equal(new[] { 1, 2, 30, 40 }, app.DragImage);
                DragDrop.RevokeDragDropBridge();
                Assert.Null(app.DragDropBridge);
            }
        }

        [Fact]
        public void TraceOffTheUiThreadWaitsForTheDispatcher()
        {
            using (var host = new TestHost())
            {
                // Trace called from a worker thread waits for the host dispatcher; after 200 ms
                // the task has still not finished.
                Task task = Task.Run(() => new EtwTrace(new EtwTracer(), "measured").Trace());
                Thread.Sleep(200);
                Assert.False(task.IsCompleted);
                // RunUntil pumps the dispatcher until the condition holds or 10 seconds pass, and
                // returns whether the condition held.
                Assert.True(host.Dispatcher.RunUntil(() => task.IsCompleted, TimeSpan.FromSeconds(10)));
                Assert.Equal(TaskStatus.RanToCompletion, task.Status);
                // On the UI thread, Trace returns without the dispatcher being pumped.
                new EtwTrace(new EtwTracer(), "on the UI thread").Trace();
            }
        }

        [Fact]
        public void SystemInformationReadsSystemValuesAndKeepsAppIsolatedOnes()
        {
            using (var host = new TestHost())
            {
                // Values are keyed by their Name attribute; Brand, Locale, PlatformVersion and
                // Distributor have their own properties, and any other value is reached through
                // Read.
                host.Write("SystemInformation.xml", "<SystemInformation><Value Name=\"Brand\">brandx</Value><Value Name=\"Locale\">de-de</Value>" +
                    "<Value Name=\"PlatformVersion\">4.1</Value><Value Name=\"Distributor\">dist9</Value><Value Name=\"DistribXml\">http://d.example/</Value></SystemInformation>");
                using (SystemInformation info = TestPlatformApplication.SystemInformation(string.Empty))
                {
                    Assert.Equal("brandx", info.Brand);
                    Assert.Equal("de-de", info.Locale);
                    Assert.Equal("4.1", info.PlatformVersion);
                    Assert.Equal("dist9", info.Distributor);
                    Assert.Equal("http://d.example/", info.Read("DistribXml"));
                    // An unknown name reads as null instead of throwing.
                    Assert.Null(info.Read("Missing"));
                    Assert.Null(info.ReadAppIsolated("Kept"));
                    // A second write to the same key replaces the first, and the value is still
                    // there in a new instance after Dispose.
                    info.WriteAppIsolated("Kept", "one");
                    info.WriteAppIsolated("Kept", "two");
                }

                using (SystemInformation again = TestPlatformApplication.SystemInformation(string.Empty))
                {
                    Assert.Equal("two", again.ReadAppIsolated("Kept"));
                    Assert.Equal("brandx", again.Brand);
                }
            }
        }

        [Fact]
        public void ComponentSystemInformationKeepsAppIsolatedValuesInComponentStorage()
        {
            using (var host = new TestHost())
            {
                Guid id = Clients.Register(host, Clients.App("Mail"))["Mail"];
                host.Write("SystemInformation.xml", "<SystemInformation><Value Name=\"Brand\">brandx</Value></SystemInformation>");
                // Built from a component id, this instance still reads system values from the
                // shared file but keeps app-isolated values apart, so Read cannot see "Kept".
                using (var info = new SystemInformation(id))
                {
                    Assert.Equal("brandx", info.Brand);
                    info.WriteAppIsolated("Kept", "mine");
                    Assert.Null(info.Read("Kept"));
                }

                // The component's app-isolated store is a file in IsolatedStorage under the
                // component's lower-cased Path.
                Assert.True(File.Exists(Path.Combine(host.Storage, "IsolatedStorage", "mail", "AppIsolated.xml")));
                using (var again = new SystemInformation(id))
                {
                    Assert.Equal("mine", again.ReadAppIsolated("Kept"));
                }
            }
        }

        [Fact]
        public void CreateManagedObjectsTakesTheNativeObject()
        {
            using (var host = new TestHost())
            {
                // Passes as long as a ScriptObject wrapping the native app is accepted without an
                // exception.
                AppManagerComponentBase.CreateManagedObjects(ScriptObject.FromManagedObject(host.Native.NativeApp));
            }
        }
    }
}
