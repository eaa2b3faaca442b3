/*
 * Moves printed, ready, handed-out and done counters from one OrderRecordItem to another when
 * records are merged, partly moved, divided or separated. MergePartial and Divide compare a
 * PreparedRests snapshot, taken by Read before the source's TotalQuantity changed, with the
 * source's state now. Separate takes the earlier print rest as a number instead. The caller must
 * read the rests first, then change the quantities, then call the transfer. MergeAll needs no
 * snapshot because it moves everything.
 */
using System;
using Artemis.Shared.Data;

namespace Artemis.Bussiness.Prepares
{
    /// <summary>
    /// Перенос напечатанных/приготовленных остатков между записями.
    /// </summary>
    public static class PreparedQuantityTransfer
    {
        /// <summary>
        /// Если есть хоть один напечатанный/приготовленный остаток — переносим всё; источник обнуляется.
        /// </summary>
        public static void MergeAll(OrderRecordItem source, OrderRecordItem target)
        {
            // With a null argument, neither record changes.
            if (source == null || target == null)
                return;

            // Counters are added to the target only when the source has a prepared quantity.
            if (PrepareMath.HasAnyPreparedQuantity(source))
            {
                target.TotalQuantityPrinted += source.TotalQuantityPrinted;
                target.TotalQuantityPrintedStorno += source.TotalQuantityPrintedStorno;
                target.QuantityPrepareStorno += source.QuantityPrepareStorno;
                target.QuantityReady += source.QuantityReady;
                target.QuantityReadyOut += source.QuantityReadyOut;
                target.QuantityDone += source.QuantityDone;
            }

            // The source is zeroed for any non-null pair, even when nothing was added to the
            // target.
            source.TotalQuantityPrinted = 0;
            source.TotalQuantityPrintedStorno = 0;
            source.QuantityPrepareStorno = 0;
            source.QuantityReady = 0;
            source.QuantityReadyOut = 0;
            source.QuantityDone = 0;
        }

        /// <summary>
        /// Перенос части по сравнению остатков до/после изменения TotalQuantity.
        /// </summary>
        public static void MergePartial(OrderRecordItem source, OrderRecordItem target, decimal movedQuantity, PreparedRests rests)
        {
            if (source == null || target == null)
                return;

            // Rests must be read before the source TotalQuantity changed. Only the part beyond the
            // old rest moves. Example: 3 moved with a print rest of 1 moves 2 printed units; with
            // a rest of 0, all 3 move; 1 moved with a rest of 2 moves none.
            if (rests.HasAnyPreparedQuantity)
            {
                // Printed storno only triggers the move. Only TotalQuantityPrinted is shifted.
                if (source.TotalQuantityPrinted != 0 || source.TotalQuantityPrintedStorno != 0)
                {
                    decimal moved = rests.Print == 0 ? movedQuantity : movedQuantity - rests.Print;
                    // A sign flip after subtracting the rest means nothing moves. For example, -1
                    // moved with a rest of -3 gives 2, which has the opposite sign, so 0 moves.
                    // With 0 moved, any nonzero rest also yields 0.
                    if (Math.Sign(moved) != Math.Sign(movedQuantity))
                        moved = 0;
                    target.TotalQuantityPrinted += moved;
                    source.TotalQuantityPrinted -= moved;
                }

                // Ready, handed-out and done each use the same rule against their own rest:
                // ToPrepare, PreparedForCustomerNotDone and Done.
                if (source.QuantityReady != 0)
                {
                    decimal moved = rests.ToPrepare == 0 ? movedQuantity : movedQuantity - rests.ToPrepare;
                    if (Math.Sign(moved) != Math.Sign(movedQuantity))
                        moved = 0;
                    target.QuantityReady += moved;
                    source.QuantityReady -= moved;
                }

                if (source.QuantityReadyOut != 0)
                {
                    decimal moved = rests.PreparedForCustomerNotDone == 0 ? movedQuantity : movedQuantity - rests.PreparedForCustomerNotDone;
                    if (Math.Sign(moved) != Math.Sign(movedQuantity))
                        moved = 0;
                    target.QuantityReadyOut += moved;
                    source.QuantityReadyOut -= moved;
                }

                if (source.QuantityDone != 0)
                {
                    decimal moved = rests.Done == 0 ? movedQuantity : movedQuantity - rests.Done;
                    if (Math.Sign(moved) != Math.Sign(movedQuantity))
                        moved = 0;
                    target.QuantityDone += moved;
                    source.QuantityDone -= moved;
                }
            }

            // This runs even when no counters moved, and the source's QuantityPrepareStorno is
            // left as it is.
            target.QuantityPrepareStorno += source.QuantityPrepareStorno;
        }

