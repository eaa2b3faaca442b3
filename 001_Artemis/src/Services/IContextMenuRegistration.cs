namespace Artemis.Services
{
    /// <summary>
    /// Na komponentach pozwala zdefiniować własne menu kontekstowe które uruchomi się po wykonaniu w danej kontrolce komendy/akcji prawy przycisk myszy widget context
    /// Na przykład uruchomienie menu możliwego do zdefiniowania wewnętrz (jest to alternatywa do domyślnego wyskakującego po kliknięciu prawym przyciskiem myszy na obszar strony html)
    /// </summary>
    public interface IContextMenuRegistration : IDisposable
    {
        /// <summary>
        /// Tells whether the registered context menu is still in effect; disposing the registration
        /// ends it.
        /// </summary>
        bool IsActive { get; }
    }
}
