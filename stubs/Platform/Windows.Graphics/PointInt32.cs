// Stand-in for Windows.Graphics.PointInt32 (WinRT integer point).
namespace Windows.Graphics;

public struct PointInt32
{
    public int X;
    public int Y;

    public PointInt32(int x, int y)
    {
        X = x;
        Y = y;
    }
}