        /// <summary>
        /// Перенос долей при разделении записи.
        /// </summary>
        public static void Divide(OrderRecordItem source, OrderRecordItem divided, PreparedRests rests)
        {
            if (source == null || divided == null)
                return;
            // Nothing moves unless the snapshot had a prepared quantity.
            if (!rests.HasAnyPreparedQuantity)
                return;

            // The divided record inherits the source's print device before any counter is moved.
            divided.PrintDeviceGuid = source.PrintDeviceGuid;

            if (source.TotalQuantityPrinted != 0 || source.TotalQuantityPrintedStorno != 0)
            {
                // Each counter compares its rest from the snapshot with the rest computed from the
                // source after its quantity changed.
                TransferDivided(divided,
                    rests.Print,
                    PrepareMath.Print(source),
                    v => { divided.TotalQuantityPrinted = v; source.TotalQuantityPrinted -= v; });
            }

            if (source.QuantityReady != 0)
            {
                TransferDivided(divided,
                    rests.ToPrepare,
                    PrepareMath.ToPrepare(source),
                    v => { divided.QuantityReady = v; source.QuantityReady -= v; });
            }

            if (source.QuantityReadyOut != 0)
            {
                TransferDivided(divided,
                    rests.PreparedForCustomerNotDone,
                    PrepareMath.PreparedForCustomerNotDone(source),
                    v => { divided.QuantityReadyOut = v; source.QuantityReadyOut -= v; });
            }

            if (source.QuantityDone != 0)
            {
                TransferDivided(divided,
                    rests.Done,
                    PrepareMath.PreparedDone(source),
                    v => { divided.QuantityDone = v; source.QuantityDone -= v; });
            }

            // The divided counter is assigned, not added to. If the rest before was 0, the divided
            // record gets its whole TotalQuantity. Otherwise it gets only the amount by which the
            // new rest went below zero. A rest now of -2 moves 2, and a rest now of 0 or above
            // moves nothing.
            static void TransferDivided(
                OrderRecordItem target,
                decimal restBefore,
                decimal restNow,
                Action<decimal> apply)
            {
                if (restBefore == 0)
                {
                    apply(target.TotalQuantity);
                    return;
                }

                if (restNow < 0)
                    apply(Math.Abs(restNow));
            }
        }

        /// <summary>
        /// Перенос долей при разделении выбора.
        /// </summary>
        public static void Separate(OrderRecordItem source, OrderRecordItem created, decimal sourcePrintRestBefore)
        {
            // Unlike Divide, this checks the source's current counters rather than a snapshot.
            if (source == null || created == null)
                return;
            if (!PrepareMath.HasAnyPreparedQuantity(source))
                return;

            created.PrintDeviceGuid = source.PrintDeviceGuid;

            if (source.TotalQuantityPrinted != 0 || source.TotalQuantityPrintedStorno != 0)
            {
                // With no print rest before, the created record counts as printed for its whole
                // total.
                if (sourcePrintRestBefore == 0)
                {
                    created.TotalQuantityPrinted = created.TotalQuantity;
                    source.TotalQuantityPrinted -= created.TotalQuantityPrinted;
                }
                else
                {
                    // Otherwise only the part by which the source's current print rest is below
                    // zero moves.
                    decimal after = PrepareMath.Print(source);
                    if (after < 0)
                    {
                        created.TotalQuantityPrinted = Math.Abs(after);
                        source.TotalQuantityPrinted -= created.TotalQuantityPrinted;
                    }
                }
            }

            // Ready, handed-out and done are moved against the source's new TotalQuantity, not
            // against rests.
            TransferSeparateDivided(source, created, source.QuantityReady, v =>
            {
                created.QuantityReady = v;
                source.QuantityReady -= v;
            });
            TransferSeparateDivided(source, created, source.QuantityReadyOut, v =>
            {
                created.QuantityReadyOut = v;
                source.QuantityReadyOut -= v;
            });
            TransferSeparateDivided(source, created, source.QuantityDone, v =>
            {
                created.QuantityDone = v;
                source.QuantityDone -= v;
            });

            // Moves only the excess of the counter over the source's new TotalQuantity, capped by
            // the size of the created TotalQuantity. Example: ready 5, source total now 2, created
            // 2 gives min(2, 3) = 2 moved, and the source keeps 3. The amount takes the negative
            // sign when the created total is negative.
            static void TransferSeparateDivided(OrderRecordItem src, OrderRecordItem created, decimal current, Action<decimal> apply)
            {
                if (current == 0)
                    return;
                // A counter that still fits within the source's total stays put.
                if (Math.Abs(current) <= Math.Abs(src.TotalQuantity))
                    return;

                decimal take = Math.Min(Math.Abs(created.TotalQuantity), Math.Abs(current) - Math.Abs(src.TotalQuantity));
                if (take == 0)
                    return;
                if (created.TotalQuantity < 0)
                    take = -take;
                apply(take);
            }
        }

        /// <summary>
        /// Snapshot of a record's rests. A null record gives the default, with all rests 0 and
        /// HasAnyPreparedQuantity false, so Divide then moves nothing and MergePartial adds only
        /// the storno.
        /// </summary>
        public readonly struct PreparedRests
        {
            private PreparedRests(bool hasAny, decimal print, decimal toPrepare, decimal preparedForCustomerNotDone, decimal done)
            {
                HasAnyPreparedQuantity = hasAny;
                Print = print;
                ToPrepare = toPrepare;
                PreparedForCustomerNotDone = preparedForCustomerNotDone;
                Done = done;
            }

            public bool HasAnyPreparedQuantity { get; }
            public decimal Print { get; }
            public decimal ToPrepare { get; }
            public decimal PreparedForCustomerNotDone { get; }
            public decimal Done { get; }

            public static PreparedRests Read(OrderRecordItem record)
            {
                if (record == null)
                    return default;
                return new PreparedRests(
                    PrepareMath.HasAnyPreparedQuantity(record),
                    PrepareMath.Print(record),
                    PrepareMath.ToPrepare(record),
                    PrepareMath.PreparedForCustomerNotDone(record),
                    PrepareMath.PreparedDone(record));
            }
        }
    }
}
