using Microsoft.Extensions.DependencyInjection;

namespace Artemis.App.Helpers;

/// <summary>
/// Skladá segmenty identity klienta na serveri — rovnako pre primárnu (<c>X-Client-*</c>) aj zrkadlovú hlavičku (ticket #4227/#4194).
/// Segment <c>app</c> berieme z <c>DeviceInfo.Current.Platform</c> (<c>win</c>/<c>andr</c>); ostatné platformy zatiaľ nepodporujeme.
/// </summary>
internal static class AppIdentitySegments
{
    /// <summary>Segment <c>venue</c>: <c>rest</c> ak mňáme reštaurák, inak <c>store</c>. Zdroj: <c>IArtemisDataProvider.GetApplicationSettings().IsRestaurant</c>.</summary>
    public static async Task<string> GetVenueAsync()
    {
        // The scope is disposed when the method ends. A null provider gives a null scope and ends
        // in the exception.
        using var scope = AppServices.ServiceProvider?.CreateScope();
        var dataProvider = scope?.ServiceProvider.GetService<Artemis.Data.IArtemisDataProvider>()
            ?? throw new InvalidOperationException("IArtemisDataProvider nie je k dispozicii");

        var settings = await dataProvider.GetApplicationSettings().ConfigureAwait(false);
        return settings.IsRestaurant ? "rest" : "store";
    }

    /// <summary>Segment <c>edition</c>: <c>full</c> ak sme na serveri <c>ITenantContext.IsActiveTenantLocal == false</c>; inak <c>lite</c>.</summary>
    public static string GetEdition()
    {
        var tenantContext = AppServices.ServiceProvider?.GetService<Artemis.Services.ITenantContext>()
            ?? throw new InvalidOperationException("ITenantContext nie je k dispozicii");
        // A local tenant gives "lite" and any other tenant gives "full".
        return tenantContext.IsActiveTenantLocal ? "lite" : "full";
    }

    /// <summary>Segment <c>app</c>: <c>win</c>/<c>andr</c> z <c>DeviceInfo.Current.Platform</c>; inak null.</summary>
    public static string GetPlatform()
    {
        var platform = Microsoft.Maui.Devices.DeviceInfo.Current.Platform;
        if (platform == Microsoft.Maui.Devices.DevicePlatform.WinUI)
            return "win";
        if (platform == Microsoft.Maui.Devices.DevicePlatform.Android)
            return "andr";
        // Platforms other than WinUI and Android get no segment, so callers must handle null.
        return null;
    }

    /// <summary>
    /// Only 1 maps to "cz". Every other value, including 0, maps to "sk".
    /// </summary>
    public static string GetLegislation() => Settings.Legislation == 1 ? "cz" : "sk";
}
