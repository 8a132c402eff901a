using System;
using System.Windows.Browser;
using System.Text;
using System.Diagnostics;


namespace PlatformExtension
{
    /// <summary>
    /// This this is a managed remote object which registers with native objects to provide
    /// native object accessibility and event subscription functionality
    /// </summary>
    [ScriptableType]
    public class ManagedRemoteObject : IDisposable
    {
        #region Private/Internal Members
        private NativeHost host = null;
        private ScriptObject nativeObject = null;
        private ScriptObject remoteNativeObject = null;
        private string nodeType;
        private string nameSpace;
#if DEBUG
        private string trace;
#endif
        private bool disposed = false;
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Constructor of the Managed Remote Object
        /// </summary>
        public ManagedRemoteObject()
        {
            host = PlatformApplicationBase.NativeHost;
            nativeObject = host.CreateManagedRemoteObject();
        }

#if DEBUG
        /// <summary>
        /// For the purpose of obtaining stack trace.
        /// </summary>
        [Conditional("DEBUG")]
        private void CaptureTrace()
        {
            StackTrace st = new StackTrace();
            StackFrame[] stf = st.GetFrames();
            StringBuilder trace_str = new StringBuilder();
            trace_str.Append("Stack trace of object creation:\n");
            for (int i = 1; i < stf.Length; i++)
            {
                trace_str.Append(string.Format("{0}:{1}.{2}\n", i, stf[i].GetMethod().ReflectedType.FullName, stf[i].GetMethod().Name));
            }

            trace = trace_str.ToString();
        }
#endif

        /// <summary>
        /// Destructor of ManagedRemoteObject
        /// </summary>
        ~ManagedRemoteObject() 
        {
            // No need to call Dispose() here - resources will be cleaned
            // up by the GC on its schedule.
        }
        #endregion

        #region Properties
        /// <summary>
        /// Checks whether the ScriptObject link to native object is created.
        /// </summary>
        public bool HasNativeObject
        {
            get { return (NativeObjectProxy != null); }
        }

        /// <summary>
        /// Return the remote managed object.
        /// </summary>
        internal ScriptObject NativeObjectProxy
        {
            get { return remoteNativeObject; }
        }

        #endregion

        /// <summary>
        /// To set an actual managed object into Managed Remote Object
        /// of its native part.
        /// </summary>
        /// <typeparam name="T"> Specify the type of managed data.</typeparam>
        /// <param name="value"> Managed data to set.</param>
        public void SetActualObject<T>(T value) where T : class
        {
            nativeObject.SetProperty("ManagedObject", value);
        }

        /// <summary>
        /// To get an actual managed object from Managed Remote Object
        /// of its native part.
        /// </summary>
        /// <typeparam name="T"> Specify the type of managed data.</typeparam>
        /// <returns> Managed data to get.</returns>
        public T GetActualObject<T>() where T : class
        {
           return (T)nativeObject.GetProperty("ManagedObject");
        }

        /// <summary>
        /// Connect managed and native objects.
        /// </summary>
        /// <typeparam name="T"> Specify the type of managed data.</typeparam>
        /// <param name="obj"> Managed data.</param>
        /// <param name="nodeType">The node type.</param>
        /// <param name="nameSpace">The namespace.</param>
        public void Register<T>(T obj, String nodeType, String nameSpace)
            where T : class
        {
            this.nodeType = nodeType;
            this.nameSpace = nameSpace;
            nativeObject.SetProperty("ManagedObject", obj);
            remoteNativeObject = (ScriptObject)nativeObject.Invoke("Register", host.ApplicationNode, nodeType, nameSpace);
        }

        /// <summary>
        /// Disconnet managed and native objects.
        /// </summary>
        public void Unregister()
        {
            if (nativeObject != null)
            { 
                if (HasNativeObject)
                {
                    PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll(this);
                }
                nativeObject.Invoke("Unregister");
                remoteNativeObject = null;
                nativeObject = null;
            }
        }

        /// <summary>
        /// Disposes the object and ensure resources are freed.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                Unregister();

                // Ensure we don't dispose child elements a second time
                disposed = true;

                GC.SuppressFinalize(this);
            }
        }
    }
}
