using System.Windows.Browser;
using System.Text;

namespace PlatformExtension
{
    /// <summary>
    /// A node access utility class.
    /// </summary>
    public class ObjectDirectory : System.IDisposable
    {
        /// <summary>
        /// Becomes null after Dispose; every lookup below then returns null or an empty tree
        /// instead of throwing.
        /// </summary>
        private ScriptObject nativeObjectDirectory;

        /// <summary>
        /// Constructor of ObjectDirectory.
        /// </summary>
        public ObjectDirectory()
        {
            nativeObjectDirectory = (ScriptObject)PlatformApplicationBase.NativeHost.Platform.Invoke("GetObjectDirectory");
        }

        /// <summary>
        /// Dispose the current object.
        /// </summary>
        public void Dispose()
        {
            nativeObjectDirectory = null;
        }

        /// <summary>
        /// Find node with specified type and name space.
        /// </summary>
        /// <param name="nodeType"> Node type to be found. </param>
        /// <param name="nodeNamespace"> Node namespace to be found.</param>
        /// <returns>Script object to the node. </returns>
        public ScriptObject FindNode(string nodeType, string nodeNamespace)
        {
            ScriptObject remoteObject = null;
            if (nativeObjectDirectory != null)
            {
                // With "as", a result that is not a ScriptObject comes back as null rather than
                // throwing.
                remoteObject = nativeObjectDirectory.Invoke("FindNode", nodeType, nodeNamespace) as ScriptObject;
            }
            return remoteObject;
        }

        /// <summary>
        /// Find child node of specified type and namespace on specific parent node.
        /// </summary>
        /// <param name="parentNode"> parent node object. </param>
        /// <param name="nodeType"> Node type to be found. </param>
        /// <param name="nodeNamespace"> Node namespace to be found.</param>
        /// <returns>Script object to the node. </returns>
        public ScriptObject FindChild(ScriptObject parentNode, string nodeType, string nodeNamespace)
        {
            ScriptObject remoteObject = null;
            if (nativeObjectDirectory != null)
            {
                // A null parentNode is passed through unchanged to the native call.
                remoteObject = nativeObjectDirectory.Invoke("FindChild", parentNode, nodeType, nodeNamespace) as ScriptObject;
            }
            return remoteObject;
        }

        /// <summary>
        /// Get current node tree.
        /// </summary>
        /// <returns>Node tree to be returned.</returns>
        public StringBuilder GetTree()
        { 
            StringBuilder cTree = new StringBuilder();
            if (nativeObjectDirectory != null)
            {
                // A null result from the native call appends nothing, so the builder stays empty.
                cTree.Append( (string)nativeObjectDirectory.Invoke("GetTree"));
            }
            return cTree;
        }
    }
}
