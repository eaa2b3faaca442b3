namespace Artemis.App.Helpers;

/// <summary>
/// Result of sending log files to support.
/// </summary>
public class SupportLogsSendResult
{
    /// <summary>Report code the messages were sent under.</summary>
    public string Code { get; set; }
    /// <summary>Sending was not possible (local venue or no server address).</summary>
    public bool NotAvailable { get; set; }
    public int Files { get; set; }
    /// <summary>Messages sent and messages planned.</summary>
    public int Sent { get; set; }
    public int Total { get; set; }

    public bool IsSuccess => !NotAvailable && Total > 0 && Sent == Total;

    /// <summary>Outcome as recorded in the usage log: unavailable, ok, partial or failed.</summary>
    public string UsageResult => NotAvailable ? "unavailable" : IsSuccess ? "ok" : Sent > 0 ? "partial" : "failed";
}
