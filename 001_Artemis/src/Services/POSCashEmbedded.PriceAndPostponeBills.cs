/*
 * Turns a price or a postponed receipt into a device bill. PrintPrice rounds the price, wraps it
 * in a single print-price command and sends the transformed bill straight to the device.
 * CreatePostponePaperBill only builds the bill and returns it without sending. It reads the
 * device's output parameters for postponed papers and falls back to resource-defined defaults. It
 * fills in the settings the parameters leave open, may queue a drawer-opening command, and passes
 * the receipt records in a stable order to TransformToBill.
 */
#nullable disable
using Artemis.Bussiness;
using Artemis.Bussiness.Papers;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Localization;
using Artemis.Shared;
using Artemis.Shared.Data;
using Artemis.Shared.Devices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sarah;
using Sarah.Models.Devices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tools;
using Tools.Data;
using Tools.Encoding;
using Tools.Enums;
using Tools.Exceptions;
using Tools.Net;
using Tools.Text;
using Artemis.Shared.API.CalculatingPrice;



using Tools.Security;

using AsyncAction = System.Func<string, string, int?, System.Collections.IEnumerable, System.Threading.Tasks.Task>;
using Action = System.Action<string, string, int?, System.Collections.IEnumerable>;
using Func = System.Func<string, string, int?, System.Collections.IEnumerable, System.Threading.Tasks.Task<bool?>>;
using DescAsyncAction = System.Func<string, string, System.Threading.CancellationToken, System.Threading.Tasks.Task>;
using DescAction = System.Action<string, string, System.Threading.CancellationToken>;
using DescFunc = System.Func<string, string, System.Threading.CancellationToken, System.Threading.Tasks.Task<bool?>>;

using ReadWriteFunc = System.Func<int, System.Collections.IEnumerable, System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Artemis.Shared.Result>>>;



using Sarah.Converters;

namespace Artemis.Services
{
    /// <summary>
    /// CashEmbedded
    /// </summary>
    public partial class POSCashEmbedded
    {
        #region public methods

        /// <summary>
        /// Print price
        /// </summary>
        /// <param name="device">Device to which it is sent</param>
        /// <param name="price">Price to print</param>
        /// <param name="roundSett">Round settings</param>
        /// <param name="currency">Currency info</param>
        /// <returns>Printed bill</returns>
        public async Task<PrintResponse> PrintPrice(PrinterDevice device, decimal price, PriceRoundSettings? roundSett, KindCurrencyInfoBase? currency)
        {
            // An unreachable device yields null instead of a response, so callers must handle a
            // null result.
            if (!IsDeviceContactable(device))
                return null;

            // The rounding precision comes from the given round settings, else the domestic
            // currency's settings, else 2 decimal places.
            CreateCommandArgs cmdArgs = new()
            {
                CommandType = Command.ToPrintPrice,
                PayedValue = PaperMath.Round(price, roundSett?.TotalPriceDph ?? GlobalSettings?.DomesticCurrency?.RoundSettings?.TotalPriceDph ?? 2),
                PayedValueCurrencySym = currency?.NationalSym,
                BeforeSale = false,
            };

            var bill = await TransformCommand(cmdArgs, device.Code, false, device).ConfigureAwait(false);
            return await SendBillToDevice(bill).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates bill of postponed paper
        /// </summary>
        /// <param name="device">Device to which it is sent</param>
        /// <param name="sender">User who sends the paper</param>
        /// <param name="paper">Postponed paper</param>
        /// <returns>Bill for device</returns>
        public async Task<Bill> CreatePostponePaperBill(PrinterDevice device, ArtUser sender, ArtReceipt paper)
        {
            var outputSett = await GetDeviceOutputParameters(CallKindType.OutputFiskalEcrPostponePaper, device).ConfigureAwait(false);
            StringParameterList parameters = outputSett.Settings;
            string title = outputSett.Title;

            // With no configured parameters, the defaults are parsed from a localized resource
            // text, so a bill can still be built.
            if (parameters == null)
                parameters = GetDefaultOutputParameters(GetResourceText("POSCashEmbeddedPostponeFinPaperDefault"));

            POSOnlineDeviceSettings settings = GetDeviceSettings(parameters, CallKindType.OutputFiskalEcrPostponePaper);
            // The bill is non-fiscal unless the parameters set IsNonFiskal explicitly, even to
            // false; the footer date and time are forced on regardless.
            if (!settings.IsNonFiskalNullable.HasValue)
                settings.IsNonFiskal = true;
            settings.PrintDateTimeInFooter = true;

            // FillSettings applies the sender, device and title to the settings and returns the
            // device code used for the bill.
            string deviceCode = settings.FillSettings(sender, device, title);

            // An explicit parameter wins; otherwise the configuration value is used, defaulting to
            // true.
            if (!settings.PrintSpecialSignBeforeJoinedGoodsIfParentExist.HasValue)
                settings.PrintSpecialSignBeforeJoinedGoodsIfParentExist = GetConfigValueBool(PrintSpecialSignBeforeJoinedGoodsParamName, true);

            // This list stays null unless a drawer opening is requested, and TransformToBill
            // receives that null as is.
            List<CreateCommandArgs> cmdArgs = null;
            // Only a FiskalDevice with OpenDrawerPostpone set adds an OpenDrawer command, marked
            // BeforeSale so it comes before the sale content.
            if ((device as FiskalDevice)?.OpenDrawerPostpone ?? false)
            {
                cmdArgs ??= new List<CreateCommandArgs>();
                cmdArgs.Add(new CreateCommandArgs() { CommandType = Command.OpenDrawer, BeforeSale = true });
            }

            // Sorting by ItemNo and then RecId fixes the order of records that share an item
            // number. For example, items 2/7 and 2/5 print as 2/5 and then 2/7.
            var records = paper.AllPaperRecords
                .OrderBy(x => x.ItemNo)
                .ThenBy(x => x.RecId)
                .Select<ArtReceiptRecordItem, IPaperItem>(x => x)
                .ToList();

            return await TransformToBill(paper, records, cmdArgs, deviceCode, false, settings, null, null).ConfigureAwait(false);
        }

        #endregion public methods
    }
}
