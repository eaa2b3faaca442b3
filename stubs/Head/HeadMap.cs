// Stand-in for the Windows head's Map: prints the place the map app would open.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;

namespace Head
{
    /// <summary>
    /// Never launches a map app and only prints the place; unlike MAUI, TryOpenAsync always returns
    /// true, and NavigationMode is ignored.
    /// </summary>
    public sealed class HeadMap : IMap
    {
        public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) => Open(FormattableString.Invariant($"{latitude},{longitude}"), options);

        public Task OpenAsync(Placemark placemark, MapLaunchOptions options) =>
            Open(string.Join(", ", new[] { placemark.Thoroughfare, placemark.PostalCode, placemark.Locality }.Where(p => !string.IsNullOrEmpty(p))), options);

        public async Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            await OpenAsync(latitude, longitude, options);
            return true;
        }

        public async Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            await OpenAsync(placemark, options);
            return true;
        }

        static Task Open(string place, MapLaunchOptions options)
        {
            Console.WriteLine($"[map] would open {place}" + (string.IsNullOrEmpty(options?.Name) ? "" : $" \"{options.Name}\""));
            return Task.CompletedTask;
        }
    }
}
