/*
 * Fills the sign-in page's user tile list from its view model and starts the tile load, then sets
 * a randomly chosen remote background image.
 */
using CommunityToolkit.Mvvm.Input;
using Artemis.App.Helpers;
using Artemis.App.ViewModels.Base;

namespace Artemis.App.Views.Base;

public partial class SignInPage : BaseContentPage
{
    private void LoadUserTiles()
    {
        var viewModel = BindingContext as SignInViewModel;
        // If BindingContext is not a SignInViewModel yet, the tile list stays empty.
        if (viewModel == null) return;

        // The list is bound to the view model's collection before the load starts.
        UserTilesCollection.ItemsSource = viewModel.UserTiles;
        LoadWorker.Run(this, viewModel.LoadUserTilesAsync);
    }

    private void SetupBackground()
    {
        // The upper bound is exclusive, so the index is 0 to 4, giving bg0.jpg through bg4.jpg.
        int backgroundIndex = new Random().Next(0, 5);
        var source = new UriImageSource
        {
            CachingEnabled = true,
            Uri = new Uri($"https://backgrounds.example/Backgrounds/bg{backgroundIndex}.jpg")
        };
        BackgroundImage.Source = source;
    }
}
