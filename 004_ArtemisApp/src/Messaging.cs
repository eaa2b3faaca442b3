using CommunityToolkit.Mvvm.Messaging;

namespace Artemis;

/// <summary>Sends a message to its recipients in the app (the default messenger).</summary>
internal static class Messaging
{
    public static Task Send<TMessage>(TMessage message) where TMessage : class
    {
        WeakReferenceMessenger.Default.Send(message);
        return Task.CompletedTask;
    }
}
