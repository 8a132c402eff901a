using System;
using System.Collections.Generic;
using System.Windows.Browser;
using System.Text;

namespace PlatformExtension
{
    /// <summary>
    /// Encapsulates the user interface to create and manipulate flyout
    /// window on the server. A flyout window is a selfcontained window that
    /// executes a specified XAP and is embedded in the platform server.
    /// </summary>
    public class Flyout :IDisposable
    {
        /// <summary>
        /// Delimiter that should be used with flyout data keys and values.
        /// </summary>
        public const string DataDelimiter = "|";

        /// <summary>
        /// Encoded string for delimiter in the flyout data keys and values.
        /// </summary>
        public const string DataDelimiterEncode = "&pipe;";

        /// <summary>
        /// Every flyout window runs this same XAP; what it shows is chosen by flyoutData.
        /// </summary>
        private const string FlyoutXap = "Chameleon.xap";
        /// <summary>
        /// Format: component name, then "|key|value" for each entry. For example, name "A" with {x:
        /// 1} gives "A|x|1". Keys or values that contain "|" are not encoded here.
        /// </summary>
        private string flyoutData;
        private ScriptObject nativeFlyoutObj = null;
        /// <summary>
        /// MinValue marks the start of a new "rendering" observation window.
        /// </summary>
        private DateTime prevRenderingStateTime = DateTime.MinValue;

        private string trace;
            
        /// <summary>
        /// Returns X-Coodinate of rectangle of host window.
        /// </summary>
        public static int GetScreenX
        {
            get 
            {
                double screenX = 0;
                ScriptObject server = PlatformApplicationBase.NativeApp;
                if (server != null)
                { 
                    // Native numbers come back through the bridge as double, so they are unboxed
                    // as double before converting to int.
                    screenX = (double)server.Invoke("GetScreenX");
                }
                // The cast truncates toward zero; without a native app the result is 0.
                return (int)screenX;            
            }
        }

        /// <summary>
        /// Returns Y-Coodinate of rectangle of host window.
        /// </summary>
        public static int GetScreenY
        {
            get 
            {
                double screenY = 0;
                ScriptObject server = PlatformApplicationBase.NativeApp;
                if (server != null)
                {
                    // Like GetScreenX, this unboxes as double and returns 0 when there is no
                    // native app.
                    screenY = (double)server.Invoke("GetScreenY");
                }
                return (int)screenY;
            }
        }

        /// <summary>
        /// Returns window width.
        /// </summary>
        public static int GetWindowWidth
        {
            get
            {
                double width = 0;
                ScriptObject server = PlatformApplicationBase.NativeApp;
                if (server != null)
                {
                    width = (double)server.Invoke("GetWindowWidth");
                }
                return (int)width;
            }
        }

        /// <summary>
        /// Returns window height.
        /// </summary>
        public static int GetWindowHeight
        {
            get
            {
                double height = 0;
                ScriptObject server = PlatformApplicationBase.NativeApp;
                if (server != null)
                {
                    height = (double)server.Invoke("GetWindowHeight");
                }
                return (int)height;
            }
        }

        /// <summary>
        /// Returns the current state of the flyout window.
        /// </summary>
        public FlyoutState CurrentState
        {
            get
            {
                // With no native object, the state reads as Destroyed, even before creation.
                FlyoutState state = FlyoutState.Destroyed;
                if (nativeFlyoutObj != null)
                {
                    // Bridge numbers are doubles, so they are unboxed as double and then converted
                    // to int.
                    int renderingState = (int)(double)nativeFlyoutObj.Invoke("GetRenderState");
                    switch (renderingState)
                    {
                        // State 1 is normally Rendering, but once it has persisted for more than 5
                        // s it is reported as Rendered.
                        case 1: if (OverrideState())
                            { state = FlyoutState.Rendered; }
                            else { state = FlyoutState.Rendering; }
                            break;

                        case 2: state = FlyoutState.Rendered; break;
                        case 3: state = FlyoutState.Destroying; break;
                        // Unknown codes fall through to the default, Destroyed.
                        case 4: state = FlyoutState.Destroyed; break;
                    }
                }
                return state;
            }
        }
        
        /// <summary>
        /// Constructor of flyout.
        /// </summary>
        /// <param name="componentId"> Component Id. </param>
        /// <param name="data"> flyout data shared by flyout and host component.</param>
        public Flyout(Guid componentId, Dictionary<string, string> data)
        {
            // data must not be null. The component name is the first segment of the data string.
            ClientData comp = PlatformApplicationBase.Current.GetComponentData(componentId);
            StringBuilder sb = new StringBuilder();
            sb.Append(comp.Name);
            foreach (string key in data.Keys)
            {
                // Keys are written in dictionary enumeration order.
                sb.Append(@"|" + key + @"|" + data[key]);
            }
            
            flyoutData = sb.ToString();
        }

