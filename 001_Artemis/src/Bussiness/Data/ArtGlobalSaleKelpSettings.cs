/*
 * Exposes the sale module's global configuration as typed properties, read from a string-to-string
 * dictionary in the Kelp part of a SaleGlobalSettings object. The constructor first switches that
 * dictionary to case-insensitive keys, so every later lookup ignores key casing. Each property
 * reads its value on every access through GetGlobalSetting or GetGlobalSettingValue and converts
 * it with extension methods such as ToBool, ToInt, ToDecimal or ToDateTime, giving its own default
 * when the key is missing or blank. A few properties also depend on the country legislative type
 * or on per-POS settings, and a few depend on one another.
 */
using Artemis.Shared;
using Artemis.Shared.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using Tools;
using Tools.Data;

namespace Artemis.Bussiness.Data
{
    /// <summary>
    /// Nothing is cached, so a change to the underlying dictionary shows up on the next property
    /// read.
    /// </summary>
    public class ArtGlobalSaleKelpSettings
    {
        /// <summary>
        /// Kept as given and never replaced; every property reaches the Kelp dictionary, the
        /// legislative type or the POS settings through it.
        /// </summary>
        private readonly SaleGlobalSettings _settings;
        /// <summary>
        /// Evaluated on each access; when KelpSettings is null a new empty GlobalSaleKelpSettings
        /// is created each time, so lookups then fall through to their defaults.
        /// </summary>
        private GlobalSaleKelpSettings _kelpSettings => _settings.KelpSettings ?? new GlobalSaleKelpSettings();

        /// <summary>
        /// Normalization runs here, once, and changes the passed settings object itself, so other
        /// holders of the same object also see the case-insensitive dictionary.
        /// </summary>
        public ArtGlobalSaleKelpSettings(SaleGlobalSettings settings)
        {
			_settings = settings;
            NormalizeSettingsKeys(settings?.KelpSettings);
        }

        /// <summary>
        /// Replaces the Settings dictionary with a copy that uses StringComparer.OrdinalIgnoreCase,
        /// so a key stored as "nastav.historia" is found by a lookup for "Nastav.Historia".
        /// </summary>
        private static void NormalizeSettingsKeys(GlobalSaleKelpSettings kelpSettings)
        {
            Dictionary<string, string> settings = kelpSettings?.Settings;
            // Returns early when there is no dictionary or it already uses the OrdinalIgnoreCase
            // instance; any other comparer, including another ignore-case one, still leads to a
            // copy.
            if ((settings == null) || (settings.Comparer == StringComparer.OrdinalIgnoreCase))
            {
                return;
            }

            // The Dictionary copy constructor throws ArgumentException if two keys differ only in
            // casing, for example "Nastav.Historia" and "NASTAV.HISTORIA".
            kelpSettings.Settings = new Dictionary<string, string>(settings, StringComparer.OrdinalIgnoreCase);
        }

        public string DefaultUnitSign =>
            _kelpSettings.DefaultUnitSign;

        public string HalfQuantityItemPrefix =>
            _kelpSettings.HalfQuantityItemPrefix;

        public bool IsHalfQuantityElabled =>
            _kelpSettings.IsHalfQuantityElabled;

        /// <summary>
        /// Returns the live dictionary, after normalization, rather than a copy, so callers can
        /// change the values that every other property reads.
        /// </summary>
        public Dictionary<string, string> Settings =>
            _kelpSettings.Settings;

        /// <summary>
        /// Blank values become null in GetGlobalSettingValue before the ToDateTime conversion runs.
        /// </summary>
        public DateTime? VatPayerChageDate => GetGlobalSettingValue("Nastav.PlatcaDPHDatum").ToDateTime();
        public DateTime? LastVatChangeDate => GetGlobalSettingValue("Nastav.PlatcaDPHZmenaDatum").ToDateTime();

        #region Paper

        #region Page items

