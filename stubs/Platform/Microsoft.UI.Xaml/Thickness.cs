// Stand-in for Microsoft.UI.Xaml.Thickness (WinUI border/margin widths).
namespace Microsoft.UI.Xaml;

public struct Thickness
{
    public double Left;
    public double Top;
    public double Right;
    public double Bottom;

    /// <summary>
    /// WinUI's Thickness also has a constructor taking left, top, right and bottom separately; this
    /// stub has only the uniform one.
    /// </summary>
    public Thickness(double uniformLength)
    {
        Left = Top = Right = Bottom = uniformLength;
    }
}
