using System.Diagnostics;
using System.Windows.Input;
using Artemis.App.Services;
using Artemis.Services;
using Artemis.Shared.Api;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Artemis.App.Helpers;

/// <summary>
/// Base of the app's view models: help and messages for the user shown by the page.
/// </summary>
public abstract partial class BaseViewModel : ObservableObject
{
    private string _title;
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    /// <summary>Key reference of the view model's help page on the web; empty when it has none.</summary>
    public virtual string HelpKeyRef => string.Empty;

    public ICommand HelpCommand => _helpCommand ??= new AsyncRelayCommand(OpenHelpAsync);
    private ICommand _helpCommand;

    /// <summary>The key is a web help key (e.g. from HelpKeys), opened through the web's /go address.</summary>
    private Task OpenHelpAsync() => string.IsNullOrEmpty(HelpKeyRef) ? Task.CompletedTask : WebUrl.OpenURL(WebUrl.GetURL(HelpKeyRef));

    // The app's services, taken from the app's service provider; null while none is registered.
    public INavigationService NavigationService => AppServices.GetService<INavigationService>();
    public IServiceState Services => AppServices.GetService<IServiceState>();
    /// <summary>The app's API service; it holds the device's API credentials.</summary>
    public ApiServices AuthService => AppServices.GetService<ApiServices>();
    public ICultureTool CultureTool => AppServices.GetService<ICultureTool>();
    public IAuthPerson PersonService => AppServices.GetService<IAuthPerson>();
    public ITenantContext TenantContext => AppServices.GetService<ITenantContext>();

    /// <summary>Raised for a message the page shows to the user.</summary>
    public event EventHandler<DisplayMessageArgs> DisplayMessage;

    public class DisplayMessageArgs : EventArgs
    {
        /// <summary>x:Name of the label that shows the message; empty shows a snackbar.</summary>
        public string Key { get; set; }
        public string KeyFocus { get; set; }
        public string Message { get; set; }
        public TraceEventType MessageType { get; set; } = TraceEventType.Information;
        public TimeSpan? Timeout { get; set; }
        public string? ActionButtonTitle { get; set; }
        public Action? ActionButtonAction { get; set; }
    }
}
