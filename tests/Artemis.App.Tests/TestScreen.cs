using Artemis.App.Views.Base;
using Head;
using Microsoft.Maui.Controls;

namespace Artemis.App.Tests;

/// <summary>
/// A plain page of the app's page type shown as the shell's current page (as any screen of the
/// program would be), tapped through the head's screen, and removed again at the end.
/// </summary>
public sealed class TestScreen : IAsyncDisposable
{
    readonly AppFixture _app;
    readonly string _route = "test-" + Guid.NewGuid().ToString("N");
    readonly ShellContent _content;
    readonly HeadScreen _head;

    public BaseContentPage Page { get; }

    TestScreen(AppFixture app)
    {
        _app = app;
        Page = app.Ui(() => new BaseContentPage { Title = "Test", Content = new VerticalStackLayout { new Label { Text = "test page" } } });
        _content = app.Ui(() => new ShellContent { Route = _route, Content = Page });
        _head = app.Ui(() => new HeadScreen(Application.Current.Windows[0], new HeadDialogs()));
    }

    public static async Task<TestScreen> ShowAsync(AppFixture app)
    {
        var screen = new TestScreen(app);
        await app.Ui(async () =>
        {
            Shell.Current.Items.Add(screen._content);
            await Shell.Current.GoToAsync("//" + screen._route);
        });
        app.Loop.WaitIdle();
        return screen;
    }

    /// <summary>The texts of the visible labels and buttons in front.</summary>
    public IReadOnlyList<string> Texts() => _app.Ui(() => Visible(_head.CurrentPage).ToList());

    static IEnumerable<string> Visible(IVisualTreeElement e)
    {
        if (e is VisualElement { IsVisible: false }) yield break;
        if (e is Label { Text: { } text }) yield return text;
        if (e is Button { Text: { } button }) yield return "[" + button + "]";
        foreach (var child in e.GetVisualChildren())
            foreach (var t in Visible(child))
                yield return t;
    }

    /// <summary>What the head's "tap" command does: a toolbar item or a visible element by name or text.</summary>
    public void Tap(string target) => _app.Ui(() => { _head.Tap(target); return 0; });

    public async ValueTask DisposeAsync()
    {
        await _app.Ui(async () =>
        {
            while (Shell.Current.Navigation.ModalStack.Count > 0)
                await Shell.Current.Navigation.PopModalAsync(false);
            Shell.Current.Items.Remove((ShellItem)_content.Parent.Parent);
        });
    }
}
