using Artemis.App.Views.Base;
using Microsoft.Maui.Controls;

namespace Artemis.App.Tests;

/// <summary>
/// A plain page of the app's page type shown as the shell's current page (as any screen of the
/// program would be), removed again at the end.
/// </summary>
public sealed class TestScreen : IAsyncDisposable
{
    readonly AppFixture _app;
    readonly ShellContent _content;
    readonly string _route = "test-" + Guid.NewGuid().ToString("N");

    public BaseContentPage Page { get; }

    TestScreen(AppFixture app)
    {
        _app = app;
        Page = app.Ui(() => new BaseContentPage { Title = "Test", Content = new VerticalStackLayout { new Label { Text = "test page" } } });
        _content = app.Ui(() => new ShellContent { Route = _route, Content = Page });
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

    /// <summary>The texts of the visible labels and buttons of the page.</summary>
    public IReadOnlyList<string> Texts() => _app.Ui(() => Visible(Page.Content).ToList());

    static IEnumerable<string> Visible(IVisualTreeElement e)
    {
        if (e is VisualElement { IsVisible: false }) yield break;
        if (e is Label { Text: { } text }) yield return text;
        if (e is Button { Text: { } button }) yield return "[" + button + "]";
        foreach (var child in e.GetVisualChildren())
            foreach (var t in Visible(child))
                yield return t;
    }

    public void Tap(string buttonText) => _app.Ui(() =>
    {
        var button = Find<Button>(Page.Content, buttonText);
        button.SendClicked();
        return button;
    });

    public static T Find<T>(IVisualTreeElement e, string text) where T : VisualElement
        => e is T found && (text == null || (found as Button)?.Text == text) ? found
            : e.GetVisualChildren().Select(c => Find<T>(c, text)).FirstOrDefault(f => f != null);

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
