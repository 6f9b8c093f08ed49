// Stand-in for MAUI's XAML loading at run time (Microsoft.Maui.Controls.Xaml): builds what a XAML file
// embedded in the app's assembly describes onto the object that the XAML's x:Class names, as the
// InitializeComponent() that stubs/XamlGenerator writes asks it to. It fails loudly on what it can't place.
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

public class XamlParseException(string message) : Exception(message) { }

public static class Extensions
{
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType) where TXaml : notnull
    {
        var assembly = callingType.Assembly;
        foreach (var resource in assembly.GetManifestResourceNames().Where(name => name.EndsWith(".xaml")))
        {
            var root = XamlLoader.Read(assembly, resource);
            if ((string?)root.Attribute(XamlLoader.X + "Class") == callingType.FullName)
            {
                new XamlLoader(assembly, resource, view).Fill(view, root);
                return view;
            }
        }
        throw new XamlParseException($"{assembly.GetName().Name} holds no XAML with x:Class=\"{callingType.FullName}\"");
    }
}

sealed class XamlLoader(Assembly assembly, string resource, object root)
{
    public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
    const string Maui = "http://schemas.microsoft.com/dotnet/2021/maui";

    public static XElement Read(Assembly assembly, string resource)
    {
        using var stream = assembly.GetManifestResourceStream(resource)
            ?? throw new XamlParseException($"{assembly.GetName().Name} holds no XAML {resource}");
        return XDocument.Load(stream, LoadOptions.SetLineInfo).Root!;
    }

    // Sets the element's attributes on target and places its children there.
    public void Fill(object target, XElement element)
    {
        foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            SetAttribute(target, attribute);
        foreach (var child in element.Elements())
        {
            if (child.Name.LocalName.Split('.') is [_, var name])  // a property element, <Type.Property>
                foreach (var value in child.Elements())
                    Place(target, Property(target, name, child), Create(value));
            else if (target is ResourceDictionary dictionary)
                dictionary.Add((string?)child.Attribute(X + "Key") ?? throw Error(child, "a resource needs an x:Key"), Create(child));
            else
            {
                var content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>()
                    ?? throw Error(child, $"{target.GetType().Name} holds no content");
                Place(target, Property(target, content.Name, child), Create(child));
            }
        }
    }

    object Create(XElement element)
    {
        var type = ResolveType(element.Name.Namespace, element.Name.LocalName, element);
        var text = element.HasElements ? "" : element.Value.Trim();
        var value = text.Length > 0 ? Convert(text, type, element) : Activator.CreateInstance(type)!;
        Fill(value, element);
        return value;
    }

    static void Place(object target, PropertyInfo property, object value)
    {
        if (property.CanWrite) property.SetValue(target, value);
        else ((System.Collections.IList)property.GetValue(target)!).Add(value);
    }

    PropertyInfo Property(object target, string name, XObject at) =>
        target.GetType().GetProperty(name) ?? throw Error(at, $"{target.GetType().Name} has no property {name}");

    void SetAttribute(object target, XAttribute attribute)
    {
        var name = attribute.Name;
        if (name.Namespace == X)
        {
            if (name.LocalName == "Name" && target is Element element && root is Element scope)
            {
                element.StyleId = attribute.Value;
                scope.NameScope.Add(attribute.Value, element);
            }
            else if (name.LocalName is not ("Key" or "Class"))
                throw Error(attribute, $"x:{name.LocalName} can't be placed on {target.GetType().Name}");
        }
        else if (name.LocalName.Split('.') is [var owner, var attached])  // an attached property, Owner.Property
        {
            var ns = name.Namespace == XNamespace.None ? attribute.Parent!.GetDefaultNamespace() : name.Namespace;
            var setter = ResolveType(ns, owner, attribute).GetMethod("Set" + attached, BindingFlags.Public | BindingFlags.Static)
                ?? throw Error(attribute, $"{owner} has no attached property {attached}");
            setter.Invoke(null, [target, Value(attribute.Value, setter.GetParameters()[1].ParameterType, attribute)]);
        }
        else if (target.GetType().GetEvent(name.LocalName) is { } e)
        {
            var handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw Error(attribute, $"{root.GetType().Name} has no method {attribute.Value}");
            e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType!, root, handler));
        }
        else
        {
            var property = Property(target, name.LocalName, attribute);
            if (!property.CanWrite) throw Error(attribute, $"{property.Name} of {target.GetType().Name} can't be set");
            property.SetValue(target, Value(attribute.Value, property.PropertyType, attribute));
            if (target is ResourceDictionary dictionary && property.Name == nameof(ResourceDictionary.Source))
            {
                var source = Path.Combine(Path.GetDirectoryName(resource)!, attribute.Value);
                new XamlLoader(assembly, source, dictionary).Fill(dictionary, Read(assembly, source));
            }
        }
    }

    // An attribute's value: a markup extension, {StaticResource Key} or {DataTemplate prefix:Type}, or text.
    object Value(string text, Type type, XAttribute at)
    {
        if (!text.StartsWith('{')) return Convert(text, type, at);
        // Any other markup extension, such as {Binding} or {x:Static}, throws here, unlike MAUI,
        // which resolves them. StaticResource looks only in Application.Current.Resources, where
        // MAUI first searches the resources of the element and its parents.
        return text.Trim('{', '}').Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) switch
        {
            ["StaticResource", var key] => Application.Current?.Resources.TryGetValue(key, out var found) == true
                ? found : throw Error(at, $"no resource {key}"),
            ["DataTemplate", var name] when name.Split(':') is [var prefix, var local] =>
                new DataTemplate(ResolveType(at.Parent!.GetNamespaceOfPrefix(prefix) ?? XNamespace.None, local, at)),
            _ => throw Error(at, $"can't resolve {text}")
        };
    }

    // The maui namespace holds the controls and Microsoft.Maui.Graphics; clr-namespace:N[;assembly=A] names one.
    Type ResolveType(XNamespace ns, string name, XObject at)
    {
        Type? type = null;
        // Only Microsoft.Maui.Controls and Microsoft.Maui.Graphics are searched, while MAUI's XAML
        // namespace also covers others, such as Microsoft.Maui.Controls.Shapes, so those types end
        // in "no type" here.
        if (ns.NamespaceName == Maui)
            type = typeof(Element).Assembly.GetType("Microsoft.Maui.Controls." + name) ?? typeof(Color).Assembly.GetType("Microsoft.Maui.Graphics." + name);
        else if (ns.NamespaceName.StartsWith("clr-namespace:"))
        {
            var parts = ns.NamespaceName["clr-namespace:".Length..].Split(";assembly=");
            type = (parts.Length > 1 ? Assembly.Load(parts[1]) : assembly).GetType(parts[0] + "." + name);
        }
        return type ?? throw Error(at, $"no type {name} in {ns}");
    }

    // Text as the type: strings, enums, numbers, bools, and types with a static Parse(string), such as Color.
    object Convert(string text, Type type, XObject at)
    {
        try
        {
            // Text is turned into a value through a static Parse(string), where MAUI uses the type
            // converters its types declare, so a type that has a converter but no Parse fails
            // here.
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type.IsPrimitive) return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, [typeof(string)]) is { } parse)
                return parse.Invoke(null, [text])!;
        }
        catch (Exception e) when (e is FormatException or ArgumentException or OverflowException or TargetInvocationException)
        {
        }
        throw Error(at, $"'{text}' is not a {type.Name}");
    }

    XamlParseException Error(XObject at, string message) =>
        new($"{resource}({((IXmlLineInfo)at).LineNumber}): {message}");
}
