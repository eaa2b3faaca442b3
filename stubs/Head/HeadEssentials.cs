// Stand-in for the Windows head's Essentials set-up: puts this machine's implementations behind MAUI's static Essentials facades.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Head
{
    /// <summary>
    /// Unlike MAUI on Windows, MainThread here answers through the given delegates, so IsMainThread
    /// is whatever isMainThread reports and BeginInvokeOnMainThread posts through
    /// beginInvokeOnMainThread, not through a Windows dispatcher queue.
    /// </summary>
    public static class HeadEssentials
    {
        /// <summary>Installs the implementations; MAUI keeps their setters internal, so they are called by reflection.</summary>
        public static void Install(string dataFolder, Assembly app, Func<bool> isMainThread, Action<Action> beginInvokeOnMainThread)
        {
            Set(typeof(FileSystem), "SetCurrent", new HeadFileSystem(dataFolder));
            Set(typeof(Preferences), "SetDefault", new HeadPreferences(dataFolder));
            Set(typeof(Connectivity), "SetCurrent", new HeadConnectivity());
            Set(typeof(DeviceInfo), "SetCurrent", new HeadDeviceInfo());
            Set(typeof(AppInfo), "SetCurrent", new HeadAppInfo(app));
            Set(typeof(DeviceDisplay), "SetCurrent", new HeadDeviceDisplay());
            Set(typeof(Clipboard), "SetDefault", new HeadClipboard());
            Set(typeof(Launcher), "SetDefault", new HeadLauncher());
            Set(typeof(Browser), "SetDefault", new HeadBrowser());
            Set(typeof(Email), "SetDefault", new HeadEmail());
            Set(typeof(HapticFeedback), "SetDefault", new HeadHapticFeedback());
            Set(typeof(Flashlight), "SetDefault", new HeadFlashlight());
            Set(typeof(Share), "SetDefault", new HeadShare());
            Set(typeof(Map), "SetDefault", new HeadMap());
            Set(typeof(PhoneDialer), "SetDefault", new HeadPhoneDialer());
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, new object[] { isMainThread, beginInvokeOnMainThread });
        }

        static void Set(Type facade, string setter, object implementation) =>
            facade.GetMethod(setter, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, new[] { implementation });
    }
}
