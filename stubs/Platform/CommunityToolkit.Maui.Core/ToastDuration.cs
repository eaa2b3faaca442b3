// Stand-in for CommunityToolkit.Maui.Core.ToastDuration (how long a toast stays; package not served here).
namespace CommunityToolkit.Maui.Core;

public enum ToastDuration
{
    Short,
    Long,
}
