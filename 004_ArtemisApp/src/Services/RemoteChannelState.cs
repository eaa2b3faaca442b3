namespace Artemis.App.Services;

/// <summary>The state of the remote (push) channel.</summary>
public enum RemoteChannelState
{
    Stopped,
    Connecting,
    Connected,
}
