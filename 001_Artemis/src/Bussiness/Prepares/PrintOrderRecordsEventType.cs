/*
 * Three int event codes for printing order records; AfterPay jumps to 10.
 */
namespace Artemis.Bussiness.Prepares;

public static class PrintOrderRecordsEventType
{
    public const int Default = 0;
    public const int OnProductionState = 1;
    public const int AfterPay = 10;
}
