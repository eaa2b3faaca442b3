using Artemis.App.Helpers;

namespace Artemis.App.ViewModels.Base;

/// <summary>
/// View model of a page that shows the web part of the program.
/// </summary>
public class WebViewPageViewModel : BaseViewModel
{
}
