using System.Windows.Browser;

namespace PlatformExtension
{
    /// <summary>
    /// String values in a registry store of the native host, by sub key and value name. Stores
    /// with the same top level key share their values (see NativeHost.SharedRegistry).
    /// </summary>
    public class Registry
    {
        private ScriptObject registryStore;

        internal Registry(string topLevelKey)
        {
            registryStore = PlatformApplicationBase.NativeHost.CreateRegistryStore(topLevelKey);
        }

        public void SetStringValue(string subKey, string name, string value)
        {
            registryStore.Invoke("SetStringValue", subKey, name, value);
        }

        /// <summary>
        /// Gives false, and a null value, when the value does not exist.
        /// </summary>
        public bool GetStringValue(string subKey, string name, out string value)
        {
            value = (string)registryStore.Invoke("GetStringValue", subKey, name);
            return value != null;
        }

        public void DeleteValue(string subKey, string name)
        {
            registryStore.Invoke("DeleteValue", subKey, name);
        }
    }
}
