/*
 * Holds one static ApplicationSdk, built from a native script object and shared by every derived
 * component; appSdk stays null until CreateManagedObjects runs.
 */
using System.Windows.Browser;
using Microsoft.Msn.ApplicationMgrExtension;

namespace PlatformExtension
{
    /// <summary>
    /// A base class from which AppManagerComponent derives.
    /// </summary>
    public abstract class AppManagerComponentBase : PlatformComponentBase
    {
        protected static ApplicationSdk appSdk;

        public static void CreateManagedObjects(ScriptObject nativeObj)
        {
            AppManagerComponentBase.appSdk = new ApplicationSdk(nativeObj);
        }
    }
}
