/*
 * Maps a sync kind name to two things: a delegate that reloads that kind through
 * ISaleInitialService, and the Quartz job type that reloads it on schedule. Find is a lookup on
 * the kind name that ignores case.
 */
using System.Threading;
using System.Threading.Tasks;
using Artemis.Services;

namespace Artemis.App.Jobs;

internal static class SyncKindsCatalog
{
    internal sealed record SyncKindItem(
        string Kind,
        Func<ISaleInitialService, bool, CancellationToken, Task<bool>> Reload,
        Type ReloadJob);

    /// <summary>
    /// There are twelve entries, each with a distinct Kind. The flag is passed on only for users,
    /// groups, goods, joinedGoods and priceCampaigns; the other entries ignore it. Several kinds
    /// share a job type: groups, goods and joinedGoods all name ReloadGoodsSettings. deliveryRules
    /// uses the same reload call and job as globalSettings.
    /// </summary>
    internal static readonly IReadOnlyList<SyncKindItem> Items = new List<SyncKindItem>
    {
        new("globalSettings", (s, full, t) => s.ReloadGlobalSettingsFromServer(t),    typeof(Jobs.ReloadGlobalSettings)),
        new("deviceSettings", (s, full, t) => s.ReloadCurrentDeviceSettingsFromServer(t), typeof(Jobs.ReloadCurrentDeviceSettings)),
        new("devices",        (s, full, t) => s.ReloadDevicesFromServer(t),           typeof(Jobs.ReloadDevicesSettings)),
        new("rooms",          (s, full, t) => s.ReloadRoomSettingsFromServer(t),      typeof(Jobs.ReloadRoomSettings)),
        new("states",         (s, full, t) => s.ReloadStatesFromServer(t),            typeof(Jobs.ReloadStatesSettings)),
        new("users",          (s, full, t) => s.ReloadUsersFromServer(full, t),       typeof(Jobs.ReloadUsersSettings)),
        new("kinds",          (s, full, t) => s.ReloadKindsFromServer(t),             typeof(Jobs.ReloadKindsSettings)),
        new("groups",         (s, full, t) => s.ReloadChangedGoodsDataFromServer(full, t), typeof(Jobs.ReloadGoodsSettings)),
        new("goods",          (s, full, t) => s.ReloadChangedGoodsFromServer(full, t),     typeof(Jobs.ReloadGoodsSettings)),
        new("joinedGoods",    (s, full, t) => s.ReloadGoodsDataFromServer(full, t),        typeof(Jobs.ReloadGoodsSettings)),
        new("priceCampaigns", (s, full, t) => s.ReloadPriceCampaignsFromServer(full, t),   typeof(Jobs.ReloadPriceCampaignsSettings)),
        new("deliveryRules",  (s, full, t) => s.ReloadGlobalSettingsFromServer(t),    typeof(Jobs.ReloadGlobalSettings)),
    };

    internal static SyncKindItem? Find(string kind)
    {
        // A null, empty or blank kind returns null without a search.
        if (string.IsNullOrWhiteSpace(kind)) return null;
        // The match ignores case but not padding, so "USERS" finds the users entry while " users"
        // returns null.
        return Items.FirstOrDefault(i => string.Equals(i.Kind, kind, StringComparison.OrdinalIgnoreCase));
    }
}
