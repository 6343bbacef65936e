// Stands in for the Windows Phone runtime's Microsoft.Phone.Controls: only what the egg's code
// and XAML call. Not the phone's own implementation.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        /// <summary>
        /// Creates the x:Class of the page's XAML and shows it.
        /// </summary>
        public Boolean Navigate(Uri source)
        {
            Assembly app = typeof(PhoneApplicationFrame).Assembly;
            XElement root = Xaml.Read(app, source.OriginalString.TrimStart('/'));
            UIElement page = (UIElement)Activator.CreateInstance(app.GetType((String)root.Attribute(root.GetNamespaceOfPrefix("x") + "Class")));
            this.Content = page;
            page.Parent = this;
            return true;
        }
    }

    public class PhoneApplicationPage : ContentControl
    {
    }

    public class Panorama : Control
    {
        public Panorama()
        {
            this.Items = new List<Object>();
        }

        public List<Object> Items { get; private set; }
    }

    public class PanoramaItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(Object), typeof(PanoramaItem), null);

        public Object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }
    }
}

namespace Microsoft.Phone.Controls.Primitives
{
    public class PanningBackgroundLayer : ContentControl
    {
        /// <summary>
        /// The phone's renderer wraps the background's edges here; nothing is drawn in this
        /// stand-in.
        /// </summary>
        protected void UpdateWrappingRectangles()
        {
        }
    }
}
