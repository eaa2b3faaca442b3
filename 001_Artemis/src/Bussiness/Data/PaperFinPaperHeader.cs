/*
 * Declares the goods flag enum and the header contract of a paper. Each GoodsFlags member has a
 * GoodsFlagSett attribute that pairs it with a flag word (FlagOrder) and a single bit in that word
 * (FlagIndex). Members with ExportFlag set also carry an ExportName. IPaperHeaderProps joins
 * IDataObject and IRecIDType with the totals, currency, contacts, symbols, texts and dates of a
 * paper. Most of its members are get-only; a few can be assigned.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Artemis.Bussiness.Papers;
using Artemis.Data;
using Artemis.Bussiness.Data.DataSett;
using Artemis.Bussiness.Data.DataSync;
using Artemis.Bussiness.Goods;
using Artemis.Bussiness.Payments;
using Artemis.Bussiness.Printer;
using Artemis.Shared.Data;
using Newtonsoft.Json.Linq;
using Tools.Data;
using Tools.Exceptions;
using static Artemis.Data.ArtemisConstants;


namespace Artemis.Bussiness.Data
{
    /// <summary>
    /// The enum number is not the bit; the bit is in FlagIndex. In word 0, FlagIndex equals 2 to
    /// the power of the enum value, e.g. FractionalQuantity = 7 gives 2^7 = 128. In word 2 it
    /// equals 2 to the power of the value minus 30, e.g. HasCustomRuleForChangeVatForSale = 40
    /// gives 2^10 = 1024. Values 1 to 3, 5, 6 and 12 are not declared, so a new member that follows
    /// this pattern needs both numbers chosen in step.
    /// </summary>
    public enum GoodsFlags
    {
        /// <summary>
        /// None has FlagIndex 0, so it names no bit in any word.
        /// </summary>
        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 0)]
        None = 0,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 16)]
        DeactiveGoodsZeroQuantity = 4,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 128, ExportFlag = true, ExportName = "zlomkove")]
        FractionalQuantity = 7,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 256)]
        GoodsPackageSale = 8,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 512)]
        GoodsPackageIncome = 9,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 1024, ExportFlag = true, ExportName = "vahymn")]
        QuantityFromMeasuringDevice = 10,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 2048, ExportFlag = true, ExportName = "vrattovar")]
        ReturnableGoods = 11,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 8192)]
        ExtendedInfoOnBill = 13,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 16384, ExportFlag = true, ExportName = "zlkupon")]
        DiscountVoucher = 14,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 32768, ExportFlag = true, ExportName = "extinfo")]
        AdditionalText = 15,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 65536, ExportFlag = true, ExportName = "zmenadph")]
        GoodsChangeVatForSale = 16,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 131072, ExportFlag = true, ExportName = "obedmenu")]
        DailyMenuGoods = 17,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 262144, ExportFlag = true, ExportName = "sbl")]
        SBLGoods = 18,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 524288)]
        IsCatParentGoods = 19,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 1048576)]
        IsCatParentAutoGoods = 20,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 2097152, ExportFlag = true, ExportName = "pridaniemn")]
        RequireQuantityOnAdd = 21,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 4194304, ExportFlag = true, ExportName = "pdp")]
        PDP = 22,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 8388608, ExportFlag = true, ExportName = "pouzite")]
        UsedGoods = 23,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 16777216, ExportFlag = true, ExportName = "cestkanc")]
        TravelAgency = 24,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 33554432, ExportFlag = true, ExportName = "vympoukaz")]
        ExchangeVoucher = 25,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 67108864, ExportFlag = true, ExportName = "umeldiela")]
        Artwork = 26,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 134217728, ExportFlag = true, ExportName = "starozitnost")]
        CollectiblesAntiques = 27,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 268435456, ExportFlag = true, ExportName = "odd")]
        ODD = 28,

        [GoodsFlagSett(FlagOrder = 0, FlagIndex = 536870912)]
        HasHaflQuantity = 29,

        /// <summary>
        /// From here on FlagOrder is 2, so FlagIndex starts again at 1 in that word. No member here
        /// uses FlagOrder 1.
        /// </summary>
        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 1, ExportFlag = true, ExportName = "lenobj")]
        NotFromOrderToFin = 30,

        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 2, ExportFlag = true, ExportName = "skryzak")]
        HideForCustomer = 31,

        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 4, ExportFlag = true, ExportName = "tlacsam")]
        PrintGoodsAlone = 32,

        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 8, ExportFlag = true, ExportName = "autoproces")]
        AutoOpenStoreIncome = 33,

        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 16, ExportFlag = true, ExportName = "vlastvyddisp")]
        SelectedTakeAwayDisplays = 34,

        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 32, ExportFlag = true, ExportName = "skryvyddisp")]
        HideOnTakeAwayDisplays = 35,

        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 64, ExportFlag = true, ExportName = "bezpripravy")]
        PaperItemWithoutPrepare = 36,

        /// <summary>
        /// GoodsUpdateData and GoodsUpdatePrice are the only members marked IsDataUpdateFlag. Both
        /// have ExportFlag false and no ExportName.
        /// </summary>
        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 128, ExportFlag = false, IsDataUpdateFlag = true)]
        GoodsUpdateData = 37,

        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 256, ExportFlag = false, IsDataUpdateFlag = true)]
        GoodsUpdatePrice = 38,

        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 512, ExportFlag = true, ExportName = "vratobal")]
        ReturnableContainer = 39,

        [GoodsFlagSett(FlagOrder = 2, FlagIndex = 1024, ExportFlag = true, ExportName = "zmenadphprav")]
        HasCustomRuleForChangeVatForSale = 40
    }

    /// <summary>
    /// Only RoundSettings, TotalPrice, PaperSpecSym, PaperVarSym, PaperConstSym, PayedValue,
    /// PaperTip and PaperNoInt have setters. Every other member is get-only, so each implementer
    /// decides how those values are produced.
    /// </summary>
    public interface IPaperHeaderProps : IDataObject, IRecIDType
    {
        PriceRoundSettings RoundSettings { get; set; }

        ArtSaleGlobalSettings GlobalSettings { get; }

        IArtemisDataProvider DataProvider { get; }

        OrderCurrencyInfo PaperCurrency { get; }

        TotalPrice TotalPrice { get; set; }

        List<GoodsPrice> GoodsPriceItems { get; }

        string PaperNo { get; }

        decimal? PaperTotalDph { get; }

        /// <summary>
        /// This is the only method in the interface. It returns a Task, so the currency item can
        /// come from asynchronous work, unlike the synchronous PaperCurrency property.
        /// </summary>
        Task<CurrencyItem> GetPaperCurrencyItem();

        List<PaperTextItem> PaperTexts { get; }

        SaleRoomTable Place { get; }
        
        string PaperName { get; }

        string PaperNote { get; }

        CallKindType KindType { get; }

        DateTime? CreateDate { get; }

        DateTime? SuppliedDate { get; }

        DateTime? DueDate { get; }

        bool TaxException { get; }

        string PaperSpecSym { get; set; }

        string PaperVarSym { get; set; }

        string PaperConstSym { get; set; }

        decimal? PayedValue { get; set; }

        /// <summary>
        /// PaperTipToPay is get-only, while PaperTip next to it can be assigned.
        /// </summary>
        decimal? PaperTipToPay { get; }

        decimal? PaperTip { get; set; }

        /// <summary>
        /// The paper number appears twice: PaperNo as a string and PaperNoInt as a settable
        /// nullable int.
        /// </summary>
        int? PaperNoInt { get; set; }

        PaperSupplierInfo SupplierContact { get; }

        PaperInvoiceInfo InvoiceContact { get; }

        List<IPaperItem> VisibleRecords { get; }

        PaperTransport PreTransportKind { get; }

        string PaperGuid { get; }

        /// <summary>
        /// PaperFlags is a plain int, not the GoodsFlags enum.
        /// </summary>
        int PaperFlags { get; }
    }
}
