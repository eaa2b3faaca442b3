/*
 * Keeps this device's tenant profiles and the active tenant id in memory. They are loaded from the
 * JSON file when the object is built, and the whole file is rewritten after every change. All
 * access to the list goes through one lock, and ids are matched without regard to case. Load
 * replaces the in-memory state with the file's contents, while SetActive, AddOrUpdate and Remove
 * save at once.
 */
using System.Text.Json;

namespace Artemis.Services
{
    /// <summary>
    /// The tenant registry of this device, kept in a JSON file: the active tenant and the profiles
    /// of all tenants. With no tenant there is no active one, and it is not local.
    /// </summary>
    public class TenantContext : ITenantContext
    {
        /// <summary>
        /// Property names are written in camel case, read without regard to case, and indented.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
        };

        private readonly string _filePath;
        private readonly object _sync = new();
        private List<TenantProfile> _tenants = new();

        public TenantContext(string filePath)
        {
            _filePath = filePath;
            Load();
        }

        public string ActiveTenantId { get; private set; }

        public TenantProfile ActiveTenant
        {
            get { lock (_sync) return Find(ActiveTenantId); }
        }

        /// <summary>
        /// Reads ActiveTenant once, so the result is false when no tenant is active.
        /// </summary>
        public bool IsActiveTenantLocal => ActiveTenant?.Type == TenantType.Local;

        public IReadOnlyList<TenantProfile> Tenants
        {
            // Returns a copy, so callers can enumerate it while the list changes.
            get { lock (_sync) return _tenants.ToList(); }
        }

        public void Load()
        {
            lock (_sync)
            {
                Registry registry = null;
                if (File.Exists(_filePath))
                    registry = JsonSerializer.Deserialize<Registry>(File.ReadAllText(_filePath), JsonOptions);
                // A missing file, or a file with no tenant list, leaves an empty list.
                _tenants = registry?.Tenants ?? new List<TenantProfile>();
                // The stored active id is kept only if it matches a tenant, and then in that
                // tenant's own casing; otherwise no tenant is active.
                ActiveTenantId = Find(registry?.ActiveTenantId)?.TenantId;
            }
        }

        public bool SetActive(string tenantId)
        {
            lock (_sync)
            {
                var tenant = Find(tenantId);
                if (tenant == null)
                    return false;
                // Stores the tenant's own id, so SetActive("ABC") on tenant "abc" stores "abc".
                ActiveTenantId = tenant.TenantId;
                Save();
                return true;
            }
        }

        public TenantProfile AddOrUpdate(TenantProfile profile)
        {
            lock (_sync)
            {
                var stored = Find(profile.TenantId);
                // The profile is replaced in place and keeps its position. Because the match
                // ignores case, the new profile's casing of the id is the one kept.
                if (stored != null)
                    _tenants[_tenants.IndexOf(stored)] = profile;
                else
                    _tenants.Add(profile);
                Save();
                return profile;
            }
        }

        public bool Remove(string tenantId)
        {
            lock (_sync)
            {
                var tenant = Find(tenantId);
                if (tenant == null)
                    return false;
                _tenants.Remove(tenant);
                // Removing the active tenant leaves no tenant active.
                if (tenant.TenantId == ActiveTenantId)
                    ActiveTenantId = null;
                Save();
                return true;
            }
        }

        private TenantProfile Find(string tenantId)
            => tenantId == null ? null : _tenants.FirstOrDefault(t => string.Equals(t.TenantId, tenantId, StringComparison.InvariantCultureIgnoreCase));

        private void Save()
        {
            // The folder is created before the write. Save is called only from code that already
            // holds the lock.
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, JsonSerializer.Serialize(new Registry { ActiveTenantId = ActiveTenantId, Tenants = _tenants }, JsonOptions));
        }

        private sealed class Registry
        {
            public string ActiveTenantId { get; set; }
            public List<TenantProfile> Tenants { get; set; }
        }
    }
}
