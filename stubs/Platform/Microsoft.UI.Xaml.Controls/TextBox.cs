// Stand-in for Microsoft.UI.Xaml.Controls.TextBox (WinUI text input, platform view of Entry/Editor on Windows).
namespace Microsoft.UI.Xaml.Controls;

public class TextBox : Control
{
}
