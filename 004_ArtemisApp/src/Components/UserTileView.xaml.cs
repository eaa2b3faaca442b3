/*
 * Renders a login-selection tile whose look is driven by bindable properties. The change callbacks
 * for selection, add-tile mode and compact mode restyle the named XAML elements (TileBorder,
 * Avatar, AvatarBox, labels), so InitializeComponent must run before any of them. Colours come
 * from application resources by key through GetColor, with a built-in fallback, and are registered
 * per light and dark theme. Selection styling runs first and add-tile styling may then overwrite
 * the background, so the two always interact in that order. A tap runs the optional command and
 * then raises the Tapped event.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Artemis.App.Components;

/// <summary>
/// A tile used in login selection: an avatar with centered initials and a name and role caption
/// under it. A tap executes <see cref="Command"/> and raises <see cref="Tapped"/>.
/// </summary>
public partial class UserTileView : ContentView
{
    public static readonly BindableProperty InitialsProperty =
        BindableProperty.Create(nameof(Initials), typeof(string), typeof(UserTileView), string.Empty);

    public static readonly BindableProperty DisplayNameProperty =
        BindableProperty.Create(nameof(DisplayName), typeof(string), typeof(UserTileView), string.Empty);

    public static readonly BindableProperty RoleTextProperty =
        BindableProperty.Create(nameof(RoleText), typeof(string), typeof(UserTileView), string.Empty);

    public static readonly BindableProperty AvatarColorProperty =
        BindableProperty.Create(nameof(AvatarColor), typeof(Color), typeof(UserTileView), Colors.Gray);

    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(UserTileView), false, propertyChanged: IsSelectedUpdated);

    public static readonly BindableProperty IsAddTileProperty =
        BindableProperty.Create(nameof(IsAddTile), typeof(bool), typeof(UserTileView), false, propertyChanged: IsAddTileUpdated);

    public static readonly BindableProperty CompactProperty =
        BindableProperty.Create(nameof(Compact), typeof(bool), typeof(UserTileView), false, propertyChanged: CompactUpdated);

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(UserTileView));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(UserTileView));

    /// <summary>
    /// The empty delegate keeps the event non-null, so OnTapped can raise it without a null check
    /// even when nobody subscribed.
    /// </summary>
    public event EventHandler Tapped = delegate { };

    public UserTileView()
    {
        InitializeComponent();
        // Property-changed callbacks only fire when a value actually changes, and IsSelected
        // defaults to false, so the unselected stroke and background would never be applied
        // without this explicit call.
        ApplySelectedState(false);
    }

    public string Initials
    {
        get => (string) GetValue(InitialsProperty);
        set => SetValue(InitialsProperty, value);
    }

    public string DisplayName
    {
        get => (string) GetValue(DisplayNameProperty);
        set => SetValue(DisplayNameProperty, value);
    }

    public string RoleText
    {
        get => (string) GetValue(RoleTextProperty);
        set => SetValue(RoleTextProperty, value);
    }

    public Color AvatarColor
    {
        get => (Color) GetValue(AvatarColorProperty);
        set => SetValue(AvatarColorProperty, value);
    }

    public bool IsSelected
    {
        get => (bool) GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public bool IsAddTile
    {
        get => (bool) GetValue(IsAddTileProperty);
        set => SetValue(IsAddTileProperty, value);
    }

    public bool Compact
    {
        get => (bool) GetValue(CompactProperty);
        set => SetValue(CompactProperty, value);
    }

    public System.Windows.Input.ICommand? Command
    {
        get => (System.Windows.Input.ICommand?) GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    private void OnTapped(object? sender, TappedEventArgs e)
    {
        // Reading both bindable values once means CanExecute and Execute see the same command and
        // parameter.
        var command = Command;
        var parameter = CommandParameter;
        // A missing command, or one whose CanExecute returns false, is skipped silently, yet
        // Tapped below is still raised in every case.
        if (command != null && command.CanExecute(parameter))
            command.Execute(parameter);

        Tapped(this, EventArgs.Empty);
    }

    /// <summary>
    /// ApplySelectedState sets both stroke and background, so for an add tile the following call
    /// has to re-apply the panel background afterwards; the reverse order would leave the selected
    /// background showing.
    /// </summary>
    private static void IsSelectedUpdated(BindableObject sender, object oldValue, object newValue)
    {
        if (sender is UserTileView tile && newValue is bool selected)
        {
            tile.ApplySelectedState(selected);
            // The add tile keeps its own background; only the stroke follows the selection.
            if (tile.IsAddTile)
                tile.ApplyAddTileState(true);
        }
    }

    private static void IsAddTileUpdated(BindableObject sender, object oldValue, object newValue)
    {
        if (sender is UserTileView tile && newValue is bool isAdd)
            tile.ApplyAddTileState(isAdd);
    }

    /// <summary>
    /// Because IsAddTile and Compact also default to false, their layouts stay as the markup
    /// defines them until the value first becomes true; only toggling back runs the false branch.
    /// </summary>
    private static void CompactUpdated(BindableObject sender, object oldValue, object newValue)
    {
        if (sender is UserTileView tile && newValue is bool compact)
            tile.ApplyCompactState(compact);
    }

    private void ApplyCompactState(bool compact)
    {
        // Example: compact gives outer padding 3, border padding 4 horizontal and 8 vertical,
        // spacing 4 and a 38 avatar; otherwise 5, 10 and 14, 8 and 52.
        Padding = compact ? 3 : 5;
        TileBorder.Padding = compact ? new Thickness(4, 8) : new Thickness(10, 14);
        TileStack.Spacing = compact ? 4 : 8;

        var avatarSize = compact ? 38.0 : 52.0;
        Avatar.Size = avatarSize;
        // The avatar box height tracks the avatar size so the box neither clips nor pads the
        // avatar when switching modes.
        AvatarBox.HeightRequest = avatarSize;
    }

    private void ApplyAddTileState(bool isAdd)
    {
        Avatar.IsVisible = !isAdd;
        PlusLabel.IsVisible = isAdd;
        RoleLabel.IsVisible = !isAdd;
        NameLabel.FontAttributes = isAdd ? FontAttributes.None : FontAttributes.Bold;

        // A pattern of 4 drawn and 3 blank units dashes the border; an empty collection draws a
        // solid line again.
        TileBorder.StrokeDashArray = isAdd
            ? new DoubleCollection { 4, 3 }
            : new DoubleCollection { };

        if (isAdd)
        {
            TileBorder.SetAppThemeColor(Border.BackgroundColorProperty,
                GetColor("LoginPanelBackgroundLight", Colors.WhiteSmoke),
                GetColor("LoginPanelBackgroundDark", Colors.Black));
        }
        else
        {
            // Leaving add-tile mode restores the stroke and background that match the current
            // selection, since the add branch replaced the background.
            ApplySelectedState(IsSelected);
        }
    }

    private void ApplySelectedState(bool selected)
    {
        if (selected)
        {
            TileBorder.StrokeThickness = 2;
            // Primary is used for both themes, so a selected stroke looks the same in light and
            // dark mode; thickness 2 against 1 also marks selection.
            TileBorder.SetAppThemeColor(Border.StrokeProperty,
                GetColor("Primary", Colors.Orange),
                GetColor("Primary", Colors.Orange));
            TileBorder.SetAppThemeColor(Border.BackgroundColorProperty,
                GetColor("UserTileSelectedBackgroundLight", Colors.White),
                GetColor("UserTileSelectedBackgroundDark", Colors.Black));
        }
        else
        {
            TileBorder.StrokeThickness = 1;
            TileBorder.SetAppThemeColor(Border.StrokeProperty,
                GetColor("UserTileBorderLight", Colors.LightGray),
                GetColor("UserTileBorderDark", Colors.DimGray));
            TileBorder.SetAppThemeColor(Border.BackgroundColorProperty,
                GetColor("UserTileBackgroundLight", Colors.White),
                GetColor("UserTileBackgroundDark", Colors.Black));
        }
    }

    private static Color GetColor(string key, Color fallback)
    {
        // The fallback is returned when there is no current application, the key is absent, or the
        // stored resource is not a Color.
        if ((Application.Current?.Resources.TryGetValue(key, out var value) ?? false)
            && value is Color color)
        {
            return color;
        }

        return fallback;
    }
}
