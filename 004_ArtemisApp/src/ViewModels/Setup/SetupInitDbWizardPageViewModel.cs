/*
 * Collects company, address, VAT and admin-account details for creating a local venue database,
 * and offers option lists for country, VAT status and venue kind that the constructor fills and
 * preselects. The selection setters raise change notifications for the dependent visibility and
 * label properties, so the form shows only the fields the current choices require.
 * CreateLocalTenant checks the input, stops the sync job, clears device credentials and passes
 * built options to an ILocalTenantInitializer resolved from a fresh scope. On success it saves
 * settings and offers registration, then either restarts the app or signs the admin in and
 * navigates home, with IsBusy disabling the UI throughout.
 */
using System.Collections.ObjectModel;
using Artemis.App.Helpers;
using Artemis.App.Properties;
using Artemis.Services;
using Artemis.Shared.Api;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Artemis.App.ViewModels.Setup
{
    public partial class SetupInitDbWizardPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Backs IsBusy; while it is true, IsUIEnabled and CanCreateSampleGoods both read false.
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// Records whether unticking CreateSampleCategories switched CreateSampleGoods off, so
        /// ticking categories again restores goods only in that case.
        /// </summary>
        private bool _goodsClearedByCategories;

        /// <summary>
        /// Null until InitWizard, run from the constructor, picks a default in each list.
        /// </summary>
        private LocalWizardOption _selectedLocalCountry;
        private LocalWizardOption _selectedLocalVatPayer;
        private LocalWizardOption _selectedLocalVenueKind;

        public override string HelpKeyRef => Artemis.Services.HelpKeys.ForSlug("setup-initdb");

        /// <summary>
        /// InitWizard fills these lists; the rest of the class tests the option Key against the
        /// literals "sk"/"cz", "notpayer"/"payer" and "store"/"restaurant".
        /// </summary>
        public ObservableCollection<LocalWizardOption> LocalCountries { get; } = new ObservableCollection<LocalWizardOption>();
        public ObservableCollection<LocalWizardOption> LocalVatPayers { get; } = new ObservableCollection<LocalWizardOption>();
        public ObservableCollection<LocalWizardOption> LocalVenueKinds { get; } = new ObservableCollection<LocalWizardOption>();

        public SetupInitDbWizardPageViewModel()
        {
            Title = AppResources.SignInLocalWizardTitle;
            // Running this in the constructor also fires the SelectedLocalCountry setter, which
            // copies the default country's title into the empty LocalAddressState.
            InitWizard();
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // IsUIEnabled and CanCreateSampleGoods are computed from IsBusy and raise nothing
                // on their own, so they are notified here.
                SetProperty(ref _isBusy, value);
                OnPropertyChanged(nameof(IsUIEnabled));
                OnPropertyChanged(nameof(CanCreateSampleGoods));
            }
        }

        public bool IsUIEnabled => !IsBusy;

        private string _wizardError = string.Empty;
        public string WizardError
        {
            get => _wizardError;
            set => SetProperty(ref _wizardError, value);
        }

        private string _localTenantName = string.Empty;
        public string LocalTenantName
        {
            get => _localTenantName;
            set => SetProperty(ref _localTenantName, value);
        }

        private string _localCompanyName = string.Empty;
        public string LocalCompanyName
        {
            get => _localCompanyName;
            set => SetProperty(ref _localCompanyName, value);
        }

        /// <summary>
        /// Trimmed at creation, and it must then be exactly eight digits.
        /// </summary>
        private string _localIco = string.Empty;
        public string LocalIco
        {
            get => _localIco;
            set => SetProperty(ref _localIco, value);
        }

        /// <summary>
        /// Required, and sent, only when the selected country key is not "cz".
        /// </summary>
        private string _localDic = string.Empty;
        public string LocalDic
        {
            get => _localDic;
            set => SetProperty(ref _localDic, value);
        }

        /// <summary>
        /// Required, and sent, only when the VAT payer option is selected.
        /// </summary>
        private string _localIcDph = string.Empty;
        public string LocalIcDph
        {
            get => _localIcDph;
            set => SetProperty(ref _localIcDph, value);
        }

        private string _localStreet = string.Empty;
        public string LocalStreet
        {
            get => _localStreet;
            set => SetProperty(ref _localStreet, value);
        }

        private string _localCity = string.Empty;
        public string LocalCity
        {
            get => _localCity;
            set => SetProperty(ref _localCity, value);
        }

        private string _localPsc = string.Empty;
        public string LocalPsc
        {
            get => _localPsc;
            set => SetProperty(ref _localPsc, value);
        }

        /// <summary>
        /// Follows the selected country's title until the user enters something else.
        /// </summary>
        private string _localAddressState = string.Empty;
        public string LocalAddressState
        {
            get => _localAddressState;
            set => SetProperty(ref _localAddressState, value);
        }

        private bool _createSampleCategories = true;
        public bool CreateSampleCategories
        {
            get => _createSampleCategories;
            set
            {
                // SetProperty returns false when the value is unchanged, so the goods coupling
                // below runs only on a real change.
                if (!SetProperty(ref _createSampleCategories, value))
                {
                    return;
                }

                // Example: with goods ticked, unticking categories sets the flag true and goods
                // false, and ticking categories again clears the flag and sets goods true. If
                // goods was already off, the flag stays false and goods stays off.
                if (!value)
                {
                    _goodsClearedByCategories = CreateSampleGoods;
                    CreateSampleGoods = false;
                }
                else if (_goodsClearedByCategories)
                {
                    _goodsClearedByCategories = false;
                    CreateSampleGoods = true;
                }

                OnPropertyChanged(nameof(CanCreateSampleGoods));
            }
        }

        private bool _createSampleGoods = true;
        public bool CreateSampleGoods
        {
            get => _createSampleGoods;
            set => SetProperty(ref _createSampleGoods, value);
        }

        /// <summary>
        /// The goods checkbox is enabled only when categories are on and no creation is running;
        /// creation also ANDs the two flags.
        /// </summary>
        public bool CanCreateSampleGoods => CreateSampleCategories && IsUIEnabled;

        private bool _createSampleRooms = true;
        public bool CreateSampleRooms
        {
            get => _createSampleRooms;
            set => SetProperty(ref _createSampleRooms, value);
        }

        /// <summary>
        /// Only the restaurant kind shows the rooms option; for any other kind the options send
        /// CreateSampleRooms as true regardless of this checkbox.
        /// </summary>
        public bool ShowSampleRooms => SelectedLocalVenueKind?.Key == "restaurant";

        /// <summary>
        /// Defaults to "admin", and is trimmed and lowercased both at creation and at sign-in.
        /// </summary>
        private string _localAdminLogin = "admin";
        public string LocalAdminLogin
        {
            get => _localAdminLogin;
            set => SetProperty(ref _localAdminLogin, value);
        }

        private string _localAdminPassword = string.Empty;
        public string LocalAdminPassword
        {
            get => _localAdminPassword;
            set => SetProperty(ref _localAdminPassword, value);
        }

        /// <summary>
        /// Optional; a blank value is sent as null.
        /// </summary>
        private string _localAdminPin = string.Empty;
        public string LocalAdminPin
        {
            get => _localAdminPin;
            set => SetProperty(ref _localAdminPin, value);
        }

        public LocalWizardOption SelectedLocalCountry
        {
            get => _selectedLocalCountry;
            set
            {
                // Captured before SetProperty overwrites it, so the address-state check below can
                // compare against the old country's title.
                var previous = _selectedLocalCountry;
                if (!SetProperty(ref _selectedLocalCountry, value))
                {
                    return;
                }

                OnPropertyChanged(nameof(ShowDic));
                OnPropertyChanged(nameof(ShowIcDph));
                OnPropertyChanged(nameof(VatNumberLabel));

                // The state follows the country only while it is blank or still equals the
                // previous country's title; a state the user typed survives a country change.
                if (string.IsNullOrWhiteSpace(LocalAddressState) || LocalAddressState == previous?.Title)
                {
                    LocalAddressState = value?.Title ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// True for every key other than "cz", and also when nothing is selected.
        /// </summary>
        public bool ShowDic => SelectedLocalCountry?.Key != "cz";
        public bool ShowIcDph => SelectedLocalVatPayer?.Key == "payer";
        public string VatNumberLabel => SelectedLocalCountry?.Key == "cz" ? AppResources.SignInLocalDic : AppResources.SignInLocalIcDph;

        /// <summary>
        /// Notifies ShowIcDph even when the value is unchanged.
        /// </summary>
        public LocalWizardOption SelectedLocalVatPayer
        {
            get => _selectedLocalVatPayer;
            set
            {
                SetProperty(ref _selectedLocalVatPayer, value);
                OnPropertyChanged(nameof(ShowIcDph));
            }
        }

        /// <summary>
        /// Notifies ShowSampleRooms, which depends on the restaurant key.
        /// </summary>
        public LocalWizardOption SelectedLocalVenueKind
        {
            get => _selectedLocalVenueKind;
            set
            {
                SetProperty(ref _selectedLocalVenueKind, value);
                OnPropertyChanged(nameof(ShowSampleRooms));
            }
        }

        /// <summary>
        /// Each list is cleared and then filled in a fixed order, because the defaults are picked
        /// by index.
        /// </summary>
        private void InitWizard()
        {
            LocalCountries.Clear();
            LocalCountries.Add(new LocalWizardOption("sk", AppResources.SignInLocalCountrySk));
            LocalCountries.Add(new LocalWizardOption("cz", AppResources.SignInLocalCountryCz));
            // Example: culture "sk-SK" gives index 0 (the "sk" option); "en-US" or any other
            // culture gives index 1 (the "cz" option).
            var defaultLegislative = Settings.CultureInfo.StartsWith("sk", StringComparison.InvariantCultureIgnoreCase) ? 0 : 1;
            SelectedLocalCountry = LocalCountries[defaultLegislative];

            LocalVatPayers.Clear();
            LocalVatPayers.Add(new LocalWizardOption("notpayer", AppResources.SignInLocalVatNotPayer));
            LocalVatPayers.Add(new LocalWizardOption("payer", AppResources.SignInLocalVatPayer));
            SelectedLocalVatPayer = LocalVatPayers[0];

            LocalVenueKinds.Clear();
            LocalVenueKinds.Add(new LocalWizardOption("store", AppResources.SignInLocalKindStore));
            LocalVenueKinds.Add(new LocalWizardOption("restaurant", AppResources.SignInLocalKindRestaurant));
            SelectedLocalVenueKind = LocalVenueKinds[0];
        }

        /// <summary>
        /// Returns to the sign-in route without saving anything.
        /// </summary>
        [RelayCommand]
        private async Task Cancel()
        {
            await NavigationService.NavigateToAsync("//SignInPage");
        }

        [RelayCommand]
        private async Task CreateLocalTenant()
        {
            WizardError = string.Empty;

            // The trimmed value is what gets checked and also what is sent.
            var ico = LocalIco?.Trim() ?? string.Empty;
            // These mirror ShowDic and ShowIcDph, so only visible fields are required.
            var requiresDic = SelectedLocalCountry?.Key != "cz";
            var isVatPayer = SelectedLocalVatPayer?.Key == "payer";
            var requiresIcDph = isVatPayer;

            // Every shown field except the PIN is required.
            if (string.IsNullOrWhiteSpace(LocalTenantName) ||
                string.IsNullOrWhiteSpace(LocalCompanyName) ||
                string.IsNullOrWhiteSpace(ico) ||
                (requiresDic && string.IsNullOrWhiteSpace(LocalDic)) ||
                (requiresIcDph && string.IsNullOrWhiteSpace(LocalIcDph)) ||
                string.IsNullOrWhiteSpace(LocalStreet) ||
                string.IsNullOrWhiteSpace(LocalCity) ||
                string.IsNullOrWhiteSpace(LocalPsc) ||
                string.IsNullOrWhiteSpace(LocalAddressState) ||
                string.IsNullOrWhiteSpace(LocalAdminLogin) ||
                string.IsNullOrWhiteSpace(LocalAdminPassword))
            {
                WizardError = AppResources.SignInLocalFillRequired;
                return;
            }

            // Example: " 12345678 " trims to a valid value, while "1234567" or "1234567A" is
            // rejected.
            if (ico.Length != 8 || !ico.All(char.IsDigit))
            {
                WizardError = AppResources.SignInLocalIcoInvalid;
                return;
            }

            // When a tenant is already booted, the user must agree to a restart first; declining
            // returns before IsBusy is set or anything is stopped.
            if (!string.IsNullOrEmpty(App.BootTenantId))
            {
                if (!await Shell.Current.DisplayAlert(
                    AppResources.TenantSwitchRestartTitle,
                    AppResources.TenantSwitchRestartConfirm,
                    AppResources.TenantSwitchRestartBtn,
                    AppResources.Cancel))
                {
                    return;
                }
            }

            try
            {
                // Set inside the try so the finally clears it on every exit, early returns
                // included.
                IsBusy = true;

                // The sync job is stopped before the new database is created and is started again
                // after a successful sign-in.
                if (Services?.SyncJobServiceState() == ServiceStateEnum.Started)
                {
                    Services.SyncJobServiceAction(ServiceAction.Stop);
                }

                AuthService?.ConfigDeviceAuth?.ClearCredentials();

                // The scope is disposed when the try block exits. The initializer is null when
                // there is no provider or the service is not registered.
                using var scope = AppServices.ServiceProvider?.CreateScope();
                var initializer = scope?.ServiceProvider.GetService<ILocalTenantInitializer>();
                if (initializer == null)
                {
                    WizardError = AppResources.SignInLocalCreateFailed;
                    return;
                }

                // The "cz" key maps to 1 and everything else to 0, the reverse of the list index
                // used by InitWizard.
                var legislative = SelectedLocalCountry?.Key == "cz" ? 1 : 0;

                // DIC and IC DPH are blanked when not required, so values typed while those fields
                // were visible are not sent.
                var createOptions = new LocalTenantCreateOptions
                {
                    DisplayName = LocalTenantName.Trim(),
                    CompanyName = LocalCompanyName.Trim(),
                    Ico = ico,
                    Dic = requiresDic ? (LocalDic?.Trim() ?? string.Empty) : string.Empty,
                    IcDph = requiresIcDph ? (LocalIcDph?.Trim() ?? string.Empty) : string.Empty,
                    IsVatPayer = isVatPayer,
                    Legislative = legislative,
                    AdminLogin = LocalAdminLogin.Trim().ToLower(),
                    AdminPassword = LocalAdminPassword.Trim(),
                    AdminPin = string.IsNullOrWhiteSpace(LocalAdminPin) ? null : LocalAdminPin.Trim(),
                    VenueKind = SelectedLocalVenueKind?.Key == "restaurant" ? TenantVenueKind.Restaurant : TenantVenueKind.Store,
                    Street = LocalStreet.Trim(),
                    City = LocalCity.Trim(),
                    Psc = LocalPsc.Trim(),
                    State = LocalAddressState.Trim(),
                    CreateSampleCategories = CreateSampleCategories,
                    CreateSampleGoods = CreateSampleCategories && CreateSampleGoods,
                    CreateSampleRooms = !ShowSampleRooms || CreateSampleRooms
                };
                // An English culture is kept; otherwise legislative 1 gives "cs" and 0 gives "sk".
                // Example: "de-DE" with "cz" selected gives "cs" and a language change, while
                // "en-GB" gives "en" and no change.
                var tenantLanguage = Settings.CultureInfo.StartsWith("en", StringComparison.InvariantCultureIgnoreCase) ? "en"
                    : createOptions.Legislative == 1 ? "cs" : "sk";
                var languageChanged = !Settings.CultureInfo.StartsWith(tenantLanguage, StringComparison.InvariantCultureIgnoreCase);
                if (languageChanged)
                {
                    // The culture is applied before the initializer runs, but Settings.CultureInfo
                    // is stored only after creation succeeds.
                    CultureTool?.SetCultureInfo(tenantLanguage);
                }

                var result = await initializer.CreateLocalTenantAsync(createOptions);

                // A null result leaves every setting untouched.
                if (result == null)
                {
                    WizardError = AppResources.SignInLocalCreateFailed;
                    return;
                }

                // Saved only after success: services are marked initialised, cloud sync is turned
                // off, and the legislation and language are stored.
                Settings.ServicesIsInited = true;
                Settings.AllowCloudSync = false;
                Settings.Legislation = createOptions.Legislative;
                Settings.CultureInfo = tenantLanguage;
                if (languageChanged)
                {
                    App.Shell?.UpdateMenuUI();
                }

                // Called before the branch below, so the offer appears on both the restart path
                // and the sign-in path.
                await OfferPostInstallRegistration();

                // On the restart path the secrets are cleared and the method returns without
                // signing in, whether or not the restart succeeds.
                if (App.RequiresRestartToActivate(result.TenantId))
                {
                    LocalAdminPassword = string.Empty;
                    LocalAdminPin = string.Empty;
                    await Shell.Current.DisplayAlert(
                        AppResources.TenantSwitchRestartTitle,
                        AppResources.TenantSwitchRestartNowMsg,
                        AppResources.DialogOK);
                    if (!await App.RestartAppAsync())
                    {
                        await Shell.Current.DisplayAlert(
                            AppResources.TenantSwitchRestartTitle,
                            AppResources.TenantSwitchRestartFailedMsg,
                            AppResources.DialogOK);
                    }
                    return;
                }

                // GetRequiredService throws when the service is missing, and the catch block below
                // handles it; localAuth is null only when there is no provider.
                using var loginScope = AppServices.ServiceProvider?.CreateScope();
                var localAuth = loginScope?.ServiceProvider.GetRequiredService<ILocalAuthService>();
                if (localAuth == null ||
                    !await LocalTenantAuthHelper.SignInToLocalTenantAsync(
                        localAuth,
                        PersonService,
                        TenantContext,
                        LocalAdminLogin.Trim().ToLower(),
                        LocalAdminPassword.Trim(),
                        result))
                {
                    WizardError = AppResources.SignInLocalCreateFailed;
                    return;
                }

                // The password and PIN are cleared only after sign-in succeeds; on failure they
                // stay so the user can retry.
                LocalAdminPassword = string.Empty;
                LocalAdminPin = string.Empty;
                // The service stopped above starts again on the new venue's database.
                await App.StartSyncJobServiceIfDbReadyAsync();
                await NavigationService.NavigateToAsync("//HomePage");
            }
            catch (Exception ex)
            {
                App.Log?.LogError(ex, "Create local tenant fail.");
                // Example: a message "A" with an inner message "B" becomes "A -> B" after the
                // generic failure text.
                var detail = ex.InnerException != null ? $"{ex.Message} -> {ex.InnerException.Message}" : ex.Message;
                WizardError = AppResources.SignInLocalCreateFailed + " " + detail;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The registration flag is reset first and set true only when the user chooses to register
        /// now and the URL open reports success. Exceptions are logged and swallowed so that tenant
        /// creation still goes on.
        /// </summary>
        private async Task OfferPostInstallRegistration()
        {
            try
            {
                Settings.PostInstallRegistrationDone = false;
                var registerNow = await Shell.Current.DisplayAlert(
                    AppResources.SignInLocalRegisterTitle,
                    AppResources.SignInLocalRegisterMsg,
                    AppResources.SignInLocalRegisterNow,
                    AppResources.SignInLocalRegisterLater);

                if (registerNow)
                {
                    registerNow = await WebUrl.OpenURL(WebUrl.GetURL(WebUrl.PostInstallKeyRef));
                }

                if (registerNow)
                {
                    Settings.PostInstallRegistrationDone = true;
                }
            }
            catch (Exception ex)
            {
                App.Log?.LogError(ex, "Post install registration offer fail.");
            }
        }
    }

    /// <summary>
    /// Pairs a key, which the view model compares, with a title for display.
    /// </summary>
    public class LocalWizardOption
    {
        public string Key { get; }
        public string Title { get; }

        public LocalWizardOption(string key, string title)
        {
            Key = key;
            Title = title;
        }

        /// <summary>
        /// Returning Title lets controls that render items with ToString show the readable title.
        /// </summary>
        public override string ToString() => Title;
    }
}