        public bool PermissionPaperDefineAddresCataloquePrice1 => GetGlobalSettingValue("Predaj.Cena1_Adresa").ToBool(false);
        public bool PermissionPaperDefineAddresCataloquePrice2 => GetGlobalSettingValue("Predaj.Cena2_Adresa").ToBool(false);
        public bool PermissionPaperDefineAddresCataloquePrice3 => GetGlobalSettingValue("Predaj.Cena3_Adresa").ToBool(false);
        public bool PermissionPaperDefineAddresGlobal => GetGlobalSettingValue("Nastav.Predaj.Adresa").ToBool(false);

        public bool RegisterGoodsContainerAccount =>
            GetGlobalSettingValue("Nastav.Doklady.lZapisKontKart").ToBool(false);
        /// <summary>
        /// The 5 appears both as the ToDecimal argument and in GetValueOrDefault, so a null result
        /// from ToDecimal also gives 5; the same pairing is used by the other int and decimal
        /// properties with defaults.
        /// </summary>
        public decimal PaperItemMinMargin => GetGlobalSettingValue("Nastav.Predaj.nMinPer").ToDecimal(5).GetValueOrDefault(5);
        public decimal PaperItemMaxDiscount => GetGlobalSettingValue("Nastav.Predaj.nMaxZlavaCelkovaPolozka").ToDecimal(100).GetValueOrDefault(100);

        public bool LockedDatabase =>
            GetGlobalSettingValue("Nastav.ClosedDBC").ToBool(false);

        public bool LogHistory =>
            GetGlobalSettingValue("Nastav.Historia").ToBool(true);

        public bool AllowGoodsZeroPrice =>
            GetGlobalSettingValue("Nastav.ZapisCenaNula").ToBool(true);

        public bool RegisterGoodsRecyclingFee =>
            GetGlobalSettingValue("Nastav.Karty.Recyklacny").ToBool(true);

        public bool RegisterCompanyKredit =>
            GetGlobalSettingValue("Nastav.ZapisKreditEvid").ToBool(false);

        public bool RegisterCompanyDueDataState =>
            GetGlobalSettingValue("Nastav.ZapisSplatEvid").ToBool(false);

        public bool RegisterCompanyFinanceAccount =>
            GetGlobalSettingValue("Nastav.VlastUcty").ToBool(false);

        /// <summary>
        /// The stored value goes through ToInt with -1 as its argument, and GetValueOrDefault(-1)
        /// turns any null result from ToInt into -1 as well.
        /// </summary>
        public int ControlCompanyIdentificationCardExpiration =>
            GetGlobalSettingValue("Nastav.VerKartaExpPredaj").ToInt(-1).GetValueOrDefault(-1);

        public bool PermissionChangePaperItemCataloquePriceNo =>
            GetGlobalSettingValue("Nastav.Doklady.HladinyMenPoPol").ToBool(true);

        public bool PaperNegativeAndPositiveItemsMix =>
            GetGlobalSettingValue("Nastav.Rest.RozneMnPolozky").ToBool(true);

