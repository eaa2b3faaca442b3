// Stand-in for CommunityToolkit.Maui.PopupOptions (how a toolkit popup is shown).
using Microsoft.Maui.Controls.Shapes;

namespace CommunityToolkit.Maui;

public class PopupOptions
{
    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    /// <summary>Outline of the popup's border.</summary>
    public Shape Shape { get; set; }
}
