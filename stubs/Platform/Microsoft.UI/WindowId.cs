// Stand-in for Microsoft.UI.WindowId (Windows App SDK window identifier).
namespace Microsoft.UI;

public struct WindowId
{
    public ulong Value;

    public WindowId(ulong value)
    {
        Value = value;
    }
}
