namespace Artemis.App.Services;

/// <summary>
/// Suggests features to the user from the usage profile built out of the usage log.
/// </summary>
public interface IUsageAdvisorService
{
    bool IsEnabled { get; }
    Task<UsageProfile?> GetProfileAsync(bool forceRebuild = false, CancellationToken token = default);
    Task<IReadOnlyList<UsageTip>> GetTipsAsync(CancellationToken token = default);
    Task DismissTipAsync(string ruleId);
    Task SnoozeTipAsync(string ruleId);
    Task MarkTipsShownAsync(IEnumerable<string> ruleIds);
}
