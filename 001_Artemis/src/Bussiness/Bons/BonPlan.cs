/*
 * Holds the print plan for an order. Each printer target carries records paired with a decimal
 * delta, and those records are grouped by group order. An optional delivery target carries raw
 * order records. Each target decides whether it prints by passing its HandledKinds and OutputKind
 * to BonOutputKinds.Has. The plan combines these decisions: PrintTargets and HasAnythingToPrint
 * use the targets that print, and SkippedKinds merges the output kinds of the targets that don't.
 */
using Artemis.Bussiness.Data;
using Artemis.Shared.Data;
using System.Collections.Generic;
using System.Linq;

namespace Artemis.Bussiness.Bons
{
    public class BonPrintRecord
    {
        public BonPrintRecord(ArtOrderRecordItem record, decimal delta) { Record = record; Delta = delta; }
        public ArtOrderRecordItem Record { get; }
        public decimal Delta { get; }
    }

    /// Alle Records mit demselben Group-Order-Wert.
    public class BonPrintGroup
    {
        public string GroupOrder { get; set; }
        public List<BonPrintRecord> Records { get; set; } = new List<BonPrintRecord>();
    }

    public class BonPrintTarget
    {
        public BonPrintTarget(Artemis.Shared.Data.PrinterDevice printer) { Printer = printer; }
        public Artemis.Shared.Data.PrinterDevice Printer { get; }
        public List<BonPrintRecord> Records { get; set; } = new List<BonPrintRecord>();
        public List<BonPrintGroup> Groups { get; set; } = new List<BonPrintGroup>();
        public int OutputKind { get; set; }
        /// <summary>
        /// Defaults to 1 and, together with OutputKind, is the only input to ShouldPrint.
        /// </summary>
        public int HandledKinds { get; set; } = 1;
        /// Darf der Drucker diese Gruppe überhaupt bedrucken?
        public bool ShouldPrint => Artemis.Shared.Data.BonOutputKinds.Has(HandledKinds, OutputKind);
    }

    public class BonDeliveryTarget
    {
        public BonDeliveryTarget(Artemis.Shared.Data.PrinterDevice printer) { Printer = printer; }
        public Artemis.Shared.Data.PrinterDevice Printer { get; }
        public List<Artemis.Bussiness.Data.ArtOrderRecordItem> Records { get; set; } = new List<Artemis.Bussiness.Data.ArtOrderRecordItem>();
        public List<BonPrintRecord> PrintedRecords { get; set; } = new List<BonPrintRecord>();
        public int OutputKind { get; set; }
        public int HandledKinds { get; set; } = 1;
        /// <summary>
        /// Unlike BonPrintTarget, this also needs at least one record, so a delivery target with no
        /// records never prints even when its kind passes the Has check.
        /// </summary>
        public bool ShouldPrint => Artemis.Shared.Data.BonOutputKinds.Has(HandledKinds, OutputKind) && Records.Count > 0;
    }

    public class BonPrintPlan
    {
        public Artemis.Bussiness.Data.ArtOrder Order { get; set; }
        public List<BonPrintTarget> Targets { get; set; } = new List<BonPrintTarget>();
        public int HandledKinds { get; set; } = 1;
        public int SkippedKinds
        {
            get
            {
                // Bitwise-ORs the OutputKind of every non-printing target. For example, skipped
                // targets with kinds 2 and 4 plus a skipped delivery of kind 8 give 14. A null
                // delivery adds 0.
                return Targets.Where(t => !t.ShouldPrint).Aggregate(0, (acc, t) => acc | t.OutputKind)
                       | (Delivery != null && !Delivery.ShouldPrint ? Delivery.OutputKind : 0);
            }
        }
        public bool PaperSkipped { get; set; }
        public bool IsDelivery { get; set; }
        public BonDeliveryTarget Delivery { get; set; }
        public bool BonsReplacedByDeliveryTicket { get; set; }
        /// <summary>
        /// A deferred query, so ShouldPrint is evaluated again on every enumeration.
        /// </summary>
        public IEnumerable<BonPrintTarget> PrintTargets => Targets.Where(t => t.ShouldPrint);
        public bool HasAnythingToPrint
        {
            get
            {
                // A printing target only counts if it has groups, since its Records list is not
                // checked. Without such a target, the result falls back to the delivery target,
                // and is false when Delivery is null.
                if (!Targets.Any(t => t.ShouldPrint && t.Groups.Count > 0)) return Delivery?.ShouldPrint ?? false;
                return true;
            }
        }
    }
}
