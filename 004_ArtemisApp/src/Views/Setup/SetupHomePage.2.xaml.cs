namespace Artemis.App.Views.Setup;

using Artemis.App.ViewModels.Setup;
using Artemis.App.Views.Base;

/// <summary>
/// Plocha zobrazující "SetupHomePage" a provádějící jeho funkčnost.
/// </summary>
public partial class SetupHomePage : BaseContentPage
{
	public SetupHomePage(SetupHomePageViewModel viewModel)
	{
		// InitializeComponent here takes the view model, so the page's own setup is assumed to run
		// before BindingContext is assigned below.
		this.InitializeComponent(viewModel);

		this.BindingContext = viewModel;
	}

	private View CreateFolderSection()
	{
		var openDataFolderButton = new Button();
		openDataFolderButton.SetBinding(Button.CommandProperty, new Binding(nameof(SetupHomePageViewModel.OpenDataFolderCommand)));

		var logFolderLayout = new VerticalStackLayout();
		// Label and button share this layout, so ShowOpenLogFolder hides both together.
		logFolderLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(SetupHomePageViewModel.ShowOpenLogFolder)));

		var logFolderLabel = new Label();
		logFolderLabel.SetBinding(Label.TextProperty, new Binding(nameof(SetupHomePageViewModel.LogFolderPath)));
		// The tooltip repeats the path so a long log path cut off in the label can still be read
		// in full.
		logFolderLabel.SetBinding(ToolTipProperties.TextProperty, new Binding(nameof(SetupHomePageViewModel.LogFolderPath)));

		var openLogFolderButton = new Button();
		openLogFolderButton.SetBinding(Button.CommandProperty, new Binding(nameof(SetupHomePageViewModel.OpenLogFolderCommand)));

		logFolderLayout.Children.Add(logFolderLabel);
		logFolderLayout.Children.Add(openLogFolderButton);

		var busyIndicator = new ActivityIndicator();
		// TwoWay lets the indicator write IsRunning back to IsBusy, so the view model's busy flag
		// and the spinner stay in step in both directions.
		busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(SetupHomePageViewModel.IsBusy), BindingMode.TwoWay));

		var deleteTenantDbButton = new Button();
		deleteTenantDbButton.SetBinding(Button.CommandProperty, new Binding(nameof(SetupHomePageViewModel.DeleteTenantDbCommand)));

		var layout = new VerticalStackLayout();
		layout.Children.Add(openDataFolderButton);
		layout.Children.Add(logFolderLayout);
		layout.Children.Add(busyIndicator);
		layout.Children.Add(deleteTenantDbButton);

		return layout;
	}
}
