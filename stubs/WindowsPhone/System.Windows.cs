// Stands in for the Windows Phone Silverlight runtime (System.Windows): only what the egg's code
// and XAML call, doing plainly what the phone does. Not the phone's own implementation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void RoutedEventHandler(Object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(Object oldValue, Object newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public Object OldValue { get; private set; }

        public Object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(Object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            this.DefaultValue = defaultValue;
            this.PropertyChangedCallback = propertyChangedCallback;
        }

        internal Object DefaultValue { get; private set; }

        internal PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyProperty
    {
        internal String Name { get; private set; }

        internal Type PropertyType { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        /// <summary>
        /// The metadata's default, else the default of the property's type.
        /// </summary>
        internal Object DefaultValue { get; private set; }

        public static DependencyProperty Register(String name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            Object defaultValue = typeMetadata == null ? null : typeMetadata.DefaultValue;
            return new DependencyProperty
            {
                Name = name,
                PropertyType = propertyType,
                Metadata = typeMetadata,
                DefaultValue = defaultValue == null && propertyType.IsValueType ? Activator.CreateInstance(propertyType) : defaultValue
            };
        }

        /// <summary>
        /// The property that the field NameProperty of the type or its bases identifies, or null.
        /// </summary>
        internal static DependencyProperty Find(Type type, String name)
        {
            FieldInfo field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field == null ? null : field.GetValue(null) as DependencyProperty;
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, Object> _values = new Dictionary<DependencyProperty, Object>();

        public DependencyObject()
        {
            this.Dispatcher = Deployment.Current.Dispatcher;
        }

        /// <summary>
        /// Raised after a property has changed; keeps {TemplateBinding} targets in step.
        /// </summary>
        internal event Action<DependencyProperty, Object> Changed;

        public Dispatcher Dispatcher { get; private set; }

        public Object GetValue(DependencyProperty dp)
        {
            Object value;
            return this._values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        /// <summary>
        /// Stores the value and shows it on the screen when the element is named; on a change,
        /// calls the metadata's callback and the template bindings.
        /// </summary>
        public void SetValue(DependencyProperty dp, Object value)
        {
            // Silverlight throws when GetValue or SetValue is called from a thread other than the
            // UI thread, but this stub does not check the calling thread.
            Object oldValue = this.GetValue(dp);
            this._values[dp] = value;
            FrameworkElement element = this as FrameworkElement;
            if (element != null && !String.IsNullOrEmpty(element.Name))
            {
                // Silverlight's SetValue prints nothing. This stub writes every set on a named
                // element, even one that leaves the value as it was, because the print comes
                // before the equality check below.
                Console.WriteLine(element.Name + "." + dp.Name + ": " + Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            if (Object.Equals(oldValue, value))
            {
                return;
            }
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(oldValue, value));
            }
            if (this.Changed != null)
            {
                this.Changed(dp, value);
            }
        }
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(Double), typeof(UIElement), new PropertyMetadata(1.0, null));

        internal DependencyObject Parent { get; set; }

        /// <summary>
        /// Applies the templates down the visual tree; there is nothing to measure or arrange.
        /// </summary>
        public void UpdateLayout()
        {
            Control control = this as Control;
            if (control != null)
            {
                control.ApplyTemplate();
            }
            for (Int32 i = 0; i < VisualTreeHelper.GetChildrenCount(this); i++)
            {
                ((UIElement)VisualTreeHelper.GetChild(this, i)).UpdateLayout();
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public FrameworkElement()
        {
            this.VisualStateGroups = new List<VisualStateGroup>();
        }

        public String Name { get; set; }

        /// <summary>
        /// The x:Name entries of the XAML that this element loaded as a component.
        /// </summary>
        internal Dictionary<String, Object> Names { get; set; }

        internal List<VisualStateGroup> VisualStateGroups { get; private set; }

        /// <summary>
        /// Silverlight searches the whole namescope the element belongs to. This stub finds names
        /// only on the element whose Names LoadComponent filled, and gives null on any other
        /// element.
        /// </summary>
        public Object FindName(String name)
        {
            Object found = null;
            if (this.Names != null)
            {
                this.Names.TryGetValue(name, out found);
            }
            return found;
        }
    }

    public class Application
    {
        public UIElement RootVisual { get; set; }

        /// <summary>
        /// Reads the XAML at "/Assembly;component/path" into the component and its names.
        /// </summary>
        public static void LoadComponent(Object component, Uri resourceLocator)
        {
            FrameworkElement root = (FrameworkElement)component;
            root.Names = new Dictionary<String, Object>();
            Xaml.Fill(component, Xaml.Read(resourceLocator), root.Names, component, null);
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public static class MessageBox
    {
        /// <summary>
        /// The phone's dialog: shown on the screen, and dismissed at once.
        /// </summary>
        public static void Show(String messageBoxText)
        {
            // Silverlight's Show returns a MessageBoxResult for the button pressed, but this stub
            // returns nothing.
            Console.WriteLine("MessageBox: " + messageBoxText);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public String Name { get; set; }

        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public String Name { get; set; }

        public String GroupName { get; set; }
    }

    public class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup()
        {
            this.States = new List<VisualState>();
        }

        public String Name { get; set; }

        public List<VisualState> States { get; private set; }

        internal VisualState CurrentState { get; set; }
    }

    public class VisualState : DependencyObject
    {
        public String Name { get; set; }

        public Media.Animation.Storyboard Storyboard { get; set; }
    }

    public static class VisualStateManager
    {
        /// <summary>
        /// False when the template has no such state; nothing for the current state; else stops
        /// the old state's storyboard and begins the new one.
        /// </summary>
        public static Boolean GoToState(Control control, String stateName, Boolean useTransitions)
        {
            FrameworkElement root = control.TemplateRoot as FrameworkElement;
            if (root == null)
            {
                return false;
            }
            foreach (VisualStateGroup group in root.VisualStateGroups)
            {
                VisualState state = group.States.FirstOrDefault(s => s.Name == stateName);
                if (state == null)
                {
                    continue;
                }
                if (state != group.CurrentState)
                {
                    if (group.CurrentState != null && group.CurrentState.Storyboard != null)
                    {
                        group.CurrentState.Storyboard.Stop();
                    }
                    group.CurrentState = state;
                    // useTransitions is ignored here, while Silverlight plays the group's matching
                    // VisualTransition when it is true; in this stub the new state's storyboard
                    // simply begins.
                    if (state.Storyboard != null)
                    {
                        state.Storyboard.Begin(control);
                    }
                }
                return true;
            }
            return false;
        }

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            return obj.VisualStateGroups;
        }
    }
}
