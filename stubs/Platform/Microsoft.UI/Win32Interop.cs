// Stand-in for Microsoft.UI.Win32Interop (maps Win32 HWNDs to Windows App SDK window ids).
namespace Microsoft.UI;

public static class Win32Interop
{
    /// <summary>The id carries the handle's value, as in the real mapping.</summary>
    public static WindowId GetWindowIdFromWindow(IntPtr hwnd) => new WindowId(unchecked((ulong)hwnd.ToInt64()));
}
