using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Mvvm.Input;
using Artemis.App.ViewModels.Base;

namespace Artemis.App.Views.Base;

public partial class SignInPage : BaseContentPage
{
    public SignInPage()
    {
        // Must run first: UserTilesCollection and BackgroundImage are created here.
        InitializeComponent();
        LoadUserTiles();
        SetupBackground();
    }

    private void LoadUserTiles()
    {
        var viewModel = BindingContext as SignInPageViewModel;
        // If BindingContext is not a SignInPageViewModel yet, the tile list stays empty.
        if (viewModel == null) return;

        UserTilesCollection.ItemsSource = viewModel.UserTiles;
    }

    private void SetupBackground()
    {
        // Next(0, 5) excludes the upper bound, so only bg0.jpg to bg4.jpg are requested.
        int count = new Random().Next(0, 5);
        var source = new UriImageSource
        {
            CachingEnabled = true,
            Uri = new Uri($"https://backgrounds.example/Backgrounds/bg{count}.jpg")
        };
        BackgroundImage.Source = source;
    }
}
