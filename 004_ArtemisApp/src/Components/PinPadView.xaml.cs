using Artemis.App.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Artemis.App.Components;

/// <summary>
/// Číselný PIN pad s tečkami, klávesnicí 0–9 a backspace.
///
/// Consumer binduje <see cref="Pin"/> na state ve VM
/// a naslouchá <see cref="PinChanged"/>.
/// </summary>
public partial class PinPadView : ContentView
{
    /// <summary>
    /// TwoWay, so digits typed here flow back to the bound view-model property.
    /// </summary>
    public static readonly BindableProperty PinProperty =
        BindableProperty.Create(nameof(Pin), typeof(string), typeof(PinPadView), string.Empty,
            BindingMode.TwoWay, propertyChanged: PinUpdated);

    public static readonly BindableProperty HasErrorProperty =
        BindableProperty.Create(nameof(HasError), typeof(bool), typeof(PinPadView), false,
            BindingMode.OneWay, propertyChanged: HasErrorUpdated);

    public static readonly BindableProperty ShowPasswordKeyProperty =
        BindableProperty.Create(nameof(ShowPasswordKey), typeof(bool), typeof(PinPadView), true,
            BindingMode.OneWay);

    private const int MinDots = 4;      // minimální počet zobrazených teček

    /// <summary>Maximální délka uloženého PIN-u.</summary>
    private const int MaxPinLength = 8;

    public PinPadView()
    {
        InitializeComponent();
        // PinUpdated fires only when the value changes, so the initial empty PIN needs an explicit
        // build; that gives four empty dots.
        RebuildDots();
    }

    /// <summary>Aktuální PIN zadaný uživatelem (string z číslic).</summary>
    public string Pin
    {
        get => (string)GetValue(PinProperty);
        set => SetValue(PinProperty, value);
    }

    /// <summary>Pokud true, tečky se vykreslí červeně (login za poslední pokus padl).</summary>
    public bool HasError
    {
        get => (bool)GetValue(HasErrorProperty);
        set => SetValue(HasErrorProperty, value);
    }

    /// <summary>Pokud false, control skryje tlačítko s klíčem vedle nuly.</summary>
    public bool ShowPasswordKey
    {
        get => (bool)GetValue(ShowPasswordKeyProperty);
        set => SetValue(ShowPasswordKeyProperty, value);
    }

    /// <summary>Vyvolá se po stisku tlačítka s klíčem pro login heslem.</summary>
    public event EventHandler PasswordLoginRequested = delegate { };

    /// <summary>Vyvolá se po každém stisku číslice nebo backspace.</summary>
    public event EventHandler PinChanged = delegate { };

    private void OnDigitClicked(object? sender, EventArgs e)
    {
        // Any button wired here appends its whole Text, so only single-digit keys may use this
        // handler.
        if (sender is Button { Text: { Length: > 0 } digit })
        {
            var current = Pin ?? string.Empty;
            // At eight digits further presses are ignored and PinChanged is not raised.
            if (current.Length >= MaxPinLength) return;       // pin nesmí být delší než maximální PIN
            // Clearing the error first repaints the dots, and the Pin change repaints them again,
            // so no red dot survives a new digit.
            HasError = false;        // každé nové zadání vymaže chybový stav
            Pin = current + digit;
            // Raised after Pin is set, so handlers read the new value.
            PinChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void OnBackspaceClicked(object? sender, EventArgs e)
    {
        // Backspace on an empty PIN still clears the error and raises PinChanged.
        var current = Pin;
        HasError = false;
        if (!string.IsNullOrEmpty(current))
            Pin = current[..^1];
        PinChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnPasswordKeyClicked(object? sender, EventArgs e)
    {
        PasswordLoginRequested?.Invoke(this, EventArgs.Empty);
    }

    // Překreslí tečky když buď se mění Pin (uživatel zadal číslici), nebo HasError
    // (login selhal — okamžitě překreslit aby plné tečky zčervenaly i bez
    // další změny v Pin).
    private static void PinUpdated(BindableObject sender, object oldValue, object newValue)
        => (sender as PinPadView)?.RebuildDots();

    private static void HasErrorUpdated(BindableObject sender, object oldValue, object newValue)
        => (sender as PinPadView)?.RebuildDots();

    /// <summary>
    /// Překreslí tečky stavu PIN v hlavičce. Počet teček je
    /// max(4, délka uloženého PIN-u); plné tečky odpovídají zadaným číslicím,
    /// zbytek zůstane prázdný.
    /// </summary>
    private void RebuildDots()
    {
        var pinLength = Pin?.Length ?? 0;
        // Two digits give four dots with two filled; six digits give six dots, all filled.
        var total = Math.Max(MinDots, pinLength);

        // Every change rebuilds all dots, so the row count always matches the current PIN length.
        DotsRow.Children.Clear();
        for (var i = 0; i < total; i++)
        {
            var filled = i < pinLength;
            // A corner radius of half the size makes each dot a circle.
            var dot = new BoxView { WidthRequest = 13, HeightRequest = 13, CornerRadius = 6.5, VerticalOptions = LayoutOptions.Center };
            if (HasError && filled)         // Red
                dot.SetAppThemeColor(BoxView.ColorProperty, GetColor("PinDotErrorLight", Colors.Red), GetColor("PinDotErrorDark", Colors.Red));
            else if (filled)                // Gray
                dot.SetAppThemeColor(BoxView.ColorProperty, GetColor("PinDotFilledLight", Colors.DimGray), GetColor("PinDotFilledDark", Colors.LightGray));
            else
                dot.SetAppThemeColor(BoxView.ColorProperty, GetColor("PinDotEmptyLight", Colors.LightGray), GetColor("PinDotEmptyDark", Colors.DimGray));
            DotsRow.Children.Add(dot);
        }
    }

    /// <summary>
    /// Falls back when there is no current application, the key is missing, or the resource is not
    /// a Color.
    /// </summary>
    private static Color GetColor(string key, Color fallback)
        => Application.Current?.Resources.TryGetValue(key, out var value) == true && value is Color c ? c : fallback;
}
