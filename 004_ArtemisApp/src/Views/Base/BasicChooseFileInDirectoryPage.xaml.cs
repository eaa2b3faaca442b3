/*
 * Page that creates its own view model and hands each list selection change to that view model's
 * command.
 */
using Artemis.App.Helpers;
using Artemis.App.Models;
using Artemis.App.ViewModels.Base;

namespace Artemis.App.Views.Base;
public partial class BasicChooseFileInDirectoryPage : BaseContentPage
{
    public BasicChooseFileInDirectoryPage()
	{
        BindingContext = new BasicChooseFileInDirectoryViewModel();
        InitializeComponent();
    }

    BasicChooseFileInDirectoryViewModel? Model => BindingContext as BasicChooseFileInDirectoryViewModel;

    private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // The selected item isn't passed on; nothing runs if the binding context isn't this view
        // model type or the command is null.
        Model?.ChooseFileCommand?.Execute(null);
    }
}
