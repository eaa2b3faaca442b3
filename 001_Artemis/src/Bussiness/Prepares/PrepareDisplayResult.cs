/*
 * Output of PrepareDisplayBuilder.Build. It holds paper cards, one per order, each with its record
 * lines. It also holds admin and room tallies with paper counts, and the records whose printed
 * quantity should be marked.
 */
using System.Collections.Generic;
using Artemis.Bussiness.Data;
using Artemis.Shared.Data;

namespace Artemis.Bussiness.Prepares
{
    /// <summary>
    /// Результат построения отображения в одном проходе по заказам.
    /// </summary>
    public class PrepareDisplayResult
    {
        /// <summary>0 — приготовление, 1 — выдачи.</summary>
        public int Type { get; set; }
        /// <summary>
        /// After Build, the papers are sorted by SortDate, then by paper number.
        /// </summary>
        public List<PreparePaperItem> Papers { get; set; } = new List<PreparePaperItem>();
        public List<PrepareAdminItem> Admins { get; set; } = new List<PrepareAdminItem>();
        public List<PrepareRoomItem> Rooms { get; set; } = new List<PrepareRoomItem>();
        /// <summary>
        /// True when at least one paper had no admin Guid. Such papers are not counted in Admins.
        /// </summary>
        public bool HasEmptyAdmin { get; set; }
        /// <summary>Σ Records.Count по карточкам (только для приготовления).</summary>
        public int RecordsCount { get; set; }
        /// <summary>Записи для отметки печати.</summary>
        public List<PrepareMarkRecord> ToMark { get; set; } = new List<PrepareMarkRecord>();
    }

    public class PreparePaperItem
    {
        public PreparePaperItem(ArtOrder order)
        {
            Order = order;
        }

        public ArtOrder Order { get; }
        public string OrderGuid => Order.Guid;
        public SaleRoomTable Room { get; set; }
        public SaleRoomTable Table { get; set; }
        public string AdminGuid { get; set; }
        public string AdminName { get; set; }
        public List<PrepareRecordItem> Records { get; set; } = new List<PrepareRecordItem>();
        /// <summary>
        /// Set by Build from the display's PapersOrderType, either the order's creation date or the
        /// earliest line date.
        /// </summary>
        public System.DateTime SortDate { get; set; }
    }

    public class PrepareRecordItem
    {
        public PrepareRecordItem(ArtOrderRecordItem record)
        {
            Record = record;
        }

        public ArtOrderRecordItem Record { get; }
        public string RecordGuid => Record.Guid;
        public decimal Quantity { get; set; }
        public decimal StornoQuantity { get; set; }
        public string PrinterGuid { get; set; }
        public int? PrinterItemNo { get; set; }
        /// <summary>
        /// 0 for top-level records. Each nesting step adds 1.
        /// </summary>
        public int Level { get; set; }
        public bool IsChild => Level > 0;
        /// <summary>
        /// Filled only when the line is a child and its direct parent is not on the same paper.
        /// </summary>
        public string ParentName { get; set; }
        /// <summary>
        /// Read from Record.GetRecord() on each access rather than stored when the line is built.
        /// </summary>
        public System.DateTime? CookStart => Record.GetRecord().CookStart;
    }

    public class PrepareAdminItem
    {
        public string Guid { get; set; }
        public string Name { get; set; } = string.Empty;
        public int PapersCount { get; set; }
    }

    public class PrepareRoomItem
    {
        public string Guid { get; set; }
        public string Name { get; set; } = string.Empty;
        public int PapersCount { get; set; }
        public SaleRoomTable Room { get; set; }
    }

    /// <summary>Запись для отметки напечатанного количества.</summary>
    public class PrepareMarkRecord
    {
        public PrepareMarkRecord(ArtOrder order, ArtOrderRecordItem record, decimal delta, string printerGuid)
        {
            Order = order;
            Record = record;
            Delta = delta;
            PrinterGuid = printerGuid;
        }

        public ArtOrder Order { get; }
        public ArtOrderRecordItem Record { get; }
        /// <summary>
        /// The PrintNoManaged value at build time, which can be 0 when a record is marked only for
        /// lacking a device or cook start.
        /// </summary>
        public decimal Delta { get; }
        public string PrinterGuid { get; }
    }
}
