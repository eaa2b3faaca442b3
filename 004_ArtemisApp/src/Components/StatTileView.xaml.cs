/*
 * A reusable tile that shows a glyph, a caption made of a label and optional count, a value and
 * optional detail text, and can act as a tap target for navigation. All state lives in bindable
 * properties. Their change callbacks mostly just raise notifications for computed properties
 * (LabelDisplay, HasValue, HasDetail, ShowsChevron) that the markup binds to. Command and
 * IsNavigable together decide whether a tap recognizer is attached. Border and value colours are
 * read from application resources, with fallbacks, and registered per app theme after
 * InitializeComponent creates the named elements.
 */
namespace Artemis.App.Components;

public partial class StatTileView : ContentView
{
    public static readonly BindableProperty GlyphProperty =
        BindableProperty.Create(nameof(Glyph), typeof(string), typeof(StatTileView), string.Empty);

    public static readonly BindableProperty LabelTextProperty =
        BindableProperty.Create(nameof(LabelText), typeof(string), typeof(StatTileView), string.Empty,
            propertyChanged: OnLabelPartChanged);

    /// <summary>
    /// Defaults to null, which LabelDisplay treats like blank text. For example, LabelText "Fees"
    /// with CountText "4" gives "Fees · 4", while CountText "  " gives just "Fees".
    /// </summary>
    public static readonly BindableProperty CountTextProperty =
        BindableProperty.Create(nameof(CountText), typeof(string), typeof(StatTileView), null,
            propertyChanged: OnLabelPartChanged);

    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(string), typeof(StatTileView), string.Empty,
            propertyChanged: OnValueChanged);

    public static readonly BindableProperty DetailTextProperty =
        BindableProperty.Create(nameof(DetailText), typeof(string), typeof(StatTileView), null,
            propertyChanged: OnDetailChanged);

    public static readonly BindableProperty AccentProperty =
        BindableProperty.Create(nameof(Accent), typeof(Microsoft.Maui.Graphics.Color), typeof(StatTileView), Colors.Gray);

    public static readonly BindableProperty AccentBackgroundProperty =
        BindableProperty.Create(nameof(AccentBackground), typeof(Microsoft.Maui.Graphics.Color), typeof(StatTileView), Colors.Transparent);

    public static readonly BindableProperty ValueFontSizeProperty =
        BindableProperty.Create(nameof(ValueFontSize), typeof(double), typeof(StatTileView), 17.0);

    /// <summary>
    /// The callback fires only when the value actually changes, so the default false never triggers
    /// it; the constructor applies the initial colour itself.
    /// </summary>
    public static readonly BindableProperty IsNegativeProperty =
        BindableProperty.Create(nameof(IsNegative), typeof(bool), typeof(StatTileView), false,
            propertyChanged: OnIsNegativeChanged);

    /// <summary>
    /// Command and IsNavigable share one callback because ShowsChevron depends on both, so a change
    /// to either must re-evaluate the tap surface.
    /// </summary>
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(StatTileView), null,
            propertyChanged: OnNavigationPartChanged);

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(StatTileView), null);

    /// <summary>
    /// Defaults to true, so setting a Command is enough to make the tile tappable unless a page
    /// turns this off.
    /// </summary>
    public static readonly BindableProperty IsNavigableProperty =
        BindableProperty.Create(nameof(IsNavigable), typeof(bool), typeof(StatTileView), true,
            propertyChanged: OnNavigationPartChanged);

    /// <summary>
    /// Writes the margin directly rather than through a binding, replacing TextStack's whole
    /// margin. For example, 24 gives Thickness(0, 0, 24, 0), reserving space on the right edge
    /// only.
    /// </summary>
    public static readonly BindableProperty ContentEndSpaceProperty =
        BindableProperty.Create(nameof(ContentEndSpace), typeof(double), typeof(StatTileView), 0.0,
            propertyChanged: (b, o, n) => { ((StatTileView)b).TextStack.Margin = new Microsoft.Maui.Thickness(0, 0, (double)n, 0); });

    // Tap surface: a tile WITH a destination navigates,
    // a tile without one (ShowsChevron == false) is not a hit target.
    private TapGestureRecognizer? _tap;

    public double ContentEndSpace
    {
        get => (double)GetValue(ContentEndSpaceProperty);
        set => SetValue(ContentEndSpaceProperty, value);
    }

    public System.Windows.Input.ICommand? Command
    {
        get => (System.Windows.Input.ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public bool IsNavigable
    {
        get => (bool)GetValue(IsNavigableProperty);
        set => SetValue(IsNavigableProperty, value);
    }

    /// <summary>Tile with a destination: navigates and shows the chevron affordance.</summary>
    public bool ShowsChevron => Command != null && IsNavigable;

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string LabelText
    {
        get => (string)GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    public string CountText
    {
        get => (string)GetValue(CountTextProperty);
        set => SetValue(CountTextProperty, value);
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string DetailText
    {
        get => (string)GetValue(DetailTextProperty);
        set => SetValue(DetailTextProperty, value);
    }

    public Microsoft.Maui.Graphics.Color Accent
    {
        get => (Microsoft.Maui.Graphics.Color)GetValue(AccentProperty);
        set => SetValue(AccentProperty, value);
    }

    public Microsoft.Maui.Graphics.Color AccentBackground
    {
        get => (Microsoft.Maui.Graphics.Color)GetValue(AccentBackgroundProperty);
        set => SetValue(AccentBackgroundProperty, value);
    }

    public double ValueFontSize
    {
        get => (double)GetValue(ValueFontSizeProperty);
        set => SetValue(ValueFontSizeProperty, value);
    }

    public bool IsNegative
    {
        get => (bool)GetValue(IsNegativeProperty);
        set => SetValue(IsNegativeProperty, value);
    }

    // Caption = label, with the count suffix folded in ("Příjmy · 4"). Bound by
    // the Caption label so CaptionLabel keeps its style-driven size.
    public string LabelDisplay => string.IsNullOrWhiteSpace(CountText) ? LabelText : LabelText + " · " + CountText;

    // Visibility is bound (BindingBase conversion), so these only fire change
    // notifications — no side effects here.
    private static void OnLabelPartChanged(BindableObject bindable, object oldValue, object newValue) =>
        (bindable as StatTileView)?.OnPropertyChanged(nameof(LabelDisplay));

    private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue) =>
        (bindable as StatTileView)?.OnPropertyChanged(nameof(HasValue));

    private static void OnDetailChanged(BindableObject bindable, object oldValue, object newValue) =>
        (bindable as StatTileView)?.OnPropertyChanged(nameof(HasDetail));

    /// <summary>
    /// The notification is raised before the gesture update, so bindings on ShowsChevron see the
    /// new state whether or not a recognizer is added or removed.
    /// </summary>
    private static void OnNavigationPartChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is StatTileView tile)
        {
            tile.OnPropertyChanged(nameof(ShowsChevron));
            tile.UpdateTapGesture();
        }
    }

    /// <summary>
    /// Keeps at most one recognizer. The early return stops repeated Command or IsNavigable changes
    /// from stacking duplicate recognizers, and removal unsubscribes the handler before dropping
    /// the reference so the next attach starts clean.
    /// </summary>
    private void UpdateTapGesture()
    {
        if (ShowsChevron)
        {
            if (_tap != null)
                return;
            _tap = new TapGestureRecognizer();
            _tap.Tapped += OnTileTapped;
            GestureRecognizers.Add(_tap);
            // The cursor change is deferred to the dispatcher, and ShowsChevron is checked again
            // inside it because the tile may have lost its destination before the queued work
            // runs.
            Dispatcher.Dispatch(() =>
            {
                if (ShowsChevron)
                    Artemis.App.Helpers.PointerInteraction.ApplyHandCursor(this);
            });
        }
        else if (_tap != null)
        {
            _tap.Tapped -= OnTileTapped;
            GestureRecognizers.Remove(_tap);
            _tap = null;
        }
    }

    /// <summary>
    /// Checks ShowsChevron again so a tap racing a state change does nothing. Command and parameter
    /// are read once into locals so CanExecute and Execute see the same pair. A null command makes
    /// the comparison false.
    /// </summary>
    private void OnTileTapped(object? sender, TappedEventArgs e)
    {
        if (!ShowsChevron)
            return;
        var cmd = Command;
        var param = CommandParameter;
        if (cmd?.CanExecute(param) == true)
            cmd.Execute(param);
    }

    /// <summary>
    /// Uses IsNullOrEmpty, so a whitespace-only Value or DetailText still counts as present, unlike
    /// the count check in LabelDisplay.
    /// </summary>
    public bool HasValue => !string.IsNullOrEmpty(Value);
    public bool HasDetail => !string.IsNullOrEmpty(DetailText);

    // Value text colour: grey normally, App.StatRefunds for a negative (refund) amount,
    // driven by the total's sign.
    private static void OnIsNegativeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The type pattern guards the unboxing, so only a real bool reaches ApplyValueColor.
        if (bindable is StatTileView tile && newValue is bool negative)
            tile.ApplyValueColor(negative);
    }

    // The tile chrome (border + value colour) is set with app-theme colours so a
    // live theme switch re-resolves it. Apply the SAME App.Stat* palette the header
    // cards use so light/dark never disagrees within the page.
    public StatTileView()
    {
        // Must run first: TileBorder and ValueLabel are created by InitializeComponent, and the
        // colour helpers below dereference them.
        InitializeComponent();
        ApplySurfaceColors();
        // Applied explicitly because IsNegative's callback never runs for the default false.
        ApplyValueColor(IsNegative);
    }

    private void ApplySurfaceColors()
    {
        // Registers separate light and dark colours, so a theme switch picks the other one without
        // rerunning this method.
        TileBorder.SetAppThemeColor(Border.BackgroundColorProperty,
            GetColor("StatTileBackgroundLight", Colors.White),
            GetColor("StatTileBackgroundDark", Colors.Black));
    }

    private void ApplyValueColor(bool isNegative)
    {
        // Negative values use the StatRefunds light/dark pair (red fallback). Otherwise the value
        // uses Gray900 on light and Gray100 on dark, falling back to black and white.
        if (isNegative)
            ValueLabel.SetAppThemeColor(PriceLabel.TextColorProperty,
                GetColor("StatRefundsLight", Colors.Red), GetColor("StatRefundsDark", Colors.Red));
        else
            ValueLabel.SetAppThemeColor(PriceLabel.TextColorProperty,
                GetColor("Gray900", Colors.Black), GetColor("Gray100", Colors.White));
    }

    /// <summary>
    /// Returns the resource only when an application exists, the key is found and the stored value
    /// is a Color. Any other case, such as a missing key or a resource of another type, yields the
    /// fallback.
    /// </summary>
    private static Microsoft.Maui.Graphics.Color GetColor(string key, Microsoft.Maui.Graphics.Color fallback)
        => Application.Current?.Resources.TryGetValue(key, out var value) == true && value is Microsoft.Maui.Graphics.Color color
            ? color
            : fallback;
}
