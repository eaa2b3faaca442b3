using Artemis.Data;

namespace Artemis.App.Helpers;

/// <summary>
/// Progress reports by step and by text; a null reporter takes them silently.
/// </summary>
public static class ProgressInfoExtensions
{
    public static void ReportStep(this IProgress<ProgressInfo>? progress, int step, int total, string text)
        => progress?.Report(new ProgressInfo { Step = step, Total = total, Text = text });

    public static void Report(this IProgress<ProgressInfo>? progress, string text)
        => progress?.Report(new ProgressInfo { Text = text });
}
