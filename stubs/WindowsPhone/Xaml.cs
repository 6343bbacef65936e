// Stands in for the Windows Phone Silverlight runtime's XAML reader: reads the XAML embedded in
// the app into objects, as far as the egg's XAML needs. Not the phone's own implementation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        private const String Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private const String XamlLanguage = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly String[] PresentationNamespaces =
            { "System.Windows", "System.Windows.Controls", "System.Windows.Media.Animation" };

        /// <summary>
        /// Child elements go into the first of these properties that the object has.
        /// </summary>
        private static readonly String[] ContentProperties = { "Children", "Items", "States", "Storyboard", "Content" };

        /// <summary>
        /// Reads "/Assembly;component/path".
        /// </summary>
        internal static XElement Read(Uri uri)
        {
            String[] parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            return Xaml.Read(Assembly.Load(parts[0]), parts[1]);
        }

        /// <summary>
        /// Reads a file that the assembly embeds under its path, or null when there is none.
        /// </summary>
        internal static XElement Read(Assembly assembly, String path)
        {
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                return stream == null ? null : XDocument.Load(stream).Root;
            }
        }

        /// <summary>
        /// The root of the ControlTemplate of the Style for this type in the Themes/Generic.xaml of
        /// its assembly, or null.
        /// </summary>
        internal static XElement FindTemplate(Type key)
        {
            XElement dictionary = Xaml.Read(key.Assembly, "Themes/Generic.xaml");
            XElement style = dictionary == null ? null : dictionary.Elements(XName.Get("Style", Presentation))
                .FirstOrDefault(s => Xaml.TypeOf(Xaml.NameOf(s, (String)s.Attribute("TargetType"))) == key);
            // Silverlight also applies the Style's other Setters, but this stub takes only the
            // root of the first ControlTemplate and ignores the rest of the Style.
            return style == null ? null : style.Descendants(XName.Get("ControlTemplate", Presentation)).First().Elements().First();
        }

        internal static Object Build(XElement element, IDictionary<String, Object> names, Object component, DependencyObject templatedParent)
        {
            Object built = Activator.CreateInstance(Xaml.TypeOf(element.Name));
            Xaml.Fill(built, element, names, component, templatedParent);
            return built;
        }

        /// <summary>
        /// Sets the element's attributes on the object (x:Name first, into the names) and adds its
        /// child elements; event attributes bind to the component's methods, and
        /// {TemplateBinding X} follows X of the templated parent.
        /// </summary>
        internal static void Fill(Object target, XElement element, IDictionary<String, Object> names, Object component, DependencyObject templatedParent)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes().OrderBy(a => a.Name != XName.Get("Name", XamlLanguage)))
            {
                String name = attribute.Name.LocalName;
                String value = attribute.Value;
                EventInfo handler = type.GetEvent(name);
                DependencyProperty property = DependencyProperty.Find(type, name);
                if (attribute.IsNamespaceDeclaration || (attribute.Name.NamespaceName == XamlLanguage && name != "Name"))
                {
                    continue;
                }
                else if (attribute.Name.NamespaceName == XamlLanguage)
                {
                    // Silverlight rejects a name used twice in one namescope with a parse error,
                    // but here a later element with the same x:Name replaces the earlier one.
                    names[value] = target;
                    type.GetProperty("Name").SetValue(target, value);
                }
                else if (name.Contains('.'))
                {
                    String[] parts = name.Split('.');
                    MethodInfo setter = Xaml.TypeOf(element.GetDefaultNamespace() + parts[0]).GetMethod("Set" + parts[1]);
                    setter.Invoke(null, new[] { target, Xaml.Convert(value, setter.GetParameters()[1].ParameterType) });
                }
                else if (handler != null)
                {
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, value));
                }
                else if (property != null && value.StartsWith("{TemplateBinding "))
                {
                    DependencyObject bound = (DependencyObject)target;
                    DependencyProperty source = DependencyProperty.Find(templatedParent.GetType(), value.Substring(17).TrimEnd('}'));
                    bound.SetValue(property, templatedParent.GetValue(source));
                    templatedParent.Changed += (changed, newValue) =>
                        {
                            if (changed == source)
                            {
                                bound.SetValue(property, newValue);
                            }
                        };
                }
                else if (property != null)
                {
                    ((DependencyObject)target).SetValue(property, Xaml.Convert(value, property.PropertyType));
                }
                else
                {
                    PropertyInfo clrProperty = type.GetProperty(name);
                    clrProperty.SetValue(target, Xaml.Convert(value, clrProperty.PropertyType));
                }
            }
            foreach (XElement child in element.Elements())
            {
                String[] parts = child.Name.LocalName.Split('.');
                if (parts.Length == 2)
                {
                    // An attached collection, such as VisualStateManager.VisualStateGroups.
                    IList items = (IList)Xaml.TypeOf(child.Name.Namespace + parts[0]).GetMethod("Get" + parts[1]).Invoke(null, new[] { target });
                    foreach (XElement item in child.Elements())
                    {
                        items.Add(Xaml.Build(item, names, component, templatedParent));
                    }
                    continue;
                }
                Object content = Xaml.Build(child, names, component, templatedParent);
                // Silverlight picks the property from the type's content property attribute. This
                // stub tries these fixed names in order, so a type that has Children puts child
                // elements there ahead of Content.
                PropertyInfo contentProperty = ContentProperties.Select(type.GetProperty).First(p => p != null);
                IList list = contentProperty.GetValue(target) as IList;
                if (list != null)
                {
                    list.Add(content);
                }
                else
                {
                    contentProperty.SetValue(target, content);
                }
                if (content is UIElement)
                {
                    ((UIElement)content).Parent = (DependencyObject)target;
                }
            }
        }

        private static XName NameOf(XElement element, String prefixed)
        {
            String[] parts = prefixed.Split(':');
            return parts.Length == 2 ? element.GetNamespaceOfPrefix(parts[0]) + parts[1] : element.GetDefaultNamespace() + prefixed;
        }

        /// <summary>
        /// The type of an element: the presentation namespace's, or that of its clr-namespace.
        /// </summary>
        private static Type TypeOf(XName name)
        {
            IEnumerable<String> namespaces = name.NamespaceName == Presentation
                ? PresentationNamespaces
                : new[] { name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] };
            // A clr-namespace may name another assembly after its semicolon. This stub drops that
            // part and looks only in its own assembly.
            return namespaces.Select(n => typeof(Xaml).Assembly.GetType(n + "." + name.LocalName)).First(t => t != null);
        }

        private static Object Convert(String value, Type type)
        {
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            }
            // Silverlight converts attribute text through type converters, such as those for enums
            // and brushes. This stub handles only TimeSpan and what Convert.ChangeType accepts,
            // which excludes enums.
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
