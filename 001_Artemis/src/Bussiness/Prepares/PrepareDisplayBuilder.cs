/*
 * Builds the data for one preparation or handout screen in a single pass over the orders. Each
 * visible order's record tree is flattened depth-first with nesting levels. Each record is routed
 * to a printer, and only records routed to one of the display's printers are kept, plus unrouted
 * records when ShowEmptyDevice is set. Kept records become lines on a paper card per order, and
 * each card is tallied by admin and room. For preparation, lines that need a print mark are also
 * collected. Count applies the same filters for preparation and only counts lines. Routing and
 * quantities come from PrintRouting and PrepareMath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Artemis.Bussiness.Data;
using Artemis.Shared.Data;

namespace Artemis.Bussiness.Prepares
{
    /// <summary>
    /// Строит отображение экранов заготовки за один проход по заказам.
    /// </summary>
    public static class PrepareDisplayBuilder
    {
        /// <param name="type">0 — приготовление, 1 — выдачи.</param>
        public static PrepareDisplayResult Build(PrepareBuildContext context, int type)
        {
            // Every early exit returns this object with its Type set and empty lists.
            PrepareDisplayResult result = new PrepareDisplayResult { Type = type };
            if (context?.Display == null || context.Orders == null || context.Orders.Count == 0)
                return result;

            List<PrinterDevice> displayPrinters = GetDisplayPrinters(context);
            bool showEmptyDevice = context.Display.ShowEmptyDevice;

            // With no display printers and ShowEmptyDevice off, no record could pass the printer
            // checks below, so the orders are not scanned.
            if (displayPrinters.Count == 0 && !showEmptyDevice)
                return result;

            // The room index is built once and shared by every order in the loop.
            Dictionary<string, PrintRouting.RoomPlace> rooms = BuildRoomIndex(context);
            // Both tallies are keyed by Guid ignoring case, so each admin or room gets one entry
            // however many papers mention it.
            Dictionary<string, PrepareAdminItem> admins = new Dictionary<string, PrepareAdminItem>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, PrepareRoomItem> roomItems = new Dictionary<string, PrepareRoomItem>(StringComparer.OrdinalIgnoreCase);

            foreach (ArtOrder order in context.Orders)
            {
                if (order == null)
                    continue;
                if (!IsPaperVisible(context, rooms, order, type))
                    continue;

                PrintRouting.RoomPlace place = ResolvePlace(rooms, order);
                // Record routing below chooses only among the printers allowed for this order's
                // table and room.
                List<PrinterDevice> allowedPrinters = FilterTableDevices(context.Printers, place.Table, place.Room);

                List<PrepareRecordItem> paperRecords = new List<PrepareRecordItem>();
                // Guids of lines already placed on this paper. A child line repeats its parent's
                // name only when the parent is not in this set.
                HashSet<string> emittedRecordGuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Records arrive parent first, so an included parent is already in the set when
                // its children are read.
                foreach ((ArtOrderRecordItem item, int level) in GetPaperRecords(order, type))
                {
                    OrderRecordItem record = item.GetRecord();
                    PrinterDevice printer = ResolveRecordPrinter(context, allowedPrinters, record);
                    // An unrouted record is kept only when the display shows empty devices. Its
                    // line then has a null PrinterGuid and PrinterItemNo.
                    if (printer == null && !showEmptyDevice)
                        continue;
                    // A record routed to a printer that is not on this display is skipped.
                    if (printer != null && !displayPrinters.Any(d => string.Equals(d.Guid, printer.Guid, StringComparison.OrdinalIgnoreCase)))
                        continue;

                    ArtOrderRecordItem modelParent = item.Parent;
                    // For handout (type 1), the line shows PreparedNotForCustomer with zero
                    // storno. For preparation it shows ToPrepare and ToPrepareStorno. ParentName
                    // is set only on a child whose direct parent was filtered out. For example, a
                    // parent with nothing left to prepare and a child with 2 gives a single
                    // level-1 line that carries the parent's Text.
                    PrepareRecordItem line = new PrepareRecordItem(item)
                    {
                        Quantity = type == 1 ? PrepareMath.PreparedNotForCustomer(record) : PrepareMath.ToPrepare(record),
                        StornoQuantity = type == 1 ? 0m : PrepareMath.ToPrepareStorno(record),
                        PrinterGuid = printer?.Guid,
                        PrinterItemNo = printer?.ItemNo,
                        Level = level,
                        ParentName = level > 0 && modelParent != null && !emittedRecordGuids.Contains(modelParent.Guid ?? string.Empty)
                            ? modelParent.Text
                            : null
                    };

                    paperRecords.Add(line);
                    if (!string.IsNullOrWhiteSpace(item.Guid))
                        emittedRecordGuids.Add(item.Guid);

                    // Print marks are collected only for preparation lines that have a printer.
                    if (type == 0 && printer != null)
                    {
                        decimal delta = PrepareMath.PrintNoManaged(record);
                        // A record is marked when it has no print device yet, has not started
                        // cooking, or has a nonzero PrintNoManaged delta. In the first two cases
                        // the delta stored can be 0.
                        if (string.IsNullOrWhiteSpace(record.PrintDeviceGuid) || !record.CookStart.HasValue || delta != 0m)
                        {
                            result.ToMark.Add(new PrepareMarkRecord(order, item, delta, printer.Guid));
                        }
                    }
                }

                // An order with no surviving lines gets no paper and is not counted for admins or
                // rooms.
                if (paperRecords.Count == 0)
                    continue;

                PreparePaperItem paper = new PreparePaperItem(order)
                {
                    Room = place.Room,
                    Table = place.Table,
                    AdminGuid = order.Admin?.Guid,
                    AdminName = order.Admin?.FullName,
                    Records = paperRecords,
                    SortDate = ResolveSortDate(context.Display, order, paperRecords)
                };

                result.Papers.Add(paper);
                CollectAdmin(admins, result, paper);
                CollectRoom(roomItems, paper);
            }

            // Papers with the same SortDate keep a stable order by paper number.
            result.Papers = result.Papers
                .OrderBy(p => p.SortDate)
                .ThenBy(p => p.Order.PaperNoInt)
                .ToList();

            result.Admins = admins.Values
                .OrderBy(a => a.Name)
                .ToList();
            // Rooms are ordered by their ItemNo, with 0 when it has no value, then by name.
            result.Rooms = roomItems.Values
                .OrderBy(r => r.Room?.ItemNo ?? 0)
                .ThenBy(r => r.Name)
                .ToList();

            // RecordsCount is filled only for preparation and stays 0 for handout.
            if (type == 0)
                result.RecordsCount = result.Papers.Sum(p => p.Records.Count);

            return result;
        }

        /// <summary>
        /// Counts preparation lines with the same filters as Build with type 0, without building
        /// papers. The result matches RecordsCount from that call.
        /// </summary>
        public static int Count(PrepareBuildContext context)
        {
            if (context?.Display == null || context.Orders == null || context.Orders.Count == 0)
                return 0;

            List<PrinterDevice> displayPrinters = GetDisplayPrinters(context);
            bool showEmptyDevice = context.Display.ShowEmptyDevice;
            if (displayPrinters.Count == 0 && !showEmptyDevice)
                return 0;

            Dictionary<string, PrintRouting.RoomPlace> rooms = BuildRoomIndex(context);
            // A null Guid is stored as an empty string, and lookups map printer Guids the same
            // way, so null matches null as in Build.
            HashSet<string> displayGuids = new HashSet<string>(displayPrinters.Select(p => p.Guid ?? string.Empty), StringComparer.OrdinalIgnoreCase);

            int count = 0;
            foreach (ArtOrder order in context.Orders)
            {
                if (order == null || !IsPaperVisible(context, rooms, order, 0))
                    continue;

                PrintRouting.RoomPlace place = ResolvePlace(rooms, order);
                List<PrinterDevice> allowedPrinters = FilterTableDevices(context.Printers, place.Table, place.Room);
                foreach ((ArtOrderRecordItem item, _) in GetPaperRecords(order, 0))
                {
                    OrderRecordItem record = item.GetRecord();
                    PrinterDevice printer = ResolveRecordPrinter(context, allowedPrinters, record);
                    if (printer == null)
                    {
                        // An unrouted record counts only when empty devices are shown.
                        if (showEmptyDevice) count++;
                        continue;
                    }
                    if (displayGuids.Contains(printer.Guid ?? string.Empty))
                        count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Display printers are the context printers whose ItemNo is listed in
        /// Display.PrinterItemNos. A null printer list acts as empty.
        /// </summary>
        private static List<PrinterDevice> GetDisplayPrinters(PrepareBuildContext context)
        {
            List<int> itemNos = context.Display?.PrinterItemNos;
            if (itemNos == null || itemNos.Count == 0)
                return new List<PrinterDevice>();

            return (context.Printers ?? new List<PrinterDevice>())
                .Where(p => itemNos.Contains(p.ItemNo))
                .ToList();
        }

        /// <summary>
        /// Passes true as the last flag only for handout (type 1).
        /// </summary>
        private static bool IsPaperVisible(PrepareBuildContext context, Dictionary<string, PrintRouting.RoomPlace> rooms, ArtOrder order, int type)
        {
            return PrintRouting.IsPaperForProduction(
                order,
                PrintRouting.ResolvePlace(rooms, order),
                context.GlobalPrintOrderRecordsType,
                context.PrintRecordsOnPrinterImmedeatly,
                type == 1);
        }

        /// <summary>
        /// The filter applies to each record on its own, so a hidden parent does not hide its
        /// children. Handout keeps records with a nonzero TotalQuantityNoOut that are
        /// IsVisibleFinished. Any other type keeps records that are IsVisibleToPrepare.
        /// </summary>
        private static IEnumerable<(ArtOrderRecordItem item, int level)> GetPaperRecords(ArtOrder order, int type)
        {
            foreach ((ArtOrderRecordItem item, int level) in EnumeratePaperRecords(order.Records, 0))
            {
                if (type == 1)
                {
                    OrderRecordItem record = item.GetRecord();
                    if (PrepareMath.TotalQuantityNoOut(record) == 0m || !PrepareMath.IsVisibleFinished(record))
                        continue;
                }
                else
                {
                    OrderRecordItem record = item.GetRecord();
                    if (!PrepareMath.IsVisibleToPrepare(record))
                        continue;
                }
                yield return (item, level);
            }
        }

        /// <summary>
        /// Recursive depth-first walk. Null items are skipped, and a null list yields nothing.
        /// Siblings are sorted by ItemNo, then RecordId. Each item is yielded before its children
        /// at level + 1, so root A with child B gives (A, 0), then (B, 1).
        /// </summary>
        private static IEnumerable<(ArtOrderRecordItem item, int level)> EnumeratePaperRecords(List<ArtOrderRecordItem> records, int level)
        {
            IEnumerable<ArtOrderRecordItem> ordered = (records ?? new List<ArtOrderRecordItem>())
                .Where(r => r != null)
                .OrderBy(r => r.ItemNo)
                .ThenBy(r => r.RecordId);
            foreach (ArtOrderRecordItem item in ordered)
            {
                yield return (item, level);
                foreach ((ArtOrderRecordItem child, int childLevel) in EnumeratePaperRecords(item.ChildRecords, level + 1))
                {
                    yield return (child, childLevel);
                }
            }
        }

        private static PrinterDevice ResolveRecordPrinter(
            PrepareBuildContext context,
            List<PrinterDevice> allowedPrinters,
            OrderRecordItem record)
        {
            return PrintRouting.ResolveRecordPrinter(context.GoodsPrinters, allowedPrinters, record);
        }

        /// <summary>
        /// Public pass-through to PrintRouting.FilterTableDevices.
        /// </summary>
        public static List<PrinterDevice> FilterTableDevices(List<PrinterDevice> printers, SaleRoomTable table, SaleRoomTable room)
        {
            return PrintRouting.FilterTableDevices(printers, table, room);
        }

        /// <summary>
        /// PapersOrderType 1 and 2 both sort by the earliest line date. Any other value sorts by
        /// the order's CreateDate.
        /// </summary>
        private static DateTime ResolveSortDate(PrepareDisplayDevice display, ArtOrder order, List<PrepareRecordItem> records)
        {
            return display.PapersOrderType switch
            {
                1 => MinimalItemDate(order, records),
                2 => MinimalItemDate(order, records),
                _ => order.CreateDate
            };
        }

        /// <summary>
        /// A line without an ItemDate counts as the order's CreateDate, so one such line keeps the
        /// result no later than CreateDate.
        /// </summary>
        private static DateTime MinimalItemDate(ArtOrder order, List<PrepareRecordItem> records)
        {
            if (records == null || records.Count == 0)
                return order.CreateDate;
            return records.Min(r => r.Record.ItemDate ?? order.CreateDate);
        }

        /// <summary>
        /// A paper without an admin Guid only sets HasEmptyAdmin and gets no entry. An admin's name
        /// is taken from the first paper seen for that admin.
        /// </summary>
        private static void CollectAdmin(
            Dictionary<string, PrepareAdminItem> admins,
            PrepareDisplayResult result,
            PreparePaperItem paper)
        {
            if (string.IsNullOrWhiteSpace(paper.AdminGuid))
            {
                result.HasEmptyAdmin = true;
                return;
            }

            if (!admins.TryGetValue(paper.AdminGuid, out PrepareAdminItem admin))
            {
                admin = new PrepareAdminItem { Guid = paper.AdminGuid, Name = paper.AdminName ?? string.Empty };
                admins[paper.AdminGuid] = admin;
            }
            admin.PapersCount++;
        }

        /// <summary>
        /// Papers with no room, or a room without a Guid, are left out of the room list.
        /// </summary>
        private static void CollectRoom(Dictionary<string, PrepareRoomItem> rooms, PreparePaperItem paper)
        {
            SaleRoomTable room = paper.Room;
            if (room == null || string.IsNullOrWhiteSpace(room.Guid))
                return;

            if (!rooms.TryGetValue(room.Guid, out PrepareRoomItem roomItem))
            {
                roomItem = new PrepareRoomItem { Guid = room.Guid, Name = room.Name ?? string.Empty, Room = room };
                rooms[room.Guid] = roomItem;
            }
            roomItem.PapersCount++;
        }

        private static PrintRouting.RoomPlace ResolvePlace(Dictionary<string, PrintRouting.RoomPlace> rooms, ArtOrder order)
        {
            return PrintRouting.ResolvePlace(rooms, order);
        }

        private static Dictionary<string, PrintRouting.RoomPlace> BuildRoomIndex(PrepareBuildContext context)
        {
            return PrintRouting.BuildRoomIndex(context.Rooms);
        }
    }
}
