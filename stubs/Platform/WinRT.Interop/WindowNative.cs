// Stand-in for WinRT.Interop.WindowNative (C#/WinRT interop giving a WinUI window's HWND).
namespace WinRT.Interop;

public static class WindowNative
{
    /// <summary>No Win32 windows exist here, so every window has the null handle.</summary>
    public static IntPtr GetWindowHandle(object target) => IntPtr.Zero;
}
