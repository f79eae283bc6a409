// Stand-in for NoesisGUI (not the real library): the XAML loader behind GUI.LoadComponent and
// GUI.LoadXaml, over System.Xml: elements by local name (clr-namespace: app types by reflection),
// property elements, content, x:Name, x:Key resources, attributes converted by property type,
// {Binding} and item templates. Other namespaces, attached
// properties, events and unknown attributes are skipped; unknown element types become a Grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Noesis
{
    /// <summary>An item template read from XAML: its content element, built anew for each item.</summary>
    public class DataTemplate
    {
        internal XElement Root;

        internal string SourcePath;

        /// <summary>A new instance with a name scope of its own; parent is used for lookups while building.</summary>
        internal UIElement Build(FrameworkElement parent)
        {
            var loader = new XamlLoader(SourcePath);
            var root = Root == null ? null : loader.Create(Root, parent) as FrameworkElement;
            if (root != null && root.OwnNameScope == null)
            {
                root.OwnNameScope = loader.NameScope;
            }
            return root;
        }
    }

    internal sealed class XamlLoader
    {
        private const string _presentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string _xamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly Dictionary<string, Type> _noesisTypes = typeof(XamlLoader).Assembly.GetTypes()
            .Where(t => t.IsPublic && t.Namespace == nameof(Noesis) && !t.IsAbstract)
            .ToDictionary(t => t.Name);

        private readonly string _path;

        /// <summary>The names of one XAML file (or one template instance).</summary>
        internal readonly Dictionary<string, object> NameScope = new Dictionary<string, object>();

        internal XamlLoader(string path)
        {
            _path = path;
        }

        /// <summary>Builds the file into root, then raises Initialized on root and Loaded on its tree.</summary>
        internal static void LoadInto(FrameworkElement root, string path)
        {
            var loader = new XamlLoader(path);
            root.OwnNameScope = loader.NameScope;
            loader.populate(root, read(path), root);
            root.RaiseInitialized();
            FrameworkElement.RaiseLoadedTree(root, true);
        }

        internal static object Load(string path)
        {
            var xml = read(path);
            var className = xml.Attribute(XName.Get("Class", _xamlNamespace))?.Value;
            if (className != null)
            {
                // The class loads its own XAML from its constructor.
                return Activator.CreateInstance(findType(className) ?? throw new InvalidOperationException($"{path}: x:Class '{className}' not found."));
            }
            var root = (FrameworkElement)Activator.CreateInstance(_noesisTypes[xml.Name.LocalName]);
            LoadInto(root, path);
            return root;
        }

        /// <summary>The root element of the file at path, relative to the app's folder.</summary>
        private static XElement read(string path)
        {
            return XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, path)).Root;
        }

        /// <summary>
        /// The object an element stands for, built; null for elements to skip (other namespaces,
        /// unknown resource types). lookup is the element it will hang under.
        /// </summary>
        internal object Create(XElement xml, FrameworkElement lookup, bool asResource = false)
        {
            var ns = xml.Name.NamespaceName;
            var name = xml.Name.LocalName;
            var isClr = ns.StartsWith("clr-namespace:", StringComparison.Ordinal);
            if (!isClr && ns != _presentationNamespace && ns.Length > 0)
            {
                return null;
            }
            var type = isClr ? resolveClrType(ns, name) : _noesisTypes.GetValueOrDefault(name);
            if (type == null)
            {
                if (asResource)
                {
                    return null;
                }
                type = typeof(Grid);
            }
            if (type == typeof(Storyboard))
            {
                return new Storyboard(); // animations are not read
            }
            if (type == typeof(DataTemplate))
            {
                return new DataTemplate { Root = xml.Elements().FirstOrDefault(), SourcePath = _path };
            }
            if (type.IsValueType || type == typeof(string) || type == typeof(Geometry))
            {
                return ValueConverter.TryConvert(xml.Value, type, out var value) ? value : null;
            }
            var instance = Activator.CreateInstance(type);
            if (instance is FrameworkElement element)
            {
                // It hangs under its future parent while it is built, so resources and names resolve.
                element.ParentObject = lookup;
                populate(element, xml, element);
                if (!element.IsInitialized)
                {
                    element.RaiseInitialized();
                }
                if (element.ParentObject == lookup)
                {
                    element.ParentObject = null;
                }
            }
            else
            {
                populate(instance, xml, lookup);
            }
            return instance;
        }

        /// <summary>Applies an element's name, resources, attributes and content to target.</summary>
        private void populate(object target, XElement xml, FrameworkElement lookup)
        {
            var name = xml.Attribute(XName.Get("Name", _xamlNamespace))?.Value ?? xml.Attribute("Name")?.Value;
            if (name != null)
            {
                NameScope[name] = target;
                if (target is FrameworkElement named)
                {
                    named.Name = name;
                }
            }
            // Resources first, so that attributes and content can use them.
            foreach (var child in xml.Elements().Where(child => propertyName(child) == "Resources"))
            {
                fillResources(target as FrameworkElement, child);
            }
            foreach (var attribute in xml.Attributes())
            {
                var local = attribute.Name.LocalName;
                if (!attribute.IsNamespaceDeclaration && attribute.Name.NamespaceName.Length == 0 && local != "Name" && !local.Contains('.'))
                {
                    applyAttribute(target, attribute, lookup);
                }
            }
            var text = "";
            foreach (var node in xml.Nodes())
            {
                if (node is XText textNode)
                {
                    text += textNode.Value;
                }
                else if (node is XElement child && propertyName(child) == null)
                {
                    addContent(target, Create(child, lookup));
                }
                else if (node is XElement propertyElement && propertyName(propertyElement) != "Resources")
                {
                    applyPropertyElement(target, propertyElement, lookup);
                }
            }
            // XAML collapses runs of white space in text content to one space.
            text = string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            if (text.Length > 0)
            {
                addContent(target, text);
            }
        }

        private static void addContent(object target, object value)
        {
            if (value == null)
            {
                return;
            }
            switch (target)
            {
                case Panel panel when value is UIElement child:
                    panel.Children.Add(child);
                    break;
                case ContentControl contentControl:
                    contentControl.Content = value;
                    break;
                case Decorator decorator:
                    decorator.Child = value as UIElement;
                    break;
                case Popup popup:
                    popup.Child = value as UIElement;
                    break;
                case TextBlock textBlock when value is string text:
                    textBlock.Text = text;
                    break;
            }
        }

        /// <summary>The keyed entries of &lt;X.Resources&gt; (directly or in one ResourceDictionary) into owner's resources.</summary>
        private void fillResources(FrameworkElement owner, XElement xml)
        {
            var entries = xml.Elements().ToList();
            if (entries.Count == 1 && entries[0].Name.LocalName == nameof(ResourceDictionary))
            {
                entries = entries[0].Elements().ToList();
            }
            foreach (var entry in entries)
            {
                var key = entry.Attribute(XName.Get("Key", _xamlNamespace))?.Value;
                var value = key == null || owner == null ? null : Create(entry, owner, asResource: true);
                if (value != null)
                {
                    owner.Resources[key] = value;
                }
            }
        }

        /// <summary>&lt;Type.Property&gt;: its elements are added to a collection property, or the first one is set.</summary>
        private void applyPropertyElement(object target, XElement xml, FrameworkElement lookup)
        {
            var property = BindingExpression.FindProperty(target.GetType(), propertyName(xml));
            if (property == null)
            {
                return; // attached or not modelled (Grid.RowDefinitions, Template, Triggers, ...)
            }
            var values = xml.Elements().Where(child => propertyName(child) == null)
                .Select(child => Create(child, lookup)).Where(value => value != null).ToList();
            if (property.GetValue(target) is IList list)
            {
                values.ForEach(value => list.Add(value));
            }
            else if (values.Count > 0)
            {
                set(target, property, values[0]);
            }
        }

        private void applyAttribute(object target, XAttribute attribute, FrameworkElement lookup)
        {
            var property = BindingExpression.FindProperty(target.GetType(), attribute.Name.LocalName);
            var text = attribute.Value;
            if (property == null || property.GetSetMethod() == null)
            {
                return; // events and attributes the stand-in does not model
            }
            if (!text.StartsWith("{", StringComparison.Ordinal) || text.StartsWith("{}", StringComparison.Ordinal))
            {
                set(target, property, text.StartsWith("{}", StringComparison.Ordinal) ? text.Substring(2) : text);
                return;
            }
            // A markup extension: "{Name positional, Key=Value, ...}".
            var body = text.Trim('{', '}', ' ');
            var space = body.IndexOf(' ');
            var extension = space < 0 ? body : body.Substring(0, space);
            var arguments = space < 0 ? new[] { "" } : body.Substring(space + 1).Split(',');
            if (extension == "Binding")
            {
                // Read by the stand-in's properties only (not by those of app types). Of
                // RelativeSource, only the form {RelativeSource AncestorType=TypeName} is read.
                var ancestorTypeParts = body.Split("AncestorType=");
                (target as DependencyObject)?.SetBinding(property.Name, new BindingExpression
                {
                    Path = argument(arguments, "Path"),
                    AncestorType = ancestorTypeParts.Length < 2 ? null : ancestorTypeParts[1].Split('}', ',', ' ')[0].Split(':').Last()
                });
            }
        }

        /// <summary>The named argument, else the positional one, else "".</summary>
        private static string argument(string[] arguments, string name)
        {
            foreach (var namedArgument in arguments)
            {
                var pair = namedArgument.Split('=');
                if (pair.Length == 2 && pair[0].Trim() == name)
                {
                    return pair[1].Trim();
                }
            }
            return arguments[0].Contains('=') ? "" : arguments[0].Trim();
        }

        private static void set(object target, PropertyInfo property, object value)
        {
            if (ValueConverter.TryConvert(value, property.PropertyType, out var converted))
            {
                property.SetValue(target, converted);
            }
        }

        /// <summary>"Property" for a property element (&lt;Type.Property&gt;), null for any other element.</summary>
        private static string propertyName(XElement xml)
        {
            var dot = xml.Name.LocalName.IndexOf('.');
            return dot < 0 ? null : xml.Name.LocalName.Substring(dot + 1);
        }

        /// <summary>A type of "clr-namespace:X" or "clr-namespace:X;assembly=Y".</summary>
        private static Type resolveClrType(string ns, string name)
        {
            var parts = ns.Substring("clr-namespace:".Length).Split(';');
            if (parts.Length > 1 && parts[1].Trim().StartsWith("assembly=", StringComparison.Ordinal))
            {
                try
                {
                    Assembly.Load(parts[1].Trim().Substring("assembly=".Length)); // makes its types found below
                }
                catch (System.IO.IOException)
                {
                }
            }
            return findType(parts[0].Trim() + "." + name);
        }

        private static Type findType(string fullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(fullName)).FirstOrDefault(type => type != null);
        }
    }
}
