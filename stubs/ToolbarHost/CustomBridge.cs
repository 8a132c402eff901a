// Stand-in for the native toolbar host: the custom bridge, which opens flyout windows. Nothing is drawn; a
// flyout keeps its place and its render state, which the host side sets.
using System.Collections.Generic;
using System.Windows.Browser;

namespace ToolbarHost
{
    public sealed class CustomBridge : ScriptObject
    {
        public List<NativeFlyout> Flyouts { get; } = new List<NativeFlyout>();

        public NativeFlyout CreateFlyout(string xap, string data, int globalId, double left, double top, double right, double bottom,
            int style, int extendedStyle, long sessionId, double maxWidth, double maxHeight)
        {
            var flyout = new NativeFlyout
            {
                Xap = xap, Data = data, GlobalId = globalId, Left = left, Top = top, Right = right, Bottom = bottom,
                Style = style, ExtendedStyle = extendedStyle, SessionId = sessionId, MaxWidth = maxWidth, MaxHeight = maxHeight
            };
            Flyouts.Add(flyout);
            return flyout;
        }

        public NativeFlyout CreateModal(string xap, string data, int globalId, double left, double top, double right, double bottom,
            int style, int extendedStyle, long sessionId, double maxWidth, double maxHeight)
        {
            NativeFlyout flyout = CreateFlyout(xap, data, globalId, left, top, right, bottom, style, extendedStyle, sessionId, maxWidth, maxHeight);
            flyout.Modal = true;
            return flyout;
        }
    }

    /// <summary>
    /// A flyout window. RenderState: 1 rendering (new), 2 rendered, 3 destroying, 4 destroyed (closed).
    /// </summary>
    public sealed class NativeFlyout : ScriptObject
    {
        public NativeFlyout()
        {
            RenderState = 1;
        }

        public string Xap { get; set; }

        public string Data { get; set; }

        public int GlobalId { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public int Style { get; set; }

        public int ExtendedStyle { get; set; }

        public long SessionId { get; set; }

        public double MaxWidth { get; set; }

        public double MaxHeight { get; set; }

        public bool Modal { get; set; }

        public double RenderState { get; set; }

        public double GetRenderState()
        {
            return RenderState;
        }

        public void SetWindowPos(double x, double y, double width, double height)
        {
            Left = x;
            Top = y;
            Right = x + width;
            Bottom = y + height;
        }

        public void Close()
        {
            RenderState = 4;
        }
    }
}
