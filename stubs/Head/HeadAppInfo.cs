// Stand-in for the Windows head's AppInfo (unpackaged app): name and version read from the app's assembly.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;

namespace Head
{
    public sealed class HeadAppInfo : IAppInfo
    {
        readonly Assembly _app;

        public HeadAppInfo(Assembly app) => _app = app;

        public string PackageName => _app.GetName().Name;
        public string Name => _app.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? PackageName;
        public Version Version => _app.GetName().Version ?? new Version(1, 0);
        public string VersionString => _app.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? Version.ToString(3);
        public string BuildString => Math.Max(0, Version.Revision).ToString();
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

        /// <summary>
        /// Only writes a line to the console, unlike MAUI's AppInfo, which opens the app's settings
        /// page.
        /// </summary>
        public void ShowSettingsUI() => Console.WriteLine("[head] would open the app's settings");
    }
}
