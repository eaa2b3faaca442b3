/*
 * Constructs the setup home page, passing its view model and theme service to the base page before
 * building its layout.
 */
using Artemis.App.Services;
using Artemis.App.ViewModels.Setup;
using Artemis.App.Views.Base;
using Artemis.Services;

namespace Artemis.App.Views.Setup;

public partial class SetupHomePage : BaseContentPage
{
    public SetupHomePage(SetupHomePageViewModel viewModel, IThemeService themeService) : base(viewModel, themeService)
    {
        InitializeComponent(viewModel);
        // Called after InitializeComponent, once the page's layout exists.
        DisplayVersion();
    }
}
