namespace Artemis.App.Services;

/// <summary>
/// What the user did with a tip: dismissed it, snoozed it, when it was first shown.
/// </summary>
public class UsageTipState
{
    public string RuleId { get; set; } = string.Empty;
    public DateTime? DismissedUtc { get; set; }
    public DateTime? SnoozedUntilUtc { get; set; }
    public DateTime? FirstShownUtc { get; set; }
}
