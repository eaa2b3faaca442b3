/*
 * Wraps service-layer records in read-only rows whose text and flags are all computed once in the
 * constructor. Each constructor accepts a null source and falls back to empty or default text.
 * SarahLanServerRow shortens the server URL to a host, joins device codes and conflicting codes
 * into lists, and picks a status line from reachability and last-seen time. DeviceTestItemRow
 * turns a test item's trace level into an error, warning or OK state.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Artemis.App.Properties;
using Artemis.Services;

namespace Artemis.App.ViewModels.Setup;

public class SarahLanServerRow
{
    private const int DefaultSarahPort = 21209;

    public SarahLanServerRow(SarahLanServer server, ICommand? testCommand = null)
    {
        Name = server?.Name ?? string.Empty;
        TestCommand = testCommand;
        // With a null server, IsNullOrWhiteSpace(null) is true, so the dash branch runs and server
        // is never dereferenced.
        NameText = string.IsNullOrWhiteSpace(server?.DeviceName)
            ? "—"
            : server.DeviceName;
        HostText = FormatHost(server?.Url);
        IReadOnlyList<string> codes = server?.Codes ?? new List<string>();
        CodesText = codes.Count > 0
            ? string.Join(", ", codes)
            : AppResources.SetupSarahLanDiscoveryNoDevices;
        IsUnreachable = server?.IsUnreachable ?? false;
        UpdatedText = FormatUpdated(server);
        IReadOnlyList<string> conflicts = server?.ConflictCodes ?? new List<string>();
        ConflictText = conflicts.Count > 0
            ? string.Format(AppResources.SetupSarahLanServerCodeConflict, string.Join(", ", conflicts))
            : string.Empty;
    }

    public ICommand? TestCommand { get; }
    public string Name { get; }
    public string NameText { get; }
    public string HostText { get; }
    public string CodesText { get; }
    public string UpdatedText { get; }
    public bool IsUnreachable { get; }
    public string ConflictText { get; }
    public bool HasConflict => !string.IsNullOrEmpty(ConflictText);

    /// <summary>
    /// Changes whenever any displayed value or the reachability flag changes, so two rows with the
    /// same signature show the same content.
    /// </summary>
    public string Signature => string.Join("|", new[]
    {
        Name,
        NameText,
        HostText,
        CodesText,
        UpdatedText,
        IsUnreachable.ToString(),
        ConflictText
    });

    private static string FormatHost(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return string.Empty;
        }

        // A relative or malformed URL is shown as it was given.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return url;
        }

        if (uri.Port != DefaultSarahPort && !uri.IsDefaultPort)
        {
            return $"{uri.Host}:{uri.Port}";
        }

        return uri.Host;
    }

    private static string FormatUpdated(SarahLanServer? server)
    {
        if (server == null)
        {
            return string.Empty;
        }

        // Unreachability takes precedence, so LastSeen is ignored while the server is down.
        if (server.IsUnreachable)
        {
            return server.UnreachableSince.HasValue
                ? string.Format(AppResources.SetupSarahLanServerUnreachableSince, server.UnreachableSince.Value)
                : AppResources.SetupSarahLanServerUnreachable;
        }

        return server.LastSeen.HasValue
            ? server.LastSeen.Value.ToString("HH:mm:ss")
            : AppResources.SetupSarahLanServerAvailable;
    }
}

public class DeviceTestItemRow
{
    public DeviceTestItemRow(DeviceTestItem item)
    {
        // A blank code falls back to the device name.
        CodeText = !string.IsNullOrWhiteSpace(item?.Code) ? item.Code! : (item?.DeviceName ?? string.Empty);
        Message = item?.Message ?? string.Empty;
        // A missing item or missing level counts as an error.
        var type = item?.MessageType ?? System.Diagnostics.TraceEventType.Error;
        // TraceEventType grows less severe as its value rises (Critical 1, Error 2, Warning 4), so
        // this covers Critical and Error.
        IsError = type <= System.Diagnostics.TraceEventType.Error;
        IsWarning = type == System.Diagnostics.TraceEventType.Warning;
        StateText = IsError
            ? AppResources.SetupTestDevicesStateError
            : IsWarning
                ? AppResources.SetupTestDevicesStateWarning
                : AppResources.SetupTestDevicesStateOk;
    }

    public string CodeText { get; }
    public string StateText { get; }
    public string Message { get; }
    public bool IsError { get; }
    public bool IsWarning { get; }
    public bool IsOk => !IsError && !IsWarning;
}
