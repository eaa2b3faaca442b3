namespace Artemis.Services
{
    /// <summary>
    /// A form that shows a waiting indicator; every Show call should be followed by a Hide call.
    /// </summary>
    public interface IShowLoadingComponent
    {
        /// <summary>
        /// Uruchamia widok oczekiwania na formularzu
        /// </summary>
        void ShowLoading();

        /// <summary>
        /// Uruchamia asynchronicznie widok oczekiwania na formularzu
        /// </summary>
        Task ShowLoadingAsync();

        /// <summary>
        /// Wyłącza widok oczekiwania na formularzu
        /// </summary>
        void HideLoading();

        /// <summary>
        /// Asynchronicznie wyłącza widok oczekiwania na formularzu
        /// </summary>
        Task HideLoadingAsync();
    }
}
