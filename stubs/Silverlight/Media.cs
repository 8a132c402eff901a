// Stand-in for the Silverlight 4 plug-in runtime: brushes, images and storyboards (System.Windows.Media and its
// Animation and Imaging namespaces) as the views use them. Nothing is rendered: a storyboard only keeps time.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Keeps the bytes of the image it was given.
    /// </summary>
    public class BitmapImage : ImageSource
    {
        public byte[] Data { get; private set; }

        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Data = copy.ToArray();
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        /// <summary>
        /// Null means automatic: one second for an animation, the longest child for a storyboard.
        /// </summary>
        public TimeSpan? Duration { get; set; }

        internal string TargetName { get; set; }

        internal string TargetProperty { get; set; }

        public event EventHandler Completed;

        internal virtual TimeSpan NaturalDuration
        {
            get { return Duration ?? TimeSpan.FromSeconds(1); }
        }

        protected void OnCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }
    }

    public class TimelineCollection : Collection<Timeline>
    {
    }

    /// <summary>
    /// Begin runs the storyboard for its duration on the dispatcher, then raises Completed there.
    /// </summary>
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        private DispatcherItem running;

        public TimelineCollection Children { get; } = new TimelineCollection();

        internal override TimeSpan NaturalDuration
        {
            get { return Duration ?? Children.Select(c => c.NaturalDuration).DefaultIfEmpty(TimeSpan.Zero).Max(); }
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.TargetName = name;
        }

        public static void SetTargetProperty(Timeline element, string path)
        {
            element.TargetProperty = path;
        }

        public void Begin()
        {
            if (running != null)
            {
                Dispatcher.Cancel(running);
            }

            running = Dispatcher.Schedule(NaturalDuration, () =>
            {
                running = null;
                OnCompleted();
            }, true);
        }
    }
}
