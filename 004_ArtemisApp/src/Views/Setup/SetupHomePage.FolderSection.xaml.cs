/*
 * Builds the page's folder section in code and puts it into the FolderSection host from the XAML
 * layout. The view model is set as the section's own BindingContext, and each binding names a view
 * model property by nameof, so a renamed property is caught at compile time. The section stacks,
 * top to bottom, an open-data-folder button, a log-folder block, a busy indicator and a
 * delete-tenant button.
 */
namespace Artemis.App.Views.Setup;

using Artemis.App.Properties;
using Artemis.App.ViewModels.Setup;
using Artemis.App.Views.Base;

/// <summary>
/// Plocha zobrazující "SetupHomePage" a provádějící jeho funkčnost.
/// </summary>
public partial class SetupHomePage : BaseContentPage
{
	/// <summary>
	/// Loads the XAML layout and adds the folder section built in code, bound to the view model
	/// itself, so it works whether or not the page's BindingContext is set yet.
	/// </summary>
	private void InitializeComponent(SetupHomePageViewModel viewModel)
	{
		InitializeComponent();
		var folderSection = CreateFolderSection();
		folderSection.BindingContext = viewModel;
		FolderSection.Content = folderSection;
	}

	/// <summary>
	/// The returned tree has no BindingContext; its bindings resolve only once the caller assigns
	/// one.
	/// </summary>
	private View CreateFolderSection()
	{
		var openDataFolderButton = new Button { Text = AppResources.SetupOpenDataFolderBtn };
		openDataFolderButton.SetBinding(Button.CommandProperty, new Binding(nameof(SetupHomePageViewModel.OpenDataFolderCommand)));

		var logFolderLayout = new VerticalStackLayout();
		// Hides the log path label and its button together when ShowOpenLogFolder is false.
		logFolderLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(SetupHomePageViewModel.ShowOpenLogFolder)));

		var logFolderLabel = new Label();
		logFolderLabel.SetBinding(Label.TextProperty, new Binding(nameof(SetupHomePageViewModel.LogFolderPath)));
		// The same path also feeds the tooltip.
		logFolderLabel.SetBinding(ToolTipProperties.TextProperty, new Binding(nameof(SetupHomePageViewModel.LogFolderPath)));

		var openLogFolderButton = new Button { Text = AppResources.SetupOpenLogFolderBtn };
		openLogFolderButton.SetBinding(Button.CommandProperty, new Binding(nameof(SetupHomePageViewModel.OpenLogFolderCommand)));

		logFolderLayout.Children.Add(logFolderLabel);
		logFolderLayout.Children.Add(openLogFolderButton);

		var busyIndicator = new ActivityIndicator();
		// TwoWay writes IsRunning changes on the indicator back to IsBusy.
		busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(SetupHomePageViewModel.IsBusy), BindingMode.TwoWay));

		var deleteTenantDbButton = new Button { Text = AppResources.SetupDeleteTenantBtn };
		deleteTenantDbButton.SetBinding(Button.CommandProperty, new Binding(nameof(SetupHomePageViewModel.DeleteTenantDbCommand)));

		// Insertion order below fixes the on-screen order.
		var layout = new VerticalStackLayout();
		layout.Children.Add(openDataFolderButton);
		layout.Children.Add(logFolderLayout);
		layout.Children.Add(busyIndicator);
		layout.Children.Add(deleteTenantDbButton);

		return layout;
	}
}
