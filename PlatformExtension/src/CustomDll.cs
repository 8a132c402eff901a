using System;
using System.Windows.Browser;
using System.IO;

namespace PlatformExtension
{
    public class CustomDll
    {
        private const string LoadExtensionString = "LoadExtension";
        private string name;
        private string path;

        internal CustomDll(string name, string path)
        {
            this.name = name;
            this.path = path;
        }

        /// <summary>
        /// Create CustomDLL object.  This is called by
        /// IE native code.  It is validated the caller is the AppManager.
        /// </summary>
        /// <param name="guid">Guid passed in ie native code</param>
        /// <param name="name">Name of the custom DLL</param>
        /// <param name="path">Path of the DLL in Extension folder</param>
        /// <returns>CustomDLL</returns>
        public static CustomDll CreateCustomDll(Guid guid, string name, string path)
        {
            // The same AppManager name check as ClientData.CreateClientDataObject; other callers
            // get null.
            if ("AppManager" == PlatformApplicationBase.Current.GetComponentData(guid).Name)
                return new CustomDll(name, path);
            return null;
        }

        public CustomDll Clone()
        {
            return new CustomDll(this.name, this.path);
        }

        /// <summary>
        /// Load the dll and return schedulable object (that has the scriptableMethod)
        /// attribute as className.AttributeName.   ScriptableView will see the load
        /// and will be given a scriptableAppProxy object soon after being returned
        /// </summary>
        public ScriptObject Load()
        {
            // The native host is asked to load the DLL from the Applications folder, for example
            // "Applications\x\y.dll", and a null result is reported as FileNotFoundException.
            object[] args = { Name, "Applications\\" + Path };
            ScriptObject nativeObj = (ScriptObject)PlatformApplicationBase.NativeApp.Invoke(CustomDll.LoadExtensionString, args);

            if (null == nativeObj)
            {
                throw new FileNotFoundException();
            }

            return nativeObj;
        }

        #region Getter
        public String Name
        {
            get
            {
                return this.name;
            }
        }

        public String Path
        {
            get
            {
                return this.path;
            }
        }
        #endregion
    }
}
