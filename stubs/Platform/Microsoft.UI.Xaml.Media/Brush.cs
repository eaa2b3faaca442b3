// Stand-in for Microsoft.UI.Xaml.Media.Brush (base of WinUI brushes).
namespace Microsoft.UI.Xaml.Media;

public class Brush
{
}