        /// <summary>
        /// Takes an already-formatted data string as is.
        /// </summary>
        internal Flyout(string data) 
        {
            this.flyoutData = data;
        }

        /// <summary>
        /// Destructor of Flyout.
        /// </summary>
        ~Flyout()
        {
        }

        /// <summary>
        /// Dispose the current object.
        /// </summary>
        public void Dispose()
        {
            // Only drops the reference; the native window stays open. Use CloseFlyout to close it.
            nativeFlyoutObj = null;
        }
        
        /// <summary>
        /// Close the local flyout window.
        /// </summary>
        public static void Close()
        {
            // The tooltip is cleared even when there is no native app to close.
            WindowEvents.ClearToolTip();
            ScriptObject server = PlatformApplicationBase.NativeApp;
            if (server != null)
            {
                server.Invoke("CloseWindow");
            }
        }

        /// <summary>
        /// Show the local flyout window.
        /// </summary>
        public static void Show()
        {
            ScriptObject server = PlatformApplicationBase.NativeApp;
            if (server != null)
            {
                server.Invoke("ShowWindow");
            }
        }

        /// <summary>
        /// Set  the local flyout window active.
        /// </summary>
        public static void SetActive()
        {
            ScriptObject server = PlatformApplicationBase.NativeApp;
            if (server != null)
            {
                server.Invoke("SetActive");
            }
        }

        /// <summary>
        /// Hide the local flyout window.
        /// </summary>
        public static void Hide()
        {
            ScriptObject server = PlatformApplicationBase.NativeApp;
            if (server != null)
            {
                server.Invoke("HideWindow");
            }
        }

        /// <summary>
        /// Resize the local flyout window.
        /// </summary>
        /// <param name="width">  Width to resize. </param>
        /// <param name="height">  Height to resize. </param>
        public static void Resize(int width, int height)
        {
            ScriptObject server = PlatformApplicationBase.NativeApp;
            if (server != null)
            {
                server.Invoke("ResizeWindow", width, height);
            }
        }

        /// <summary>
        /// Move and resize window.
        /// </summary>
        /// <param name="x"> X-Coodinate of the client rectangle. </param>
        /// <param name="y">  Y-Coodinate of the client rectangle. </param>
        /// <param name="width">  Window width. </param>
        /// <param name="height">  Window height. </param>
        public static void MoveWindow(int x, int y, int width, int height)
        {
            ScriptObject server = PlatformApplicationBase.NativeApp;
            if (server != null)
            {
                server.Invoke("MoveWindow", x, y, width, height);
            }
        }

