// Stand-in for Microsoft.UI.Windowing.DisplayAreaFallback (which display to use when none matches).
namespace Microsoft.UI.Windowing;

public enum DisplayAreaFallback
{
    None = 0,
    Primary = 1,
}
