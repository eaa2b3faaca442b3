// Stand-in for the full product's web sign-in of a cloud company (the web part Sarah.SignInOutpage that
// SignInPage.AddMyWebView hosts in a BlazorWebView; not in this checkout). Head command: cloud-signin <login> <password>.
// Through the app's own classes it leaves behind what the web sign-in does; the device token is kept in the data folder.
using System.Text.Json;
using Artemis.App;
using Artemis.App.Services;
using Artemis.App.ViewModels.Base;
using Artemis.Services;
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using Callisto.Api.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Head
{
    public static class HeadCloudSignIn
    {
        static string FilePath(string dataFolder) => Path.Combine(dataFolder, "cloud-signin.json");

        /// <summary>At a start the web part signs the device in again while its venue is active.</summary>
        public static void Restore(IServiceProvider services, string dataFolder)
        {
            if (!File.Exists(FilePath(dataFolder)))
                return;
            var credentials = JsonSerializer.Deserialize<CredentialsTokenBase>(File.ReadAllText(FilePath(dataFolder)));
            if (credentials.AppIdent == Settings.AppIdent && services.GetRequiredService<ITenantContext>().ActiveTenantId == credentials.AppIdent)
                UpdateCredentials(services, credentials);
        }

        /// <summary>
        /// A manager of the venue signs in on the cloud: the device is registered, the venue (its ident from
        /// the cloud) becomes the active cloud company with its users loaded, then the sign-in page shows.
        /// </summary>
        public static async Task SignInAsync(IServiceProvider services, string dataFolder, string login, string password)
        {
            var url = Settings.ServiceURL;
            var user = (await new ApiRequest(url).GetAccessTokenAsync(login, password)).Response;
            if (string.IsNullOrEmpty(user?.AccessToken))
            {
                Console.WriteLine("[cloud sign-in] wrong login or password");
                return;
            }
            var ident = (await new ApiRequest(url).GetVenueIdentAsync(user.AccessToken)).Response.AppIdent;
            var api = new ApiRequest(url, ident, Settings.DeviceID, Settings.DeviceName);
            var name = (await api.GetVenueInformationAsync(user.AccessToken)).Response?.Name;
            var device = (await api.RegisterDeviceAsync(user.AccessToken)).Response;

            var tenants = services.GetRequiredService<ITenantContext>();
            tenants.AddOrUpdate(new TenantProfile { TenantId = ident, DisplayName = name, Subdomain = ident, Type = TenantType.Cloud });
            tenants.SetActive(ident);
            Settings.AppIdent = ident;
            // The venue's services are set up and synced with the cloud (the local-tenant wizard sets both for a local one).
            Settings.ServicesIsInited = true;
            Settings.AllowCloudSync = true;
            var credentials = new CredentialsTokenBase { Guid = Settings.DeviceID, AppIdent = ident, AccessToken = device.AccessToken, TokenExpiration = device.TokenExpiration };
            File.WriteAllText(FilePath(dataFolder), JsonSerializer.Serialize(credentials));
            UpdateCredentials(services, credentials);
            await services.GetRequiredService<ISaleInitialService>().ReloadUsersFromServer(true, default);
            Console.WriteLine("[cloud sign-in] " + name + " (" + ident + ") is the active cloud company");

            // The web part sits on the sign-in page, which reads its tiles again once it is done.
            await services.GetRequiredService<INavigationService>().NavigateToAsync("//SignInPage");
            if (((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent().BindingContext is SignInViewModel signIn)
                await signIn.LoadUserTilesAsync();
        }

        // DeviceSettings (the app's IApiConfigBaseProvider) is internal to the app.
        static void UpdateCredentials(IServiceProvider services, CredentialsTokenBase credentials)
        {
            var provider = services.GetRequiredService<IApiConfigBaseProvider>();
            provider.GetType().GetMethod("UpdateCredentials").Invoke(provider, new object[] { credentials });
        }
    }
}
