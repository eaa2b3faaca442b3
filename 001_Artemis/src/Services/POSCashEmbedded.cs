/*
 * Prepares receipt data for an embedded cash register and passes job results into a job queue
 * shared by every instance. The static methods store answers and states, by tag, in that single
 * queue. The instance helpers take the data provider, the settings and the localizer from the
 * constructor. LoadRecordsGoodsShortNames and ResolvePlaceName use a provider passed in by the
 * caller, or fall back to the injected one. CreateRecordBillItem turns one paper record into a
 * Sarah.BillItem, sets its VAT symbol, its discount or surcharge flags, its sale task and its
 * prices, and appends it to the bill.
 */
using System.Linq;
using Artemis.Bussiness.Data;
using Artemis.Bussiness.Papers;
using Artemis.Bussiness.Services;
using Artemis.Data;
using Artemis.Localization;
using Artemis.Shared;
using Artemis.Shared.API;
using Artemis.Shared.Data;
using Artemis.Shared.Services;
using Microsoft.Extensions.Localization;
using Sarah;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Tools;
using Tools.Data;
using Tools.Enums;
using Tools.Exception;

namespace Artemis.Services
{
    public partial class POSCashEmbedded
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IStringLocalizer<ArtemisLang> _localizer;
        private readonly ArtSaleGlobalSettings _globalSett;
        private readonly ApplicationSettingsWrapper _applicationSett;
        private readonly IArtemisDataProvider _dataProvider;
        internal const string PrintSpecialSignBeforeJoinedGoodsParamName = "PrintSpecSignBeforeJoined";
        /// <summary>
        /// One queue, created lazily and held in a static field, so every instance and both static
        /// setters read and write the same jobs by tag.
        /// </summary>
        private static QuedActiveJob<string> _currentJobs => _currentJobsLazy.Value;

        public POSCashEmbedded(IServiceProvider serviceProvider, IStringLocalizer<ArtemisLang> localizer, IArtemisDataProvider dataProvider, ArtSaleGlobalSettings globalSettings, ApplicationSettingsWrapper applicationSettings)
        {
            this._serviceProvider = serviceProvider;
            this._localizer = localizer;
            this._globalSett = globalSettings;
            this._applicationSett = applicationSettings;
            this._dataProvider = dataProvider;
        }

        /// <summary>
        /// Stores the answer synchronously and returns an already completed task, so awaiting it
        /// never yields.
        /// </summary>
        public static Task SetJobResult(string tag, string answerJson)
        {
            _currentJobs.SetAnswer(tag, answerJson);
            return Task.CompletedTask;
        }

