// Stand-in for Microsoft.UI.Xaml.Media.SolidColorBrush (WinUI single-color brush).
namespace Microsoft.UI.Xaml.Media;

public class SolidColorBrush : Brush
{
    public SolidColorBrush(global::Windows.UI.Color color)
    {
        Color = color;
    }

    public global::Windows.UI.Color Color { get; set; }
}
