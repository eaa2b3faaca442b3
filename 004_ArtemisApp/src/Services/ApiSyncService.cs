/*
 * Each public call builds a JSON body, hands it to PostAsync and reads the answer object: lists
 * come from its Items array, single values from named fields. PostAsync adds the device access
 * token to every body and runs the blocking Callisto request on a thread-pool task. It turns an
 * offline answer or a refusal into exceptions, so callers only ever receive an answer whose
 * Success field was true.
 */
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using Callisto.Api.Core;
using Newtonsoft.Json.Linq;

namespace Artemis.App.Services;

/// <summary>
/// The cloud's sync calls through Callisto's ApiRequest: JSON bodies with the device token, to the
/// service URL of the settings.
/// </summary>
internal class ApiSyncService : IApiSyncService
{
    /// <summary>
    /// The only call that turns failures into a result: transport and refusal errors give false,
    /// while other exceptions, such as cancellation, still propagate.
    /// </summary>
    public async Task<bool> ReportSyncStatusToServerAsync(SyncStatusReport report, CancellationToken token)
    {
        try
        {
            await PostAsync("/api/Sync/Status", new JObject { ["report"] = JObject.FromObject(report) }, token).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>
    /// Only four fields of the item are sent, named after the item's own properties through the
    /// anonymous type.
    /// </summary>
    public Task SendOutboxItemAsync(SyncOutboxItem item, CancellationToken token) =>
        PostAsync("/api/Sync/Outbox", JObject.FromObject(new { item.EntityType, item.EntityGuid, item.Payload, item.CreatedTicks }), token);

    public async Task<List<ArtOrderState>> GetOrderStatesAsync(CancellationToken token) =>
        (await PostAsync("/api/Sync/States", new JObject(), token).ConfigureAwait(false))["Items"].ToObject<List<ArtOrderState>>();

    public async Task<List<User>> GetUsersAsync(bool useIntegrationUserGuid, CancellationToken token) =>
        (await PostAsync("/api/Sync/Users", new JObject { ["integration_guid"] = useIntegrationUserGuid }, token).ConfigureAwait(false))["Items"].ToObject<List<User>>();

    public async Task<HybridOrdersSettings> GetHybridOrdersSettingsAsync(CancellationToken token) =>
        (await PostAsync("/api/Hybrid/Settings", new JObject(), token).ConfigureAwait(false)).ToObject<HybridOrdersSettings>();

    public async Task<(List<ArtOrder> Orders, DateTime ServerTimeUtc)> GetHybridOrdersAsync(DateTime sinceUtc, CancellationToken token)
    {
        // The cloud's clock comes back in ServerTime alongside the orders; sinceUtc is sent as a
        // JSON date.
        var answer = await PostAsync("/api/Hybrid/Orders", new JObject { ["since"] = sinceUtc }, token).ConfigureAwait(false);
        return (answer["Items"].ToObject<List<ArtOrder>>(), answer.Value<DateTime>("ServerTime"));
    }

    public async Task<int> TouchHybridLocksAsync(CancellationToken token) =>
        (await PostAsync("/api/Hybrid/Locks/Touch", new JObject(), token).ConfigureAwait(false)).Value<int>("Count");

    /// <summary>No answer throws HttpRequestException; a refusal InvalidOperationException with the cloud's message.</summary>
    private static async Task<JObject> PostAsync(string path, JObject body, CancellationToken token)
    {
        // Writes the token into the caller's JObject, so the body passed in is changed.
        body["access_token"] = ApiServices.TokenDevice;
        var request = new ApiRequest(Settings.ServiceURL, Settings.AppIdent, Settings.DeviceID);
        // The token only cancels before the task starts; once the request is running, cancelling
        // does not stop it and the await waits for its end.
        var response = await Task.Run(() => request.CreateCustomApiRequest<JObject>(path, ApiRequest.HttpMethod.POST, body.ToString(), "application/json"), token).ConfigureAwait(false);
        if (response.IsOffline)
            throw new HttpRequestException(response.Message);
        // A failed HTTP status, a missing Response, a missing Success field or Success false all
        // count as a refusal, because null != true. The cloud's Message is preferred over the
        // transport's.
        if (!response.IsSuccessStatusCode || response.Response?.Value<bool>("Success") != true)
            throw new InvalidOperationException(response.Response?.Value<string>("Message") ?? response.Message);
        return response.Response;
    }
}
