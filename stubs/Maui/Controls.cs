// Stand-in for the MAUI controls (Microsoft.Maui.Controls), which NuGet here does not serve: only the types and
// members that Bible Bot's code and XAML use. Controls hold their values and raise their events; there is no
// layout, drawing or styling. An image's and a web view's Source is the plain file name or address that the
// XAML gives. SendClicked and SendCompleted let a host tap a button and complete an editor.
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

// The property that a XAML element's children are placed in.
[AttributeUsage(AttributeTargets.Class)]
public sealed class ContentPropertyAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public class Element
{
    public string? StyleId { get; set; }

    // Values of attached properties, such as SemanticProperties.Description, by "Owner.Property".
    internal Dictionary<string, object> AttachedValues { get; } = new();

    // The elements named by x:Name in the XAML that this element is the root of.
    internal Dictionary<string, object> NameScope { get; } = new();
}

public static class NameScopeExtensions
{
    public static T FindByName<T>(this Element element, string name) =>
        element.NameScope.TryGetValue(name, out var found) ? (T)found : default!;
}

public class VisualElement : Element
{
    public bool IsVisible { get; set; } = true;
    public bool IsEnabled { get; set; } = true;
    public Color? BackgroundColor { get; set; }
    public double HeightRequest { get; set; } = -1;
}

public enum LayoutOptions { Start, Center, End, Fill, StartAndExpand, CenterAndExpand, EndAndExpand, FillAndExpand }

public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
{
    // "uniform", "horizontal,vertical" or "left,top,right,bottom", as XAML writes it.
    public static Thickness Parse(string text)
    {
        var v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        return v.Length switch
        {
            1 => new(v[0], v[0], v[0], v[0]),
            2 => new(v[0], v[1], v[0], v[1]),
            4 => new(v[0], v[1], v[2], v[3]),
            _ => throw new FormatException($"'{text}' is not a thickness")
        };
    }
}

public class View : VisualElement
{
    public LayoutOptions HorizontalOptions { get; set; }
    public LayoutOptions VerticalOptions { get; set; }
}

public class Page : VisualElement { }

[ContentProperty(nameof(Content))]
public class ContentPage : Page
{
    public View? Content { get; set; }
}

[ContentProperty(nameof(Children))]
public class Layout : View
{
    public IList<View> Children { get; } = new List<View>();
    public Thickness Padding { get; set; }
}

public class StackBase : Layout
{
    public double Spacing { get; set; }
}

public enum StackOrientation { Vertical, Horizontal }

public class StackLayout : StackBase
{
    public StackOrientation Orientation { get; set; }
}

public class VerticalStackLayout : StackBase { }

public enum ScrollToPosition { MakeVisible, Start, Center, End }

[ContentProperty(nameof(Content))]
public class ScrollView : View
{
    public View? Content { get; set; }

    // There is no renderer to scroll, so the scroll is over at once.
    public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
}

public class Label : View
{
    public string? Text { get; set; }
    public double FontSize { get; set; }
}

public class Button : View
{
    public string? Text { get; set; }
    public string? FontFamily { get; set; }
    public event EventHandler? Clicked;

    // A tap on the button, which only an enabled button answers.
    public void SendClicked()
    {
        if (IsEnabled) Clicked?.Invoke(this, EventArgs.Empty);
    }
}

public class TextChangedEventArgs(string? oldTextValue, string? newTextValue) : EventArgs
{
    public string? OldTextValue { get; } = oldTextValue;
    public string? NewTextValue { get; } = newTextValue;
}

public enum EditorAutoSizeOption { Disabled, TextChanges }

public class Editor : View
{
    string? text;

    public string? Text
    {
        get => text;
        set
        {
            if (text == value) return;
            var old = text;
            text = value;
            TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
        }
    }

    public string? Placeholder { get; set; }
    public int MaxLength { get; set; } = int.MaxValue;
    public EditorAutoSizeOption AutoSize { get; set; }
    public event EventHandler<TextChangedEventArgs>? TextChanged;
    public event EventHandler? Completed;

    // The user is done editing.
    public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
}

public class Image : View
{
    public string? Source { get; set; }
}

public class BoxView : View
{
    public Color? Color { get; set; }
}

public class WebView : View
{
    public string? Source { get; set; }
}

public enum SemanticHeadingLevel { None, Level1, Level2, Level3, Level4, Level5, Level6, Level7, Level8, Level9 }

public static class SemanticProperties
{
    public static void SetDescription(Element element, string value) => element.AttachedValues["SemanticProperties.Description"] = value;
    public static void SetHint(Element element, string value) => element.AttachedValues["SemanticProperties.Hint"] = value;
    public static void SetHeadingLevel(Element element, SemanticHeadingLevel value) => element.AttachedValues["SemanticProperties.HeadingLevel"] = value;
}

public class ResourceDictionary
{
    readonly Dictionary<string, object> values = new();

    public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

    // The XAML file, relative to the one that names it, whose resources the loader reads into this dictionary.
    public string? Source { get; set; }

    public void Add(string key, object value) => values.Add(key, value);

    // Its own resources first, then those of the merged dictionaries, the last merged first.
    public bool TryGetValue(string key, [MaybeNullWhen(false)] out object value)
    {
        if (values.TryGetValue(key, out value)) return true;
        foreach (var merged in MergedDictionaries.Reverse())
            if (merged.TryGetValue(key, out value)) return true;
        return false;
    }
}

public class Application : Element
{
    public Application() => Current = this;

    public static Application? Current { get; private set; }
    public Page? MainPage { get; set; }
    public ResourceDictionary Resources { get; set; } = new();
}

public class DataTemplate(Type type)
{
    public object CreateContent() => Activator.CreateInstance(type)!;
}

public class ShellContent : Element
{
    public string? Title { get; set; }
    public string? Route { get; set; }
    public DataTemplate? ContentTemplate { get; set; }
}

public enum FlyoutBehavior { Disabled, Flyout, Locked }

[ContentProperty(nameof(Items))]
public class Shell : Page
{
    Page? currentPage;

    public IList<ShellContent> Items { get; } = new List<ShellContent>();

    // The page shown, made from the first content's template when it is first asked for.
    public Page? CurrentPage => currentPage ??= Items.FirstOrDefault()?.ContentTemplate?.CreateContent() as Page;

    public static void SetFlyoutBehavior(Element element, FlyoutBehavior value) => element.AttachedValues["Shell.FlyoutBehavior"] = value;
}
