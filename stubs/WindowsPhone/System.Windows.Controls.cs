// Stands in for the Windows Phone Silverlight runtime (System.Windows.Controls): only what the
// egg's code and XAML call. Not the phone's own implementation.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);

        private Dictionary<String, Object> _templateNames;

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// The type whose Style in Themes/Generic.xaml templates this control.
        /// </summary>
        protected Object DefaultStyleKey { get; set; }

        internal UIElement TemplateRoot { get; private set; }

        /// <summary>
        /// Builds the control's template anew, with names of its own; false when there is none or
        /// it is already built.
        /// </summary>
        public Boolean ApplyTemplate()
        {
            Type key = this.DefaultStyleKey as Type;
            // Silverlight takes the template from the control's Template property, which any Style
            // may set, but this stub has no such property and only looks for a Style in the
            // Generic.xaml of the key type's assembly.
            XElement template = this.TemplateRoot == null && key != null ? Xaml.FindTemplate(key) : null;
            if (template == null)
            {
                return false;
            }
            this._templateNames = new Dictionary<String, Object>();
            this.TemplateRoot = (UIElement)Xaml.Build(template, this._templateNames, null, this);
            this.TemplateRoot.Parent = this;
            this.OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        /// <summary>
        /// This is protected in Silverlight, and internal here as well so that
        /// DoubleAnimation.Apply can find its targets.
        /// </summary>
        protected internal DependencyObject GetTemplateChild(String childName)
        {
            Object child = null;
            if (this._templateNames != null)
            {
                this._templateNames.TryGetValue(childName, out child);
            }
            return child as DependencyObject;
        }
    }

    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(Object), typeof(ContentControl), null);

        public Object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }
    }

    public class Grid : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Grid), null);

        public Grid()
        {
            this.Children = new List<UIElement>();
        }

        public List<UIElement> Children { get; private set; }

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(String), typeof(TextBox), new PropertyMetadata("", null));

        public String Text
        {
            get { return (String)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// A tap on the screen.
        /// </summary>
        internal void Tap()
        {
            if (this.Click != null)
            {
                this.Click(this, new RoutedEventArgs());
            }
        }
    }
}
