using System;
using System.Collections.Generic;
using System.Windows.Browser;
using PlatformExtension;

namespace FirstRunHost
{
    /// <summary>
    /// The platform application, which is the host's part: when the host creates its instance it
    /// loads the clients that AppManager\CM.xml names, starts their tasks and shows the first-run
    /// panel.
    /// </summary>
    internal sealed class FirstRunPlatformApplication : PlatformApplicationBase
    {
        public PlatformControlWrapper Panel { get; private set; }

        [ScriptableMember]
        public override void CreateInstance(int type, string data, int globalId)
        {
            base.CreateInstance(type, data, globalId);
            foreach (ClientData client in GetClientInfo(ClientManifestPath).Values)
            {
                Guid id = AddComponentData(client);
                client.Component = PlatformComponentBase.CreatePlatformComponent(client);
                if (client.ControlTypes.Contains(ControlType.Task))
                {
                    client.Component.CreateTask(id);
                }

                if (client.ControlTypes.Contains(ControlType.FirstRun))
                {
                    Panel = (PlatformControlWrapper)client.Component.CreateControl(ControlType.SideBar, new Dictionary<string, string>(), id, globalId);
                    RootVisual.AddChild(Panel);
                }
            }
        }

        public override void ReloadApplications(Guid compGuid)
        {
            Console.WriteLine("reload applications: asked by " + GetComponentClientData(compGuid).Name);
        }

        /// <summary>
        /// Ends every loaded client: its controls, then its task.
        /// </summary>
        public void EndComponents()
        {
            foreach (ClientData client in GetComponents())
            {
                client.Component.DestroyControls();
                client.Component.DestroyTask();
            }
        }
    }
}
