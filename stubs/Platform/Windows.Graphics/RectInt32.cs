// Stand-in for Windows.Graphics.RectInt32 (WinRT integer rectangle).
namespace Windows.Graphics;

public struct RectInt32
{
    public int X;
    public int Y;
    public int Width;
    public int Height;

    public RectInt32(int x, int y, int width, int height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }
}