        /// <summary>
        /// An explicit stored value decides the result; when the key is unset, both legislative
        /// branches set false, so the result is false.
        /// </summary>
        public bool PaperKreditMixItems
        {
            get
            {
                bool? mixItems = GetGlobalSettingValue("Nastav.Doklady.KreditMixPolozky").ToBool();
                if (!mixItems.HasValue)
                {
                    if (_settings.Legislative.GetLegislative() == CountryLegislativeType.SK)
                         mixItems = false;
                    else mixItems = false;
                }
                return mixItems.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Reads PaperVoucherItemsEvidenceAsCredit first; that property is true when its key is
        /// unset, so with no keys configured this one returns false without reading its own key.
        /// </summary>
        public bool PaperVoucherMixItems
        {
            get
            {
                if (PaperVoucherItemsEvidenceAsCredit)
                    return false;

                bool? mixItems = GetGlobalSettingValue("Nastav.Doklady.VUPMixPolozky").ToBool();
                if (!mixItems.HasValue)
                {
                    if (_settings.Legislative.GetLegislative() == CountryLegislativeType.SK)
                         mixItems = false;
                    else mixItems = false;
                }
                return mixItems.GetValueOrDefault();
            }
        }

        /// <summary>
        /// With the key unset, SK legislation gives false and any other legislation gives true.
        /// </summary>
        public bool PaperOneTimeVoucherMixItems
        {
            get
            {
                bool? mixItems = GetGlobalSettingValue("Nastav.Doklady.JUPMixPolozky").ToBool();
                if (!mixItems.HasValue)
                {
                    if (_settings.Legislative.GetLegislative() == CountryLegislativeType.SK)
                         mixItems = false;
                    else mixItems = true;
                }
                return mixItems.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Returns 1 when the key is unset and the legislation is SK; for other legislations an
        /// unset key stays null.
        /// </summary>
        public int? PaperOneTimeVoucherMaximumPerPaper
        {
            get
            {
                int? maxPerPaper = GetGlobalSettingValue("Nastav.Doklady.JUPMaxPolozky").ToInt();
                if ((!maxPerPaper.HasValue) && (_settings.Legislative.GetLegislative() == CountryLegislativeType.SK))
                    maxPerPaper = 1;

                return maxPerPaper;
            }
        }

        /// <summary>
        /// An unset key gives true under every legislative branch, and GetValueOrDefault(true)
        /// gives the same.
        /// </summary>
        public bool PaperVoucherItemsEvidenceAsCredit
        {
            get
            {
                bool? asCredit = GetGlobalSettingValue("Nastav.Doklady.VUPEvidKred").ToBool();
                if (!asCredit.HasValue)
                {
                    if ((_settings.Legislative.GetLegislative() == CountryLegislativeType.SK))
                         asCredit = true;
                    else asCredit = true;
                }
                return asCredit.GetValueOrDefault(true);
            }
        }

        #endregion Page items

        #endregion Paper

        #region POS Setting

        public bool POSApplyDiscountOnAllPaperItems =>
            GetGlobalSettingValue("Nastav.Predaj.POSZlavaVsetkyPolozky").ToBool(true);

        public bool POSCombineItems =>
            GetGlobalSettingValue("Nastav.Rest.KumulPolozky").ToBool(true);

        public int POSOrderType =>
            GetGlobalSettingValue("Nastav.Rest.KartySposobRadenie").ToInt(1).GetValueOrDefault(1);

        public bool? POSPrintCustomerBonovackaInt =>
            GetGlobalSettingValue("Nastav.Rest.BonovackaZakaznik").ToBool();

        public int? POSPrintCustomerBonovackaTypeInt =>
            GetGlobalSettingValue("Nastav.Rest.BonovackaZakaznikType").ToInt();

        /// <summary>
        /// When POSSettings exists and yields a value, that value is used; otherwise the global key
        /// is read, with false if it is also unset.
        /// </summary>
        public bool POSPrintCustomerBonovacka => _settings.POSSettings?.PrintCustomerBonovacka ?? POSPrintCustomerBonovackaInt.GetValueOrDefault();

        public bool PrintPaperAfterClosePostponePaper => _settings.POSSettings?.PrintPaperAfterClosePostponePaper ?? false;

        /// <summary>
        /// Same precedence as POSPrintCustomerBonovacka, with 1 as the last fallback; the integer
        /// is cast to the enum without a range check, so an unknown number gives an undefined enum
        /// value.
        /// </summary>
        public POSCustomerBonovackaPrintType POSPrintCustomerBonovackaType => (POSCustomerBonovackaPrintType)(_settings.POSSettings?.PrintCustomerBonovackaType ?? POSPrintCustomerBonovackaTypeInt.GetValueOrDefault(1));

        public bool POSAutoReserveQuantity => GetGlobalSettingValue("Nastav.Odbyt.lPOSRezOdbPolozky").ToBool(false);

        public int POSDefaultTablePlaces => GetGlobalSettingValue("Nastav.Rest.StolPocetMiest").ToInt(6).GetValueOrDefault(6);
        public int POSShowGoodsPricesInGroups => GetGlobalSettingValue("Nastav.Rest.POSModZozKartyCena").ToInt(6).GetValueOrDefault(6);
        public bool POSGoodsFontBold => GetGlobalSettingValue("Nastav.Rest.KartyFontBold").ToBool(false);
        public int? POSGoodsFontColor => GetGlobalSettingValue("Nastav.Rest.POSKartaFontColor").ToInt();
        public int? POSGoodsBackColor => GetGlobalSettingValue("Nastav.Rest.POSKartaFontBackColor").ToInt();
        /// <summary>
        /// GetValueOrDefault() without an argument gives 0 when ToInt yields null.
        /// </summary>
        public int POSShowGoodsMode => GetGlobalSettingValue("Nastav.Rest.ModObrazkyTovar").ToInt(0).GetValueOrDefault();
        public bool POSCategoFontBold => GetGlobalSettingValue("Nastav.Rest.KategoFontBold").ToBool(false);
        public int? POSCategoFontColor => GetGlobalSettingValue("Nastav.Rest.POSKategoFontColor").ToInt();
        public int? POSCategoBackColor => GetGlobalSettingValue("Nastav.Rest.POSKategoFontBackColor").ToInt();
        public bool POSGoodsUseFirstImage => GetGlobalSettingValue("Nastav.Rest.PouziObrazkyHl").ToBool(true);
        public bool POSResizePOSPrimaryImage => GetGlobalSettingValue("Nastav.Rest.ZmensiObrazkyPOS").ToBool(true);
        public int POSPrimaryImgMaxWidth => GetGlobalSettingValue("Nastav.Rest.ObrazkyPOSMaxW").ToInt(96).GetValueOrDefault(96);
        public int POSPrimaryImgMaxHeight => GetGlobalSettingValue("Nastav.Rest.ObrazkyPOSMaxH").ToInt(96).GetValueOrDefault(96);
        /// <summary>
        /// Uses GetGlobalSetting, so a missing key reaches ToStringOrDefault as string.Empty and a
        /// whitespace value is passed on unchanged.
        /// </summary>
        public string POSResizePosPrimaryIdent => GetGlobalSetting("Nastav.Rest.ObrazkyPOSIdent").ToStringOrDefault("Pos");

        #endregion POSSetting

        #region POS Day report

        public bool AutoPluReportAfterDayReport => GetGlobalSettingValue("Nastav.Rest.AutoUzavierkaPLU").ToBool(false);

        public bool AutoFiskalReportAfterDayReport => GetGlobalSettingValue("Nastav.Rest.AutoUzavierkaFiskal").ToBool(true);

        #endregion POS Day report

        #region POS Public user account

        public bool DiscountVoucherAsDiscount => GetGlobalSettingValue("Nastav.OnLine.ZlavovyKuponAkoZlava").ToBool(true);

        public bool OwnAccountPaymentDiscount => GetGlobalSettingValue("Nastav.OnLine.VlUcetPlatidloZlava").ToBool(false);

        public bool OwnAccountDisablePublicAccountPostpone => GetGlobalSettingValue("Nastav.OnLine.VlUcetVerejnyNieOdl").ToBool(true);

        public bool OwnAccountChangeKreditVatForCharge => GetGlobalSettingValue("Nastav.OnLine.VlUcetZmenDphPreCerpanie").ToBool(false);

        /// <summary>
        /// Always the inverse of OwnAccountPaymentDiscount: when that key is unset, discount is
        /// false and this is true.
        /// </summary>
        public bool OwnAccountPaymentAsCharge => !OwnAccountPaymentDiscount;

        /// <summary>
        /// The default depends on another key: if "Nastav.EETKreditPosli" is unset, the negated
        /// OwnAccountPaymentDiscount is passed to ToBool as the default, which is true when that
        /// key is unset too.
        /// </summary>
        public bool OwnAccountSendCreditToEET => GetGlobalSettingValue("Nastav.EETKreditPosli").ToBool(!OwnAccountPaymentDiscount);

        public decimal? OwnAccountCreditVat => GetGlobalSettingValue("Nastav.OnLine.VlUcetDPH").ToDecimal();

        public bool OwnAccountHasCreditGoods => GetGlobalSettingValue("Nastav.VlastUcty.ExistKreditKart").ToBool(false);

        public decimal? OwnAccountCreditDiscountVat => GetGlobalSettingValue("Nastav.OnLine.VlUcetDPHZlava").ToDecimal();
        #endregion POS Public user account

        public bool CreateContactAskCustomerCard => GetGlobalSettingValue("Nastav.Rest.POSKontaktAskKarta").ToBool(false);
        public bool CreateContactAskNameAndSurname => GetGlobalSettingValue("Nastav.Rest.POSKontaktAskMenoPriez").ToBool(false);
        public bool CreateContactAskEmail => GetGlobalSettingValue("Nastav.Rest.POSKontaktAskEmail").ToBool(false);
        public bool CreateContactAskMobilePhone => GetGlobalSettingValue("Nastav.Rest.POSKontaktAskMobil").ToBool(false);
        public bool AutoCreatePersonCustomerCard => GetGlobalSettingValue("Nastav.Rest.AutoZalozKontaktKarta").ToBool(false);
        public bool AutoGenerateCustomerCardForNewPersons => GetGlobalSettingValue("Nastav.Adresar.GenIntKartaAutoKontakt").ToBool(false);
        public bool AutoGenerateCustomerCard => GetGlobalSettingValue("Nastav.Adresar.GenIntKartaAuto").ToBool(false);

        #region NewPerson


        public bool NewPersonAllowedPayCash => GetGlobalSettingValue("Nastav.Adresar.DefEPredajHotovost").ToBool(true);
        public bool NewPersonAllowedPayOnline => GetGlobalSettingValue("Nastav.Adresar.DefEPredajPrevod").ToBool(true);
        public bool NewPersonAllowedPayByInvoice => GetGlobalSettingValue("Nastav.Adresar.DefEPredajFaktura").ToBool(true);
        public bool NewPersonAllowedPayDeliveryList => GetGlobalSettingValue("Nastav.Adresar.DefEPredajDodak").ToBool(true);
        public bool NewPersonAllowedPayByProFormaInvoice => GetGlobalSettingValue("Nastav.Adresar.DefEPredajPredfakt").ToBool(true);
        public bool NewPersonEshopAccess => GetGlobalSettingValue("Nastav.Adresar.DefEPristup").ToBool(true);

        public bool NewPersonEmailToLogin => GetGlobalSettingValue("Nastav.Adresar.DefEmailToEPrihlMeno").ToBool(false);

        /// <summary>
        /// The stored integer is cast directly to KelpGeneratePasswordType, so 0 is AlphaNum, 1 is
        /// Numbers, 2 is AlphaNumAndSpecialCharacters, and other numbers give values outside the
        /// enum.
        /// </summary>
        public KelpGeneratePasswordType NewPersonPasswordGeneratingType => (KelpGeneratePasswordType)GetGlobalSettingValue("Nastav.Adresar.DefGenEPrihlHeslo").ToInt(0).GetValueOrDefault();
        public int NewPersonPasswordGeneratingLength => GetGlobalSettingValue("Nastav.Adresar.DefGenEPrihlHesloDlzka").ToInt(10).GetValueOrDefault(10);

        public int NewPersonFinPaperDueDate => GetGlobalSettingValue("Nastav.Adresar.DefSplaBlok").ToInt(7).GetValueOrDefault(7);

        public int NewFinPaperDueDate => GetGlobalSettingValue("Nastav.Doklady.Splatnost").ToInt(7).GetValueOrDefault(7);
        public int NewCustomerProFormaPaperDueDate => GetGlobalSettingValue("Nastav.Doklady.SplaPredfakt").ToInt(20).GetValueOrDefault(20);

        public decimal? NewPersonDefaultKredit => GetGlobalSettingValue("Nastav.Adresar.DefKredit").ToDecimal();


        #endregion NewPerson

        #region Customer card

        public bool CustomerCardPrefixSet => GetGlobalSettingValue("Nastav.Adresar.KartaPrefixSet").ToBool(false);
        /// <summary>
        /// Uses GetGlobalSetting rather than GetGlobalSettingValue, so SplitToString receives
        /// string.Empty instead of null when the key is missing.
        /// </summary>
        public List<string> CustomerCardPrefix => GetGlobalSetting("Nastav.Adresar.KartaPrefix").SplitToString();
        public List<string> OwnCustomerCardPrefix => GetGlobalSetting("Nastav.Adresar.VlKartaPrefix").SplitToString();
        public List<string> InternalCustomerCardPrefix => GetGlobalSetting("Nastav.Adresar.IntKartaPrefix").SplitToString();

        /// <summary>
        /// A missing or blank key gives 0, which CustomerCardCodeTypeEnum then casts.
        /// </summary>
        public int CustomerCardCodeType => GetGlobalSettingValue("Nastav.Adresar.KartaTypKodu").ToInt().GetValueOrDefault();
        /// <summary>
        /// A plain cast with no range check; any stored number passes through.
        /// </summary>
        public CallCustomerCardCodeType CustomerCardCodeTypeEnum => (CallCustomerCardCodeType)CustomerCardCodeType;

        #endregion Customer card

        #region Own account

        public decimal? NewPersonOwnAccountMaxValue => GetGlobalSettingValue("Nastav.VlastUcty.MaxStav").ToDecimal();
        public decimal? NewPersonOwnAccountMinValue => GetGlobalSettingValue("Nastav.VlastUcty.MinStav").ToDecimal();
        public bool NewPersonOwnAccountIsInternalAccount => GetGlobalSettingValue("Nastav.VlastUcty.Interny").ToBool(false);
        public bool EnableInternalOwnAccountPartialPayment => GetGlobalSettingValue("Nastav.VlastUcty.InternyCiasUhrad").ToBool(true);
        public bool PreferInternalAccountAsSettings => GetGlobalSettingValue("Nastav.VlastUcty.InternyCiasUhradaNieZlava").ToBool(true);
        public bool FinanceReportProceseedClosedPapers => GetGlobalSettingValue("Nastav.Predaj.Online.UzavierkaOdlozDoklStav").ToBool(true);

        #endregion Own account

        #region Log

        /// <summary>
        /// The same key is read by the next three properties, each with its own fallback: 1 here, 0
        /// in POSLogHistoryLevelZero and -1 in POSLogHistoryLevelOrDefault, so callers can tell an
        /// unset key from an explicit value.
        /// </summary>
        public int POSLogHistoryLevel => GetGlobalSettingValue("Nastav.Predaj.POSHistoriaLevel").ToInt(1).GetValueOrDefault(1);

        public KelpLogHistoryType POSLogHistoryLevelZero => (KelpLogHistoryType)GetGlobalSettingValue("Nastav.Predaj.POSHistoriaLevel").ToInt(0).GetValueOrDefault();
        /// <summary>
        /// Built on POSLogHistoryLevel, so an unset key gives the enum value for 1, whereas
        /// POSLogHistoryLevelZero gives the value for 0.
        /// </summary>
        public KelpLogHistoryType POSLogHistory => (KelpLogHistoryType)POSLogHistoryLevel; 
        /// <summary>
        /// -1 serves only as the fallback for a missing or blank key.
        /// </summary>
        public int POSLogHistoryLevelOrDefault => GetGlobalSettingValue("Nastav.Predaj.POSHistoriaLevel").ToInt(-1).GetValueOrDefault(-1);

        #endregion Log

        #region Printer

        public int? PrintRecordsOnPrinterType => GetGlobalSettingValue("Nastav.Rest.TlacBonovackyTyp").ToInt();

        public bool PrintRecordsOnPrinterImmedeatly => GetGlobalSettingValue("Nastav.Rest.BonovackaPriVyuctovani").ToBool(true);

        public bool PrintRecordsOnPrinter => GetGlobalSettingValue("Nastav.Rest.AutoTlacBonovacky").ToBool(true);

        public bool SendTerminalToEET => GetGlobalSettingValue("Nastav.Doklady.TerminalDoEET").ToBool(true);

        public bool SendDeliveryRoomPapersToEET => GetGlobalSettingValue("Nastav.Doklady.DonaskaDoEET").ToBool(true);

        public bool EnablePartPaymentOnDisableTerminalToEET => GetGlobalSettingValue("Nastav.Doklady.KombTerminalDoEET").ToBool(false);

        #endregion Printer

        #region Other
        public decimal? DefaultHalfQuantityPriceRatio => GetGlobalSettingValue("Nastav.Predaj.PolCenaKoef").ToDecimal();
        public string DefaultHalfQuantityItemPrefix => GetGlobalSetting("Nastav.Predaj.PolCenaPolozkaPrefix");
        /// <summary>
        /// Built on the nullable form: an unset key gives null there and true here.
        /// </summary>
        public bool EnableNationalBankAccountNo => EnableNationalBankAccountNoNullable.GetValueOrDefault(true);
        public bool? EnableNationalBankAccountNoNullable => GetGlobalSettingValue("Nastav.Doklady.BankUcetCisloUctu").ToBool();
        public bool UseOfficeLogoAsCompanyLogo => GetGlobalSettingValue("Nastav.Doklady.PrevLogoNaDokl").ToBool(true);
        public bool IsTipForPapersEnable => GetGlobalSettingValue("Nastav.Doklady.Tip").ToBool(true);
        public bool IsOnlyFinPaperOutEnable => GetGlobalSettingValue("Nastav.Doklady.FinDoklBezVydania").ToBool(true);
        public bool RequiredGoodsUniqCodes => GetGlobalSettingValue("Nastav.Karty.UnikatnyKod").ToBool(true);
        public decimal? GoodsDefaultVat => GetGlobalSettingValue("Nastav.Karty.ZakladnaDPH").ToDecimal();

        public decimal? TransportDefaultVat => GetGlobalSettingValue("Nastav.Karty.DopravaDPH").ToDecimal();

        public bool LockPaperAccess => GetGlobalSettingValue("Nastav.Doklady.OtvorenieZamok").ToBool(true);

        /// <summary>
        /// ToInt gets no default argument here, so GetValueOrDefault(15) alone gives 15 minutes
        /// when ToInt yields null.
        /// </summary>
        public int UnlockPaperAccessMinutes => GetGlobalSettingValue("Nastav.Doklady.OtvorenieZamokMin").ToInt().GetValueOrDefault(15);

        public bool LockPaperAccessSuperAdministrator => GetGlobalSettingValue("Nastav.Doklady.OtvorenieZamokSuperAdmin").ToBool(false);

        public DateTime? FirstOrderDate => GetGlobalSettingValue("Nastav.PrvyDoklad").ToDateTime();

        #endregion Other

        #region Private

        /// <summary>
        /// Returns string.Empty, not null, when the dictionary is absent or lacks the key, and
        /// returns a stored value as is, even if it is null or whitespace.
        /// </summary>
        private string GetGlobalSetting(string key)
        {
            if ((_kelpSettings.Settings != null) && _kelpSettings.Settings.TryGetValue(key, out string value))
                return value;

            return string.Empty;
        }

        /// <summary>
        /// Turns empty, whitespace-only and null values into null, so the conversion extensions see
        /// a missing key and a blank entry the same way.
        /// </summary>
        private string GetGlobalSettingValue(string key)
        {
            string value = GetGlobalSetting(key);
            if (!string.IsNullOrWhiteSpace(value))
                return value;

            return null;
        }

        /// <summary>
        /// Attaches one integer to its target; AllowMultiple is false, so each member can carry at
        /// most one, and Inherited is false.
        /// </summary>
        [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
        public class RandomCharTypeAttribute : Attribute
        {
            private readonly int charType;

            public RandomCharTypeAttribute(int charType)
            {
                this.charType = charType;
            }

            public int RandomCharType
            {
                get { return charType; }
            }
        }

        /// <summary>
        /// Each member carries a RandomCharType number through the attribute; the member order sets
        /// the integer values that NewPersonPasswordGeneratingType casts into.
        /// </summary>
        public enum KelpGeneratePasswordType
        {
            [ArtGlobalSaleKelpSettings.RandomCharType(7)]
            AlphaNum,
            [ArtGlobalSaleKelpSettings.RandomCharType(1)]
            Numbers,
            [ArtGlobalSaleKelpSettings.RandomCharType(15)]
            AlphaNumAndSpecialCharacters
        }

        #endregion Private
    }
}
