/*
 * Serves as the base page for a MAUI Shell app: it connects each page to its view model's
 * navigation lifecycle, shows view-model messages inline or in an in-page snackbar, and adds
 * optional toolbar and title-bar items. When the page is navigated to, parameters come from the
 * navigation service or from stored Shell query attributes and are handed to an INavigationHandler
 * binding context. The same step syncs the help and trace toolbar items, subscribes to trace
 * service events, adds nav icons once, and sets pointer cursors. The DisplayMessage handler is
 * attached only while the page is appearing, and the snackbar is built lazily by wrapping the page
 * content in a Grid. UI work is marshalled to the main thread, and failures are logged rather than
 * thrown.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Artemis.App.Services;
using Artemis.App.Components;
using Artemis.App.Helpers;
using Artemis.App.Properties;
using Artemis.Services;
using AsyncAwaitBestPractices;
using Microsoft.Extensions.DependencyInjection;

namespace Artemis.App.Views.Base;

public class BaseContentPage : ContentPage, IQueryAttributable
{
    public BaseContentPage()
    {
    }

    /// <summary>
    /// A page bound to its view model.
    /// </summary>
    protected BaseContentPage(object viewModel, IThemeService themeService)
    {
        // Every later type check (BaseViewModel, INavigationHandler) inspects BindingContext, so
        // navigation calls, help items and message handling depend on the view model being set
        // here.
        BindingContext = viewModel;
    }

    /// <summary>The home page's view model from the app's services; other pages have none.</summary>
    protected virtual Task<ViewModels.HomePageViewModel?> GetViewModel() => Task.FromResult<ViewModels.HomePageViewModel?>(null);

    private INavigationService? _navigationService;
    /// <summary>
    /// Resolved from the app-wide provider on first use and cached; while the service resolves to
    /// null the field stays null, so the next access asks the provider again.
    /// </summary>
    protected INavigationService? NavigationService => _navigationService ??= AppServices.ServiceProvider.GetService<INavigationService>();

    /// <summary>
    /// One shared empty parameter object, returned when nothing was passed and always given to
    /// OnNavigatedFrom and OnNavigatingTo.
    /// </summary>
    private static readonly INavigationParameters _emptyParams = new NavigationParameters();
    /// <summary>
    /// Holds parameters stored by ApplyQueryAttributes until ConsumeNavigationParameters hands them
    /// out once.
    /// </summary>
    private INavigationParameters? navigationParameters;

    private INavigationParameters ConsumeNavigationParameters()
    {
        // Parameters from the navigation service take priority, then the ones stored by
        // ApplyQueryAttributes (consumed once), then empty parameters.
        INavigationParameters? serviceParameters = NavigationService?.ConsumeNavigationParameters();
        // When the service supplies parameters, any stored query parameters are left in place and
        // may be delivered on a later navigation to this page.
        if (serviceParameters != null)
            return serviceParameters;

        if (navigationParameters != null)
        {
            INavigationParameters stored = navigationParameters;
            // Cleared before returning so the same query values are not delivered again when the
            // page is shown a second time.
            navigationParameters = null;
            return stored;
        }

        return _emptyParams;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // The view model's OnNavigatedTo runs first, with the consumed parameters, before any
        // toolbar or title-bar change.
        HandleNavigationEvent("OnNavigatedTo");
        SyncHelpToolbarItems();
        SyncTraceToolbarItem();
        // Paired with SubscribeTrace(false) in OnNavigatedFrom; the subscribed flag makes repeated
        // calls harmless.
        SubscribeTrace(true);
        // Only the first navigation to this page instance builds the icons.
        EnsureWindowsNavIcons();
        ApplyPointerCursors();
    }

    /// <summary>
    /// Minute count last written to the trace item text; -1 means nothing shown yet, which forces
    /// the next update to rewrite the text.
    /// </summary>
    private int _traceShownMinutes = -1;
    private ToolbarItem? _traceToolbarItem;
    private bool _traceSubscribed;
    private ISupportTraceService? _traceService;

    /// <summary>
    /// Uses ?. on the provider, so a missing provider or service yields null and every trace method
    /// simply returns.
    /// </summary>
    private ISupportTraceService? TraceService => _traceService ??= AppServices.ServiceProvider?.GetService<ISupportTraceService>();

    private void SyncTraceToolbarItem()
    {
        try
        {
            ISupportTraceService? service = TraceService;
            if (service == null)
                return;

            // Polozka ostava skryta, kym sluzba nie je dostupna a sezenie nebezi.
            bool visible = service.IsAvailable || service.IsRunning;
            // A running session keeps the item visible even when IsAvailable is false.
            if (!visible)
            {
                if (_traceToolbarItem != null && ToolbarItems.Contains(_traceToolbarItem))
                    ToolbarItems.Remove(_traceToolbarItem);
                return;
            }

            // Created once per page and reused; its command looks up the service at tap time and
            // toggles it without awaiting, logging any failure.
            _traceToolbarItem ??= new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Priority = 10000,
                Command = new Command(() =>
                {
                    ISupportTraceService? current = TraceService;
                    if (current != null)
                        current.ToggleAsync().SafeFireAndForget(ex => LogTools.LogError("Trace", $"Prepnutie Trace zlyhalo: {ex}"));
                })
            };

            // Reset so UpdateTraceToolbarText always rewrites the text, for example after the item
            // was removed and is added back.
            _traceShownMinutes = -1;
            UpdateTraceToolbarText();
            if (!ToolbarItems.Contains(_traceToolbarItem))
                ToolbarItems.Add(_traceToolbarItem);
        }
        catch (Exception ex)
        {
            // Failures are logged, not thrown, so navigation to the page continues.
            LogTools.LogError("Trace", $"Polozku Trace do toolbaru sa nepodarilo pridat: {ex}");
        }
    }

    private void UpdateTraceToolbarText()
    {
        ISupportTraceService? service = TraceService;
        if (service == null || _traceToolbarItem == null)
            return;

        if (!service.IsRunning)
        {
            _traceShownMinutes = -1;
            _traceToolbarItem.Text = AppResources.SupportTraceStart;
            return;
        }

        // Remaining minutes rounded up: Remaining 2m10s gives TotalMinutes 2.17 and Ceiling 3; a
        // tick at 2m05s still gives 3 and returns without writing, while 1m59s gives 2 and updates
        // the text.
        int minutes = (int)Math.Ceiling(service.Remaining.TotalMinutes);
        if (minutes == _traceShownMinutes)
            return;
        _traceShownMinutes = minutes;
        _traceToolbarItem.Text = string.Format(AppResources.SupportTraceStop, minutes);
    }

    private void SubscribeTrace(bool subscribe)
    {
        ISupportTraceService? service = TraceService;
        // Comparing the flag with the requested state keeps handlers attached at most once and
        // never detaches handlers that were not attached.
        if (service == null || _traceSubscribed == subscribe)
            return;

        if (subscribe)
        {
            service.StateChanged += OnTraceStateChanged;
            service.Tick += OnTraceTick;
        }
        else
        {
            service.StateChanged -= OnTraceStateChanged;
            service.Tick -= OnTraceTick;
        }
        _traceSubscribed = subscribe;
    }

    /// <summary>
    /// Both handlers post their work to the main thread before touching ToolbarItems, so they
    /// behave the same whichever thread raises the events.
    /// </summary>
    private void OnTraceStateChanged(object? sender, EventArgs e)
        => MainThread.BeginInvokeOnMainThread(SyncTraceToolbarItem);

    private void OnTraceTick(object? sender, EventArgs e)
        => MainThread.BeginInvokeOnMainThread(UpdateTraceToolbarText);

    protected void ApplyPointerCursors()
    {
        // Applied to both the page content and the Shell title view, so icons injected into the
        // title view also get the cursor.
        PointerInteraction.ApplyClickableCursors(Content);
        PointerInteraction.ApplyClickableCursors(Shell.GetTitleView(this));
    }

    // Help toolbar items are shown only while help is available. Toggled in OnNavigatedTo so
    // availability is taken into account at the moment the user opens the page.
    private List<ToolbarItem>? _helpToolbarItems;

    /// <summary>
    /// Adds or removes the view model's help toolbar items according to AppShell.IsHelpAvailable;
    /// re-added items are appended, so they move to the end of ToolbarItems.
    /// </summary>
    private void SyncHelpToolbarItems()
    {
        if (BindingContext is not BaseViewModel viewModel)
            return;

        // Snapshot taken on the first call while all help items are still present, so items
        // removed later are not lost; an empty result is cached too, and such a page skips this
        // from then on.
        _helpToolbarItems ??= ToolbarItems.Where(t => t.Command == viewModel.HelpCommand).ToList();
        if (_helpToolbarItems.Count == 0)
            return;

        bool available = AppShell.IsHelpAvailable();
        foreach (ToolbarItem item in _helpToolbarItems)
        {
            bool present = ToolbarItems.Contains(item);
            if (available && !present)
                ToolbarItems.Add(item);
            else if (!available && present)
                ToolbarItems.Remove(item);
        }
    }

    /// <summary>
    /// Wires the shared logo swap used by the desktop title bars.
    /// </summary>
    protected static void AttachTitleLogoSwitch(VisualElement host, VisualElement full, VisualElement mark)
    {
        // Handler stays attached for the host's lifetime; a width of 0 or less (before layout) is
        // ignored.
        host.SizeChanged += (_, _) =>
        {
            double width = host.Width;
            if (width <= 0)
                return;

            const double titleLogoMinWidth = 140;
            // Example: width 120 is below 140, so the mark is shown and the full logo hidden;
            // width 300 reverses this.
            bool showMark = width < titleLogoMinWidth;
            // Returns early when the mark already has the wanted visibility, so ordinary resizes
            // write no properties.
            if (mark.IsVisible == showMark)
                return;

            mark.IsVisible = showMark;
            full.IsVisible = !showMark;
        };
    }

    /// <summary>
    /// Derived pages override this with false to suppress the menu icon even when the flyout is
    /// enabled.
    /// </summary>
    protected virtual bool ShowWindowsMenuButton => true;

    // Wired once from OnNavigatedTo; the button set built that first time is kept.
    private bool _windowsNavIconsDone;

    private void EnsureWindowsNavIcons()
    {
        if (_windowsNavIconsDone)
            return;
        // Flag set before any work, so a failure inside the try block is not retried on later
        // navigations.
        _windowsNavIconsDone = true;

        // Back arrow: only when the back button behavior is missing or visible and this page
        // is on the Shell navigation stack.
        BackButtonBehavior? backBehavior = Shell.GetBackButtonBehavior(this);
        // Example: a page pushed onto the Shell stack with no BackButtonBehavior gets the arrow;
        // one whose behavior sets IsVisible false, or that is not on the stack, does not.
        bool backArrow = (backBehavior is null || backBehavior.IsVisible)
            && Shell.Current?.Navigation?.NavigationStack is { } backStack
            && backStack.Any(page => ReferenceEquals(page, this));

        // Menu icon: only when the flyout is not disabled.
        bool flyoutOwned = ShowWindowsMenuButton && Shell.Current is not null
            && Shell.Current.FlyoutBehavior != FlyoutBehavior.Disabled;

        // When neither icon is needed the title view is left untouched, and since the flag is
        // already set, later navigations will not add icons either.
        if (!backArrow && !flyoutOwned)
            return;

        HorizontalStackLayout actions = new()
        {
            Spacing = 0,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center
        };

        if (backArrow)
            actions.Add(CreateNavIcon("arrow_back", AppResources.SignInBack,
                () => NavigationService?.GoBackAsync().SafeFireAndForget()));

        if (flyoutOwned)
            actions.Add(CreateNavIcon("menu", AppResources.TbMenu,
                () => { if (Shell.Current is { } shell) shell.FlyoutIsPresented = true; }));

        // Injecting into the existing title layout is preferred. When none exists build:
        //   [nav icons][title label]
        try
        {
            // Only a Layout title view can take extra children; any other title view falls to the
            // else branch and is replaced by the new grid.
            if (Shell.GetTitleView(this) is Layout titleView)
            {
                titleView.Add(actions);
                // In a Grid the icon group is placed in column 0; other layouts keep their own
                // ordering, with the icons appended last.
                if (titleView is Grid)
                    Grid.SetColumn(actions, 0);
            }
            else
            {
                Grid titleGrid = new();
                titleGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                titleGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

                Label titleLabel = new()
                {
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Colors.White,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // The binding source is the page itself, so the label follows later changes to
                // Title.
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title", source: this));

                titleGrid.Add(actions);
                titleGrid.Add(titleLabel);
                Grid.SetColumn(actions, 0);
                Grid.SetColumn(titleLabel, 1);

                Shell.SetTitleView(this, titleGrid);
            }
        }
        catch (Exception ex)
        {
            LogTools.LogError("EnsureWindowsNavIcons", $"Navigacne ikonky do navbaru sa nepodarilo pridat: {ex}", ex);
        }
    }

    /// <summary>
    /// Renders the glyph name as label text in the given icon font, with a 44x40 tap target, a
    /// tooltip and a tap recognizer that wraps the action in a Command.
    /// </summary>
    private static Label CreateNavIcon(string glyph, string toolTip, Action onTapped)
    {
        Label icon = new()
        {
            Text = glyph,
            FontFamily = "MSR",
            FontSize = 26,
            TextColor = Colors.White,
            WidthRequest = 44,
            HeightRequest = 40,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
        };
        ToolTipProperties.SetText(icon, toolTip);
        icon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(onTapped) });
        return icon;
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        // Unsubscribed before the base call so trace events stop updating a page that is no longer
        // shown.
        SubscribeTrace(false);
        base.OnNavigatedFrom(args);
        HandleNavigationEvent("OnNavigatedFrom");
    }

    protected override void OnNavigatingFrom(NavigatingFromEventArgs args)
    {
        base.OnNavigatingFrom(args);
        // The "OnNavigatingTo" key selects the view model's OnNavigatingTo in
        // HandleNavigationEvent; the args are not used by that method's switch.
        HandleNavigationEvent("OnNavigatingTo", args);
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the back press as handled, so hardware back does nothing while the
        // active tenant screen is locked.
        if (Settings.ActiveTenantScreenLocked)
            return true;

        return base.OnBackButtonPressed();
    }

    private void HandleNavigationEvent(
        string methodName,
        NavigatingFromEventArgs? args = null)
    {
        // Does nothing when the binding context is not an INavigationHandler or the method name
        // matches no case.
        if (BindingContext is INavigationHandler viewModel)
        {
            switch (methodName)
            {
                case "OnNavigatedTo" :
                    viewModel.OnNavigatedTo(ConsumeNavigationParameters());
                    break;    
                case "OnNavigatedFrom":
                    viewModel.OnNavigatedFrom(_emptyParams);
                    break;               
                case "OnNavigatingTo":
                    viewModel.OnNavigatingTo(_emptyParams);
                    break;               
            }
        }
    }

    /// <summary>
    /// Asks the view model whether navigation may proceed.
    /// </summary>
    /// <param name="parameters"></param>
    /// <returns>Return "true" when the BindingContext is not a navigation handler or allows the navigation.</returns>
    public bool CanNavigate(INavigationParameters parameters)
    {
        if (BindingContext is not INavigationHandler viewModel)
            return true;
       
        return viewModel.CanNavigate(parameters);
    }

    // IQueryAttributable (~ ApplyQueryAttributes(query) is called before OnNavigatedTo and in OnNavigatedTo can be consume
    // the stored parameters by using ConsumeNavigationParameters().
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // A null or empty query leaves earlier stored parameters untouched; a non-empty query
        // replaces them.
        if (query != null && query.Count > 0)
        {
            NavigationParameters navPars = new NavigationParameters();   
            navPars.FromParameters(query);
            navigationParameters = navPars;
        }
    }

    /// <summary>
    /// Moves keyboard focus to a named input.
    /// Works for <see cref="IFocusableInput"/> implementors and plain Entry controls.
    /// </summary>
    /// <returns>True when a control with such name exists and accepted the focus.</returns>
    private bool TryFocusInput(string name)
    {
        if (string.IsNullOrEmpty(name))
            return false;

        // FindByName looks the name up in the page's name scope, so only named elements are found.
        object? target = this.FindByName<object>(name);
        // The && chain skips Focus on disabled or read-only entries, and the result of Focus
        // decides the return value.
        return target switch
        {
            IFocusableInput focusable => focusable.FocusInput(),
            Entry entry => entry.IsEnabled && !entry.IsReadOnly && entry.Focus(),
            _ => false
        };
    }

    #region Message for the user

    public void DisplayMessage(object? sender, BaseViewModel.DisplayMessageArgs e)
    {
        TimeSpan? timeout = e.Timeout;
        // Defaults when no timeout is given: Warning 4s, other non-error types 2s; errors keep
        // null, so their inline label is never auto-hidden and the snackbar applies its own 4s
        // default.
        if (!timeout.HasValue && e.MessageType != TraceEventType.Error)
            timeout = TimeSpan.FromSeconds(e.MessageType == TraceEventType.Error ? 5 : e.MessageType == TraceEventType.Warning ? 4 : 2);

        // Runs entirely on the main thread; exceptions are logged by RunOnMainThreadAsync and
        // SafeFireAndForget rather than reaching the view model.
        RunOnMainThreadAsync(async () =>
        {
            // Messages without a key are not tied to any page control and show only the Snackbar.
            if (string.IsNullOrEmpty(e.Key))
            {
                await ShowSnackbar(e.Message, e.ActionButtonTitle, e.ActionButtonAction, timeout, e.MessageType);
                return;
            }

            // Stays null when the message is empty, so a keyed message without text only moves
            // focus.
            Label? label = null;
            if (!string.IsNullOrEmpty(e.Message))
            {
                // The page may have a label named after the key.
                label = this.FindByName<object>(e.Key) as Label;
                if (label == null)
                {
                    // Fall back to a "{Key}Msg" label.
                    label = this.FindByName<object>(e.Key + "Msg") as Label;
                }

                if (label != null)
                {
                    // Error and Warning get their own colours; every other message type shares the
                    // third.
                    label.TextColor = e.MessageType == TraceEventType.Error ? Color.FromArgb("#C62828") :
                                      e.MessageType == TraceEventType.Warning ? Color.FromArgb("#EF6C00") :
                                      Color.FromArgb("#2E7D32");
                    label.Text = e.Message;
                    label.IsVisible = true;
                }
            }

            // Focus placement: KeyFocus first, then "{Key}Ent", then the key itself.
            if (!TryFocusInput(e.KeyFocus) && !TryFocusInput(e.Key + "Ent"))
                TryFocusInput(e.Key);

            // The label is hidden later only when a timeout applies; errors without an explicit
            // timeout stay visible.
            if (timeout.HasValue && label != null)
                HideLabelAfterTimeout(label, timeout ?? TimeSpan.FromSeconds(5));

            if (!string.IsNullOrEmpty(e.Message))
            {
                // Show same message as Snackbar when there is no inline label.
                if (label == null || SnackbarEvenWithInlineLabel)
                    await ShowSnackbar(e.Message, e.ActionButtonTitle, e.ActionButtonAction, timeout, e.MessageType);
            }

        }, nameof(DisplayMessage)).SafeFireAndForget(ex => LogTools.LogError("DisplayMessage", $"Zobrazenie spravy zlyhalo: {ex}", ex));
    }

    /// <summary>
    /// Shows the message in snack bar.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="textActionButton"></param>
    /// <param name="actionButton"></param>
    /// <param name="timeout"></param>
    /// <param name="messageType">Sets the background color of the snack bar</param>
    public async Task ShowSnackbar(
        string message,
        string? textActionButton,
        Action? actionButton = null,
        TimeSpan? timeout = null,
        TraceEventType messageType = TraceEventType.Information)
    {       
        // Defaults here differ from DisplayMessage's: Error 4s, Warning 3s, others 2s.
        if (!timeout.HasValue)
            timeout = TimeSpan.FromSeconds(messageType == TraceEventType.Error ? 4 : messageType == TraceEventType.Warning ? 3 : 2);
        if (string.IsNullOrEmpty(textActionButton))
            textActionButton = "";

        // Match Label colors used above (#C62828 / #EF6C00 / #2E7D32).
        Color color = messageType == TraceEventType.Error ? Color.FromArgb("#C62828") :
                      messageType == TraceEventType.Warning ? Color.FromArgb("#EF6C00") :
                      Color.FromArgb("#2E7D32");

        // The await finishes once the overlay is set up, not when it is hidden.
        await MainThread.InvokeOnMainThreadAsync(() =>
            ShowInAppSnackbar(message, textActionButton!, actionButton, timeout.Value, color));
    }

    /// <summary>
    /// Override with true to show the snackbar even when an inline label displayed the message.
    /// </summary>
    protected virtual bool SnackbarEvenWithInlineLabel => false;

    private Grid? _snackbarHost;
    private Border? _snackbarView;
    private Label? _snackbarLabel;
    private Button? _snackbarActionButton;
    private Action? _snackbarActionCallback;
    /// <summary>
    /// Incremented on every show and hide; delayed hides and fade-outs act only if the number is
    /// unchanged. Example: A shows (1, 2s timer), B shows after 1s (2); A's timer sees 2, not 1,
    /// and does nothing.
    /// </summary>
    private int _snackbarSequence;

    /// <summary>
    /// In-app snackbar: the page content is wrapped in a Grid and an overlay Border is shown
    /// over the bottom area.
    /// </summary>
    private void ShowInAppSnackbar(string message, string textActionButton, Action? actionButton, TimeSpan timeout, Color background)
    {
        try
        {
            // A null host means the page has no content, and the message is dropped.
            Grid? host = EnsureSnackbarHost();
            if (host == null)
                return;

            Border view = EnsureSnackbarView(host);
            int sequence = ++_snackbarSequence;

            _snackbarLabel!.Text = message;
            view.BackgroundColor = background;

            // The action button appears only when both a callback and a non-blank title are given.
            bool hasAction = actionButton != null && !string.IsNullOrWhiteSpace(textActionButton);
            _snackbarActionCallback = hasAction ? actionButton : null;
            _snackbarActionButton!.Text = hasAction ? textActionButton! : string.Empty;
            _snackbarActionButton.IsVisible = hasAction;

            view.IsVisible = true;
            // Opacity reset before the fade, so replacing a visible snackbar fades in again from
            // zero.
            view.Opacity = 0;
            view.FadeTo(1, 120).SafeFireAndForget();
            _ = Dispatcher.DispatchDelayed(timeout, () =>
            {
                if (sequence == _snackbarSequence)
                    HideInAppSnackbar();
            });
        }
        catch (Exception ex)
        {
            LogTools.LogError("ShowInAppSnackbar", $"In-app snackbar sa nepodarilo zobrazit: {ex}", ex);
        }
    }

    private Grid? EnsureSnackbarHost()
    {
        // The cached host is reused only while it is still the page content; if Content was
        // replaced, every cached snackbar control is dropped and the new content is wrapped.
        if (_snackbarHost != null && ReferenceEquals(Content, _snackbarHost))
            return _snackbarHost;

        // Re-parent the current content into a new host grid.
        _snackbarHost = null;
        _snackbarView = null;
        _snackbarLabel = null;
        _snackbarActionButton = null;

        View? original = Content;
        if (original == null)
            return null;

        // The content is detached before being added to the grid, since a view can have only one
        // parent.
        Content = null;
        Grid host = new();
        host.Children.Add(original);
        Content = host;
        _snackbarHost = host;
        return host;
    }

    private Border EnsureSnackbarView(Grid host)
    {
        // Built once per host, since the cached view is cleared whenever a new host is created.
        if (_snackbarView != null)
            return _snackbarView;

        _snackbarLabel = new Label
        {
            TextColor = Colors.White,
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.WordWrap,
            VerticalOptions = LayoutOptions.Center
        };

        _snackbarActionButton = new Button
        {
            TextColor = Colors.White,
            BackgroundColor = Colors.Transparent,
            BorderWidth = 0,
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            Padding = new Thickness(12, 0),
            IsVisible = false
        };
        _snackbarActionButton.Clicked += OnSnackbarActionClicked;

        Grid content = new()
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 8,
            Padding = new Thickness(16, 12)
        };
        content.Add(_snackbarLabel);
        // The button goes in column 1, row 0, so the label takes the remaining width.
        content.Add(_snackbarActionButton, 1, 0);

        Border border = new()
        {
            Content = content,
            StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(8) },
            Margin = new Thickness(16, 0, 16, 16),
            MaximumWidthRequest = 800,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.End,
            IsVisible = false,
            Opacity = 0
        };

        TapGestureRecognizer recognizer = new();
        // Tapping anywhere on the snackbar dismisses it.
        recognizer.Tapped += (s, e) => HideInAppSnackbar();
        border.GestureRecognizers.Add(recognizer);

        _snackbarView = border;
        // Added after the original content in the same cell, so it is drawn above it at the
        // bottom.
        host.Children.Add(border);
        return border;
    }

    private void OnSnackbarActionClicked(object? sender, EventArgs e)
    {
        // The callback is captured before hiding, and its exceptions are logged so a failing
        // action cannot break the page.
        Action? callback = _snackbarActionCallback;
        HideInAppSnackbar();
        try { callback?.Invoke(); }
        catch (Exception ex) { LogTools.LogError("ShowInAppSnackbar", $"Akcia snackbaru zlyhala: {ex}", ex); }
    }

    private void HideInAppSnackbar()
    {
        Border? view = _snackbarView;
        if (view == null || !view.IsVisible)
            return;

        // Bumping the sequence cancels pending timers; a show during the fade bumps it again, so
        // the fade then leaves the view visible.
        int sequence = ++_snackbarSequence;
        FadeOutSnackbarAsync(view, sequence)
            .SafeFireAndForget(ex => LogTools.LogError("HideInAppSnackbar", $"Skrytie snackbaru zlyhalo: {ex}", ex));
    }

    private async Task FadeOutSnackbarAsync(Border view, int sequence)
    {
        await view.FadeTo(0, 120);
        if (sequence == _snackbarSequence)
            view.IsVisible = false;
    }

    /// <summary>
    /// Shows a snackbar on the page currently selected in <see cref="Shell"/>
    /// (or on the first window's page).
    /// </summary>
    internal static bool TryShowSnackbarOnCurrentPage(string message, TimeSpan? timeout = null,
        TraceEventType messageType = TraceEventType.Information)
    {
        try
        {
            // Tries the Shell's current page first, then the first window's root page; either must
            // derive from BaseContentPage. True means the snackbar was started, not that it
            // appeared.
            BaseContentPage? page = Shell.Current?.CurrentPage as BaseContentPage
                ?? Application.Current?.Windows?.FirstOrDefault()?.Page as BaseContentPage;
            if (page == null)
                return false;

            page.ShowSnackbar(message, null, null, timeout, messageType)
                .SafeFireAndForget(ex => LogTools.LogError("TryShowSnackbarOnCurrentPage", $"Snackbar zlyhal: {ex}", ex));
            return true;
        }
        catch (Exception ex)
        {
            LogTools.LogError("TryShowSnackbarOnCurrentPage", $"Snackbar sa nepodarilo zobrazit: {ex}", ex);
            return false;
        }
    }

    /// <summary>
    /// Runs detached from DisplayMessage; after the delay it hides the label if still visible, with
    /// main-thread errors logged by RunOnMainThreadAsync.
    /// </summary>
    private async void HideLabelAfterTimeout(Label lblMessage, TimeSpan timeout)
    {
        await Task.Delay(timeout);
        await RunOnMainThreadAsync(() =>
        {
            if (lblMessage.IsVisible)
                lblMessage.IsVisible = false;
        });
    }

    #endregion Message for the user

    #region BaseViewModel

    // NOTE: switching tabs makes the page appear /disappear again.
    // The handler is therefore added in OnAppearing and removed in OnDisappearing.

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is BaseViewModel viewModel)
            viewModel.DisplayMessage += DisplayMessage;
    }

    protected override void OnDisappearing()
    {
        // Detached before the base call, so no message is handled once the page is disappearing.
        if (BindingContext is BaseViewModel viewModel)
            viewModel.DisplayMessage -= DisplayMessage;
        base.OnDisappearing();
    }

    /// <summary>
    /// The caller attributes fill in the calling member, file and line for the log entry;
    /// exceptions from the action are logged, never rethrown, so awaiting this never fails.
    /// </summary>
    public async Task RunOnMainThreadAsync(Action action,  [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        // https://learn.microsoft.com/en-us/dotnet/csharp/asynchronous-programming/async-scenarios#exception-handling
        // Avoid using async void because its harder to catch exceptions

        try
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                action();
            });
        }
        catch (Exception ex)
        {
            LogTools.LogError("RunOnMainThreadAsync", $"Task exception. Caller: {caller} ({Path.GetFileName(file)}:{line}): {ex}", ex);
        }
    }

    /// <summary>
    /// This overload awaits the returned task on the main thread, so exceptions raised after awaits
    /// inside the lambda are also caught and logged; DisplayMessage uses it.
    /// </summary>
    public async Task RunOnMainThreadAsync(Func<Task> action, [CallerMemberName] string caller = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        try
        {
            await MainThread.InvokeOnMainThreadAsync(action);
        }
        catch (Exception ex)
        {
            LogTools.LogError("RunOnMainThreadAsync", $"Task exception. Caller: {caller} ({Path.GetFileName(file)}:{line}): {ex}", ex);
        }
    }

    #endregion // BaseViewModel
}
