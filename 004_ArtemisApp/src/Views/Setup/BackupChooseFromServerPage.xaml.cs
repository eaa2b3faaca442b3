/*
 * Shows a modal page that lazily creates one view model, subscribes to its close request while the
 * page is visible, and pops itself off the modal stack when that request fires.
 */
using Artemis.UI.ViewModels;
using Artemis.Shared.Models;
using Microsoft.Maui.Controls;

namespace Artemis.App.Views.Setup;

public partial class BackupChooseFromServerPage : ContentPage
{
    private BackupChooseFromServerViewModel? _viewModel;

    public BackupChooseFromServerPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel ??= new BackupChooseFromServerViewModel();
        BindingContext = _viewModel;
        _viewModel.RequestClose += OnCloseRequested;
    }

    protected override void OnDisappearing()
    {
        // Unsubscribing here pairs with the subscription in OnAppearing, so each reappearance
        // leaves only one handler attached.
        if (_viewModel != null)
            _viewModel.RequestClose -= OnCloseRequested;

        base.OnDisappearing();
    }

    private async void OnCloseRequested(BackupRestoreResult result)
    {
        await Navigation.PopModalAsync();
    }
}
