/*
 * Sets up the Windows build of a .NET MAUI app. The constructor registers handler mapper tweaks
 * for switches, text inputs and the Blazor WebView, then applies the saved theme and culture
 * before any window exists. CreateWindow resolves the shell from dependency injection and keeps it
 * in the static Shell, which OnStart later uses for navigation; it also wires up the title bar,
 * saved window state, hiding to the tray and a desktop shortcut. Exit and restart share one
 * sequence (mark exit requested, save window state, flush logs), so the tray's close handler lets
 * the window really close.
 */
using Artemis.App.Helpers;
using Artemis.App.ModelsMessages;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using SQLite;
using Windows.ApplicationModel;
using Microsoft.UI.Xaml.Controls;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Platform;
using System.Diagnostics;

namespace Artemis.App
{
    public partial class App : Application
    {
        /// <summary>
        /// Backing fields for the lazily resolved static accessors ApiService and Services; each is
        /// filled from the service provider on first access and then reused.
        /// </summary>
        private static Services.ApiServices _apiServices;
        private static Helpers.IServiceState _services;

        // Uchovávame vytvorené okno
        public static AppShell Shell;

        /// <summary>
        /// Runs before CreateWindow, so the mapper entries below are in place before any control
        /// handler is created; AppendToMapping affects every later handler of that type across the
        /// app.
        /// </summary>
        public App(
            Artemis.App.Services.ApiServices apiServices,
            Microsoft.Extensions.Logging.ILoggerFactory loggerFactory
            )
        {
            InitializeComponent();

            ApiServices = apiServices;

            Resources.MergedDictionaries.Add(new Maui.Resources.Styles.Colors());
            Resources.MergedDictionaries.Add(new Maui.Resources.Styles.Styles());

            #region odstran minimalnu sirku od ms

            // WinUI's ToggleSwitch has a built-in minimum width; setting it to 0 lets a MAUI
            // Switch shrink to the size its layout gives it.
            Microsoft.Maui.Handlers.SwitchHandler.Mapper
            .AppendToMapping("WinUISwitchMinWidth", (handler, view) =>
            {
                if (handler.PlatformView is Microsoft.UI.Xaml.Controls.ToggleSwitch toggle)
                    toggle.MinWidth = 0;
            });

            #endregion

            #region Ram vstupu ako vo webe (pri kurzore oranzovy 255,165,73)

            // Entry and Editor both map to a WinUI TextBox, so the same border helper is attached
            // to both mappers under one key.
            Microsoft.Maui.Handlers.EntryHandler.Mapper
                .AppendToMapping("InputBorderLikeWeb", (handler, view) =>
                {
                    if (handler.PlatformView is Microsoft.UI.Xaml.Controls.TextBox textBox)
                        App.ApplyWebLikeInputBorder(textBox);
                });

            Microsoft.Maui.Handlers.EditorHandler.Mapper
                .AppendToMapping("InputBorderLikeWeb", (handler, view) =>
                {
                    if (handler.PlatformView is Microsoft.UI.Xaml.Controls.TextBox textBox)
                        App.ApplyWebLikeInputBorder(textBox);
                });

            #endregion

            #region Blazor + WebView2 sanity na Windows

            Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebViewHandler.BlazorWebViewMapper
                .AppendToMapping("BlazorHybridFix", (handler, view) =>
                {
                });

            #endregion

            #region Vypnutie autofillu/heslovej truhlice vo WebView2

            // Vypne automaticke vyplnanie formularov a ukladanie hesiel vo WebView2.
            Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebViewHandler.BlazorWebViewMapper
                .AppendToMapping("DisableWebViewAutofill", (handler, view) =>
                {
                    // The mapper can run before the native control exists; in that case there is
                    // nothing to configure.
                    var platformWebView = handler.PlatformView;
                    if (platformWebView == null)
                        return;

                    // CoreWebView2 stays null until WebView2 finishes its async initialization, so
                    // the settings are applied now if it is ready, or else from the
                    // CoreWebView2Initialized event.
                    var core = platformWebView.CoreWebView2;
                    if (core != null)
                    {
                        DisableWebViewAutofill(core);
                        return;
                    }

                    platformWebView.CoreWebView2Initialized += (sender, e) =>
                    {
                        if (sender?.CoreWebView2 != null)
                        {
                            DisableWebViewAutofill(sender.CoreWebView2);
                        }
                    };
                });

            #endregion

            // Stored preference 1 gives Light, 2 gives Dark, and any other value, for example 0,
            // follows the system theme; the saved culture is then pushed through ICultureTool when
            // that service is registered.
            UserAppTheme = Settings.AppThemePreference switch
            {
                1 => AppTheme.Light,
                2 => AppTheme.Dark,
                _ => AppTheme.Unspecified
            };
            // The language saved by the setup (or the settings) holds from the start.
            AppServices.GetService<Artemis.Services.ICultureTool>()?.SetCultureInfo(Settings.CultureInfo);
        }

