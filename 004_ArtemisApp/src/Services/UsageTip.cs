namespace Artemis.App.Services;

/// <summary>
/// A suggested feature: the rule that found it, where it opens and the facts behind it.
/// </summary>
public class UsageTip
{
    public string RuleId { get; set; } = string.Empty;
    public int Priority { get; set; }
    public string? Route { get; set; }
    public string HelpKey { get; set; } = string.Empty;
    public Dictionary<string, string> Facts { get; set; } = new();
}
