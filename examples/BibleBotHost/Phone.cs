// Does the phone's part for Bible Bot: starts the app through MauiProgram, shows its page as text, and taps
// and types on it. It is the app's UI thread too: work that the app's handlers post back after an await runs
// here, and a command is over when the async handlers that it started have finished.
using System.Collections.Concurrent;
using Bible_Bot;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

/// <summary>
/// Post only queues the work; it runs inside Run, on the thread that called Execute. So a handler's
/// continuation never runs while the page is being read.
/// </summary>
public sealed class Phone : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback Work, object? State)> queue = new();
    int running;

    public Phone()
    {
        var app = MauiProgram.CreateMauiApp().Services.GetRequiredService<Application>();
        Page = (ContentPage)((Shell)app.MainPage!).CurrentPage!;
    }

    public ContentPage Page { get; }

    public override void Post(SendOrPostCallback work, object? state) => queue.Add((work, state));
    /// <summary>
    /// Async void handlers, such as those on Clicked, call these two, so running above zero means a
    /// started handler has not finished yet.
    /// </summary>
    public override void OperationStarted() => Interlocked.Increment(ref running);
    public override void OperationCompleted() => Interlocked.Decrement(ref running);

    // "tap NAME" taps a visible, enabled button; "type TEXT" types into the visible editor. Answers with the page.
    public string Execute(string command)
    {
        var (verb, argument) = command.Split(' ', 2) is [var v, var a] ? (v, a) : (command, "");
        // Taken before the action runs, so a tap can only reach a button that was visible when the
        // command arrived.
        var visible = Visible(Page.Content).ToList();
        Action? action = verb switch
        {
            "tap" => visible.OfType<Button>().FirstOrDefault(b => b.StyleId == argument && b.IsEnabled) is { } button ? button.SendClicked : null,
            "type" => visible.OfType<Editor>().FirstOrDefault() is { } editor ? () => { editor.Text += argument; editor.SendCompleted(); } : null,
            _ => null
        };
        if (action == null) return $"can't {command}: there is no such visible, enabled button or editor\n{Show()}";
        Run(action);
        return Show();
    }

    void Run(Action action)
    {
        // Restored in finally, so the caller's context comes back even when a handler throws.
        var previous = Current;
        // Set so that awaits in the handlers capture this context and post their continuations to
        // queue.
        SetSynchronizationContext(this);
        try
        {
            // After the action, posted work is awaited without limit while any handler runs, then
            // drained once none does. A handler that never finishes keeps Execute waiting.
            action();
            while (queue.TryTake(out var posted, running > 0 ? Timeout.Infinite : 0)) posted.Work(posted.State);
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }

    // Each visible element that is not a layout, a line each.
    public string Show() => string.Join("\n", Visible(Page.Content).Where(v => v is not Layout and not ScrollView).Select(view => view switch
    {
        Button b => $"Button {b.StyleId}{(b.IsEnabled ? "" : " (disabled)")}: [{b.Text}]",
        Label l => $"Label {l.StyleId}: {l.Text}",
        Editor e => $"Editor {e.StyleId}: {e.Text}",
        WebView w => $"WebView {w.StyleId}: {w.Source}",
        _ => $"{view.GetType().Name} {view.StyleId}".TrimEnd()
    })) + "\n----";

    static IEnumerable<View> Visible(View? view)
    {
        // A hidden element hides its whole subtree.
        if (view is not { IsVisible: true }) yield break;
        yield return view;
        // Only a ScrollView's content and a Layout's children are walked; other views count as
        // leaves.
        IEnumerable<View> children = view switch { ScrollView { Content: { } content } => [content], Layout l => l.Children, _ => [] };
        foreach (var child in children)
            foreach (var shown in Visible(child))
                yield return shown;
    }
}
