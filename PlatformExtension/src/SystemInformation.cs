using System;
using System.IO;
using System.Linq;
using System.Windows.Browser;
using System.Xml.Linq;

namespace PlatformExtension
{
    /// <summary>
    /// The system values of the toolbar installation, read from SystemInformation.xml in platform
    /// storage, and the values an application keeps for itself (app-isolated), in AppIsolated.xml
    /// in its own storage. Both files hold named values:
    /// &lt;SystemInformation&gt;&lt;Value Name="Brand"&gt;...&lt;/Value&gt;...&lt;/SystemInformation&gt;
    /// </summary>
    public class SystemInformation : IDisposable
    {
        private const string SystemFileName = "SystemInformation.xml";
        private const string AppIsolatedFileName = "AppIsolated.xml";
        private const string RootElement = "SystemInformation";
        private const string ValueElement = "Value";
        private const string NameAttribute = "Name";

        private PlatformStorageFile systemStorage;
        private PlatformStorageFile isolatedStorage;
        private XElement systemValues;

        /// <summary>
        /// System values from the root of platform storage; app-isolated values in the storage of
        /// the component.
        /// </summary>
        public SystemInformation(Guid componentId)
        {
            systemStorage = new PlatformStorageFile(PlatformApplicationBase.Platform);
            isolatedStorage = new PlatformStorageFile(componentId);
        }

        /// <summary>
        /// System values and app-isolated values both in the folder RootPath of platform storage.
        /// The custom bridge is not needed for either.
        /// </summary>
        public SystemInformation(ScriptObject platform, ScriptObject customBridge)
        {
            systemStorage = new PlatformStorageFile(platform);
            isolatedStorage = systemStorage;
        }

        public string Brand
        {
            get { return Read("Brand"); }
        }

        public string Locale
        {
            get { return Read("Locale"); }
        }

        public string PlatformVersion
        {
            get { return Read("PlatformVersion"); }
        }

        public string Distributor
        {
            get { return Read("Distributor"); }
        }

        /// <summary>
        /// The folder of platform storage that holds SystemInformation.xml.
        /// </summary>
        internal string RootPath
        {
            get { return systemStorage.RootPath; }
            set { systemStorage.RootPath = value; }
        }

        /// <summary>
        /// A system value, or null when SystemInformation.xml or the value is missing.
        /// </summary>
        public string Read(string name)
        {
            if (systemValues == null)
            {
                systemValues = Load(systemStorage, SystemFileName);
            }

            return Find(systemValues, name);
        }

        /// <summary>
        /// A value the application wrote earlier, or null.
        /// </summary>
        public string ReadAppIsolated(string name)
        {
            return Find(Load(isolatedStorage, AppIsolatedFileName), name);
        }

        /// <summary>
        /// Keeps a value for the application, replacing the one of the same name.
        /// </summary>
        public void WriteAppIsolated(string name, string value)
        {
            XElement values = Load(isolatedStorage, AppIsolatedFileName);
            XElement entry = values.Elements(ValueElement).FirstOrDefault(e => (string)e.Attribute(NameAttribute) == name);
            if (entry == null)
            {
                entry = new XElement(ValueElement, new XAttribute(NameAttribute, name));
                values.Add(entry);
            }

            entry.Value = value;
            isolatedStorage.CreateDirectory(string.Empty);
            using (Stream stream = isolatedStorage.OpenFile(AppIsolatedFileName, FileMode.Create, FileAccess.Write))
            {
                values.Save(stream);
            }
        }

        public void Dispose()
        {
            systemStorage.Dispose();
            isolatedStorage.Dispose();
        }

        private static XElement Load(PlatformStorageFile storage, string fileName)
        {
            if (!storage.FileExists(fileName))
            {
                return new XElement(RootElement);
            }

            using (Stream stream = storage.OpenFile(fileName, FileMode.Open, FileAccess.Read))
            {
                return XElement.Load(stream);
            }
        }

        private static string Find(XElement values, string name)
        {
            return values.Elements(ValueElement).Where(e => (string)e.Attribute(NameAttribute) == name).Select(e => e.Value).FirstOrDefault();
        }
    }
}
