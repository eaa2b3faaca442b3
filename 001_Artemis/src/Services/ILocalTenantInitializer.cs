
namespace Artemis.Services
{
    /// <summary>
    /// Creates and removes local tenants on this device.
    /// </summary>
    public interface ILocalTenantInitializer
    {
        /// <summary>
        /// Tworzy nowy lokalny tenant razem z loginem i skrzynką lokalną oraz załadowuje startowe uprawnienia.
        /// </summary>
        /// <param name="options">Dane nowego klienta lokalnego.</param>
        /// <param name="token">Token anulowania operacji.</param>
        /// <returns>Nowy profil tenanta.</returns>
        Task<TenantProfile> CreateLocalTenantAsync(LocalTenantCreateOptions options, CancellationToken token = default);

        /// <summary>
        /// Usuwa lokalny tenant wraz z profilem SQLite i lokalną usługą Sarah.
        /// </summary>
        /// <param name="tenantId">Identyfikator tenanta do usunięcia.</param>
        /// <param name="token">Token anulowania operacji.</param>
        /// <returns>True, gdy usunięcie i restart usługi zakończyły się powodzeniem.</returns>
        Task<bool> DeleteTenantAsync(string tenantId, CancellationToken token = default);
    }
}
