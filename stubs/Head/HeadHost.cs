// Stand-in for the Windows platform head (MauiWinUIApplication and its window): starts the MAUI app, raises the window lifecycle, runs commands and quits.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;

namespace Head
{
    /// <summary>
    /// Unlike MauiWinUIApplication, no platform window exists: the window lifecycle events are
    /// raised by hand, and the window is created from an ActivationState that carries no launch
    /// arguments.
    /// </summary>
    public sealed class HeadHost
    {
        readonly UiLoop _loop;
        readonly string _dataFolder;
        readonly HeadDialogs _dialogs = new();
        Window _window;
        IServiceProvider _services;
        HeadScreen _screen;
        bool _ended;

        public HeadHost(UiLoop loop, string dataFolder)
        {
            _loop = loop;
            _dataFolder = dataFolder;
        }

        public int ExitCode { get; private set; }

        /// <summary>The dialogs the app has open.</summary>
        public HeadDialogs Dialogs => _dialogs;

        public void Start()
        {
            // A startup exception is printed and turned into exit code 1 with the loop stopped,
            // rather than propagating out of the head.
            try { StartApp(); }
            catch (Exception e)
            {
                Console.WriteLine("[head] the app failed to start: " + e);
                ExitCode = 1;
                _ended = true;
                _loop.Stop();
            }
        }

        void StartApp()
        {
            DispatcherProvider.SetCurrent(new HeadDispatcher(_loop));
            HeadEssentials.Install(_dataFolder, typeof(Artemis.App.MauiProgram).Assembly, () => _loop.IsUiThread, a => _loop.Post(a));

            var mauiApp = Artemis.App.MauiProgram.CreateMauiApp();
            var services = _services = mauiApp.Services;
            var app = (Application)services.GetRequiredService<IApplication>();

            var appContext = new MauiContext(services);
            InitializeScopedServices(appContext);
            var appHandler = new HeadApplicationHandler(Terminate);
            appHandler.SetMauiContext(appContext);
            app.Handler = appHandler;

            var scope = services.CreateScope();
            var windowContext = new MauiContext(new HeadServices(scope.ServiceProvider, _dialogs.Services()));
            InitializeScopedServices(windowContext);
            _window = (Window)((IApplication)app).CreateWindow(new ActivationState(windowContext));
            var windowHandler = new HeadWindowHandler();
            windowHandler.SetMauiContext(windowContext);
            _window.Handler = windowHandler;
            _screen = new HeadScreen(_window, _dialogs);

            HeadCloudSignIn.Restore(services, _dataFolder);
            // The Windows head raises these when its window first shows; Created is what runs Application.OnStart.
            ((IWindow)_window).Created();
            ((IWindow)_window).Activated();
            _ = _screen.CurrentPage;
        }

        static void InitializeScopedServices(IMauiContext context) =>
            typeof(MauiContext).Assembly.GetType("Microsoft.Maui.MauiContextExtensions")
                .GetMethod("InitializeScopedServices", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, new object[] { context });

        public void Render() => _screen?.Render();

        public void Command(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith('#') || _ended) return;
            Console.WriteLine("> " + line);
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var rest = words.Length > 1 ? words[1] : "";
            switch (words[0].ToLowerInvariant())
            {
                case "tap": _screen.Tap(rest); break;
                case "type":
                    var parts = rest.Split(' ', 2, StringSplitOptions.TrimEntries);
                    _screen.Type(parts[0], parts.Length > 1 ? parts[1] : "");
                    break;
                case "go": Go(rest); break;
                case "accept":
                case "cancel":
                    if (!_dialogs.Answer(words[0].ToLowerInvariant(), null)) Console.WriteLine("[head] no dialog is open");
                    break;
                case "cloud-signin": CloudSignIn(rest.Split(' ', 2, StringSplitOptions.TrimEntries)); break;
                case "close": Close(); break;
                case "quit": Quit(); break;
                default: Console.WriteLine("[head] commands: tap <x:Name or text>, type <x:Name> <text>, go <route>, accept, cancel, cloud-signin <login> <password>, close, quit"); break;
            }
        }

        async void Go(string route)
        {
            try { await Shell.Current.GoToAsync(route); }
            catch (Exception e) { Console.WriteLine("[head] go " + route + " failed: " + e.Message); }
        }

        async void CloudSignIn(string[] login)
        {
            try { await HeadCloudSignIn.SignInAsync(_services, _dataFolder, login[0], login.Length > 1 ? login[1] : ""); }
            catch (Exception e) { Console.WriteLine("[head] cloud-signin failed: " + e.Message); }
        }

        /// <summary>The window's X: the app's Closing handler may cancel it (hidden to the tray); else the app quits.</summary>
        void Close()
        {
            var appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(
                WinRT.Interop.WindowNative.GetWindowHandle(_window.Handler.PlatformView)));
            if (appWindow.RequestClose())
                Quit();
            else if (!appWindow.IsVisible)
                Console.WriteLine("[head] the window is hidden to the tray; quit ends the app");
        }

        public void EndOfInput()
        {
            if (!_ended) Quit();
        }

        /// <summary>Closes the app through its own close path, App.CloseApp(), which calls Application.Quit().</summary>
        void Quit()
        {
            try
            {
                typeof(Artemis.App.MauiProgram).Assembly.GetType("Artemis.App.App")
                    .GetMethod("CloseApp", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("[head] App.CloseApp failed: " + e.InnerException);
            }
            if (!_ended)
            {
                Console.WriteLine("[head] the app did not quit; closing its window");
                // Unlike a real app, whose process keeps running when its close path does not end
                // it, the host forces the window's teardown here and reports exit code 1.
                Terminate();
                ExitCode = 1;
            }
        }

        /// <summary>What the Windows head does on Application.Quit(): closes the window and ends the UI thread.</summary>
        void Terminate()
        {
            if (_ended) return;
            _ended = true;
            try
            {
                ((IWindow)_window).Deactivated();
                ((IWindow)_window).Destroying();
            }
            finally
            {
                _loop.Stop();
            }
        }
    }
}
