using System;

namespace PlatformExtension
{
    /// <summary>
    /// Encapsulates the Keys Pressed Event Arguments.
    /// </summary>
    public class HotKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="keys"> Pressed Key. </param>
        /// <param name="modifiers">Pressed Key modifier.</param>
        /// <param name="identifier">Event identifier.</param>
        public HotKeyEventArgs(int keys, int modifiers, int identifier)
        {
            // The parameters arrive in the order keys, modifiers, identifier, but the matching
            // properties are assigned in the reverse order.
            Identifier = identifier;
            Modifiers = modifiers;
            Keys = keys;
        }

        /// <summary>
        /// Constructor without parameter.
        /// </summary>
        public HotKeyEventArgs()
        {
            // Zero in all three fields is the empty default, the same as the int defaults.
            Identifier = 0;
            Modifiers = 0;
            Keys = 0;
        }

        /// <summary>
        /// Store an event identifier.
        /// </summary>
        public int Identifier { get; set; }
        
        /// <summary>
        /// Store a pressed key code.
        /// </summary>
        public int Keys { get; set; }
        
        /// <summary>
        /// Store key modifier code.
        /// </summary>
        public int Modifiers { get; set; }
    }
}
