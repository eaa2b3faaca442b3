/*
 * Turns a paper header, its record items and its payments into a Bill of print items for a POS or
 * fiscal device, steered throughout by the flags, texts and font numbers of
 * POSOnlineDeviceSettings. CreateRecordBillItem builds each record line, while the header,
 * information, summary and footer blocks are appended here, in a fixed order, to result.BillItems.
 * Moving a block therefore moves it on the paper. Separators are set on whichever item is last at
 * that moment, and some items (the title, the separate paper number, the item before the summary)
 * are kept by reference and edited or removed later. Payments are then merged into payment lines,
 * and paid totals, eKasa data and device commands complete the bill.
 */
using Artemis.Bussiness.Cash;
using Artemis.Bussiness.Converter;
using Artemis.Bussiness.Data;
using Artemis.Bussiness.Papers;
using Artemis.Bussiness.Printing;
using Artemis.Cash;
using Artemis.Data;
using Artemis.Hardware.KDS;
using Artemis.Localization;
using Artemis.Shared.Data;
using Artemis.Shared.Services;
using Microsoft.Extensions.Localization;
using Sarah;
using Sarah.Models;
using Sarah.Models.Devices;
using Sarah.Models.Devices.TSE;
using Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static Artemis.Bussiness.Cash.PaperData;
using Newtonsoft.Json;
using System.Xml.Linq;
using Artemis.Cash.Voucher;
using Artemis.Cash.Base.Vouchers;
using Artemis.Shared;
using Artemis.Shared.Services.Data;

