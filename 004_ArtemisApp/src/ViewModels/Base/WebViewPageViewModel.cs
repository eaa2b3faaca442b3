using Artemis.App.Helpers;

namespace Artemis.App.ViewModels.Base;

/// <summary>
/// View model of <see cref="Views.Base.WebViewPage"/>.
/// </summary>
public class WebViewPageViewModel : BaseViewModel
{
}
