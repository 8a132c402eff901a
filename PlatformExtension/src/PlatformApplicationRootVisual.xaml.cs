using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PlatformExtension
{
    /// <summary>
    /// The platform application root visual class.
    /// </summary>
    public partial class PlatformApplicationRootVisual : UserControl
    {
        /// <summary>
        /// The constructor of PlatformApplicationRootVisual.
        /// </summary>
        public PlatformApplicationRootVisual()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the vertical alignment property of the root visual.
        /// </summary>
        public VerticalAlignment RootVisualVerticalAlignment
        {
            get 
            {
                // Only the inner grid's alignment changes; the user control keeps its own.
                return this.addRoot.VerticalAlignment;
            }
            set 
            {
                this.addRoot.VerticalAlignment = value;
            }
        }

        /// <summary>
        /// Add a child element into current grid.
        /// </summary>
        /// <param name="child"> The child element to add. </param>
        public void AddChild(UIElement child)
        {
            // Children are stacked in the same single-cell grid, so later ones draw on top of
            // earlier ones.
            this.addRoot.Children.Add(child);
        }

        /// <summary>
        /// Remove a child element out of the grid.
        /// </summary>
        /// <param name="child"> The child element to remove. </param>
        /// <returns> Result of removing.</returns>
        public bool RemoveChild(UIElement child)
        {
           // Returns false when the child is not present.
           return this.addRoot.Children.Remove(child);
        }

        /// <summary>
        /// Clear all children element.
        /// </summary>
        public void Clear()
        {
            this.addRoot.Children.Clear();
        }
    }
}
