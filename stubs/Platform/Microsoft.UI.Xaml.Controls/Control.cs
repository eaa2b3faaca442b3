// Stand-in for Microsoft.UI.Xaml.Controls.Control (WinUI templated control with border properties).
using Microsoft.UI.Xaml;
using Brush = Microsoft.UI.Xaml.Media.Brush;

namespace Microsoft.UI.Xaml.Controls;

public class Control : FrameworkElement
{
    public Thickness BorderThickness { get; set; }

    public Brush BorderBrush { get; set; }

    public CornerRadius CornerRadius { get; set; }
}