        /// <summary>
        /// Any exception from the WebView2 settings is logged as a warning and swallowed, so a
        /// failing WebView cannot break the handler mapping.
        /// </summary>
        private static void DisableWebViewAutofill(Microsoft.Web.WebView2.Core.CoreWebView2 core)
        {
            try
            {
                core.Settings.IsGeneralAutofillEnabled = false;
                core.Settings.IsPasswordAutosaveEnabled = false;
            }
            catch (Exception ex)
            {
                Log?.LogWarning(ex, "Vypnutie autofillu vo WebView2 zlyhalo.");
            }
        }

        /// <summary>
        /// Nahradi systemovy ram vstupu za ram rovnaky ako na web klientovi:
        /// sivy, pri kurzore oranzovy (255,165,73); odtien sa riadi aktualnou temou.
        /// </summary>
        private static void ApplyWebLikeInputBorder(TextBox textBox)
        {
            // WinUI's TextBox template reads these keys from the control's own Resources for its
            // normal, pointer-over, focused and disabled visual states; a brush stored here
            // overrides the theme brush for that one TextBox only.
            void SetBrush(string key, global::Windows.UI.Color color)
                => textBox.Resources[key] = new Microsoft.UI.Xaml.Media.SolidColorBrush(color);

            try
            {
                // The theme is read once, when the handler maps the control: light theme gives a
                // dark grey border (110,110,110), any other theme a light grey one (172,172,172).
                bool light = Application.Current?.RequestedTheme == AppTheme.Light;
                var border = light ? global::Windows.UI.Color.FromArgb(255, 110, 110, 110) : global::Windows.UI.Color.FromArgb(255, 172, 172, 172);
                var borderHover = global::Windows.UI.Color.FromArgb(255, 255, 165, 73);
                // Focus uses the hover orange (255,165,73) in light theme and a darker orange
                // (193,95,46) otherwise; the focused thickness of 2 makes focus stand out beyond
                // the colour alone.
                var borderFocus = light ? borderHover : global::Windows.UI.Color.FromArgb(255, 193, 95, 46);

                SetBrush("TextControlBorderBrush", border);
                SetBrush("TextControlBorderBrushPointerOver", borderHover);
                SetBrush("TextControlBorderBrushFocused", borderFocus);
                SetBrush("TextControlBorderBrushDisabled", border);

                textBox.Resources["TextControlBorderThemeThickness"] = new Microsoft.UI.Xaml.Thickness(1);
                textBox.Resources["TextControlBorderThemeThicknessFocused"] = new Microsoft.UI.Xaml.Thickness(2);

                // The direct properties are set as well as the resources, so the border looks
                // right even before a visual state change makes the template read the resource
                // keys.
                textBox.BorderThickness = new Microsoft.UI.Xaml.Thickness(1);
                textBox.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(border);
                textBox.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(6);
            }
            catch (Exception ex)
            {
                Log?.LogWarning(ex, "Nastavenie ramceka vstupneho pola zlyhalo.");
            }
        }

        public Services.ApiServices ApiServices { get; private set; }
        /// <summary>
        /// Static accessors for code without an App instance; the first call needs
        /// AppServices.ServiceProvider to be built, and GetRequiredService throws if the type is
        /// not registered.
        /// </summary>
        internal static Services.ApiServices ApiService => _apiServices ?? (_apiServices = AppServices.ServiceProvider.GetRequiredService<Services.ApiServices>());
        internal static IServiceState Services => _services ?? (_services = AppServices.ServiceProvider.GetRequiredService<IServiceState>());
        public static ILogger Log => LogTools.Log;

