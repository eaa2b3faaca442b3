// Stand-in for Windows.Graphics.SizeInt32 (WinRT integer size).
namespace Windows.Graphics;

public struct SizeInt32
{
    public int Width;
    public int Height;

    public SizeInt32(int width, int height)
    {
        Width = width;
        Height = height;
    }
}
