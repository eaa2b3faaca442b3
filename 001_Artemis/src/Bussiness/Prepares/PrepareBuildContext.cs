/*
 * Holds the inputs read by PrepareDisplayBuilder.Build and Count: orders, printers, rooms, a
 * goods-to-printer map, the display settings and two routing flags passed to PrintRouting.
 */
using System;
using System.Collections.Generic;
using Artemis.Bussiness.Data;
using Artemis.Shared.Data;

namespace Artemis.Bussiness.Prepares
{
    /// <summary>
    /// Контекст построения отображения.
    /// </summary>
    public class PrepareBuildContext
    {
        public List<ArtOrder> Orders { get; set; } = new List<ArtOrder>();
        public List<PrinterDevice> Printers { get; set; } = new List<PrinterDevice>();
        public List<SaleRoom> Rooms { get; set; } = new List<SaleRoom>();
        /// <summary>
        /// Keys are matched ignoring case.
        /// </summary>
        public Dictionary<string, List<GoodsItemDeviceRecord>> GoodsPrinters { get; set; } =
            new Dictionary<string, List<GoodsItemDeviceRecord>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// When null, Build returns an empty result and Count returns 0.
        /// </summary>
        public PrepareDisplayDevice Display { get; set; }
        public int? GlobalPrintOrderRecordsType { get; set; }
        public bool PrintRecordsOnPrinterImmedeatly { get; set; } = true;
        public DateTime Now { get; set; } = DateTime.Now;
    }
}
