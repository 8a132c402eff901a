using System;

namespace PlatformExtension
{
    /// <summary>
    /// Encapsulates the Mouse wheel Event Arguments.
    /// </summary>
    public class MouseWheelEventArgs : EventArgs
    {
        /// <summary>
        /// A bit mask of mouse keys. Flags: 0x1 left, 0x2 right, 0x4 shift, 0x8 control, 0x10
        /// middle.
        /// </summary>
        int keys;

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="mousekeys">Pressed Keys while scrolling</param>
        /// <param name="delta">Mouse wheel value</param>
        /// <param name="xposition">X coordinate of target window</param>
        /// <param name="yposition">Y coordinate of target window</param>
        public MouseWheelEventArgs(int mousekeys, int delta, int xposition, int yposition)
        {
            // Keys are stored only as the mask and are read back through the bool properties
            // below.
            keys = mousekeys;
            ZDelta = delta;
            Xpos = xposition;
            Ypos = yposition;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MouseWheelEventArgs()
        {
            Xpos = 0;
            Ypos = 0;
            keys = 0;
            ZDelta = 0;
        }

        /// <summary>
        /// Checks whether Control key is pressed.
        /// </summary>
        public bool ControlPressed
        {
            get
            {
                // Several bits can be set at once; for example, 0x9 means both left button and
                // control.
                if ((keys & 0x0008) == 0x0008)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Checks whether Left Button is Pressed.
        /// </summary>
        /// <returns>True if Left button is pressed; otherwise false.</returns>
        public bool LeftButtonPressed
        {
            get
            {
                if ((keys & 0x0001) == 0x0001)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Checks whether Right Button is Pressed.
        /// </summary>
        /// <returns>True if Right button is pressed; otherwise false.</returns>
        public bool RightButtonPressed
        {
            get
            {
                if ((keys & 0x0002) == 0x0002)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Checks whether Middle Button is Pressed.
        /// </summary>
        /// <returns>True if Middle button is pressed; otherwise false.</returns>
        public bool MiddleButtonPressed
        {
            get
            {
                if ((keys & 0x0010) == 0x0010)
                {
                    // Middle is 0x10, not 0x4; 0x4 is shift.
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Checks whether Shift button is pressed.
        /// </summary>
        public bool ShiftButtonPressed
        {
            get
            {
                if ((keys & 0x0004) == 0x0004)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gives Mouse scroll wheel value.
        /// </summary>
        public int ZDelta { get; set; }

        /// <summary>
        /// Gives X Coordinate of Target Window.
        /// </summary>
        public int Xpos { get; set; }

        /// <summary>
        /// Gives Y Coordinate of Target Window.
        /// </summary>
        public int Ypos { get; set; }
    }

}
