// Stand-in for Microsoft.UI.Windowing.AppWindowPresenter (base of the window presenters).
namespace Microsoft.UI.Windowing;

public class AppWindowPresenter
{
    internal AppWindowPresenter()
    {
    }
}
