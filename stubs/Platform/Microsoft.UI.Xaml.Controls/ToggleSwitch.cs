// Stand-in for Microsoft.UI.Xaml.Controls.ToggleSwitch (WinUI switch, platform view of Switch on Windows).
namespace Microsoft.UI.Xaml.Controls;

public class ToggleSwitch : Control
{
}
