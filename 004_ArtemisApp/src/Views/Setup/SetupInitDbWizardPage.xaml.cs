using Artemis.App.ViewModels.Setup;
using Artemis.App.Views.Base;

namespace Artemis.App.Views.Setup;

/// <summary>
/// The wizard that creates a local (offline) tenant on this device.
/// </summary>
public partial class SetupInitDbWizardPage : BaseContentPage
{
    public SetupInitDbWizardPage(SetupInitDbWizardPageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