namespace Artemis.Services
{
    public partial class POSCashEmbedded
    {
        /// <summary>
        /// Only dataContext has to be supplied. Without settings a fresh POSOnlineDeviceSettings is
        /// used. Without a paper, only the payment, total and command parts run and the bill has no
        /// print items. paymentsInput, when given, replaces the receipt's own payments. cmdArgs is
        /// extended in place with display commands and then turned into result.Commands. answer is
        /// copied to ReturnAnswer.
        /// </summary>
        public async Task<Bill> CreateCashRecordBill(List<IPaperItem>? records, IPaperHeader? paper, ArtSaleContext dataContext, POSOnlineDeviceSettings? settings = null, string deviceCode = "", bool answer = true, List<Artemis.Bussiness.Data.IPaperPayment>? paymentsInput = null, List<CreateCommandArgs>? cmdArgs = null)
        {
            if (settings == null)
                settings = new POSOnlineDeviceSettings(_localizer) { GlobalSettings = GlobalSettings };

            // The user name is filled only when it is blank and a person is logged in. The change
            // is made on the settings object itself, so a caller that passed settings in sees the
            // name afterwards.
            if (String.IsNullOrWhiteSpace(settings.UserName))
                if (IsCurrentPersonLogin())
                    settings.UserName = GetCurrentUserFullName();

            // ResetRounding is called on the paper's TotalPrice before any of its values, such as
            // the cash settlement or TotalPriceDph, are read further down.
            paper?.TotalPrice?.ResetRounding();

            // Filtering happens only when records will be printed. The filtered list then replaces
            // records for everything below, including the group summary and the TotalPrice built
            // next. For example, with PaperRecordsOnlyCustomerVisible on and
            // PaperRecordsPrintTextItems off, both a hidden record and a text line are dropped.
            if (settings.PaperRecords && records != null && records.HasAny())
            {
                if (settings.PaperRecordsOnlyCustomerVisible)
                {
                    records = records.Where(r => r.IsCustomerVisibleRecord()).ToList();
                }

                if (!settings.PaperRecordsPrintTextItems)
                {
                    records = records.Where(r => r.IsPriceCountingRecords()).ToList();
                }

                // Short names are loaded only when at least one record is left after filtering and
                // both short-name flags are set.
                if (settings.PaperRecordsGoodsShortName && settings.LoadPaperRecordsGoodsShortNames && records.HasAny())
                {
                    await LoadRecordsGoodsShortNames(records, dataContext);
                }
            }

            TotalPrice totalPrice;
            // When records are printed, the totals for the VAT summary, the VAT report and the tip
            // line are rebuilt from the filtered records' GoodsPriceNotOut, with cash settlement
            // handling turned off. Otherwise the paper's own TotalPrice is used, or an empty one.
            // totalRecordSum later still reads paper.TotalPrice, so the printed grand total does
            // not come from this object.
            if (settings.PaperRecords && records != null && records.Count > 0 && paper != null)
            {
                totalPrice = new TotalPrice(paper);
                totalPrice.PaperHeader = paper;
                totalPrice.ManageCashSettlement = false;
                totalPrice.Currency = paper.PaperCurrency;
                totalPrice.GoodsPriceItems = records.Select(e => e.GoodsPriceNotOut).ToList();
            }
            else
            {
                totalPrice = paper?.TotalPrice ?? new TotalPrice();
            }
            Bill result = new Bill();

            // An empty device code, or GLOBAL in any casing, leaves DeviceInfo unset.
            if (!string.IsNullOrEmpty(deviceCode) && !string.Equals("GLOBAL",deviceCode, StringComparison.CurrentCultureIgnoreCase))
            {
                result.DeviceInfo = new DeviceInfo() { Code = deviceCode };
            }

            // The device's decimal counts are only fallbacks. In the CreateRecordBillItem call
            // below, the paper's RoundSettings values are used whenever they are positive.
            var (quantityDecimals, priceDecimals) = await this.GetDeviceRoundSettings(settings.Device, paper, paper?.RoundSettings).ConfigureAwait(false);

            result.BillItems = new List<BillItem>();

            result.NonFiscal = settings.IsNonFiskal;

            // isReceipt guards the receipt-only parts: eKasa cancel links, the VAT report, the
            // delivery order number, payment after texts and eKasa paragon data.
            var isReceipt = paper is ArtReceipt;

            if (paper != null)
            {
                // categoryName stays empty unless PaperCategoryName is set. It is printed either
                // in the header block or at the bottom, depending on PaperCategoryNameBottom.
                string categoryName = "";

                if (settings.PaperCategoryName)
                {
                    categoryName = await this.ResolvePlaceName(paper, dataContext);
                }

                BillItem? titleBillItem = null;

                // A title is printed only on non-fiscal bills. An explicit settings.Title wins.
                // Otherwise the paper kind selects a resource text, and kinds outside the four
                // listed groups get no title at all.
                if (settings.PrintTitle && settings.IsNonFiskal)
                {
                    string? title = null;

                    if (!String.IsNullOrWhiteSpace(settings.Title))
                    {
                        title = settings.Title;
                    }
                    else
                    {
                        if (paper.KindType == Bussiness.Data.CallKindType.CustomerInvoice ||
                            paper.KindType == Bussiness.Data.CallKindType.CustomerAccumulatingInvoice ||
                            paper.KindType == Bussiness.Data.CallKindType.CustomerCreditInvoice ||
                            paper.KindType == Bussiness.Data.CallKindType.SupplierInvoice ||
                            paper.KindType == Bussiness.Data.CallKindType.SupplierAccumulatingInvoice ||
                            paper.KindType == Bussiness.Data.CallKindType.SupplierCreditInvoice)
                        {
                            title = GetResourceText("POSCashEmbeddedInvoice");
                        }
                        else if (paper.KindType == Bussiness.Data.CallKindType.CustomerDeliveryList || paper.KindType == Bussiness.Data.CallKindType.SupplierDeliveryList)
                        {
                            title = GetResourceText("POSCashEmbeddedDeliveryList");
                        }
                        else if (paper.KindType == Bussiness.Data.CallKindType.CustomerProFormaInvoice || paper.KindType == Bussiness.Data.CallKindType.SupplierProFormaInvoice)
                        {
                            title = GetResourceText("POSCashEmbeddedProFormaInvoice");
                        }
                        else if (paper.KindType == Bussiness.Data.CallKindType.CustomerReceipt || paper.KindType == Bussiness.Data.CallKindType.SupplierReceipt)
                        {
                            title = GetResourceText("POSCashEmbeddedPapers");
                        }
                    }

                    if (!String.IsNullOrWhiteSpace(title))
                    {
                        // Here, as in most printed texts of this method, the euro sign is replaced
                        // with EUR. The title item is kept in titleBillItem so that the group
                        // order number and the paper number can later be joined into it.
                        titleBillItem = new BillItem
                        {
                            ItemType = ItemType.Text,
                            Name = title.Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontTitle ?? 29)
                        };
                        result.BillItems.Add(titleBillItem);
                    }
                }

                // The group order number is merged into the title when
                // PaperGroupOrderNoPrintWithTitle is set and a title exists, at its start or end
                // with one space between. Otherwise it gets its own item. For example, order text
                // 12 with the title Invoice and start placement gives "12 Invoice".
                if (settings.PaperGroupOrderNo && !String.IsNullOrWhiteSpace(settings.PaperGroupOrderNoText))
                {
                    bool added = false;
                    if (settings.PaperGroupOrderNoPrintWithTitle && titleBillItem != null)
                    {
                        if (settings.PaperGroupOrderNoPrintWithTitleStart)
                        {
                            titleBillItem.Name = settings.PaperGroupOrderNoText.Replace("€", "EUR") + " " + titleBillItem.Name;
                        }
                        else
                        {
                            titleBillItem.Name = titleBillItem.Name + " " + settings.PaperGroupOrderNoText.Replace("€", "EUR");
                        }
                        added = true;
                    }
                    else
                    {
                        // If printing with the title was asked for but no title was printed, this
                        // separate item uses the title font instead of the order-number font. It
                        // goes before the title when PaperGroupOrderNoPrintBeforeTitle is set and
                        // a title exists, and at the end otherwise.
                        var orderNoBillItem = new BillItem
                        {
                            ItemType = ItemType.Text,
                            Name = settings.PaperGroupOrderNoText.Replace("€", "EUR"),
                            FontAtt = new FontAttribute(!settings.PaperGroupOrderNoPrintWithTitle ? settings.FontPaperGroupOrderNo ?? 29 : settings.FontTitle ?? 29),
                            NameCenter = settings.PaperGroupOrderNoCenter
                        };

                        if (titleBillItem != null && settings.PaperGroupOrderNoPrintBeforeTitle)
                        {
                            // IndexOf finds the title by reference. Inserting at its index pushes
                            // the title down one place. If the title is not found, the flag stays
                            // false and the item is appended.
                            var indexOfTitle = result.BillItems.IndexOf(titleBillItem);
                            if (indexOfTitle >= 0)
                            {
                                result.BillItems.Insert(indexOfTitle, orderNoBillItem);
                                added = true;
                            }
                        }

                        if (!added)
                        {
                            result.BillItems.Add(orderNoBillItem);
                        }
                    }
                }

                // On non-fiscal bills the paper number goes either to the right side of the title
                // or into its own right-aligned item. Fiscal bills print it near the footer
                // instead. PaperNoShort picks the numeric PaperNoInt over the full PaperNo text.
                if (settings.PaperNo && settings.IsNonFiskal)
                {
                    if (settings.PaperNoToPaperTitle && titleBillItem != null)
                    {
                        titleBillItem.NameRight = string.Format(GetResourceText("POSCashEmbeddedPaperNo"), (settings.PaperNoShort ? paper.PaperNoInt.ToStringOrEmpty() : paper.PaperNo)).Replace("€", "EUR");
                    }
                    else
                    {
                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            NameRight = string.Format(GetResourceText("POSCashEmbeddedPaperNo"), (settings.PaperNoShort ? paper.PaperNoInt.ToStringOrEmpty() : paper.PaperNo)).Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontPaperNo ?? 29),
                        });
                    }
                }

                // The optional supplier text is printed whenever it is set. The separator and
                // spacer that follow depend only on whether MoAddressToBill reported that it added
                // address lines.
                if (settings.Supplier || settings.SupplierOfficeName || settings.SupplierOfficeAddressName)
                {
                    if (settings.Supplier && !string.IsNullOrWhiteSpace(settings.SupplierText))
                    {
                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            Name = settings.SupplierText.Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontSupplierText ?? 16),
                        });
                    }

                    bool partAdded = MoAddressToBill(result, MoAddressActionType.HeaderInfo, paper, settings);

                    // Every separator in this method is drawn the same way: the item that is last
                    // at that moment gets SeparateItemFromNextItem and a SeparatorChar. So the
                    // separator attaches to whatever item was added most recently.
                    if (partAdded && settings.SupplierSeparator && result.BillItems.Count > 0)
                    {
                        result.BillItems.Last().SeparateItemFromNextItem = true;
                        result.BillItems.Last().SeparatorChar = settings.SupplierSeparatorChar;
                    }

                    if (partAdded && settings.SupplierSeparatorSpace > 0)
                    {
                        // Spacers are text items padded with the Commands.CR character to one less
                        // than the configured count. A count of 3 gives two characters, and a
                        // count of 1 gives an item with empty text.
                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            Name = "".PadLeft(settings.SupplierSeparatorSpace - 1, Convert.ToChar(Commands.CR)),
                            FontAtt = new FontAttribute(16),
                        });
                    }
                }

                // In the invoice block, the separator and spacer do not depend on whether
                // AddressToBill added company or contact lines. They can therefore land after
                // earlier header items.
                if (settings.Invoice)
                {
                    if (!string.IsNullOrWhiteSpace(settings.InvoiceText))
                    {
                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            Name = settings.InvoiceText.Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontInvoiceText ?? 16),
                        });
                    }

                    //Company
                    AddressToBill(result, AddressActionType.CompanyInfo, paper, settings);

                    //CustomerContact
                    AddressToBill(result, AddressActionType.ContactInfo, paper, settings);

                    if (settings.InvoiceSeparator && result.BillItems.Count > 0)
                    {
                        result.BillItems.Last().SeparateItemFromNextItem = true;
                        result.BillItems.Last().SeparatorChar = settings.InvoiceSeparatorChar;
                    }

                    if (settings.InvoiceSeparatorSpace > 0)
                    {
                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            Name = "".PadLeft(settings.InvoiceSeparatorSpace - 1, Convert.ToChar(Commands.CR)),
                            FontAtt = new FontAttribute(16),
                        });
                    }
                }


                // addedSomeInformationBefore records whether any line of the information block was
                // added (device name, category, program info, paper name, note or dates). The
                // block's separator and spacer follow only in that case.
                bool addedSomeInformationBefore = false;

                if (settings.DeviceName && !String.IsNullOrWhiteSpace(settings.DeviceNameText))
                {
                    result.BillItems.Add(new BillItem()
                    {
                        ItemType = ItemType.Text,
                        NameRight = settings.DeviceNameText.Replace("€", "EUR"),
                        FontAtt = new FontAttribute(settings.FontDevcieNametext ?? 9),
                    });
                    addedSomeInformationBefore = true;
                }

                // In the header placement, the label from PaperCategoryNameText goes on the left
                // and the category on the right. When transport kind names are enabled and a
                // transport name exists, the category moves left, the transport name goes right,
                // and the label is dropped. For example, label Table, category Terrace and
                // transport Takeaway give "Terrace:" and "Takeaway".
                if (settings.PaperCategoryName && !settings.PaperCategoryNameBottom && !string.IsNullOrWhiteSpace(categoryName))
                {
                    var leftText = $"{settings.PaperCategoryNameText}:";
                    var rightText = categoryName;
                    if (settings.AddTransportKindNameToPaperCategoryName)
                    {
                        if (!string.IsNullOrWhiteSpace(paper?.PreTransportKind?.Name))
                        {
                            leftText = $"{rightText}:";
                            rightText = paper?.PreTransportKind?.Name ?? string.Empty;
                        }
                    }
                    var billItemCategoryName = new BillItem()
                    {
                        ItemType = ItemType.Text,
                        Name = leftText,
                        NameRight = rightText.Replace("€", "EUR"),
                        FontAtt = new FontAttribute(settings.FontPaperCategoryName ?? 0),
                    };
                    result.BillItems.Add(billItemCategoryName);
                    addedSomeInformationBefore = true;
                }

                // Header placement of program info applies when PrintProgramFooterInHead is true,
                // or when it is unset and the global DefaultPrintEcrPaperProgramHeader asks for
                // it.
                if (settings.PrintProgramFooter && ((settings.PrintProgramFooterInHead == true) || (!settings.PrintProgramFooterInHead.HasValue && Bussiness.Data.PaperExtendenMethods.DefaultPrintEcrPaperProgramHeader)))
                {
                    // Program info in the header is printed only for customer receipts on POS
                    // mobile when it is not sale-only. The footer condition further down repeats
                    // this check and must stay in step with it.
                    if (paper?.KindType == Bussiness.Data.CallKindType.CustomerReceipt &&
                        GlobalArtemis.IsPosMobile && !GlobalArtemis.IsPOSMobileOnlyForSale &&
                        (this.GetLegislative() != Shared.Data.CountryLegislativeType.Slovakia && GlobalArtemis.IsPosMobile || !GlobalArtemis.IsPOSMobileOnlyForSale))
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = GetResourceText("POSCashEmbeddedConstZavObsFooterText").Replace("€", "EUR"),
                            NameCenter = true,
                            FontAtt = new FontAttribute(settings.FontPaperHeaderSystemText ?? 1)
                        });
                        addedSomeInformationBefore = true;
                    }
                }

                bool paperNameAdded = false;
                if (settings.PaperName)
                {
                    if (!string.IsNullOrWhiteSpace(paper?.PaperName))
                    {
                        // The paper name goes through TransformNoteWithQuickNotes with the given
                        // separators before printing. paperNameAdded lets the note below decide
                        // whether it needs a spacer first.
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = paper.PaperName.TransformNoteWithQuickNotes(" | ", ", ").Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontPaperName ?? 23)
                        });
                        addedSomeInformationBefore = true;
                        paperNameAdded = true;
                    }
                }

                if (settings.PaperNote)
                {
                    if (!string.IsNullOrWhiteSpace(paper?.PaperNote))
                    {

                        // The spacer between paper name and note is added only when a paper name
                        // was printed just before it.
                        if (paperNameAdded && settings.PaperInformationNoteSeparatorSpace > 0)
                        {
                            result.BillItems.Add(
                                new BillItem()
                                {
                                    ItemType = ItemType.Text,
                                    Name = "".PadLeft(settings.PaperInformationNoteSeparatorSpace - 1, Convert.ToChar(Commands.CR)),
                                    FontAtt = new FontAttribute(16),
                                });
                        }

                         // The note is inserted into the POSCashEmbeddedCustomerNote resource text
                         // through string.Format, so that text sets the prefix and layout.
                         result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = string.Format(GetResourceText("POSCashEmbeddedCustomerNote"), paper.PaperNote).Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontPaperNote ?? 17)
                        });
                        addedSomeInformationBefore = true;
                    }
                }

                // Create, supplied and due dates are printed only for invoice, credit,
                // accumulating, delivery-list and pro-forma kinds. PaperFinInformation must be on,
                // the individual date flag must be set, and the date must have a value.
                var paperKindsForInformationPapers = new List<CallKindType>()
                {
                    CallKindType.CustomerInvoice,
                    CallKindType.CustomerCreditInvoice,
                    CallKindType.SupplierInvoice,
                    CallKindType.SupplierCreditInvoice,
                    CallKindType.CustomerDeliveryList,
                    CallKindType.SupplierDeliveryList,
                    CallKindType.CustomerProFormaInvoice,
                    CallKindType.SupplierProFormaInvoice,
                    CallKindType.CustomerAccumulatingInvoice,
                    CallKindType.SupplierAccumulatingInvoice,
                };

                if (paper != null && paperKindsForInformationPapers.Contains(paper.KindType) && settings.PaperFinInformation)
                {
                    if (settings.PaperCreateDate && paper.CreateDate != null)
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = GetResourceText("POSCashEmbeddedCreateDate").Replace("€", "EUR"),
                            NameRight = paper.CreateDate.ToStringOrEmpty(),
                            FontAtt = new FontAttribute(settings.FontPaperCreateDate ?? 16)
                        });
                        addedSomeInformationBefore = true;
                    }

                    if (settings.PaperSuppliedDate && paper.SuppliedDate != null)
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = GetResourceText("POSCashEmbeddedSuppliedDate").Replace("€", "EUR"),
                            NameRight = paper.SuppliedDate.ToStringOrEmpty(),
                            FontAtt = new FontAttribute(settings.FontPaperSuppliedDate ?? 16)
                        });
                        addedSomeInformationBefore = true;
                    }

                    if (settings.PaperDueDate && paper.DueDate != null)
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = GetResourceText("POSCashEmbeddedDueDate").Replace("€", "EUR"),
                            NameRight = paper.DueDate.ToStringOrEmpty(),
                            FontAtt = new FontAttribute(settings.FontPaperDueDate ?? 17)
                        });
                        addedSomeInformationBefore = true;
                    }
                }

                if (addedSomeInformationBefore)
                {
                    // This separator goes on whichever information line came last, which depends
                    // on which of the optional lines above were actually added.
                    if (settings.PaperInformationSeparator && result.BillItems.Count > 0)
                    {
                        result.BillItems.Last().SeparateItemFromNextItem = true;
                        result.BillItems.Last().SeparatorChar = settings.PaperInformationSeparatorChar;
                    }

                    if (settings.PaperInformationSeparatorSpace > 0)
                    {
                        // This spacer is built differently from the CR-padded ones. It repeats a
                        // non-breaking space followed by Commands.CRLF, count minus one times. A
                        // count of 3 gives two such pairs.
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = String.Concat(Enumerable.Repeat("\u00A0" + Commands.CRLF, settings.PaperInformationSeparatorSpace - 1)),
                            FontAtt = new FontAttribute(16),
                        });
                    }
                }

                // Before texts are the paper's PaperTexts of type Before, ordered by ItemNo and
                // then CreateDate, and joined with newlines into one item. A null PaperTexts
                // collection yields null, and then nothing is printed.
                var paperBeforeText = paper?.PaperTexts?.Where(x => x.SystemType == (int)PaperTextItemType.Before)?.OrderBy(x => x.ItemNo).ThenBy(x => x.CreateDate)?.Select(x => x.Text)?.ToList()?.Join("\n");
                if (!String.IsNullOrWhiteSpace(paperBeforeText))
                {
                    result.BillItems.Add(new BillItem
                    {
                        ItemType = ItemType.Text,
                        Name = paperBeforeText.Replace("€", "EUR"),
                        FontAtt = new FontAttribute(settings.FontPaperBeforeText),
                    });
                    // The separator and spacer follow the before text only when that text was
                    // printed.
                    if (settings.PaperBeforeTextSeparator && result.BillItems.Count > 0)
                    {
                        result.BillItems.Last().SeparateItemFromNextItem = true;
                        result.BillItems.Last().SeparatorChar = settings.PaperBeforeTextSeparatorChar;
                    }

                    if (settings.PaperBeforeTextSeparatorSpace > 0)
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = "".PadLeft(settings.PaperBeforeTextSeparatorSpace - 1, Convert.ToChar(Commands.CR)),
                            FontAtt = new FontAttribute(16),
                        });
                    }
                }
                // goodsVatValues holds the configured VAT rates and is filled only for fiscal
                // bills of VAT payers. goodsVatValuesMF holds further rates. Both lists are passed
                // by reference to CreateRecordBillItem and PrintPaperVatReport and are read for
                // the settlement line, so any rate one of them adds is seen by the others.
                List<decimal> goodsVatValuesMF = new List<decimal>();
                List<decimal> goodsVatValues = new List<decimal>();

                if (settings.IsFiskal && this.GlobalIsVatayer())
                    goodsVatValues = this.GlobalSettings.VatSettings?.GoodsVatValues ?? goodsVatValues;

                if (settings.PaperRecords && records != null && records.Count > 0)
                {

                    // The records header text is printed only on non-fiscal bills. It is always
                    // separated from the first record, with no explicit separator character.
                    if (settings.IsNonFiskal)
                    {
                        if (!String.IsNullOrWhiteSpace(settings.PaperRecordsHeaderText))
                        {
                            result.BillItems.Add(new BillItem()
                            {
                                ItemType = ItemType.Text,
                                Name = settings.PaperRecordsHeaderText,
                                FontAtt = new FontAttribute(settings.FontPaperRecordsHeader ?? 16),
                                SeparateItemFromNextItem = true,
                            });
                        }
                    }

                    // stornoStart is the index in records where the storno lines begin after a
                    // split sort, or -1 when no split happened. groupsCount is taken from the
                    // printed records before sorting and decides whether group prefixes are shown.
                    var stornoStart = -1;
                    var groupsCount = records.GroupBy(x => x.ItemGroupName).Count();
                    // GroupName sorting orders by group name and then ItemNo. The two split modes
                    // move storno lines to the end, and the GroupName variant of split sorting
                    // also orders both parts by group.
                    if (settings.PaperRecordsSorting == PaperRecordsSortType.GroupName)
                    {
                        records = records.OrderBy(x => x.ItemGroupName).ThenBy(x => x.ItemNo).ToList();
                    }
                    else if (settings.PaperRecordsSorting.InList(PaperRecordsSortType.SplitRecordsStorno, PaperRecordsSortType.SplitRecordsStornoGroupName))
                    {
                        // Storno lines are records with a negative quantity, excluding returnable
                        // goods, SystemType 50 records and discount-voucher goods.
                        var stornoRecs = records.Where(r => r.ItemQuantity < 0 && !r.IsReturnableGoodsItem() && r.SystemType != 50 && r?.GetGoodsFromDef()?.DiscountVoucher != true)?.ToList();

                        if (stornoRecs.HasAny())
                        {
                            // Returnable containers are removed from the storno set. Only if
                            // storno lines remain are all SystemType 50 records and all records of
                            // the ConstZavObianText group moved with them to the end. Otherwise
                            // records keep their order, apart from the optional group sort.
                            stornoRecs.RemoveAll(r => r.IsReturnableContainerItem());
                            if (stornoRecs.HasAny())
                            {
                                stornoRecs.AddRangeItem(records.Where(r => r.SystemType == 50));
                                stornoRecs.AddRangeItem(records.Where(r => r.ItemGroupName == SaleQuickRecordsEmbedded.ConstZavObianText));
                                records = records.Where(r => !stornoRecs.Contains(r)).ToList();
                            }

                            if (settings.PaperRecordsSorting == PaperRecordsSortType.SplitRecordsStornoGroupName)
                            {
                                stornoRecs = stornoRecs.OrderBy(x => x.ItemGroupName).ThenBy(x => x.ItemNo).ToList();
                                records = records.OrderBy(x => x.ItemGroupName).ThenBy(x => x.ItemNo).ToList();
                            }
                            else
                            {
                                // Without group sorting, storno lines are ordered by ItemNo and
                                // then RecId, while the remaining records keep the order they
                                // already had.
                                stornoRecs = stornoRecs.OrderBy(x => x.ItemNo).ThenBy(x => x.RecId).ToList();
                            }

                            if (stornoRecs.HasAny())
                            {
                                // For example, seven printed records with two storno lines leave
                                // five in records. stornoStart is then 5, and the storno lines
                                // take indexes 5 and 6.
                                stornoStart = records.Count;
                                records.AddRangeItem(stornoRecs);
                            }
                        }
                        else
                        {
                            // With no storno lines at all, only the group-name split mode reorders
                            // the records.
                            if (settings.PaperRecordsSorting == PaperRecordsSortType.SplitRecordsStornoGroupName)
                            {
                                records = records.OrderBy(x => x.ItemGroupName).ThenBy(x => x.ItemNo).ToList();
                            }
                        }
                    }

                    List<int> recIdPlaced = new List<int>();

                    // stornoWritten makes the storno heading appear at most once during the loop.
                    bool stornoWritten = false;
                    for (var cnt = 0; cnt < records.Count; cnt++)
                    {
                        var item = records[cnt] ?? ArtOrderRecordItem.Empty();
                        // The line above has already replaced a null entry with an empty item, so
                        // in practice the null check here never fires.
                        if (item == null || (item.SystemType == 50 &&   item.VoucherId != null && item.RawPrice == 0 && item.RecordPrice == 0 && item.VoucherType == 3))
                            continue; //neuvadzat ProductCard vozicka v paragone

                        // Because of operator precedence, this works out as follows. A VAT payer
                        // with an explicit PaperRecordsPricesWithDph uses that value. Everyone
                        // else shows prices with VAT only when the paper's PriceCounting is 1. The
                        // result picks the VAT-inclusive or net item and unit prices, and the
                        // matching rounding field below.
                        bool roundWithVat = GlobalIsVatayer() && settings != null && settings.PaperRecordsPricesWithDph != null ? settings.PaperRecordsPricesWithDph.Value : paper?.RoundSettings?.PriceCounting == 1;
                        decimal? itemPriceDphValue = item.GoodsPrice == null ? null : roundWithVat ? item.GoodsPrice.ItemPriceDph : item.GoodsPrice.ItemPrice;
                        decimal? unitPriceDphValue = item.GoodsPrice == null ? null : roundWithVat ? item.GoodsPrice.UnitPriceDph : item.GoodsPrice.UnitPrice;

                        // A blank unit becomes null, so no unit is printed for the line.
                        string goodsUnitValue = (item.GoodsUnit != null && !string.IsNullOrWhiteSpace(item.GoodsUnit)) ? item.GoodsUnit : null;

                        // With goods loaded, the code is the PLU when the goods Code is non-blank
                        // or the paper is a receipt, and the Code otherwise. Without loaded goods,
                        // the record's own ItemCode is used.
                        string itemCodeValue = ""; //GoodsCode
                        if (item.GoodsItem != null)
                        {
                            if (!string.IsNullOrWhiteSpace(item.GoodsItem.Code) ||
                                (paper?.KindType == CallKindType.CustomerReceipt ||
                                 paper?.KindType == CallKindType.SupplierReceipt))
                            {
                                itemCodeValue = item.GoodsItem.PLU;
                            }
                            else
                            {
                                itemCodeValue = item.GoodsItem.Code;
                            }
                        }
                        else
                        {
                            itemCodeValue = item.ItemCode;
                        }

                        // printText is built only when record names are printed. Otherwise the
                        // record line gets an empty name.
                        string printText = "";
                        if (settings?.PaperRecordName ?? false)
                        {
                            // With short names, GoodsPluName is used, and ItemText is the fallback
                            // when it is null. With full names it is ItemText, and empty when that
                            // is null.
                            string baseGoodsName = settings.PaperRecordsGoodsShortName ?
                                item.GoodsPluName : item.ItemText;
                            if (baseGoodsName == null)
                                baseGoodsName = item.ItemText ?? string.Empty;
                            string itemText = baseGoodsName;

                            if (settings.PaperRecordsGoodsShortName)
                            {
                                // The half-quantity prefix is added only for short names, once,
                                // followed by a space. A name that already starts with it is left
                                // unchanged. For example, prefix 1/2 and name Soup give "1/2
                                // Soup".
                                if (item.IsHalfQuantity)
                                {
                                    if (!string.IsNullOrWhiteSpace(settings.HalfQuantityPrefix))
                                    {
                                        if (!itemText.StartsWith(settings.HalfQuantityPrefix))
                                            itemText = $"{settings.HalfQuantityPrefix} {itemText}";
                                    }
                                }
                            }

                            // The original goods text (short or full per
                            // PaperRecordsOrigGoodsShortName, falling back to OrigGoodsName) is
                            // appended after a comma, or used alone when the name is empty. For
                            // example, "Pizza" and "Margherita" give "Pizza, Margherita".
                            if (settings.PaperRecordOrigGoodsText)
                            {
                                string origGoodsText = (settings.PaperRecordsOrigGoodsShortName ?
                                    item.OrigGoodsPluName : item.OrigGoodsName);
                                if (origGoodsText == null)
                                    origGoodsText = item.OrigGoodsName;

                                if (!string.IsNullOrWhiteSpace(origGoodsText))
                                {
                                    if (string.IsNullOrEmpty(itemText))
                                    {
                                        itemText = origGoodsText;
                                    }
                                    else
                                    {
                                        itemText = String.Format("{0}, {1}", itemText, origGoodsText);
                                    }
                                }
                            }

                            bool recipeSubItem = false;
                            // A group prefix is printed only when the records span more than one
                            // group name, the record has a group, and PaperRecordGroup is set. For
                            // example, group Bar and name Cola give "Bar: Cola".
                            if (groupsCount > 1 &&
                                !string.IsNullOrWhiteSpace(item.ItemGroupName) &&
                                settings.PaperRecordGroup)
                            {
                                if (!recipeSubItem)
                                {
                                    printText = $"{item.ItemGroupName}: ";
                                }
                                else
                                {
                                    printText = new string(' ', item.ItemGroupName.Length) + "  ";
                                }
                            }

                            printText += itemText;
                        }

                        // bigDiscount marks discount-voucher goods when the global setting shows
                        // vouchers as discounts. An item whose total price is zero is never
                        // treated this way.
                        bool bigDiscount = false;
                        if (itemPriceDphValue != 0 && GlobalSettings.GlobalKelpSettings.DiscountVoucherAsDiscount)
                        {
                            var goods = item?.GetGoodsFromDef();
                            if (goods?.DiscountVoucher == true)
                            {
                                bigDiscount = true;
                            }
                        }


                        string? note = "";
                        // The record's internal note, trimmed, becomes the description passed to
                        // CreateRecordBillItem, and it also decides the description separator
                        // below.
                        if (settings.PaperRecordNote && !String.IsNullOrWhiteSpace(item.ItemInternalNote))
                        {
                            note += (!String.IsNullOrWhiteSpace(note) ? $"{Convert.ToChar(Commands.CR)}{Convert.ToChar(Commands.LF)}" : "") + item.ItemInternalNote.TrimOrEmpty();

                        }

                        // printBillItem is false only on non-fiscal bills that print quantities
                        // but hide quantity 1. Such lines then lose their unit price, quantity,
                        // unit and item price. For example, quantity 1 gives false, while quantity
                        // 2 or -1 gives true.
                        bool printBillItem = (settings.IsNonFiskal && settings.PaperRecordQuantity1NotShow && settings.PaperRecordQuantity ? (item.ItemQuantity != 1) : true);

                        // The discount percentage and discount value come from GoodsPrice and are
                        // passed on only when PaperRecordDiscount and PaperRecordDiscountValue
                        // allow.
                        decimal? discountShow = item?.GoodsPrice?.DiscountShow;
                        decimal? discountValue = item?.GoodsPrice?.DiscountValue_UnitPriceDph_To_OldUnitPriceDphShowSingle;
                        decimal? itemQuantity = item?.ItemQuantity;

                        // A voucher line whose unit price is not negative stays an ordinary line,
                        // unless surcharge items are printed.
                        if (bigDiscount && unitPriceDphValue >= 0 && !settings.PaperRecordSurchargeItem)
                        {
                            bigDiscount = false;
                        }

                        // A voucher discount whose quantity is not plus or minus one is folded
                        // into a single line that carries the whole item price. For example,
                        // quantity 3 and item price -6 give unit price 6, quantity -1 and no item
                        // price, which still totals -6.
                        if (bigDiscount && Math.Abs(itemQuantity ?? 0) != 1)
                        {
                            unitPriceDphValue = -itemPriceDphValue;
                            itemQuantity = itemPriceDphValue < 0 ? -1 : 1;
                            itemPriceDphValue = null;
                        }

                        // A positive voucher total with a negative quantity is printed as an
                        // ordinary line of quantity 1 at that total, and stops being a discount.
                        // For example, quantity -1 and item price 4 give unit price 4 and quantity
                        // 1. Lines folded in the previous step have a null item price, so this
                        // step skips them.
                        if (bigDiscount && itemQuantity < 0 && itemPriceDphValue != null)
                        {
                            if (itemPriceDphValue > 0)
                            {
                                unitPriceDphValue = itemPriceDphValue;
                                itemQuantity = 1;
                                itemPriceDphValue = null;
                                bigDiscount = false;
                            }
                        }

                        decimal? itemDphValue = item?.ItemDph;
                        // Item VAT is dropped when VAT printing is off or the paper has a tax
                        // exception. The CreateRecordBillItem call below repeats the same test.
                        itemDphValue = (settings.PaperRecordDph && paper?.TaxException != true) ? itemDphValue : null;

                        // vatExceptionType and cancelLink get values only in the Slovak eKasa
                        // block below. On other bills they stay null.
                        VATExcludeType? vatExceptionType = null;
                        string vatLink = null;
                        string cancelLink = null;
                        Sarah.CustomerIDType? vatLinkType = null;
                        string exchangeVoucherCode = null;
                        bool itemIsCoupon = false;
                        bool isReturnable = item?.IsReturnableContainerItem() == true;

                        // Slovak eKasa handling runs only on fiscal bills where the paper's
                        // legislation is Slovakia, eKasa is active and MF sending is not disabled.
                        if (!result.NonFiscal && paper != null && (paper?.TotalPrice?.RoundSettings?.GetLegislative(GlobalSettings) == Shared.Data.CountryLegislativeType.Slovakia) && GlobalSettings.VatSettings?.EkasaSettings?.IsEKasaActive == true && !settings.IsMFDisable)
                        {
                            // Zero-VAT lines of VAT payers get a VAT exclusion type from the goods
                            // flags, checked in a fixed order where the first flag found wins.
                            // ExchangeVoucher matches without setting a type, so such goods end
                            // with VATExcludeType.Nothing, like goods with none of the listed
                            // flags.
                            if (itemDphValue != null && itemDphValue == 0 && GlobalIsVatayer())
                            {

                                var goodsItem = item.GoodsItem;
                                // When GoodsItem is not loaded, the goods come from the definition.
                                if (goodsItem == null)
                                {
                                    // Both record types are tried, because GetGoodsFromDef is
                                    // reached through the concrete type. Other record types keep a
                                    // null goods item and end with Nothing.
                                    if (item is ArtOrderRecordItem)
                                    {
                                        goodsItem = (item as ArtOrderRecordItem)?.GetGoodsFromDef();
                                    }
                                    if (item is ArtReceiptRecordItem)
                                    {
                                        goodsItem = (item as ArtReceiptRecordItem)?.GetGoodsFromDef();
                                    }
                                }

                                if (goodsItem != null)
                                {
                                    if (goodsItem.HasGoodsFlag(GoodsFlags.PDP))
                                    {
                                        vatExceptionType = VATExcludeType.PDP;
                                    }
                                    else if (goodsItem.HasGoodsFlag(GoodsFlags.UsedGoods))
                                    {
                                        vatExceptionType = VATExcludeType.UsedGoods;
                                    }
                                    else if (goodsItem.HasGoodsFlag(GoodsFlags.TravelAgency))
                                    {
                                        vatExceptionType = VATExcludeType.TravelAgency;
                                    }
                                    else if (goodsItem.HasGoodsFlag(GoodsFlags.ExchangeVoucher))
                                    {
                                    }
                                    else if (goodsItem.HasGoodsFlag(GoodsFlags.Artwork))
                                    {
                                        vatExceptionType = VATExcludeType.Artwork;
                                    }
                                    else if (goodsItem.HasGoodsFlag(GoodsFlags.CollectiblesAntiques))
                                    {
                                        vatExceptionType = VATExcludeType.CollectiblesAntiques;
                                    }
                                    else if (goodsItem.HasGoodsFlag(GoodsFlags.ODD))
                                    {
                                        vatExceptionType = VATExcludeType.ODD;

                                    }
                                }

                                if (vatExceptionType is null)
                                {
                                    vatExceptionType = VATExcludeType.Nothing;
                                }

                            }

                            // A cancel link is looked up for negative-quantity lines of receipts,
                            // except folded voucher discounts.
                            if(itemQuantity < 0 && !bigDiscount)
                            {
                                // Returnable goods send a cancel link only when
                                // ReturnableGoodsSendCancelLink is set. All other negative lines
                                // of a receipt send one.
                                if (isReceipt && !(item.IsReturnableGoodsItem() && !settings.ReturnableGoodsSendCancelLink))
                                {
                                    var receipt = paper as Bussiness.Data.ArtReceipt;
                                    // The receipt's own eKasa CancelCode is preferred. When it is
                                    // blank, the refunded paper is loaded through _dataProvider,
                                    // and its UID is used, or its OKP when the UID is blank.
                                    cancelLink = receipt?.FiskalData?.EkasaData?.CancelCode;

                                    if (string.IsNullOrWhiteSpace(cancelLink))
                                    {
                                        Shared.Data.Receipt? orig = receipt != null ? await receipt.LoadRefundPaper(_dataProvider) : null;

                                        if (orig != null)
                                        {
                                            cancelLink = string.IsNullOrWhiteSpace(orig.FiskalData?.EkasaData?.UID) ? orig.FiskalData?.EkasaData?.OKP : orig.FiskalData?.EkasaData?.UID;
                                        }
                                    }
                                }
                            }
                        }

                        if (item != null && settings != null)
                        {
                            // The storno heading is printed before the record at stornoStart,
                            // once, and only when SplitStornoRecords is set. When no split sort
                            // ran, stornoStart is -1 and no heading appears.
                            if (settings.SplitStornoRecords && !stornoWritten)
                            {
                                if (stornoStart == cnt)
                                {
                                    stornoWritten = true;

                                    if (!string.IsNullOrWhiteSpace(settings.SplitStornoRecordsText))
                                    {
                                        result.BillItems.Add(new BillItem()
                                        {
                                            ItemType = ItemType.Text,
                                            Name = settings.SplitStornoRecordsText.Replace("€", "EUR"),
                                            NameCenter = settings.SplitStornoRecordsTextCenter,
                                            FontAtt = new FontAttribute(settings.FontSplitStornoRecordsText ?? 13)
                                        });
                                    }
                                }
                            }

                            // Price decimals are the paper's ItemPriceDph or ItemPrice rounding
                            // (chosen by roundWithVat) when positive, and the device value
                            // otherwise. Quantity decimals follow the same rule. Each optional
                            // column is passed as null when its setting is off. The item price is
                            // passed a second time, that one only on non-fiscal bills. The goods
                            // type comes from GoodsItem, or is Other when none is loaded.
                            var billItem = CreateRecordBillItem(item, result, paper?.PaperCurrency?.NationalSym ?? string.Empty, paper?.RoundSettings != null && (roundWithVat ? paper.RoundSettings.ItemPriceDph > 0 : paper.RoundSettings.ItemPrice > 0) ? (roundWithVat ? paper.RoundSettings.ItemPriceDph : paper.RoundSettings.ItemPrice) : priceDecimals, paper?.RoundSettings != null && paper.RoundSettings.Quantity > 0 ? paper.RoundSettings.Quantity : quantityDecimals, printText, settings.PaperRecordPrice && printBillItem ? unitPriceDphValue : null, settings.PaperRecordQuantity && printBillItem ? itemQuantity : null, settings.PaperRecordQuantity && printBillItem ? goodsUnitValue : null,
                                (settings.PaperRecordDph && paper?.TaxException != true) ? itemDphValue : null,
                                settings.PaperRecordDiscount ? discountShow : null,
                                settings.PaperRecordDiscountValue ? discountValue : null,
                                settings.PaperRecordCode ? itemCodeValue : null, (CallGoodsType)(item.GoodsItem != null ? (int)item.GoodsItem.GoodsType : (int)CallGoodsType.Other), note, settings.PaperRecordPriceItem && printBillItem ? itemPriceDphValue : null, null, settings.FontPaperRecordName ?? 0, settings.FontPaperRecordDescription ?? 1, settings.FontPaperRecordCode ?? 16,
                                settings.FontPaperRecordDiscount ?? 16, roundWithVat, bigDiscount, settings.IsNonFiskal && settings.PaperRecordPriceItem ? itemPriceDphValue : null, settings, paper != null ? paper.RoundSettings : new PriceRoundSettings(), goodsVatValues, goodsVatValuesMF, cancelLink, vatExceptionType, vatLink, vatLinkType, exchangeVoucherCode, itemIsCoupon, isReturnable);
                            // The line's image is the goods' POS image URL, and null when no goods
                            // are loaded. Only the image and the separator flag are set here on
                            // the returned item.
                            billItem.Image = item.GoodsItem?.PosImageUrl;

                            bool printSeparatorAfterChangeParent = false;

                            if (item != null)
                            {
                                recIdPlaced.Add(item.RecId);
                            }

                            // No separator follows the last record. Otherwise one is set when
                            // record separators are on, or when the note or description separator
                            // is on and the record has that text.
                            if (cnt < records.Count - 1 && (settings.PaperRecordSeparator || (settings.PaperRecordNoteSeparator && !String.IsNullOrWhiteSpace(item.ItemInternalNote)) || (settings.PaperRecordDescriptionSeparator && !String.IsNullOrWhiteSpace(note)) || ((settings.PrintSeparatorAfterChangeParent ?? false) && printSeparatorAfterChangeParent)))
                            {
                                billItem.SeparateItemFromNextItem = true;
                            }

                        }
                        item = null;
                        goodsUnitValue = null;
                        itemCodeValue = null;
                        printText = null;
                        note = null;
                        cancelLink = null;
                        vatExceptionType = null;
                        vatLink = null;
                        vatLinkType = null;
                        exchangeVoucherCode = null;
                    }

                    recIdPlaced = null;
                }
                // The after-records separator lands on the last record line, or on the last header
                // item when no records were printed.
                if (settings.AddAfterRecordsSeparator)
                {
                    if (settings.AfterRecordsSeparator && result.BillItems.Count > 0)
                    {
                        result.BillItems.Last().SeparateItemFromNextItem = true;
                        result.BillItems.Last().SeparatorChar = settings.AfterRecordsSeparatorChar;
                    }

                    if (settings.AfterRecordsSeparatorSpace > 0)
                    {
                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            Name = String.Concat(Enumerable.Repeat("\u00A0" + Commands.CRLF, settings.AfterRecordsSeparatorSpace - 1)),
                            FontAtt = new FontAttribute(settings.FontAfterRecordsSeparator),
                        });
                    }
                }

                var paperKindsForSummaryInSale = new List<CallKindType>()
                {
                    CallKindType.CustomerInvoice,
                    CallKindType.CustomerCreditInvoice,
                    CallKindType.SupplierInvoice,
                    CallKindType.SupplierCreditInvoice,
                    CallKindType.CustomerProFormaInvoice,
                    CallKindType.SupplierProFormaInvoice,
                    CallKindType.CustomerAccumulatingInvoice,
                    CallKindType.SupplierAccumulatingInvoice,
                };

                // A non-zero cash settlement amount becomes result.RoundingTotal: a cash payment
                // in the paper's currency, using the cash font.
                var cashSettlement = paper?.TotalPrice?.TotalPriceCashSettlement;

                if (paper != null && cashSettlement?.RawItemPriceDph is decimal settlementValue && settlementValue != 0)
                {
                    // When CountDecimalPlaces reports no decimals, the value is rewritten through
                    // ToStringMinDecimals with the paper's TotalPriceDph places, and the original
                    // value is kept if parsing fails. Rounding then uses whichever is larger,
                    // TotalPriceDph or the counted places.
                    int adjustedPartsCash = settlementValue.CountDecimalPlaces();

                    if (adjustedPartsCash == 0)
                    {
                        settlementValue = settlementValue.ToStringMinDecimals(paper.RoundSettings.TotalPriceDph).ToDecimal(() =>
                        {
                            return settlementValue;
                        }).GetValueOrDefault();
                    }

                    result.RoundingTotal = new Bill.Payment(MediumOfPayment.Cash, settlementValue.Round(Math.Max(paper.RoundSettings.TotalPriceDph, adjustedPartsCash)), GetResourceText("POSCashEmbeddedTotalCashSettlement"), paper.PaperCurrency.NationalSym.Replace("€", "EUR"), null, new FontAttribute(FontNoToMediumOfPayment(MediumOfPayment.Cash, settings)));

                    // The printed subtotal and settlement lines are skipped only for fiscal bills
                    // on a legislation without fiscal devices when the device itself is fiscal.
                    if (!(settings.IsFiskal && GlobalSettings.IsLegislativeWithoutFiskalDevicesOrWithoutFiskal() && settings?.Device?.IsFiskalDevice() == true))
                    {
                        var settlementText = (cashSettlement.RawItemPriceDph).ToPrintString(GlobalSettings.ValueMask.GetTotalPriceDphMask());
                        var subtotalText = paper.TotalPrice.TotalPriceDphWithoutSettlement.ToPrintString(GlobalSettings.ValueMask.GetTotalPriceDphMask());
                        var settlementVatSuffix = string.Empty;
                        var subtotalVatSuffix = string.Empty;
                        // vatForPaper requires VAT rounding on the paper, item VAT printing, and
                        // no tax exception.
                        bool vatForPaper = IsVat(paper.RoundSettings) && settings.PaperRecordDph && paper.TaxException != true;

                        // With the settlement in tax, its VAT rate is shown as a letter: "A" plus
                        // the rate's position, where extra rates are counted after the configured
                        // ones and are added to goodsVatValuesMF when new. For example, rates 0,
                        // 10 and 20 with a settlement at 20 give " C". A rate of 5 not seen before
                        // is added and gives " D". The subtotal gets blanks of the same width.
                        if (vatForPaper && paper.TotalPrice.CashSettlementIsInTax)
                        {
                            var index = goodsVatValues.IndexOf(cashSettlement.Dph);
                            // An extra rate's letter comes after all configured rates.
                            if (index < 0 && goodsVatValuesMF.Contains(cashSettlement.Dph))
                                index = goodsVatValues.Count + goodsVatValuesMF.IndexOf(cashSettlement.Dph);
                            if (index < 0)
                            {
                                goodsVatValuesMF.Add(cashSettlement.Dph);
                                index = goodsVatValues.Count - 1 + goodsVatValuesMF.Count;
                            }
                            settlementVatSuffix = " " + Convert.ToChar(index + 65).ToStringOrEmpty();
                            subtotalVatSuffix = new string(' ', settlementVatSuffix.Length);
                        }
                        else if (vatForPaper)
                        {
                            // Without a rate letter, both lines get two blanks where the letter
                            // would stand.
                            settlementVatSuffix = "  ";
                            subtotalVatSuffix = settlementVatSuffix;
                        }

                        // The label is left-aligned in 18 characters and the amount right-aligned
                        // in 9, followed by the suffix. The subtotal excludes the settlement, and
                        // the second line shows the settlement itself.
                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            NameRight = string.Format("{0,-18} {1,9}{2}", GetResourceText("POSCashEmbeddedGroupTotal"), subtotalText, subtotalVatSuffix),
                            FontAtt = new FontAttribute(settings.FontPaperSumCurrency ?? 16),
                        });

                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            NameRight = string.Format("{0,-18} {1,9}{2}", GetResourceText("POSCashEmbeddedTotalCashSettlement"), settlementText, settlementVatSuffix),
                            FontAtt = new FontAttribute(settings.FontPaperSumCurrency ?? 16),
                        });
                    }
                }

                // The records footer text is always separated from the item before it, with no
                // explicit separator character.
                if (!String.IsNullOrWhiteSpace(settings.PaperRecordsFooterText))
                {
                    if (result.BillItems.Count > 0)
                    {
                        result.BillItems.Last().SeparateItemFromNextItem = true;
                    }

                    result.BillItems.Add(
                        new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = settings.PaperRecordsFooterText.Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontPaperRecordsFooterText ?? 16)
                        });
                }

                // itemRecordSeparator remembers the last item before the summary blocks. It gets
                // the records separator only at the end, and only if a summary block was written.
                BillItem itemRecordSeparator = null;
                int indexLastRecord = 0;
                bool summaryWritten = false;
                if (settings.PaperRecordsSeparator && result.BillItems.Count > 0)
                {
                    itemRecordSeparator = result.BillItems.Last();
                }

                // This index points at the last line before the summary block. The records spacer
                // is inserted right after it at the end, even though more lines have been added
                // since.
                indexLastRecord = result.BillItems.Count() - 1;
                var documentsForDPHCatalog = new List<CallKindType>() {
                CallKindType.CustomerInvoice,
                CallKindType.CustomerAccumulatingInvoice,
                 CallKindType.CustomerCreditInvoice,
                 CallKindType.SupplierInvoice,
                 CallKindType.SupplierAccumulatingInvoice,
                 CallKindType.SupplierCreditInvoice,
                 CallKindType.CustomerDeliveryList,
                 CallKindType.SupplierDeliveryList,
                 CallKindType.CustomerProFormaInvoice,
                 CallKindType.SupplierProFormaInvoice,
                CallKindType.CustomerOrder,
                CallKindType.SupplierOrder,
                CallKindType.CustomerOffer,
                CallKindType.CustomerRepair,
                CallKindType.CustomerTask,
                CallKindType.CustomerLending,
                CallKindType.CustomerOrderInternal,
                CallKindType.SupplierOffer,
                CallKindType.SupplierRepair,
                CallKindType.SupplierTask,
                CallKindType.SupplierBorrowing,
                CallKindType.SupplierOrderInternal,
                };

                // The VAT summary is printed for the listed kinds, or for any non-fiscal bill,
                // when PaperDphCatalog is on, there is no tax exception, and totalPrice has tax
                // rows. It reads totalPrice, so when records are printed it reflects the filtered
                // records.
                if ((documentsForDPHCatalog.Contains(paper != null ? paper.KindType : 0) || settings.IsNonFiskal) && (settings.PaperDphCatalog && paper?.TaxException != true) && totalPrice != null && totalPrice.Tax != null && totalPrice.Tax.Count > 0)
                {
                    summaryWritten = true;

                    // The header columns are 5, 9 and 9 characters wide and right-aligned,
                    // matching the rows below: rate, base, and VAT with the currency symbol.
                    var head = "% ".PadLeft(5, ' ') + " " + GetResourceText("POSCashEmbeddedSummaryHeaderBase").PadLeft(9, ' ') + (GetResourceText("VAT") + " " + paper?.PaperCurrency?.NationalSym).PadLeft(9, ' ').Replace("€", "EUR");
                    result.BillItems.Add(new BillItem()
                    {
                        ItemType = ItemType.Text,
                        Name = head.Replace("€", "EUR"),
                        FontAtt = new FontAttribute(settings.FontPaperSummaryHeader ?? 18),
                    });

                    foreach (var tax in totalPrice.Tax)
                    {
                        // Each row pads the rate to 5 and the base and VAT to 9 characters,
                        // separated by single spaces. The number form comes from the value masks.
                        var name = tax.Dph.ToPrintString(GlobalSettings.ValueMask.GetDphMask()).PadLeft(5, ' ')
                            + " " + tax.BaseTax.ToPrintString(GlobalSettings.ValueMask.GetTotalPriceMask()).PadLeft(9, ' ')
                            + " " + tax.TaxValue.ToPrintString(GlobalSettings.ValueMask.GetTotalPriceMask()).PadLeft(9, ' ');

                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = name.Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontPaperSummary ?? 16),
                        });

                    }

                    if (settings.PaperSummarySeparator && result.BillItems.Count > 0)
                    {
                        result.BillItems.Last().SeparateItemFromNextItem = true;
                        result.BillItems.Last().SeparatorChar = settings.PaperSummarySeparatorSpaceChar;
                    }

                    // Unlike the other spacers, only counts above one add a spacer here. A count
                    // of 2 gives one CR character.
                    if (settings.PaperSummarySeparatorSpace > 1)
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = "".PadLeft(settings.PaperSummarySeparatorSpace - 1, Convert.ToChar(Commands.CR)),
                            FontAtt = new FontAttribute(16),
                        });
                    }
                }

                if (settings.IsFiskal)
                {
                    // Fiscal bills always get a line separator before the totals area, in the
                    // total-summary font.
                    result.BillItems.Add(new BillItem()
                    {
                        ItemType = ItemType.LineSeparator,
                        FontAtt = new FontAttribute(settings.FontPaperTotalSummary ?? 4)
                    });

                    // The VAT report is printed only for receipts on a legislation without fiscal
                    // devices where the device is not fiscal. The paper kind must either lie
                    // outside the VAT-summary kinds or have PaperDphCatalog on, and there must be
                    // no tax exception.
                    if (isReceipt && GlobalSettings.IsLegislativeWithoutFiskalDevicesOrWithoutFiskal() && settings.Device?.IsFiskalDevice() == false)
                    {
                        if (!GlobalIsVatayer() || this.GlobalSettings.IsLegislativeWithoutFiskalDevicesOrWithoutFiskal())
                        {
                            if (!documentsForDPHCatalog.Contains(paper != null ? paper.KindType : 0) || settings.PaperDphCatalog)
                            {
                                if (paper?.TaxException != true)
                                {
                                    PrintPaperVatReport(result, settings, totalPrice, goodsVatValues, goodsVatValuesMF,  settings.PaperVatReportType);
                                }
                            }
                        }
                    }

                    if (settings.PaperTotalSumarSeparatorSpace > 0)
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = "".PadLeft(settings.PaperTotalSumarSeparatorSpace - 1, Convert.ToChar(Commands.CR)),
                            FontAtt = new FontAttribute(16),
                        });
                    }

                    // Tip lines appear only on fiscal bills with a non-zero tip. The second line
                    // adds the tip to totalPrice.TotalPriceDph. For example, 20.00 with a tip of
                    // 2.00 prints 22.00.
                    if (settings.PaperTotalSumarTipValue && paper?.PaperTip != 0)
                    {
                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            NameRight = string.Format("{0,-18} {1,9}", settings.PaperTotalSumarTipValueText ?? GetResourceText("POSCashEmbeddedPaperTipText"), paper?.PaperTip.ToPrintString(GlobalSettings.ValueMask.GetTotalPriceMask(), paper.PaperCurrency.NationalSym)).Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontPaperTotalSumarTipValue ?? 16),
                        });
                    }

                    if (settings.PaperTotalSumarPaperWithTipValue && paper?.PaperTip != 0)
                    {
                        result.BillItems.Add(new BillItem
                        {
                            ItemType = ItemType.Text,
                            NameRight = string.Format("{0,-18} {1,9}", settings.PaperTotalSumarPaperWithTipValueText ?? GetResourceText("POSCashEmbeddedPaperWithTipText"), (totalPrice.TotalPriceDph + paper?.PaperTip).ToPrintString(GlobalSettings.ValueMask.GetTotalPriceMask(), paper.PaperCurrency.NationalSym)).Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontPaperTotalSumarPaperWithTipValue ?? 16),
                        });
                    }
                }

                // groupCount is taken from records as filtered above, or from the unfiltered list
                // when record printing is off.
                int groupCount = records != null ? records.GroupBy(x => x.ItemGroupName).Count() : 0;

                if (settings.PaperRecordsPlaces && groupCount > 1 && records != null)
                {
                    var groupData = new List<string>();
                    // Groups are ordered by the ToInt(9999) value of their name, then by the name
                    // itself. A blank name prints as the POSSaleGoodsWithoutPlace text. Each sum
                    // adds the ItemPriceDph values and rounds to the largest ItemPriceDph rounding
                    // in the group.
                    foreach (var group in records.GroupBy(x => x.ItemGroupName).OrderBy(x => x.Key.ToInt(9999)).ThenBy(x => x.Key))
                    {
                        var groupName = string.IsNullOrWhiteSpace(group.Key) ? GetResourceText("POSSaleGoodsWithoutPlace") : group.Key;
                        var priceSum = group.Select(x => x.GoodsPrice?.ItemPriceDph ?? 0).Sum().Round(group.Max(x => x.GoodsPrice?.RoundSettings.ItemPriceDph ?? 0));
                        groupData.Add($"{groupName}: {priceSum}");
                    }

                    // The groups are joined with " | " and prefixed with PaperRecordsGroupsText.
                    // For example, "Bar: 12.50 | Kitchen: 8.00".
                    var groupsText = String.Join(" | ", groupData);

                    if (!string.IsNullOrWhiteSpace(groupsText))
                    {
                        summaryWritten = true;
                        groupsText = settings.PaperRecordsGroupsText + groupsText;
                        result.BillItems.Add(
                        new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = groupsText.Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontPaperRecordsGroupsText ?? 17)
                        });

                        if (settings.PaperRecordsGroupsSeparator && result.BillItems.Count > 0)
                        {
                            result.BillItems.Last().SeparateItemFromNextItem = true;
                            result.BillItems.Last().SeparatorChar = settings.PaperRecordsGroupsSeparatorChar;
                        }

                        if (settings.PaperRecordsGroupsSeparatorSpace > 0)
                        {
                            result.BillItems.Add(new BillItem()
                            {
                                ItemType = ItemType.Text,
                                Name = "".PadLeft(settings.PaperRecordsGroupsSeparatorSpace - 1, Convert.ToChar(Commands.CR)),
                                FontAtt = new FontAttribute(16),
                            });
                        }
                    }
                }


                // afterAdded tracks the after-text and customer-card lines, which share one
                // separator and spacer.
                bool afterAdded = false;

                // After texts are the paper's PaperTexts of type After, in the same order and
                // joining as the before texts. They also count as a summary block for the records
                // separator.
                var paperAfterText = paper?.PaperTexts?.Where(x => x.SystemType == (int)PaperTextItemType.After)?.OrderBy(x => x.ItemNo).ThenBy(x => x.CreateDate)?.Select(x => x.Text)?.ToList()?.Join("\n");

                if (!String.IsNullOrWhiteSpace(paperAfterText))
                {
                    summaryWritten = true;
                    result.BillItems.Add(new BillItem()
                    {
                        ItemType = ItemType.Text,
                        Name = paperAfterText.Replace("€", "EUR"),
                        FontAtt = new FontAttribute(settings.FontPaperAfterText ?? 16)
                    });
                    afterAdded = true;
                }

                BillItem separePaperNoBillItem = null;
                // On fiscal bills the paper number goes near the footer, as PaperNoHeader followed
                // by PaperNo. The item is kept so the bottom category and the user name can be
                // placed into it. It is removed if it ends up with no text.
                if (settings.PaperNo && settings.IsFiskal)
                {
                    separePaperNoBillItem = new BillItem()
                    {
                        ItemType = ItemType.Text,
                        Name = settings.PaperNoHeader + paper?.PaperNo,
                        FontAtt = new FontAttribute(settings.FontPaperNo ?? 16)
                    };

                    result.BillItems.Add(separePaperNoBillItem);

                    // On a Slovak customer receipt, the paper number is blanked because eKasa
                    // supplies its own receipt number. The empty item can then be reused for the
                    // user line or removed when it stays empty.
                    if (paper?.RoundSettings?.GetLegislative(GlobalSettings) == Shared.Data.CountryLegislativeType.Slovakia && isReceipt && paper.KindType == CallKindType.CustomerReceipt)
                    {
                        separePaperNoBillItem.Name = "";
                    }

                }

                // Bottom placement of the category goes to the right side of the fiscal
                // paper-number item when no explicit label text is set. Otherwise it gets its own
                // line, with the same label and transport swap as in the header.
                if (settings.PaperCategoryName && settings.PaperCategoryNameBottom && !string.IsNullOrWhiteSpace(categoryName))
                {
                    if (separePaperNoBillItem != null && string.IsNullOrWhiteSpace(settings.PaperCategoryNameTextNullable))
                    {
                        separePaperNoBillItem.NameRight = categoryName.Replace("€", "EUR");
                    }
                    else
                    {
                        var leftText = $"{settings.PaperCategoryNameText}:";
                        var rightText = categoryName;
                        if (settings.AddTransportKindNameToPaperCategoryName)
                        {
                            if (!string.IsNullOrWhiteSpace(paper?.PreTransportKind?.Name))
                            {
                                leftText = $"{rightText}:";
                                rightText = paper?.PreTransportKind?.Name ?? string.Empty;
                            }
                        }

                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = leftText,
                            NameRight = rightText.Replace("€", "EUR"),
                            FontAtt = new FontAttribute(settings.FontPaperCategoryName ?? 0),
                        });

                    }
                }

                // The delivery order number is printed for receipts at a delivery table that have
                // an OrderNoInt. The optional spacer before it is CR-padded to
                // PrintDeliveryOrderNoSpace minus one.
                if (settings.PrintDeliveryOrderNo && paper.IsPaperAtDeliveryTable() && isReceipt && (paper as Bussiness.Data.ArtReceipt)?.OrderNoInt != null)
                {
                    if (settings.PrintDeliveryOrderNoAddSpace)
                    {
                        result.BillItems.Add(
                            new BillItem()
                            {
                                ItemType = ItemType.Text,
                                Name = "".PadLeft(settings.PrintDeliveryOrderNoSpace - 1, Convert.ToChar(Commands.CR)),
                                FontAtt = new FontAttribute(settings.FontPrintDeliveryOrderNoSpace ?? 16)
                            });
                    }
                    result.BillItems.Add(
                         new BillItem()
                         {
                             ItemType = ItemType.Text,
                             Name = string.Format(GetResourceText("POSCashEmbeddedDeliveryOrderNoText"), (paper as Bussiness.Data.ArtReceipt)?.OrderNoInt),
                             NameCenter = settings.PrintDeliveryOrderNoCenter,
                             FontAtt = new FontAttribute(settings.FontPrintDeliveryOrderNo ?? 13)
                         });
                }

                // The date prefers SuppliedDate, then CreateDate, then the current time.
                if (settings.PrintDateTime && settings.PrintDateTimeInFooter)
                {
                    var currentDateTime = paper?.SuppliedDate ?? paper?.CreateDate ?? DateTime.Now;


                    // The format is dd.MM.yyyy HH:mm. ":ss" is added when
                    // DateTimeFormatWithSeconds is true, or, when it is unset, on Slovak
                    // legislation. The right side shows the variable symbol, or PaperNoInt when
                    // that is blank.
                    result.BillItems.Add(
                        new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = currentDateTime.ToString("dd.MM.yyyy HH:mm" + ((settings.DateTimeFormatWithSeconds) ?? (paper?.RoundSettings?.GetLegislative(GlobalSettings) == Shared.Data.CountryLegislativeType.Slovakia) ? ":ss" : "")),
                            NameRight = !string.IsNullOrWhiteSpace(paper?.PaperVarSym) ? paper?.PaperVarSym : paper?.PaperNoInt.ToStringOrEmpty(),
                            FontAtt = new FontAttribute(settings.FontpaperDate ?? 16)
                        });
                }

                if (settings.User && !String.IsNullOrWhiteSpace(settings.UserName))
                {
                    // The user name fills the fiscal paper-number item when its name is empty,
                    // which is the Slovak receipt case. Otherwise it gets its own line.
                    if (separePaperNoBillItem != null && String.IsNullOrWhiteSpace(separePaperNoBillItem.Name))
                    {
                        separePaperNoBillItem.Name = String.Format("{0} {1}", GetResourceText("POSCashEmbeddedCreator"), settings.UserName);
                    }
                    else
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = GetResourceText("POSCashEmbeddedCreator"),
                            NameRight = settings.UserName,
                            FontAtt = new FontAttribute(settings.FontUser ?? 16)
                        });
                    }

                }

                // A paper-number item still empty on both sides here is removed, so no blank line
                // is printed.
                if (separePaperNoBillItem != null && string.IsNullOrWhiteSpace(separePaperNoBillItem.Name) &&
                   string.IsNullOrWhiteSpace(separePaperNoBillItem.NameRight))
                {
                    result.BillItems.Remove(separePaperNoBillItem);
                    separePaperNoBillItem = null;
                }

                // A customer card number from the invoice contact is printed with its header, and
                // counts for the after-text separator.
                if (settings.PaperCustomerCard)
                {
                    if (paper?.InvoiceContact != null)
                    {
                        var customerCardNo = paper?.InvoiceContact?.CustomerCardNo;
                        if (!String.IsNullOrWhiteSpace(customerCardNo))
                        {
                            result.BillItems.Add(new BillItem()
                            {
                                ItemType = ItemType.Text,
                                Name = $"{settings.PaperCustomerCardHeader}: {customerCardNo}",
                                FontAtt = new FontAttribute(settings.FontPaperCustomerCard ?? 16)
                            });
                            afterAdded = true;
                        }
                    }
                }

                // The after separator and spacer follow whichever of the after text or customer
                // card line was added last.
                if (afterAdded)
                {
                    if (settings.PaperAfterTextSeparator && result.BillItems.Count > 0)
                    {
                        result.BillItems.Last().SeparateItemFromNextItem = true;
                        result.BillItems.Last().SeparatorChar = settings.PaperAfterTextSeparatorChar;
                    }

                    if (settings.PaperAfterTextSeparatorSpace > 0)
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = "".PadLeft(settings.PaperAfterTextSeparatorSpace - 1, Convert.ToChar(Commands.CR)),
                            FontAtt = new FontAttribute(16),
                        });
                    }
                }

                // The signature block prints an optional spacer, then a separator on the last
                // item, the signature text, and a trailing spacer.
                if (settings.PaperInvoiceSign)
                {
                    if (settings.PaperInvoiceSignBeforeSpace > 0)
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = "".PadLeft(settings.PaperInvoiceSignBeforeSpace - 1, Convert.ToChar(Commands.CR)),
                            FontAtt = new FontAttribute(16),
                        });
                    }

                    if (settings.PaperInvoiceSignSeparator && result.BillItems.Count > 0)
                    {
                        result.BillItems.Last().SeparateItemFromNextItem = true;
                        result.BillItems.Last().SeparatorChar = settings.PaperInvoiceSignSeparatorChar;
                    }

                    if (!string.IsNullOrWhiteSpace(settings.PaperInvoiceSignText))
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = settings.PaperInvoiceSignText,
                            FontAtt = new FontAttribute(settings.FontPaperInvoiceSignText ?? 16),
                        });
                    }

                    if (settings.PaperInvoiceSignSpace > 0)
                    {
                        result.BillItems.Add(new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = "".PadLeft(settings.PaperInvoiceSignSpace - 1, Convert.ToChar(Commands.CR)),
                            FontAtt = new FontAttribute(16),
                        });
                    }
                }

                // summaryWritten is set by the VAT summary, the group totals and the after texts.
                // Only then does the item before the summaries get the records separator and the
                // spacer.
                if (summaryWritten)
                {
                    if (settings.PaperRecordsSeparator && itemRecordSeparator != null)
                    {
                        itemRecordSeparator.SeparateItemFromNextItem = true;
                        itemRecordSeparator.SeparatorChar = settings.PaperRecordsSeparatorChar;
                    }

                    // indexLastRecord is -1 when the list was empty before the summary block, so
                    // the spacer is then not inserted.
                    if (settings.PaperRecordsSeparatorSpace > 0 && indexLastRecord >= 0)
                    {
                        var sep = new BillItem()
                        {
                            ItemType = ItemType.Text,
                            Name = "".PadLeft(settings.PaperRecordsSeparatorSpace - 1, Convert.ToChar(Commands.CR)),
                            FontAtt = new FontAttribute(16),
                        };

                        // If no items were added after indexLastRecord, the spacer is appended at
                        // the end instead.
                        if (indexLastRecord + 1 < result.BillItems.Count())
                        {
                            result.BillItems.Insert(indexLastRecord + 1, sep);
                        }
                        else
                        {
                            result.BillItems.Add(sep);
                        }
                    }
                }


                // Each payment of the receipt that has an after text prints it, with a CR spacer
                // before and after when PaperPaymentsAfterTextsSeparator is positive.
                if (settings.PaperPaymentsAfterTexts && isReceipt && paper is ArtReceipt)
                {
                    foreach (var item in (paper as ArtReceipt)?.PaperPayments ?? new())
                    {
                        if (!String.IsNullOrWhiteSpace(item.Payment?.AfterText))
                        {
                            if (settings.PaperPaymentsAfterTextsSeparator > 0)
                            {
                                result.BillItems.Add(new BillItem()
                                {
                                    ItemType = ItemType.Text,
                                    Name = "".PadLeft(settings.PaperPaymentsAfterTextsSeparator - 1, Convert.ToChar(Commands.CR)),
                                    FontAtt = new FontAttribute(0),
                                });
                            }

                            var resultItem = new BillItem()
                            {
                                Name = item.Payment?.AfterText,
                                ItemType = ItemType.Text,
                                FontAtt = new FontAttribute(settings.FontPaperPaymentsAfterTexts ?? 0)
                            };
                            result.BillItems.Add(resultItem);
                            if (settings.PaperPaymentsAfterTextsSeparator > 0)
                            {
                                result.BillItems.Add(new BillItem()
                                {
                                    ItemType = ItemType.Text,
                                    Name = "".PadLeft(settings.PaperPaymentsAfterTextsSeparator - 1, Convert.ToChar(Commands.CR)),
                                    FontAtt = new FontAttribute(0),
                                });
                            }
                        }
                    }
                }

                // A barcode of the paper number is added when PaperEanNumber is set. Position and
                // type come from integer settings, with 0 when unset.
                if (!string.IsNullOrEmpty(paper?.PaperNo) && settings.PaperEanNumber)
                {
                    result.BarCode = new BarCode();
                    result.BarCode.Code = paper.PaperNo;
                    result.BarCode.Height = settings.PaperEanHeight;
                    result.BarCode.CodeStringPosition = (BarCodeStringPosition)(settings.PaperEanPosition ?? 0);
                    result.BarCode.CodeType = (BarCodeType)(settings.PaperEanType ?? 0);
                    result.BarCode.WidthIndex = settings.PaperEanWidth;
                }

                // The footer is emptied under the same condition that printed program info in the
                // header, so that info appears only once.
                string footerStr;

                //ak je už v hlavičke bloku tlačiť info o programe, potom footer nech je prázdny
                if (settings.PrintProgramFooter && ((settings.PrintProgramFooterInHead == true) || (!settings.PrintProgramFooterInHead.HasValue && Bussiness.Data.PaperExtendenMethods.DefaultPrintEcrPaperProgramHeader)) &&
                    paper?.KindType == CallKindType.CustomerReceipt &&
                    GlobalArtemis.IsPosMobile && !GlobalArtemis.IsPOSMobileOnlyForSale &&
                    (this.GetLegislative() != Shared.Data.CountryLegislativeType.Slovakia && GlobalArtemis.IsPosMobile || !GlobalArtemis.IsPOSMobileOnlyForSale))
                {
                    footerStr = "";
                }
                else
                {
                    // Compact mode removes the spaces after commas in ConstFooterText. For
                    // example, "a, b" becomes "a,b".
                    footerStr = settings.PaperCompactMode ? ConstFooterText.Replace(", ", ",") : ConstFooterText;
                }

                // A non-blank PaperAfterText setting replaces the footer text entirely, including
                // the empty footer.
                var usedFooterStr = !string.IsNullOrWhiteSpace(settings.PaperAfterText) ? settings.PaperAfterText : footerStr;

                if (!string.IsNullOrWhiteSpace(usedFooterStr))
                {
                    result.FooterLines = new List<TextItem>()
                    {
                        new TextItem(usedFooterStr, new FontAttribute(settings.FontPaperAfterText ?? 16))
                    };
                }

                categoryName = null;
                goodsVatValues = null;
                goodsVatValuesMF = null;
            }

            // From here on the code also runs without a paper. totalRecordSum reads the paper's
            // own TotalPrice rather than totalPrice, so the printed total does not depend on
            // record filtering.
            string paymentCurrencySym = null;
            decimal? totalCasSum = null;
            decimal? totalCasSumNegativ = null;
            decimal totalSum = 0;
            decimal totalRecordSum = paper?.TotalPrice?.TotalPriceDph ?? 0;

            // Payments passed in by the caller take priority over the receipt's own PaperPayments.
            List<Artemis.Bussiness.Data.IPaperPayment> paymentsArray = paymentsInput ?? ((paper as ArtReceipt)?.PaperPayments?.AsIPaperPayments());
            // The payment kind of each payment line, so a later cash payment merges only into a
            // cash line of its own kind.
            var paymentLineKinds = new Dictionary<Bill.Payment, string>(ReferenceEqualityComparer.Instance);
            // Zero values and voucher payments are skipped, and payment-back records only add to
            // the cash totals. Every other payment is merged into an existing payment line or
            // added as a new one. countPayment numbers the lines in processing order.
            if (paymentsArray.HasAny())
            {
                var countPayment = 1;
                foreach (var item in (paymentsArray ?? new()))
                {
                    var value = item.PaperPaymentValue;

                    if (value == 0)
                    {
                        continue; //pokial je polozka s nulovou hodnotou preskocit
                    }

                    // The payment medium is resolved before the filters, because Debit payments
                    // below are shown with their sign reversed.
                    var paymentMedium = GetPaymentType(item);

                    if (item.PaymentKind?.SystemType.InList((int)SystemTables.A_PAYMENT_TEXT_VOUCHERS, (int)SystemTables.A_PAYMENT_VOUCHERS, (int)SystemTables.AT_PAPER_PAYMENT_TEXT_VOUCHERS, (int)SystemTables.AT_PAPER_PAYMENT_VOUCHERS) == true ||
                        item.AccountKind?.SystemType.InList((int)SystemTables.AT_PAPER_VOUCHERS, (int)SystemTables.AT_PAPER_VOUCHER) == true)
                    {
                        continue; // poukazky
                    }
                    // Payment-back records add their value to totalCasSum when non-negative and to
                    // totalCasSumNegativ otherwise. They create no payment line and do not count
                    // in totalSum.
                    if (item.AccountKind?.SystemType == (int)SystemTables.AT_PAYMENT_BACK)
                    {
                        if (value >= 0)
                        {
                            totalCasSum = (totalCasSum ?? 0) + value;
                        }
                        else
                        {
                            totalCasSumNegativ = (totalCasSumNegativ ?? 0) + value;
                        }
                        continue;
                    }

                    string itemCurrencySym = paper?.PaperCurrency.NationalSym.Replace("€", "EUR");

                    // Debit payments are shown and totalled with their sign reversed. For example,
                    // 5 becomes -5.
                    if (paymentMedium == MediumOfPayment.Debit)
                    {
                        value = -value;
                    }

                    // The cash-desk payment kind is preferred. Otherwise the kind is loaded by its
                    // Guid, with an empty string when the payment has none.
                    var paymentKind = item.CashDeskPaymentKind
                                      ??
                                      await _dataProvider.GetPaymentKind((item.PaymentKind?.Guid) ?? string.Empty);

                    // Only kinds with IsPayment, or with no known kind, are merged. A cash payment
                    // joins a cash line of the same payment-kind Guid. Any other payment joins a
                    // line of the same medium, medium number and currency symbol. Non-payment
                    // kinds always get their own line.
                    var resultPayment = (paymentKind?.IsPayment ?? true) ? result.Payments.FirstOrDefault(p =>
                        (p.MediumOfPayment == MediumOfPayment.Cash &&
                         paymentMedium == MediumOfPayment.Cash &&
                         paymentLineKinds.GetValueOrDefault(p) == paymentKind?.Guid) ||
                        (p.MediumOfPayment != MediumOfPayment.Cash &&
                         p.MediumOfPayment == paymentMedium &&
                         p.MediumOfPaymentNo == (int) paymentMedium &&
                         p.CurrencySymbol == itemCurrencySym)) : null;

                    bool newObject = false;
                    decimal mergedValue = 0;
                    if (resultPayment == null)
                    {
                        resultPayment = new Bill.Payment();
                        newObject = true;
                    }
                    else
                    {
                        // On a merge, the value becomes the running total of the merged line, while
                        // only this payment's own value is added to totalSum and the cash totals.
                        // Two cash payments of 10 and 5 therefore add 10 and then 5.
                        mergedValue = resultPayment.PaymentValue;
                        value += mergedValue;
                    }

                    totalSum += value - mergedValue;

                    // The first counted payment's currency symbol becomes the symbol of the total
                    // and of the paid-amount commands.
                    if (paymentCurrencySym == null)
                    {
                        paymentCurrencySym = itemCurrencySym;
                    }

                    // A merged line takes over the latest payment's currency, medium and font, and
                    // gets a new OrderNo. Its number is therefore that of the last payment merged
                    // into it.
                    resultPayment.CurrencySymbol = itemCurrencySym;
                    resultPayment.MediumOfPayment = paymentMedium;
                    resultPayment.FontAtt = new FontAttribute(FontNoToMediumOfPayment(resultPayment.MediumOfPayment, settings));
                    resultPayment.OrderNo = countPayment++;

                    // As with the settlement, a value without decimals is rewritten with the
                    // paper's TotalPriceDph places (2 without rounding settings), and then rounded
                    // to at least that many places.
                    int adjustedPart = value.CountDecimalPlaces();

                    if (adjustedPart == 0)
                    {
                        value = value.ToStringMinDecimals(paper?.RoundSettings?.TotalPriceDph ?? 2).ToDecimal(() => {
                            return value;
                        }).GetValueOrDefault();
                    }

                    resultPayment.PaymentValue = value.Round(Math.Max(paper?.RoundSettings?.TotalPriceDph ?? 2, adjustedPart));

                    // The text is set for new lines, and for merged lines only when their text is
                    // still blank.
                    if (newObject || string.IsNullOrWhiteSpace(resultPayment.Text))
                    {
                        resultPayment.Text = GetPaymentTypeText(item, paymentKind);
                    }

                    // When the payment currency differs from the paper currency, compared by Guid
                    // ignoring case, the paid foreign amount and the course are appended. The sign
                    // of the foreign amount follows the line value. For example, 20 paid for a
                    // value of -5 prints -20. "/quantity" is added when CurrencyQuantity is
                    // neither 0 nor 1.
                    if (item.PaperCurrency != null && paper != null && !string.Equals(this.GetCurrencyOrNational(item.PaperCurrency).Guid, this.GetCurrencyOrNational(paper.PaperCurrency).Guid, StringComparison.CurrentCultureIgnoreCase))
                    {
                        decimal payCurrency = item.PayedValue;

                        if (payCurrency > 0 && value < 0 || payCurrency < 0 && value > 0)
                        {
                            payCurrency = -payCurrency;
                        }

                        var course = (item.CurrencyCourse ?? 1).ToStringMinDecimals(paper.RoundSettings.TotalPriceDph);
                        if (item.CurrencyQuantity != null && item.CurrencyQuantity != 0 && item.CurrencyQuantity != 1)
                        {
                            course += "/" + item.CurrencyQuantity.PrintDecimalToStr();
                        }

                        resultPayment.Text += " " + string.Format("({0}{1} / {2})", payCurrency.PrintDecimalToStr(), item.PaperCurrency.NationalSym.Replace("€", "EUR"), course);

                    }

                    // Only new lines are added to Payments and recorded with their payment-kind
                    // Guid, which the cash merge rule reads.
                    if (newObject)
                    {
                        result.Payments.Add(resultPayment);
                        paymentLineKinds[resultPayment] = paymentKind?.Guid;
                    }

                    // Only this payment's own share goes into the positive or negative cash total,
                    // so merging does not count a value twice.
                    if (value - mergedValue >= 0)
                    {
                        totalCasSum = (totalCasSum ?? 0) + value - mergedValue;
                    }
                    else
                    {
                        totalCasSumNegativ = (totalCasSumNegativ ?? 0) + value - mergedValue;
                    }

                    resultPayment = null;
                }

                paymentsArray = null;
            }

            // The date is printed in the bill head only on non-fiscal bills, and only when it was
            // not already printed in the footer.
            bool billDateTimeAdd = result.NonFiscal && settings.PrintDateTime && !settings.PrintDateTimeInFooter;

            result.DateInfo = new DateDesc(billDateTimeAdd, GetResourceText("POSCashRegisterActionsDateDayReport") + " ", new FontAttribute(settings.FontpaperDate ?? 16));
            // The total is shown only on fiscal bills, rounded like the payments. The last
            // argument is totalSum minus the record total. For example, payments of 10.00 against
            // 8.50 give 1.50.
            result.TotalInfo = new TotalDesc(!result.NonFiscal, totalRecordSum.Round(Math.Max(paper?.RoundSettings?.TotalPriceDph ?? 2, totalRecordSum.CountDecimalPlaces())), GetResourceText("POSCashRegisterActionsTotalPrice"), paymentCurrencySym, new FontAttribute(settings.FontPaperTotalSummary ?? 4), totalCasSum, -totalRecordSum + totalSum);

            // Positive paid totals become a ShowPaidAmount command before the sale, and negative
            // ones after it, neither expecting an answer. A missing cmdArgs list is created for
            // them.
            if (settings.SendPayedValuesToDisplay)
            {
                if ((totalCasSum != null || (totalCasSumNegativ != null && totalCasSumNegativ != 0)))
                {
                    if (cmdArgs == null)
                    {
                        cmdArgs = new();
                    }

                    if (totalCasSum != null)
                    {
                        cmdArgs.Add(new CreateCommandArgs() { CommandType = Command.ShowPaidAmount, PayedValue = totalCasSum.GetValueOrDefault().Round(Math.Max(paper?.RoundSettings?.TotalPriceDph ?? 2, totalCasSum.GetValueOrDefault().CountDecimalPlaces())), PayedValueCurrencySym = paymentCurrencySym, BeforeSale = true, Answer = false });
                    }

                    if (totalCasSumNegativ != null && totalCasSumNegativ != 0)
                    {
                        cmdArgs.Add(new CreateCommandArgs() { CommandType = Command.ShowPaidAmount, PayedValue = totalCasSumNegativ.GetValueOrDefault().Round(Math.Max(paper?.RoundSettings?.TotalPriceDph ?? 2, totalCasSumNegativ.GetValueOrDefault().CountDecimalPlaces())), PayedValueCurrencySym = paymentCurrencySym, BeforeSale = false, Answer = false });
                    }
                }
            }
            result.DocumentName = paper?.PaperNo;
            // DocumentIdent joins RecType and RecId with a semicolon. Without a paper it is just
            // ";".
            result.DocumentIdent = $"{paper?.RecType};{paper?.RecId}";
            result.Guid = paper?.PaperGuid;

            // eKasa data is attached under the same Slovak conditions used for the record lines.
            // Non-receipt papers get it with no paragon number.
            if (!result.NonFiscal && paper?.TotalPrice?.RoundSettings?.GetLegislative(GlobalSettings) == Shared.Data.CountryLegislativeType.Slovakia && GlobalSettings.VatSettings?.EkasaSettings?.IsEKasaActive == true && !settings.IsMFDisable)
            {
                string EKasaParagonNo = null;
                string EKasaParagonNoEmail = null;
                DateTime? EKasaParagonDate = null;
                EKasaSaleMode eKasaSaleMode = EKasaSaleMode.None;
                if (isReceipt)
                {
                    // A blank paragon number becomes null. Only a present number gets a date,
                    // which falls back to IssueDate and then CreateDate.
                    EKasaParagonNo = ((paper as Bussiness.Data.ArtReceipt)?.EKasaParagonNo).TrimOrDefault();
                    EKasaParagonDate = (paper as Bussiness.Data.ArtReceipt)?.EKasaParagonDate;
                    if (string.IsNullOrWhiteSpace(EKasaParagonNo))
                    {
                        EKasaParagonNo = null;
                    }
                    if (!string.IsNullOrWhiteSpace(EKasaParagonNo) && EKasaParagonDate == null)
                    {
                        EKasaParagonDate = (paper as Bussiness.Data.ArtReceipt)?.IssueDate ?? paper.CreateDate;
                    }

                    // Email sending switches the sale mode to Email, unless the paper should also
                    // be printed, in which case it stays None. The customer email is passed either
                    // way.
                    if ((paper as Bussiness.Data.ArtReceipt)?.MFSendPaperAsEmail == true && GlobalSettings?.EnableSendEcrPapersToEmail() == true)
                    {
                        EKasaParagonNoEmail = (paper as Bussiness.Data.ArtReceipt)?.MFCustomerEmail;

                        eKasaSaleMode = GlobalSettings?.SendPapersToEmail?.AlsoPrintPaper == true ? EKasaSaleMode.None : EKasaSaleMode.Email;
                    }
                }

                result.EKasaData = new EKasaData(eKasaSaleMode, new FontAttribute(settings.FontPaperEKasaUID ?? 16), null, null, EKasaParagonNo, EKasaParagonDate, EKasaParagonNoEmail);
            }


            paymentCurrencySym = null;

            // When the last item of a fiscal bill ends in a non-default font, an empty item in
            // font 0 is added after it. Non-fiscal bills and bills without items are left as they
            // are.
            if (!result.NonFiscal && settings.FiskalPaperOnEndResetFont && result.BillItems.HasAny())
            {
                var lastRec = result.BillItems.LastOrDefault();
                if (lastRec is not null && lastRec.FontAtt is not null && lastRec.FontAtt.FontAttDefNo != 0)
                {
                    result.BillItems.Add(
                    new BillItem()
                    {
                        ItemType = ItemType.Text,
                        Name = String.Empty,
                        FontAtt = new FontAttribute(0)
                    });
                }
            }

            // BillType is Fiskal in every case. The fiscal or non-fiscal distinction is carried by
            // NonFiscal.
            result.BillType = BillType.Fiskal;
            result.ReturnAnswer = answer;
            result.BillCutMode = BillCutMode.Full; //pre papier nastav vzdy full
            result.CountOfCopies = settings.PaperRecordCopies;
            result.DocumentCreator = GlobalArtemis.ApplicationName;
            result.DocumentVersion = GlobalArtemis.EzopVersionShort;

            if (cmdArgs != null && cmdArgs.Count > 0)
            {
                // Each argument is turned into a device command. Arguments for which
                // CreatePOSCommand returns null add nothing, but they still use up a position
                // number.
                for (int i = 0; i < cmdArgs.Count; i++)
                {
                    // Commands without a number are numbered by their position, which the sort
                    // below then uses.
                    if (cmdArgs[i].ItemNo == null)
                    {
                        cmdArgs[i].ItemNo = i;
                    }

                    var command = CreatePOSCommand(cmdArgs[i]);
                    if (command != null)
                    {
                        result.Commands.Add(command);
                    }
                }

                // After sorting, a bill without a document name takes the first command's Command
                // text as its name.
                result.Commands = Bill.SortCommands(result.Commands).ToList();

                if(string.IsNullOrWhiteSpace(result.DocumentName) && result.Commands.HasAny())
                {
                    result.DocumentName = result.Commands.Select(c => c.Command.ToStringOrEmpty()).FirstOrDefault();
                }
            }

            return result;
        }

    }
}
