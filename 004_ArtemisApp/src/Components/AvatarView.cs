/*
 * Draws a borderless circle holding a centred, bold, white label, and keeps it in step with three
 * bindable properties. Text sets the label, AvatarColor sets the circle's background, and Size
 * sets the circle's width and height and a font at 40 percent of that size. Each property's change
 * callback updates the child view directly.
 */
using Microsoft.Maui.Controls.Shapes;

namespace Artemis.App.Components;

/// <summary>
/// A round avatar of <see cref="Size"/> in <see cref="AvatarColor"/> with <see cref="Text"/> (the initials) centered.
/// </summary>
public class AvatarView : ContentView
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(AvatarView), string.Empty,
            propertyChanged: (b, _, n) => ((AvatarView)b)._label.Text = (string)n);

    public static readonly BindableProperty AvatarColorProperty =
        BindableProperty.Create(nameof(AvatarColor), typeof(Color), typeof(AvatarView), Colors.Gray,
            propertyChanged: (b, _, n) => ((AvatarView)b)._circle.BackgroundColor = (Color)n);

    public static readonly BindableProperty SizeProperty =
        BindableProperty.Create(nameof(Size), typeof(double), typeof(AvatarView), 52d,
            propertyChanged: (b, _, n) => ((AvatarView)b).ApplySize((double)n));

    private readonly Label _label = new() { TextColor = Colors.White, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
    private readonly Border _circle;

    public AvatarView()
    {
        // The gray background matches the colour property's default, because the change callback
        // does not run for a default value.
        _circle = new Border { StrokeThickness = 0, StrokeShape = new Ellipse(), BackgroundColor = Colors.Gray, Content = _label };
        Content = _circle;
        // Change callbacks fire only when the value changes, so the default size has to be applied
        // here by hand, after the circle exists.
        ApplySize(Size);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Color AvatarColor
    {
        get => (Color)GetValue(AvatarColorProperty);
        set => SetValue(AvatarColorProperty, value);
    }

    public double Size
    {
        get => (double)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    private void ApplySize(double size)
    {
        _circle.WidthRequest = _circle.HeightRequest = size;
        _label.FontSize = size * 0.4;
    }
}
