using Artemis.Shared.Data;

namespace Artemis.App.Services;

/// <summary>The channel remote support commands come by, with its state for the UI.</summary>
internal interface IRemoteSupportChannel
{
    event EventHandler? Changed;
    bool IsConnected { get; }
    RemoteChannelState State { get; }
    DateTimeOffset? ConnectedSince { get; }
    SyncRemoteCommandStatus LastCommand { get; }
    string StatusText { get; }
    string LastCommandText { get; }
    void EnsureStarted();
    void EnsureSubscriptions();
    void Stop();
}
