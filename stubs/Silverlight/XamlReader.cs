// Stand-in for the Silverlight 4 plug-in runtime: the XAML parser behind Application.LoadComponent. It builds the
// element tree of a page onto its component: elements, attribute values, attached properties, property elements,
// resources with x:Key (or x:Name), names for FindName, {StaticResource} and event handlers named in attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static class XamlReader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging"
        };

        public static void Load(XElement root, object component)
        {
            var names = new Dictionary<string, object>();
            Fill(component, root, component, names);
            var element = component as FrameworkElement;
            if (element != null)
            {
                element.NameScope = names;
            }
        }

        private static void Fill(object target, XElement element, object root, Dictionary<string, object> names)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name")
                    {
                        names[attribute.Value] = target;
                        SetIfPresent(target, "Name", attribute.Value);
                    }
                }
                else if (name.Contains("."))
                {
                    string[] parts = name.Split('.');
                    MethodInfo setter = ResolveType(attribute.Name.Namespace == XNamespace.None ? element.Name.Namespace + parts[0] : attribute.Name.Namespace + parts[0], root)
                        .GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                    setter.Invoke(null, new[] { target, ConvertValue(attribute.Value, setter.GetParameters()[1].ParameterType, root) });
                }
                else if (type.GetEvent(name) != null)
                {
                    EventInfo handler = type.GetEvent(name);
                    MethodInfo method = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, root, method));
                }
                else
                {
                    PropertyInfo property = Property(type, name);
                    property.SetValue(target, ConvertValue(attribute.Value, property.PropertyType, root));
                }
            }

            // Only child elements are read, so text content such as <TextBlock>Hello</TextBlock>
            // is ignored here, unlike Silverlight, which applies it to the content property.
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Contains("."))
                {
                    PropertyInfo property = Property(type, child.Name.LocalName.Split('.')[1]);
                    foreach (XElement item in child.Elements())
                    {
                        Add(target, property, item, root, names);
                    }
                }
                else
                {
                    var content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
                    if (content == null)
                    {
                        throw new XamlParseException(type.Name + " takes no content");
                    }

                    Add(target, Property(type, content.Name), child, root, names);
                }
            }
        }

        private static void Add(object target, PropertyInfo property, XElement element, object root, Dictionary<string, object> names)
        {
            object item = Activator.CreateInstance(ResolveType(element.Name, root));
            Fill(item, element, root, names);
            object current = property.GetValue(target);
            var dictionary = current as ResourceDictionary;
            if (dictionary != null)
            {
                dictionary.Add((string)element.Attribute(X + "Key") ?? (string)element.Attribute(X + "Name"), item);
            }
            else if (current is IList)
            {
                ((IList)current).Add(item);
            }
            else
            {
                property.SetValue(target, item);
            }
        }

        private static PropertyInfo Property(Type type, string name)
        {
            PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
            {
                throw new XamlParseException(type.Name + " has no property " + name);
            }

            return property;
        }

        private static void SetIfPresent(object target, string name, object value)
        {
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, value);
            }
        }

        private static Type ResolveType(XName name, object root)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> candidates;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                string assembly = parts.Length > 1 ? parts[1].Substring("assembly=".Length) : root.GetType().Assembly.GetName().Name;
                candidates = new[] { parts[0] + "." + name.LocalName + ", " + assembly };
            }
            else
            {
                candidates = PresentationNamespaces.Select(n => n + "." + name.LocalName + ", " + typeof(XamlReader).Assembly.FullName);
            }

            Type type = candidates.Select(c => Type.GetType(c)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new XamlParseException("Unknown element " + name);
            }

            return type;
        }

        private static object ConvertValue(string value, Type type, object root)
        {
            // Only {StaticResource} is recognised, and it searches just the page root and the
            // application resources, not the element's own or its ancestors' Resources as
            // Silverlight does; other markup extensions such as {Binding} pass through as plain
            // text.
            if (value.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                string key = value.Substring("{StaticResource ".Length).TrimEnd('}').Trim();
                var rootElement = root as FrameworkElement;
                var rootApplication = root as Application;
                foreach (ResourceDictionary resources in new[]
                {
                    rootElement != null ? rootElement.Resources : null,
                    rootApplication != null ? rootApplication.Resources : null,
                    Application.Current != null ? Application.Current.Resources : null
                })
                {
                    if (resources != null && resources.Contains(key))
                    {
                        return resources[key];
                    }
                }

                throw new XamlParseException("No resource " + key);
            }

            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
            {
                return value;
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }

            if (type == typeof(Uri))
            {
                return new Uri(value, UriKind.RelativeOrAbsolute);
            }

            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            }

            if (type == typeof(Color) || type == typeof(Brush))
            {
                // Only hex is accepted, so a named colour like "Red" throws FormatException here,
                // unlike Silverlight; and "#FF0000" parses to 0x00FF0000, giving alpha 0, where
                // Silverlight reads six digits as opaque red.
                uint argb = uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                Color color = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                return type == typeof(Color) ? (object)color : new SolidColorBrush { Color = color };
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
