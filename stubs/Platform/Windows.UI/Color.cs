// Stand-in for Windows.UI.Color (WinRT ARGB color).
namespace Windows.UI;

public struct Color
{
    public byte A;
    public byte R;
    public byte G;
    public byte B;

    public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

    public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
}
