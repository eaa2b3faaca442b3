/*
 * Bit flags for a call-paper record, each a distinct power of two, so several combine in one value
 * and are tested with bitwise AND.
 */
using System;

namespace Artemis
{
    [Flags]
    public enum CallPaperRecordFlags
    {
        /// <summary>
        /// Zero sets no bits, so test for it by equality.
        /// </summary>
        None = 0x0,
        IsHalfStoreQuantity = 0x1,
        IsAutoAddedItem = 0x2,
        TextItem = 0x4,
        HideCustomer = 0x8,
        IsLockedVoucher = 0x10,
        IsImportedItem = 0x20,
        IsAutoOpenItem = 0x40,
        ChangeDeliveryDph = 0x80,
        ChangeDeliveryDphIsSet = 0x100,
        NotProcessToFinPaper = 0x200,
        ItemWithoutPrepare = 0x400,
        ItemWithoutPrepareIsSet = 0x800,
        ChildVoucherRecord = 0x1000,
        DisableChangeRecordDeliveryDph = 0x2000
    }
}
