using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Artemis.Services;

namespace Artemis.App.Services;

/// <summary>
/// Client of a Sarah server's web API (the service that drives the venue's printers and fiscal devices).
/// </summary>
public class SarahWebApi
{
    internal static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>
    /// Lets the server at <paramref name="url"/> test each of its devices; one result per device.
    /// Throws when the server cannot be reached or gives no valid answer.
    /// </summary>
    public async Task<IReadOnlyList<DeviceTestItem>> TestDevicesAsync(string url, CancellationToken token = default)
        => await Http.GetFromJsonAsync<List<DeviceTestItem>>(url.TrimEnd('/') + "/api/devices/test", JsonOptions, token).ConfigureAwait(false)
           ?? new List<DeviceTestItem>();
}
