using System.Windows.Browser;

namespace Microsoft.Msn.ApplicationMgrExtension
{
    /// <summary>
    /// The app manager's SDK object over the native object it was made from.
    /// </summary>
    public class ApplicationSdk
    {
        private ScriptObject nativeObject;

        public ApplicationSdk(ScriptObject nativeObject)
        {
            this.nativeObject = nativeObject;
        }
    }
}
