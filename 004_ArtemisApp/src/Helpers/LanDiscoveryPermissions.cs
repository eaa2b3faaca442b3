/*
 * Reports the nearby Wi-Fi permission as granted at once, with no prompt or check.
 */
using System.Threading.Tasks;

namespace Artemis.App.Helpers;

public static class LanDiscoveryPermissions
{
  private static readonly string TAG = "LanDiscoveryPermissions";

  public static Task<bool> EnsureNearbyWifiAsync() => Task.FromResult(true);
}
