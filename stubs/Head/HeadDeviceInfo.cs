// Stand-in for the Windows head's DeviceInfo: this machine's name, maker and OS version; the platform is reported as WinUI, whose part the head plays.
using Microsoft.Maui.Devices;

namespace Head
{
    public sealed class HeadDeviceInfo : IDeviceInfo
    {
        public string Model { get; } = Dmi("product_name") ?? "PC";
        public string Manufacturer { get; } = Dmi("sys_vendor") ?? "Unknown";
        public string Name => Environment.MachineName;
        public string VersionString => Version.ToString();
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => DevicePlatform.WinUI;
        public DeviceIdiom Idiom => DeviceIdiom.Desktop;
        public DeviceType DeviceType => Model.Contains("Virtual", StringComparison.OrdinalIgnoreCase) ? DeviceType.Virtual : DeviceType.Physical;

        static string Dmi(string field)
        {
            try
            {
                var text = File.ReadAllText("/sys/class/dmi/id/" + field).Trim();
                return text.Length > 0 ? text : null;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