        // Sluzbu SyncJob spusti, len ak databaza nevyzaduje migraciu.
        internal static async Task StartSyncJobServiceIfDbReadyAsync()
        {
            try
            {
                // If the sale service or its DataProvider is not available, the migration check is
                // skipped and the job is started anyway.
                var saleInitialService = AppServices.ServiceProvider?.GetService<Artemis.Services.ISaleInitialService>();
                if (saleInitialService?.DataProvider != null
                    && await saleInitialService.DataProvider.IsMigrationDatabaseRequired().ConfigureAwait(false))
                {
                    Log?.LogInformation("SyncJob sluzba sa nestartuje - caka sa na upgrade DB.");
                    return;
                }

                // ConfigureAwait(false) may leave the method on a worker thread, so reading and
                // changing the service state is sent back to the main thread; the job is started
                // only when its state is Stoped, so repeated calls do not start it twice.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (Services.SyncJobServiceState() == ServiceStateEnum.Stoped)
                        Services.SyncJobServiceAction(ServiceAction.Start);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log?.LogError(ex, "Start SyncJob sluzby zlyhal.");
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            Trace.WriteLine("*****App Started*****");
            // BootTenantId is fixed here, at startup; RequiresRestartToActivate compares later
            // tenant switches against it.
            BootTenantId = AppServices.ServiceProvider?.GetService<Artemis.Services.ITenantContext>()?.ActiveTenantId;

            AppServices.ServiceProvider?.GetService<Artemis.Services.IAnalyticsService>()?.TrackUsage("app.start");
            CrashReporter.SendPendingInBackground();

            // LAN discovery mode is applied only when the service exists and reports that mode;
            // the returned task is not awaited, so OnStart carries on at once.
            var sarahLanDiscoveryService = AppServices.ServiceProvider?.GetService<Artemis.Services.ISarahLanDiscovery>();
            if (sarahLanDiscoveryService != null
                && sarahLanDiscoveryService.IsLanDiscoveryMode)
            {
                sarahLanDiscoveryService.ApplyModeChangeAsync();
            }

            // Not awaited: OnStart must not wait for the database check, and the method logs its
            // own failures. The wizard is shown when setup never completed or the tenant list is
            // empty; if ITenantContext is missing, null == 0 is false, and if Shell is still null
            // the navigation is skipped.
            _ = StartSyncJobServiceIfDbReadyAsync();

            // Until a venue is set up, or once the last one is deleted, the first page is the local-tenant wizard.
            if (!Settings.ServicesIsInited || AppServices.GetService<Artemis.Services.ITenantContext>()?.Tenants.Count == 0)
                _ = Shell?.GoToAsync(nameof(Views.Setup.SetupInitDbWizardPage));

        }

        protected override void OnResume()
        {
            base.OnResume();

            Trace.WriteLine("*****App Resumed*****");

            // Subscribers registered with WeakReferenceMessenger get AppResumedMessage; any
            // exception from the LAN refresh goes to GlobalSarah.HandleException instead of
            // leaving OnResume.
            WeakReferenceMessenger.Default.Send(new AppResumedMessage());
            try { Sarah.GlobalSarah.RequestLanDiscoveryRefresh(); } catch (Exception ex) { Sarah.GlobalSarah.HandleException(ex); }
        }

        protected override void OnSleep()
        {
            base.OnSleep();

            Trace.WriteLine("*****App Backgrounded*****");
        }

        internal static void CloseApp()
        {
            // Marking the exit first matters: the window Closing handler in CreateWindow otherwise
            // cancels the close and hides the window to the tray, and Quit would never end the
            // app.
            Artemis.App.Platforms.Windows.Helpers.TrayIconHost.MarkExitRequested();
            Artemis.App.Platforms.Windows.Helpers.WindowStateHelper.Save();
            LogTools.CloseAndFlushLogs();
            Current?.Quit();
        }

        /// <summary>
        /// Tenant prihlaseneho pouzivatela.
        /// </summary>
        internal static string LoggedInTenantId { get; set; }

        /// <summary>
        /// Tenant, s ktorym bola aplikacia spustena.
        /// </summary>
        internal static string BootTenantId { get; set; }

        /// <summary>
        /// Returns false when no boot tenant was recorded. The comparison ignores case, so "Shop1"
        /// against a boot tenant of "SHOP1" needs no restart, while "Shop2" does.
        /// </summary>
        internal static bool RequiresRestartToActivate(string targetTenantId)
        {
            if (string.IsNullOrEmpty(BootTenantId))
                return false;

            return !string.Equals(targetTenantId, BootTenantId, StringComparison.InvariantCultureIgnoreCase);
        }

        internal static Task<bool> RestartAppAsync()
        {

            LogTools.AppendRawLog($"RestartApp: ziadost o restart aplikacie (mainThread={MainThread.IsMainThread}).");
            // The restart is marshalled to the main thread because it quits the app and touches
            // window state; callers may be on any thread.
            return MainThread.InvokeOnMainThreadAsync(RestartAppCore);
        }

        // Restart = upratany odchod (tray/okno/log), potom AppInstance.Restart; ak zlyha,
        // spusti sa nova instancia a tento proces sa ukonci.
        // true = nova instancia spustena a tato konci; false = appka ostava bezat.
        private static bool RestartAppCore()
        {
            // Same order as CloseApp: exit is flagged so the tray handler won't cancel the close,
            // window state is saved and logs are flushed, all before the process may end.
            Artemis.App.Platforms.Windows.Helpers.TrayIconHost.MarkExitRequested();
            Artemis.App.Platforms.Windows.Helpers.WindowStateHelper.Save();
            LogTools.CloseAndFlushLogs();

            try
            {
                LogTools.AppendRawLog("RestartApp (Windows): skusam AppInstance.Restart...");
                // When AppInstance.Restart succeeds it ends this process and does not return;
                // reaching the next line means it failed, and the returned reason is logged.
                var reason = Microsoft.Windows.AppLifecycle.AppInstance.Restart("--allow-multi-instance");
                LogTools.AppendRawLog($"RestartApp (Windows): AppInstance.Restart zlyhal (reason={reason}) - fallback na spustenie novej instancie.");
            }
            catch (Exception ex)
            {
                LogTools.AppendRawLog("RestartApp (Windows): AppInstance.Restart hodil vynimku - fallback na spustenie novej instancie. " + ex);
            }

            // A fallback launch that succeeds makes this process quit and then call
            // Environment.Exit(0), so the return true after it is reached only if Exit does not
            // end the process.
            if (TryStartNewWindowsInstance())
            {
                LogTools.AppendRawLog("RestartApp (Windows): nova instancia spustena, ukoncujem tento proces.");
                try { Current?.Quit(); }
                catch (Exception ex) { LogTools.AppendRawLog("RestartApp (Windows): Quit() zlyhal. " + ex); }
                Environment.Exit(0);
                return true;
            }

            LogTools.AppendRawLog("RestartApp (Windows): spustenie novej instancie zlyhalo - appka ostava bezat.");
            return false;
        }

        private static bool TryStartNewWindowsInstance()
        {
            try
            {
                // Package.Current throws when the process runs without package identity, which the
                // catch logs before falling back to launching the executable path.
                var familyName = Package.Current?.Id?.FamilyName;
                if (!string.IsNullOrEmpty(familyName))
                {
                    // explorer.exe opens the shell:AppsFolder entry built from the package family
                    // name and the application id App, which starts the packaged app the same way
                    // the Start menu does.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                        "explorer.exe",
                        $"shell:AppsFolder\\{familyName}!App")
                    {
                        UseShellExecute = true
                    });
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogTools.AppendRawLog("RestartApp (Windows): spustenie cez AUMID neprebehlo (pravdepodobne unpackaged beh). " + ex.Message);
            }

            try
            {
                // Second attempt, for unpackaged runs: start the current executable directly; if
                // the path is empty or the start throws, the method returns false and the app
                // keeps running.
                var processPath = Environment.ProcessPath;
                if (!string.IsNullOrEmpty(processPath))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(processPath)
                    {
                        UseShellExecute = true
                    });
                    return true;
                }

