// Stand-in for Microsoft.UI.Xaml.CornerRadius (WinUI corner radii).
namespace Microsoft.UI.Xaml;

public struct CornerRadius
{
    public double TopLeft;
    public double TopRight;
    public double BottomRight;
    public double BottomLeft;

    public CornerRadius(double uniformRadius)
    {
        TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius;
    }
}
