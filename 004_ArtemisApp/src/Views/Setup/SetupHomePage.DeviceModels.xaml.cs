/*
 * Declares data shapes for the page's device checks: one record holds a single device test
 * outcome, another holds values gathered by a device services probe, and a constant names the
 * storage key for execution settings.
 */
using System;
using Artemis.App.ViewModels.Base;
using Artemis.App.Views.Base;

namespace Artemis.App.Views.Setup;

/// <summary>
/// Home page pro setup flow
/// </summary>
public partial class SetupHomePage : BaseContentPage
{
    /// <summary>
    /// Each instance records one test run; its string fields start empty rather than null, and
    /// Origin falls back to Generic when no source is set.
    /// </summary>
    private sealed class DeviceTestResultSnapshot
    {
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsOk { get; set; }
        public string State { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public int DurationMilliseconds { get; set; }
        public DateTime CheckedAt { get; set; }
        public string Origin { get; set; } = "Generic";
    }

    /// <summary>
    /// Every field starts as an empty string, so a value the probe never fills reads as empty
    /// instead of null.
    /// </summary>
    private sealed class DeviceServicesProbeResult
    {
        public string AgentInfoPreview { get; set; } = string.Empty;
        public string FingerprintUnavailableReason { get; set; } = string.Empty;
        public string EnvironmentFingerprint { get; set; } = string.Empty;
        public string NetworkFingerprint { get; set; } = string.Empty;
        public string BootFingerprint { get; set; } = string.Empty;
        public string MachineFingerprint { get; set; } = string.Empty;
        public string StandFingerprint { get; set; } = string.Empty;
        public string PhysicalNetFingerprint { get; set; } = string.Empty;
        public string UserIdPreview { get; set; } = string.Empty;
    }

    private const string DeviceExecutionSettingsStorageKey = "Sarah.Device.ExecutionSettings.v1";
}
