// Stand-in for the Silverlight 4 plug-in runtime: the element tree (System.Windows, System.Windows.Controls) as
// the project's files and views use it. Nothing is drawn: elements hold their values and children.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public class DependencyObject
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// The dispatcher of the thread that made the object.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
        public double Opacity { get; set; } = 1;
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope { get; set; }

        public string Name { get; set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;

        /// <summary>
        /// Finds a named object of the page this element was loaded from, or null.
        /// </summary>
        public object FindName(string name)
        {
            object found = null;
            if (NameScope != null)
            {
                NameScope.TryGetValue(name, out found);
            }

            return found;
        }
    }
}

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that the children of an element in XAML go to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message)
            : base(message)
        {
        }
    }
}

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
    }

    [ContentProperty("Content")]
    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Brush Background { get; set; }

        public UIElementCollection Children { get; } = new UIElementCollection();
    }

    public class Grid : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = string.Empty;

        public Brush Foreground { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    /// <summary>
    /// Plays nothing: a source ends at once, and MediaEnded is raised on the dispatcher after the page that set
    /// the source has been built.
    /// </summary>
    public class MediaElement : FrameworkElement
    {
        private Uri source;

        public event EventHandler MediaEnded;

        public Uri Source
        {
            get
            {
                return source;
            }

            set
            {
                source = value;
                Dispatcher.BeginInvoke(() =>
                {
                    if (MediaEnded != null)
                    {
                        MediaEnded(this, EventArgs.Empty);
                    }
                });
            }
        }
    }
}
