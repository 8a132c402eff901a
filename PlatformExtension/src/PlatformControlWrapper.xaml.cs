/*
 * Hosts a single client element inside the layoutRoot panel. Setting ControlRootVisual replaces
 * whatever was there, reading it returns the first child, and CommitChanges forwards to that child
 * when it implements ICommitableControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace PlatformExtension
{
    public partial class PlatformControlWrapper : UserControl, ICommitableControl
    {
        /// <summary>
        /// Only stored and returned; nothing in this class reads it.
        /// </summary>
        private ControlType type;

        public PlatformControlWrapper()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The type of application being loaded, XAML application or C# application.
        /// </summary>
        public ControlType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Proxies the background of the layout root of the client
        /// control.
        /// </summary>
        public Brush LayoutRootBackground
        {
            get
            {
                return layoutRoot.Background;
            }
            set
            {
                layoutRoot.Background = value;
            }
        }

        /// <summary>
        /// Gets or sets the root visual of the client control.
        /// </summary>
        public FrameworkElement ControlRootVisual
        {
            set
            {
                // Clearing first keeps layoutRoot at one child, which the getter relies on when it
                // returns index 0.
                this.layoutRoot.Children.Clear();
                this.layoutRoot.Children.Add(value);
            }
            get
            {
                FrameworkElement retval = null;
                if (this.layoutRoot.Children.Count > 0)
                {
                    // Yields null when the panel is empty or when its first child is not a
                    // FrameworkElement.
                    retval = this.layoutRoot.Children[0] as FrameworkElement;
                }
                return retval;
            }
        }

        public void CommitChanges()
        {
            var commitableControl = ControlRootVisual as ICommitableControl;
            // An empty wrapper, or a client that does not implement ICommitableControl, makes this
            // a no-op.
            if (commitableControl == null)
            {
                return;
            }

            // Pass the call on to the actual client.
            commitableControl.CommitChanges();
        }
    }
}
