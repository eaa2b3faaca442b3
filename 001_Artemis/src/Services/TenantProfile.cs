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

    public class TenantProfile
    {
    }
}
