namespace Artemis.Services;

using MessagesModels;


/// <summary>
/// Sends change messages used by cloud synchronisation.
/// </summary>
public interface INotifyService
{
    /// <summary>
    /// Wysyłanie wiadomości o zmianie w obiekcie bazy danych
    /// </summary>
    /// <param name="entityChangeMessage"></param>
    /// <returns></returns>
    Task<bool> Send(EntityChangeMessage entityChangeMessage);

    /// <summary>
    /// Wysyłanie wiadomości o wykonaniu zadania synchronizacji
    /// </summary>
    /// <param name="runJobSyncMessage"></param>
    /// <returns></returns>
    Task<bool> Send(RunJobSyncMessage runJobSyncMessage);

    /// <summary>
    /// Czy system pozwala na synchronizację z wykorzystaniem wiadomości do chmury
    /// </summary>
    bool AllowCloudSync { get; }
}
