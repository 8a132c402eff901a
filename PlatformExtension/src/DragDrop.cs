using System.Windows.Browser;

namespace PlatformExtension
{
    /// <summary>
    /// A class for constants and functions related to drag and
    /// drop.
    /// </summary>
    public static class DragDrop
    {
        /// <summary>
        /// bridge is sent into the Native app as an IDragDropBridge
        /// object that will have some specific interface specified 
        /// by the Native code.  Look in IE iviewhost Dragdrop.idl
        /// and search for "IDragDropBridge" for more detail.
        /// </summary>
        private static bool bridgeSet = false;

        /// <summary>
        /// Set a IDragDrop bridge object so that the platform 
        /// can provide the javascript with relevent drop overlay 
        /// drawing and registration.
        /// </summary>
        /// <param name="bridge">object defining callbacks converted to .net interface</param>
        public static void SetDragDropBridge(IDragDropBridge bridge)
        {
            // A null bridge is still passed to the native host, but it does not set the flag.
            if (null != bridge)
            {
                bridgeSet = true;
            }

            PlatformApplicationBase.NativeApp.Invoke("SetDragDropBridge", new object[] { bridge });
        }

        public static void RevokeDragDropBridge()
        {
            PlatformApplicationBase.NativeApp.Invoke("RevokeDragDropBridge", new object[] { });
            // The flag is cleared only after the native revoke call returns, so it stays set if
            // that call throws.
            bridgeSet = false;
        }


        public static void BeginDragDrop(string data)
        {
            PlatformApplicationBase.NativeApp.Invoke("BeginDragDrop", new object[] { data });
        }

        public static void CaptureDragImage(int x, int y, int width, int height)
        {
            // The rectangle is passed to the native host unchanged; there is no check on range or
            // size here.
            PlatformApplicationBase.NativeApp.Invoke("CaptureDragImage", new object[] { x, y, width, height });
        }
    }
}
