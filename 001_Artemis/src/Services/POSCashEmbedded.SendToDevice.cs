/*
 * Sends fiscal bills to a printing device and records the outcome for tracing. SendBillToDevice
 * wraps the core send in an activity, tagging the device code first and, in a finally block, the
 * result and failure reason, so the tags are set even when the send throws. SendPaperItemToDevice
 * builds a paper invoice-payment bill from one payment and then sends it. GetWidtDecimals resolves
 * the quantity and price decimals through a chain of fallbacks.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Artemis.Bussiness.Data;
using Artemis.Shared.Data;
using Sarah;

namespace Artemis.Services;

public partial class POSCashEmbedded
{
    public async Task<Tuple<int, int>> GetWidtDecimals(PriceRoundSettings rndSett, IPaperHeader paper)
    {
        // Settings are taken in order: the argument, then the paper's currency rounding, then the
        // domestic currency. For example, a null argument and a paper currency without
        // RoundSettings both lead to the domestic currency.
        rndSett = rndSett ?? (paper != null ? (await paper.GetPaperCurrencyItem().ConfigureAwait(false))?.RoundSettings : null) ??
                  GlobalSettings.DomesticCurrency.RoundSettings;
        // Each value falls back on its own to the global mask, so one missing field doesn't
        // discard the other.
        return new Tuple<int, int>(rndSett?.Quantity ?? GlobalSettings.ValueMask.QuantityDecimals,
            rndSett?.ItemPriceDph ?? GlobalSettings.ValueMask.ItemPriceDphDecimals);
    }

    public async Task<PrintResponse> SendBillToDevice(CallSendBill bill, Action<string, TraceEventType, string> notSentFunc, CancellationToken token = default)
    {
        using (var activ = ArtemisActivity.Start("device.send"))
        {
            activ?.SetTag("device", bill?.DeviceCode);
            PrintResponse? res = null;
            try
            {
                res = await SendBillToDeviceCore(bill, notSentFunc, token).ConfigureAwait(false);
                return res;
            }
            finally
            {
                var firstAnswer = res?.HasResponses() == true ? res.GetFirstAnswer() : null;
                // The tag is "none" when no response was produced (including when an exception was
                // thrown), the first answer's event type when answers exist, and "ok" otherwise.
                activ?.SetTag("result",
                    res != null ? (firstAnswer != null ? firstAnswer.EventType.ToString() : "ok") : "none");
                activ?.SetTag("failure", res?.FailureReason.ToString());
            }
        }
    }

    public async Task<PrintResponse> SendPaperItemToDevice(PrinterDevice device, ArtPayment? payment,
        ArtUser? sender,bool overideDevice, ArtReceipt paper)
    {
        // Null is returned when the device isn't contactable or there is no payment.
        if (IsDeviceContactable(device, false) && payment != null)
        {
            Bill bill;
            using (EzopDefaultLanguageSwitcher langSwitcher = new())
            {
                var outSett = await GetDeviceOutputParameters(CallKindType.OutputFiskalPayInvoicePaper, device)
                    .ConfigureAwait(false);
                var parameters = outSett.Settings;
                var msgTitle = string.IsNullOrWhiteSpace(outSett.TitleNullable)? (GetResourceText("POSCashRegisterActionsPayInvoiceByDevice")) : outSett.Title;

                // When the device has no configured parameters, defaults built from a resource
                // text are used.
                var deviceSettings = GetDeviceSettings(parameters != null
                        ? parameters
                        : GetDefaultOutputParameters(GetResourceText("POSCashEmbeddedPayCustomerInvoiceDefault")),
                    CallKindType.OutputFiskalPayInvoicePaper);
                string? deviceCode = deviceSettings.FillSettings(sender, device, msgTitle);
                // This replaces any device code that FillSettings produced.
                if (overideDevice)
                {
                    deviceCode = device.Code;
                }

                bill = await TransformToBill(paper,
                        payment,(new [] { payment}).ToList(),
                        new[]
                        {
                            new CreateCommandArgs
                            {
                                CommandType = Command.FiskalPayInvoicePaper,
                                BeforeSale = false,
                                PayedValue = payment.PayedValue ?? 0
                            }
                        }.ToList(), deviceCode, true, deviceSettings)
                    .ConfigureAwait(false);
            }

            // Record type and id come from the paper and fall back to the payment's.
            return await SendBillToDevice(new CallSendBill(bill, paper?.RecType ?? payment?.RecType, paper?.RecId ?? payment?.RecId, device), false);
        }
        else
        {
            return null;
        }
    }
}