        public static Task SetJobState(string tag, string stateJson)
        {
            _currentJobs.SetState(tag, stateJson);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always false; there is no setter or backing field.
        /// </summary>
        protected bool SendRecordItemsToDisplayAsText => false;

        protected bool CountPaperPriceFromPayments { get; set; }

        /// <summary>
        /// Starts as true for each new instance unless a derived member changes it.
        /// </summary>
        protected bool OwnAccountPaymentAsCredit { get; set; } = true;

        protected ArtSaleGlobalSettings GlobalSettings => this._globalSett;

        protected IArtemisDataProvider DataProvider => this._dataProvider;

        protected ApplicationSettingsWrapper ApplicationSettings => this._applicationSett;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a device that passes DeviceHasPossiblePrint is
        /// contactable whatever the setting or excludeVirtual are. Those two only gate the
        /// DeviceHasPossibleConnection check.
        /// </summary>
        private bool IsDeviceContactable(PrinterDevice device, bool excludeVirtual = false)
        {
            return GetConfigValueBool("EnablePrintOnAllDevices", true) && !excludeVirtual && ArtemisExtensions.DeviceHasPossibleConnection(device) || ArtemisExtensions.DeviceHasPossiblePrint(device);
        }

        /// <summary>
        /// Sets GoodsPluName on each record whose goods GUID matches a catalog entry that has a
        /// non-blank PLU name. A missing provider, an empty list or no matches return quietly and
        /// leave records unchanged.
        /// </summary>
        private async Task LoadRecordsGoodsShortNames(List<IPaperItem> records, IArtemisDataProvider dataContext = null)
        {
            IArtemisDataProvider provider = dataContext ?? this.DataProvider;
            if (provider == null)
            {
                return;
            }
            if (!records.HasAny())
            {
                return;
            }
            // Takes the GUID from the attached GoodsItem first and falls back to the goods
            // definition. Records with no usable GUID are dropped here.
            List<(IPaperItem Record, string Guid)> pluNameRequests = records
                .Where((IPaperItem r) => r != null)
                .Select((IPaperItem r) => (Record: r, Guid: r.GoodsItem?.Guid ?? r.GetGoodsFromDef()?.Guid))
                .Where(((IPaperItem Record, string Guid) x) => !string.IsNullOrWhiteSpace(x.Guid))
                .ToList();
            if (pluNameRequests.Count == 0)
            {
                return;
            }
            // Duplicate GUIDs are queried once. Several records that share a GUID all receive the
            // same name in the loop below.
            List<string> catalogGuids = pluNameRequests.Select(((IPaperItem Record, string Guid) x) => x.Guid).Distinct().ToList();
            List<GoodsItem> catalogGoods = await provider.GetGoods(catalogGuids).ConfigureAwait(continueOnCapturedContext: false);
            if (catalogGoods == null || catalogGoods.Count == 0)
            {
                return;
            }
            // Lookups ignore case. If the catalog returns two entries with one GUID, the first
            // entry's PLU name wins.
            Dictionary<string, string> pluByGuid = catalogGoods
                .Where((GoodsItem g) => !string.IsNullOrWhiteSpace(g.Guid) && !string.IsNullOrWhiteSpace(g.PLUName))
                .GroupBy((GoodsItem g) => g.Guid, StringComparer.OrdinalIgnoreCase)
                .ToDictionary((IGrouping<string, GoodsItem> g) => g.Key, (IGrouping<string, GoodsItem> g) => g.First().PLUName, StringComparer.OrdinalIgnoreCase);
            if (pluByGuid.Count == 0)
            {
                return;
            }
            foreach (var item in pluNameRequests)
            {
                if (pluByGuid.TryGetValue(item.Guid, out var plu))
                {
                    item.Record.GoodsPluName = plu;
                }
            }
        }

        /// <summary>
        /// Returns the trimmed place name, prefixed by its parent group's name when that differs. A
        /// parent "Terrace" and a place "Table 4" give "Terrace, Table 4". A parent also named
        /// "table 4" gives just "Table 4", since the comparison ignores case.
        /// </summary>
        private async Task<string> ResolvePlaceName(IPaperHeader paper, IArtemisDataProvider dataContext = null)
        {
            if (paper == null)
            {
                return string.Empty;
            }
            IArtemisDataProvider provider = dataContext ?? this.DataProvider;
            SaleRoomTable place = paper.Place;
            // The place is loaded only when the header lacks one, and only for receipts and
            // orders. Any other header type ends with an empty name.
            if (place is null && provider != null)
            {
                if (paper is ArtReceipt receipt)
                {
                    place = await receipt.LoadPaperGroup(provider).ConfigureAwait(continueOnCapturedContext: false);
                }
                else if (paper is ArtOrder order)
                {
                    place = await order.LoadPaperGroup(provider).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    place = null;
                }
            }
            if (place is null || string.IsNullOrWhiteSpace(place.Name))
            {
                return string.Empty;
            }
            string placeName = place.Name.Trim();
            // Only one parent level is looked up. The parent's own parent is never added to the
            // name.
            if (!string.IsNullOrWhiteSpace(place.ParentGuid) && provider != null)
            {
                SaleRoomTable parent = await provider.GetTableGroup(place.ParentGuid).ConfigureAwait(continueOnCapturedContext: false);
                if (parent is not null && !string.IsNullOrWhiteSpace(parent.Name) && !string.Equals(parent.Name.Trim(), placeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    placeName = string.Join(", ", parent.Name.Trim(), placeName);
                }
            }
            return placeName;
        }

        /// <summary>
        /// Shop applications use a separate footer resource key. Every other application type
        /// shares the general one.
        /// </summary>
        private string ConstFooterText
        {
            get
            {
                if (ApplicationSettings.ApplicationType == POSApplicationType.Shop)
                {
                    return GetResourceText("POSCashEmbeddedPokladnaConstFooterText");
                }
                return GetResourceText("POSCashEmbeddedConstFooterText");
            }
        }

        /// <summary>
        /// Builds one bill line, adds it to bill.BillItems and returns it. The item is added before
        /// its fields are set, so the bill already holds it if the negative-price check below
        /// throws. Text lines skip all price, VAT and sale-task handling.
        /// </summary>
        private Sarah.BillItem CreateRecordBillItem(IPaperItem record, Bill bill, string currUniversalSym, int amountDecimalsPrice, int amountDecimalsQuantity, string name, decimal? unitPrice, decimal? quantity, string unit, decimal? dph, decimal? dicsountPer, decimal? discountVal, string code, CallGoodsType goodsType, string description, decimal? price, string nameRight, int noFontName, int noFontDescription, int noFontCode, int noFontDiscount, bool withoutDph, bool discountItem, decimal? nonFiskalItemPrice, POSOnlineDeviceSettings settings, PriceRoundSettings roundSettings, List<decimal> possibleDph, List<decimal> notIncludedDph, string cancelledLink, Sarah.VATExcludeType? vatExclusionType, string vatLink, Sarah.CustomerIDType? vatLinkType, string exchangeVoucherCode, bool itemIsCoupon, bool isReturnableContainer)
        {
            int percentBase = 100;
            Sarah.BillItem billItem = new Sarah.BillItem();
            bill.BillItems.Add(billItem);
            billItem.ItemType = Sarah.ItemType.Item;
            // Records that do not count toward the price become Text lines. With a null record,
            // the line stays an Item.
            if (record != null && !PaperExtendenMethods.IsPriceCountingRecords(record))
            {
                billItem.ItemType = Sarah.ItemType.Text;
            }
            billItem.Dpt = 1;
            // Currency, name, code and description all replace the euro sign with "EUR".
            billItem.Currency = currUniversalSym?.Replace("€", "EUR");
            billItem.AmountDecimalsPrice = amountDecimalsPrice;
            billItem.AmountDecimalsQuantity = amountDecimalsQuantity;
            if (!string.IsNullOrWhiteSpace(name))
            {
                billItem.Name = name.Replace("€", "EUR");
                billItem.FontAtt = new Sarah.FontAttribute(noFontName);
            }
            billItem.UnitText = unit ?? "";
            if (!string.IsNullOrWhiteSpace(code))
            {
                billItem.Code = code.Replace("€", "EUR");
                billItem.CodeFontAtt = new Sarah.FontAttribute(noFontCode);
            }
            if (billItem.ItemType == Sarah.ItemType.Item)
            {
                if (dph.HasValue && settings.RoundDphToValidDecimalPlaces)
                {
                    // The rate is rounded only when it has a value and the settings ask for it.
                    dph = Tools.ObjectExtensions.RoundToValid(dph, amountDecimalsPrice);
                }
                PriceTaxValueType? taxType = null;
                if (record != null)
                {
                    taxType = PaperExtendenMethods.GetRecordTaxValueType(record);
                }
                // An explicit tax type on the record wins, and its short symbol is used.
                // Otherwise, symbols are added only when round settings exist and AddRecordDphSym
                // is on.
                if (taxType.HasValue && taxType.Value != PriceTaxValueType.None)
                {
                    billItem.Dph = new Sarah.Dph(dph, GetDphSymbolFromTaxType(taxType));
                }
                else if (roundSettings is not null && settings.AddRecordDphSym)
                {
                    if (ArtemisExtensions.GetLegislative(roundSettings, GlobalSettings) == CountryLegislativeType.None)
                    {
                        billItem.Dph = new Sarah.Dph(dph);
                    }
                    else
                    {
                        string dphSymbol = "";
                        // The symbol is a letter: "A" plus the rate's position in possibleDph. For
                        // example, with possibleDph [21, 12, 0], a rate of 12 gives "B". Unknown
                        // rates continue after possibleDph, so notIncludedDph [5] makes 5 give
                        // "D".
                        if (dph.HasValue && GlobalIsVatayer())
                        {
                            int index = possibleDph?.IndexOf(dph.Value) ?? -1;
                            if (index < 0)
                            {
                                index = notIncludedDph?.IndexOf(dph.Value) ?? -1;
                                if (index >= 0)
                                {
                                    index += possibleDph?.Count ?? 0;
                                }
                            }
                            // An unseen rate is appended to notIncludedDph and takes the next
                            // letter. With the lists above, rate 10 makes notIncludedDph [5, 10]
                            // and gets index 3 - 1 + 2 = 4, "E". A caller's non-null list keeps
                            // the new rate for later lines. A null list is replaced by a local
                            // one, and the rate is lost after this call.
                            if (index < 0)
                            {
                                if (notIncludedDph == null)
                                {
                                    notIncludedDph = new List<decimal>();
                                }
                                notIncludedDph.Add(dph.Value);
                                index = (possibleDph?.Count ?? 0) - 1 + notIncludedDph.Count;
                            }
                            dphSymbol = Tools.ObjectExtensions.ToStringOrEmpty(Convert.ToChar(index + 65));
                        }
                        billItem.Dph = new Sarah.Dph(dph, dphSymbol);
                    }
                }
                else
                {
                    billItem.Dph = new Sarah.Dph(dph);
                }
            }
            if (!string.IsNullOrWhiteSpace(description))
            {
                billItem.TextUnderItem = description.Replace("€", "EUR");
                billItem.TextUnderItemFontAtt = new Sarah.FontAttribute(noFontDescription);
            }
            // Discount lines are those whose rounded total, quantity × unit price, is zero or
            // less, or that have no unit price. For example, quantity 1 at -5 is a discount and is
            // flipped to quantity -1 at 5. Quantity -2 at a price of 3 counts as a surcharge,
            // because the price is not negative.
            if (quantity.HasValue && discountItem)
            {
                bool isDiscount = false;
                bool isSurcharge = true;
                if (!unitPrice.HasValue || PaperMath.Round(quantity.Value * unitPrice.Value, 2) <= 0m)
                {
                    isDiscount = true;
                    isSurcharge = false;
                    if (unitPrice.HasValue)
                    {
                        if (unitPrice < 0m && quantity > 0m)
                        {
                            quantity = -quantity;
                            unitPrice = -unitPrice;
                        }
                        else if (unitPrice.Value >= 0m)
                        {
                            isDiscount = false;
                            isSurcharge = true;
                        }
                    }
                }
                billItem.ItemIsDiscount = isDiscount;
                billItem.ItemIsSurcharge = isSurcharge;
            }
            // A supplied price overrides the non-fiscal price, and it also triggers computing
            // Price from the unit price and the rounded quantity below.
            if (price.HasValue)
            {
                nonFiskalItemPrice = price;
            }
            if (quantity.HasValue)
            {
                // With a null quantity, the later checks for negative quantity are false, so the
                // line stays a Sale unless it is a discount or surcharge.
                billItem.Quantity = settings.RoundQuantityToValidDecimalPlaces ? Tools.ObjectExtensions.RoundToValid(quantity, amountDecimalsQuantity) : PaperMath.Round(quantity.Value, amountDecimalsQuantity);
            }
            else
            {
                billItem.Quantity = quantity;
            }
            if (billItem.ItemType == Sarah.ItemType.Item)
            {
                billItem.NonFiscalItemPrice = nonFiskalItemPrice;
                billItem.ReturnableContainer = isReturnableContainer;
                billItem.SpecificationSale = Sarah.SaleItemTask.Sale;
                // The tests run in order and later matches override earlier ones. A negative
                // quantity means Return, or Correction for a returnable container. A discount or
                // surcharge flag always ends as Correction.
                if (billItem.Quantity < 0m)
                {
                    billItem.SpecificationSale = Sarah.SaleItemTask.Return;
                }
                if (billItem.Quantity < 0m && billItem.ReturnableContainer)
                {
                    billItem.SpecificationSale = Sarah.SaleItemTask.Correction;
                }
                if (billItem.ItemIsDiscount || billItem.ItemIsSurcharge)
                {
                    billItem.SpecificationSale = Sarah.SaleItemTask.Correction;
                }
                if (unitPrice.HasValue)
                {
                    // The basic price is the gross price divided by (1 + rate). For example, a unit
                    // price of 121 at rate 21 gives 100.
                    billItem.UnitBasicPrice = unitPrice * percentBase / (percentBase + billItem.Dph.Value);
                    billItem.UnitPrice = unitPrice;
                }
                if (price.HasValue)
                {
                    billItem.Price = unitPrice * billItem.Quantity;
                }
                // With no rate or a zero rate, the basic price equals the gross unit price.
                if (!billItem.Dph.HasValue || billItem.Dph.Value == 0m)
                {
                    billItem.UnitBasicPrice = unitPrice;
                }
                if (billItem.Price == 0m)
                {
                    billItem.Price = PaperMath.Round(billItem.Price.Value, amountDecimalsPrice);
                }
                if (billItem.UnitBasicPrice == 0m)
                {
                    billItem.UnitBasicPrice = PaperMath.Round(billItem.UnitBasicPrice.Value, amountDecimalsPrice);
                }
                if (billItem.UnitPrice == 0m)
                {
                    billItem.UnitPrice = PaperMath.Round(billItem.UnitPrice.Value, amountDecimalsPrice);
                }
                if (billItem.NonFiscalItemPrice == 0m)
                {
                    billItem.NonFiscalItemPrice = PaperMath.Round(billItem.NonFiscalItemPrice.Value, amountDecimalsPrice);
                }
                // The label shows the percentage, or 0% when none is given, and the discount uses
                // this line's VAT rate.
                billItem.DiscountItem = new Sarah.Bill.Discount("   " + GetResourceText("Discount") + " " + dicsountPer.GetValueOrDefault().ToString() + "%", discountVal, dicsountPer, billItem.Dph, Sarah.SaleItemTask.Discount);
                // Negative unit prices are rejected on fiscal bills. Discount lines pass when the
                // flip above has made their unit price positive.
                if (billItem.ItemType != Sarah.ItemType.Text && !bill.NonFiscal && billItem.UnitPrice < 0m)
                {
                    throw new Tools.MessageException(string.Format(GetResourceText("POSCashEmbeddedItemNegativePrice"), billItem.Name), TraceEventType.Error, true);
                }
                // A non-VAT payer under CZ legislation prints no rate instead of a zero rate.
                if (!GlobalIsVatayer() && billItem.Dph.HasValue && billItem.Dph.Value == 0m && roundSettings is not null && ArtemisExtensions.GetLegislative(roundSettings, GlobalSettings) == CountryLegislativeType.CZ)
                {
                    billItem.Dph = new Sarah.Dph((decimal?)null);
                }
                billItem.CanceledLink = Tools.ObjectExtensions.TrimOrDefault(cancelledLink);
                if (vatExclusionType.HasValue)
                {
                    billItem.VATExcludeReason = vatExclusionType.Value;
                }
                billItem.VATLink = vatLink;
                if (vatLinkType.HasValue)
                {
                    billItem.VATLinkType = vatLinkType.Value;
                }
            }
            // Voucher code and coupon flag are set for Text lines as well as for Items.
            billItem.CouponNo = exchangeVoucherCode;
            billItem.ItemIsCoupon = itemIsCoupon;
            return billItem;
        }

        /// <summary>
        /// With no tax type, the symbol is empty.
        /// </summary>
        private string GetDphSymbolFromTaxType(PriceTaxValueType? taxItemType)
        {
            if (taxItemType.HasValue)
            {
                return PaperExtendenMethods.GetTaxTypeShortSymbol(taxItemType.Value);
            }
            return string.Empty;
        }
    }
}