        /// <summary>
        /// Move and resize the local flyout window.
        /// </summary>
        /// <param name="rect"> Rectangle of the window. </param>
        public void SetWindowPos(System.Windows.Rect rect)
        {
            if (nativeFlyoutObj != null)
            {
                // Rect values are doubles and are passed without conversion.
                nativeFlyoutObj.Invoke("SetWindowPos", rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        /// <summary>
        /// Create a flyout window with a specified location and size. It is created
        /// and saved as a modal window. A flyout window always hosts a XAP app page, which is passed into
        /// this method call.
        /// </summary>
        /// <param name="left"> Left coordinate of window, in pixels, relative to parent window on the server.
        /// Or in the case that the parent window is the desktop itself, relative to the screen
        /// real-estate.
        /// </param>
        /// <param name="top"> Top coordinate of window, in pixels, relative to parent window on the server.
        /// Or in the case that the parent window is the desktop itself, relative to the screen
        /// real-estate.    
        /// </param>
        /// <param name="width"> Width of window, in pixels. </param>
        /// <param name="height"> Height of window, in pixels. </param>
        /// <param name="style"> Window style. </param>
        /// <param name="extStyle"> Window style extended. </param>
        [CLSCompliant(false)]
        public void CreateModal(int left, int top, int width, int height, WindowStyle style, WindowStyleExtended extStyle)
        {
            // A maxSize of 0×0 is forwarded as given; how the native side treats it is not shown
            // here.
            PlatformCreateFlyout("CreateModal", new System.Windows.Rect(left, top, width, height),new System.Windows.Size(0,0), style, extStyle);
        }

        /// <summary>
        /// Create a flyout window with a specified location and size. It is created
        /// and saved as a modal window. A flyout window always hosts a XAP app page, which is passed into
        /// this method call.
        /// </summary>
        /// <param name="initialRect"> Rectangle coordinate of window, in pixels, relative to parent window on the server.
        /// Or in the case that the parent window is the desktop itself, relative to the screen
        /// real-estate.
        /// </param>
        /// <param name="maxSize"> Max size of window, in pixels. </param>
        /// <param name="style"> Window style. </param>
        /// <param name="extStyle"> Window style extended. </param>
        [CLSCompliant(false)]
        public void CreateModal(System.Windows.Rect initialRect, System.Windows.Size maxSize, WindowStyle style, WindowStyleExtended extStyle)
        {
            PlatformCreateFlyout("CreateModal", initialRect, maxSize, style, extStyle);
        }

        /// <summary>
        /// Create a flyout window with a specified location and size. A flyout window
        /// always hosts a XAP app page, which is passed into
        /// this method call.
        /// </summary>
        /// <param name="left"> Left coordinate of window, in pixels, relative to parent window on the server.
        /// Or in the case that the parent window is the desktop itself, relative to the screen
        /// real-estate.
        /// </param>
        /// <param name="top"> Top coordinate of window, in pixels, relative to parent window on the server.
        /// Or in the case that the parent window is the desktop itself, relative to the screen
        /// real-estate.    
        /// </param>
        /// <param name="width"> Width of window, in pixels. </param>
        /// <param name="height"> Height of window, in pixels. </param>
        /// <param name="style"> Window style. </param>
        /// <param name="extStyle"> Window style extended. </param>
        [CLSCompliant(false)]
        public void Create(int left, int top, int width, int height, WindowStyle style, WindowStyleExtended extStyle)
        {
            Create(new System.Windows.Rect(left, top, width, height),new System.Windows.Size(0,0), style, extStyle);
        }

        /// <summary>
        /// Create a flyout window with a specified location and size. A flyout window
        /// always hosts a XAP app page, which is passed into
        /// this method call.
        /// </summary>
        /// <param name="initial"> Rectangle coordinate of window, in pixels, relative to parent window on the server.
        /// Or in the case that the parent window is the desktop itself, relative to the screen
        /// real-estate.
        /// </param>
        /// <param name="maxSize"> Max size of window. </param>
        /// <param name="style"> Window style. </param>
        /// <param name="extStyle"> Window style extended. </param>
        [CLSCompliant(false)]
        public void Create(System.Windows.Rect initial, System.Windows.Size maxSize, WindowStyle style, WindowStyleExtended extStyle)
        {
            PlatformCreateFlyout("CreateFlyout", initial, maxSize, style, extStyle);
        }
        
        /// <summary>
        /// Close or Destroy the flyout.
        /// </summary>
        public void CloseFlyout()
        {
            if (nativeFlyoutObj != null)
            {
                nativeFlyoutObj.Invoke("Close");
            }
            // The reference is dropped even when it was already null, so calling this again is
            // harmless.
            nativeFlyoutObj = null;
        }

        private void PlatformCreateFlyout(string nativeFunctionName, 
            System.Windows.Rect initial, System.Windows.Size maxSize, WindowStyle style, WindowStyleExtended extStyle)
        {
            ScriptObject bridge = PlatformApplicationBase.CustomBridge;
            
            // Without a custom bridge nothing is created and nativeFlyoutObj keeps its previous
            // value.
            if (bridge != null)
            {
                // Resetting lets a new window start its 5 s rendering grace period from scratch.
                ResetPrevRenderingStateTime();
                int globalId = PlatformApplicationBase.GlobalId;
                // Throws if StateManager has no active session.
                long sessionId = PlatformApplicationBase.StateManager.ActiveSession.SessionId;
                // The rectangle is sent as left, top, right, bottom. For example, X=10, Y=20,
                // W=100, H=50 gives 10, 20, 110, 70.
                nativeFlyoutObj = (ScriptObject)bridge.Invoke(nativeFunctionName, 
                    FlyoutXap, flyoutData, globalId, initial.X, initial.Y, initial.X + initial.Width, initial.Y + initial.Height, (int)style, (int)extStyle, sessionId,
                    maxSize.Width, maxSize.Height);
            }
        }

        /// <summary>
        /// Returns true only when more than 5000 ms have passed since the first observation of
        /// state 1. The timestamp is recorded only on that first observation, so polling does not
        /// move the start forward.
        /// </summary>
        private bool OverrideState()
        {
            bool result = false;

            // The first call records now and reports not yet overridden.
            if (prevRenderingStateTime == DateTime.MinValue)
            {
                prevRenderingStateTime = System.DateTime.Now;
            }
            else if (System.DateTime.Now.Subtract(prevRenderingStateTime).TotalMilliseconds > 5000)
            {
                result = true;
            }
            return result;
        }

        private void ResetPrevRenderingStateTime()
        {
            prevRenderingStateTime = System.DateTime.MinValue;
        }

        /// <summary>
        /// For the purpose of obtaining stack trace.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void CaptureTrace()
        {
            // Only compiled into calls in DEBUG builds because of the Conditional attribute.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            System.Diagnostics.StackFrame[] stf = st.GetFrames();
            StringBuilder trace_str = new StringBuilder();
            trace_str.Append("Stack trace of object creation:\n");
            // Starts at 1 to skip this method's own frame.
            for (int i = 1; i < stf.Length; i++)
            {
                trace_str.Append(string.Format("{0}:{1}.{2}\n", i, stf[i].GetMethod().ReflectedType.FullName, stf[i].GetMethod().Name));
            }

            trace = trace_str.ToString();
        }
    }
} 