                LogTools.AppendRawLog("RestartApp (Windows): Environment.ProcessPath je prazdny.");
            }
            catch (Exception ex)
            {
                LogTools.AppendRawLog("RestartApp (Windows): spustenie procesu zlyhalo. " + ex);
            }

            return false;
        }

        /// <summary>
        /// The shell is taken from the activation state's services, or else from the handler's
        /// MauiContext; GetRequiredService throws if AppShell is not registered. The result is also
        /// stored in the static Shell used by OnStart.
        /// </summary>
        protected override Window CreateWindow(IActivationState activationState)
        {
            // Bezpečné získanie služby AppShell
            Shell = activationState?.Context?.Services.GetRequiredService<AppShell>()
                     ?? this.Handler?.MauiContext?.Services.GetRequiredService<AppShell>();

            var window = new Microsoft.Maui.Controls.Window(Shell);

            // Vlastny title bar a pamatanie velkosti/polohy okna medzi spusteniami.
            Artemis.App.Platforms.Windows.Helpers.WindowTitleBarHelper.Attach(window);
            // The native AppWindow exists only after the window's handler is created, so state
            // tracking, the close interception and the tray are set up in Created rather than
            // here.
            window.Created += (s, e) =>
            {
                Artemis.App.Platforms.Windows.Helpers.WindowStateHelper.Attach(window);

                // X skryje okno do trayu, kym nebol vyziadany koniec aplikacie.
                var winUiWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(window.Handler.PlatformView)));
                // Cancelling Closing turns the X button into hide-to-tray; only after
                // MarkExitRequested (set by CloseApp and restart) is the close allowed.
                winUiWindow.Closing += (ws, we) =>
                {
                    if (!Artemis.App.Platforms.Windows.Helpers.TrayIconHost.ExitRequested)
                    {
                        we.Cancel = true;
                        Artemis.App.Platforms.Windows.Helpers.TrayIconHost.HideToTray();
                    }
                };

                // The tray is initialized after the Closing handler is attached, and the
                // StartMinimizedToTray flag decides whether the window starts hidden; the desktop
                // shortcut call runs next on every window creation, and its helper's name says it
                // creates the shortcut only once.
                Artemis.App.Platforms.Windows.Helpers.TrayIconHost.Initialize(window, Artemis.App.WinUI.App.StartMinimizedToTray);

                Artemis.App.Platforms.Windows.Helpers.DesktopShortcutHelper.EnsureCreatedOnce();
            };

            return window;
        }
    }
}
