// Stand-in for Microsoft.UI.Windowing.AppWindowClosingEventArgs (a close request that handlers may cancel).
namespace Microsoft.UI.Windowing;

public sealed class AppWindowClosingEventArgs
{
    public bool Cancel { get; set; }
}
