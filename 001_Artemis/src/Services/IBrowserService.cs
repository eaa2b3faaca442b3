namespace Artemis.Services
{
    /// <summary>
    /// Access to the browser window hosting the client: its size, reloading and closing.
    /// </summary>
    public interface IBrowserService
    {
        /// <summary>
        /// Returns the current window size, for example for layout decisions.
        /// </summary>
        Task<BrowserDimension> GetDimensions(CancellationToken cancellationToken = default);

        /// <summary>
        /// Strona przesyła ponownie żadania, może zajść potrzeba wywołania w przypadku przechodzenia do innej strony po serii poleceń na bieżącej stronie, tak aby przypadkiem nie było zaległości w wywołaniach.
        /// </summary>
        /// <param name="cancellationToken"></param>
        Task RefreshWindow(CancellationToken cancellationToken = default);

        /// <summary>
        /// Strona przeje3dża na stronę logowania. Przydatne na przykład przy przechodzeniu do innego tenanta.
        /// </summary>
        /// <param name="cancellationToken"></param>
        Task HardRefreshWindow(CancellationToken cancellationToken = default);

        /// <summary>
        /// Pozwala wyłączyć widżet tam gdzie występuje on z założenia i jest niepotrzebny
        /// </summary>
        bool EnableRefreshWindow { get; }

        /// <summary>
        /// Closes the window hosting the application.
        /// </summary>
        Task CloseApplicationWindow(CancellationToken cancellationToken = default);
    }
}
