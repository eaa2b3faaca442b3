using Artemis.App.Services;
using Artemis.App.ViewModels.Setup;
using Artemis.App.Views.Base;
using Artemis.Services;

namespace Artemis.App.Views.Setup;

public partial class SetupHomePage : BaseContentPage
{
    /// <summary>
    /// View model and theme service come from the caller and pass straight to the base page.
    /// </summary>
    public SetupHomePage(SetupHomePageViewModel viewModel, IThemeService themeService) : base(viewModel, themeService)
    {
        // Loads the XAML layout, which must happen before any of the page's controls are used.
        InitializeComponent(viewModel);
        DisplayVersion();
    }

    // The theme buttons: the choice is applied and kept for the next start.
    private void OnLight(object sender, EventArgs e) => ThemeService?.ApplyTheme(1);
    private void OnDark(object sender, EventArgs e) => ThemeService?.ApplyTheme(2);
    private void OnSystem(object sender, EventArgs e) => ThemeService?.ApplyTheme(0);
}
