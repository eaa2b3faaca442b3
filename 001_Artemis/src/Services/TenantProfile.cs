namespace Artemis.Services
{
    /// <summary>
    /// Says whether a tenant is a cloud or local one.
    /// </summary>
    public enum TenantType
    {
        Cloud,
        Local,
    }
    public enum TenantVenueKind
    {
        Store,
        Restaurant,
    }

    /// <summary>
    /// A venue this device works for, as kept in the tenant registry.
    /// </summary>
    public class TenantProfile
    {
        public string TenantId { get; set; }
        public string DisplayName { get; set; }
        public string Subdomain { get; set; }
        public TenantType Type { get; set; }
        public TenantVenueKind? VenueKind { get; set; }
        public string LastUserLogin { get; set; }
        public string LastUserGuid { get; set; }
    }
}
