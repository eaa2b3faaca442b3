using System.Globalization;

namespace Artemis.App.Components;

/// <summary>
/// Cena jako textový label, ale s VÝRAZNĚ menší desetinnou
/// částí (",28", "Kč" / "€"). Implementováno jako Label s FormattedString –
/// desetinná část a měna v menším fontu.
/// Použití:  &lt;cmp:PriceLabel Text="{Binding PriceSummary.FinalCZK}" FontSize="17"/&gt;
/// </summary>
public class PriceLabel : ContentView
{
    private readonly Label _label;

    public PriceLabel()
    {
        _label = new Label
        {
            LineBreakMode = LineBreakMode.NoWrap,
            VerticalOptions = LayoutOptions.Center
        };
        Content = _label;
    }

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(PriceLabel), null,
            BindingMode.OneWay, propertyChanged: OnAnyChanged);

    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize), typeof(double), typeof(PriceLabel), 17.0,
            BindingMode.OneWay, propertyChanged: OnAnyChanged);

    public static readonly BindableProperty SmallScaleProperty =
        BindableProperty.Create(nameof(SmallScale), typeof(double), typeof(PriceLabel), 0.82,
            BindingMode.OneWay, propertyChanged: OnAnyChanged);

    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(PriceLabel), null,
            BindingMode.OneWay, propertyChanged: OnAnyChanged);

    /// <summary>Default Bold. Platí pro všechny části ceny (celá část,
    /// desetiny i měna).</summary>
    public static readonly BindableProperty FontAttributesProperty =
        BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(PriceLabel),
            FontAttributes.Bold, BindingMode.OneWay, propertyChanged: OnAnyChanged);

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public double SmallScale { get => (double)GetValue(SmallScaleProperty); set => SetValue(SmallScaleProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

    /// <summary>
    /// Every property change rebuilds all spans, so changing size, colour or boldness restyles
    /// parts that were already shown.
    /// </summary>
    private static void OnAnyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as PriceLabel)?.Rebuild();
    }

    private void Rebuild()
    {
        var (intPart, decPart, currency) = Split(Text);

        // Null, blank or whitespace-only text clears both FormattedText and Text, so no stale
        // price stays visible.
        if (intPart == null)
        {
            _label.FormattedText = null;
            _label.Text = string.Empty;
            return;
        }

        // With the defaults, 17 × 0.82 = 13.94 for the decimal part and currency.
        var smallSize = FontSize * SmallScale;

        var fs = new FormattedString();
        fs.Spans.Add(NewSpan(intPart, FontSize));

        if (decPart != null)
            fs.Spans.Add(NewSpan(decPart, smallSize));

        if (currency != null)
            fs.Spans.Add(NewSpan("\u00A0" + currency, smallSize));

        _label.FormattedText = fs;
    }

    /// <summary>Span přebírá FontAttributes labelu – jinak by Bold přepsal
    /// zadané None. Barvu nastaví jen tehdy, je-li zadaná.</summary>
    private Span NewSpan(string text, double fontSize)
    {
        // Setting FontAttributes on every span keeps FontAttributes = None from being overridden
        // by a bold default.
        var span = new Span { Text = text, FontSize = fontSize, FontAttributes = FontAttributes };
        // With no colour set, the span keeps the label's default colour instead of being forced to
        // one.
        if (TextColor != null)
            span.TextColor = TextColor;
        return span;
    }

    /// <summary>
    /// "1 125,28 Kč" → ("1 125", ",28", "Kč"). Číselná část končí poslední
    /// číslicí; desítkový oddělovač je poslední výskyt oddělovače aktuální
    /// kultury v ní. Měna je zbytek textu za poslední číslicí.
    /// </summary>
    private static (string? intPart, string? decPart, string? currency) Split(string? text)
    {
        var s = text?.Trim();
        if (string.IsNullOrEmpty(s)) return (null, null, null);

        // pozice poslední číslice
        int lastDigit = -1;
        for (int i = s.Length - 1; i >= 0; i--)
        {
            if (char.IsDigit(s[i])) { lastDigit = i; break; }
        }
        // Text without any digit is shown whole at full size, with no decimal or currency span.
        if (lastDigit < 0) return (s, null, null); // žádná číslice → vše do intPart

        var numberPart = s.Substring(0, lastDigit + 1);          // "1 125,28"
        var currencyPart = s.Substring(lastDigit + 1).Trim();    // "Kč"

        var decSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        // An empty separator would make LastIndexOf return 0, which the check below treats as no
        // separator; skipping the search keeps that explicit. Ordinal comparison matches the
        // separator character for character, independent of culture rules.
        int split = string.IsNullOrEmpty(decSep) ? -1 : numberPart.LastIndexOf(decSep, StringComparison.Ordinal);

        // A separator at index 0 (",28") also falls here, so the whole number stays full size
        // rather than leaving an empty whole-number span.
        if (split <= 0) // žádný desítkový oddělovač
            return (numberPart, null, string.IsNullOrEmpty(currencyPart) ? null : currencyPart);

        return (numberPart.Substring(0, split),
                numberPart.Substring(split),
                string.IsNullOrEmpty(currencyPart) ? null : currencyPart);
    }
}
