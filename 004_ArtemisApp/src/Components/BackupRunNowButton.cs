namespace Artemis.App.Components;

/// <summary>
/// The home page's "back up now" button; compact, it shows only a short text so it fits beside the
/// backup card's text in a narrow row.
/// </summary>
public class BackupRunNowButton : ContentView
{
    public static readonly BindableProperty IsCompactProperty =
        BindableProperty.Create(nameof(IsCompact), typeof(bool), typeof(BackupRunNowButton), false,
            propertyChanged: (b, _, _) => ((BackupRunNowButton)b).UpdateText());

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(BackupRunNowButton), null,
            propertyChanged: (b, _, n) => ((BackupRunNowButton)b)._button.Command = (System.Windows.Input.ICommand)n);

    private readonly Button _button = new() { Padding = new Thickness(12, 4), VerticalOptions = LayoutOptions.Center };

    public BackupRunNowButton()
    {
        _button.StyleId = "backupRunNowButton";
        Content = _button;
        UpdateText();
    }

    public bool IsCompact
    {
        get => (bool)GetValue(IsCompactProperty);
        set => SetValue(IsCompactProperty, value);
    }

    public System.Windows.Input.ICommand Command
    {
        get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    private void UpdateText() => _button.Text = Helpers.Loc.Get(IsCompact ? "HomeBackupRunNowShort" : "HomeBackupRunNow");
}
