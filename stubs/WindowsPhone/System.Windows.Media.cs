// Stands in for the Windows Phone Silverlight runtime (System.Windows.Media and its Animation and
// Imaging namespaces): only what the egg's code and XAML call. Nothing is drawn, no frame is
// animated and no image is decoded. Not the phone's own implementation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace System.Windows.Media
{
    public enum Stretch
    {
        UniformToFill
    }

    public class Brush : DependencyObject
    {
    }

    public class ImageBrush : Brush
    {
        public BitmapImage ImageSource { get; set; }

        public Stretch Stretch { get; set; }

        /// <summary>
        /// The screen shows a brush by its image address.
        /// </summary>
        public override String ToString()
        {
            return this.ImageSource == null ? "" : this.ImageSource.ToString();
        }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            return ((UIElement)reference).Parent;
        }

        public static Int32 GetChildrenCount(DependencyObject reference)
        {
            return VisualTreeHelper.Children(reference).Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, Int32 childIndex)
        {
            return (DependencyObject)VisualTreeHelper.Children(reference)[childIndex];
        }

        /// <summary>
        /// A control's template root, else a grid's children or a content control's content.
        /// </summary>
        private static IList Children(DependencyObject reference)
        {
            Control control = reference as Control;
            ContentControl content = reference as ContentControl;
            if (control != null && control.TemplateRoot != null)
            {
                return new[] { control.TemplateRoot };
            }
            if (reference is Grid)
            {
                return ((Grid)reference).Children;
            }
            return content != null && content.Content is UIElement ? new[] { content.Content } : new Object[0];
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard : DependencyObject
    {
        private Int32 _run;

        public Storyboard()
        {
            this.Children = new List<DoubleAnimation>();
        }

        public event EventHandler Completed;

        public List<DoubleAnimation> Children { get; private set; }

        public static void SetTargetName(DoubleAnimation element, String name)
        {
            element.TargetName = name;
        }

        public static void SetTargetProperty(DoubleAnimation element, String path)
        {
            element.TargetProperty = path;
        }

        /// <summary>
        /// Begins in the names of the control's template: each target takes From now and To once
        /// the longest Duration has passed, then Completed is raised on the UI queue.
        /// </summary>
        internal void Begin(Control control)
        {
            Int32 run = ++this._run;
            TimeSpan duration = TimeSpan.Zero;
            foreach (DoubleAnimation animation in this.Children)
            {
                animation.Apply(control, animation.From);
                duration = animation.Duration > duration ? animation.Duration : duration;
            }
            Task.Delay(duration).ContinueWith(t => this.Dispatcher.BeginInvoke(() =>
                {
                    if (run != this._run)
                    {
                        return;
                    }
                    foreach (DoubleAnimation animation in this.Children)
                    {
                        animation.Apply(control, animation.To);
                    }
                    if (this.Completed != null)
                    {
                        this.Completed(this, EventArgs.Empty);
                    }
                }));
        }

        public void Stop()
        {
            this._run++;
        }
    }

    public class DoubleAnimation : DependencyObject
    {
        public Double From { get; set; }

        public Double To { get; set; }

        public TimeSpan Duration { get; set; }

        internal String TargetName { get; set; }

        internal String TargetProperty { get; set; }

        internal void Apply(Control control, Double value)
        {
            DependencyObject target = control.GetTemplateChild(this.TargetName);
            target.SetValue(DependencyProperty.Find(target.GetType(), this.TargetProperty), value);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : DependencyObject
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly Uri _uriSource;

        /// <summary>
        /// Fetches the address, http(s) or file, in the background; ImageOpened follows on the UI
        /// queue once the bytes are here.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            this._uriSource = uriSource;
            Dispatcher dispatcher = this.Dispatcher;
            Task.Run(() => uriSource.IsFile ? File.ReadAllBytes(uriSource.LocalPath) : Http.GetByteArrayAsync(uriSource).Result)
                .ContinueWith(t => dispatcher.BeginInvoke(() =>
                    {
                        if (this.ImageOpened != null)
                        {
                            this.ImageOpened(this, new RoutedEventArgs());
                        }
                    }), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        public event EventHandler<RoutedEventArgs> ImageOpened;

        public override String ToString()
        {
            return this._uriSource.ToString();
        }
    }
}
