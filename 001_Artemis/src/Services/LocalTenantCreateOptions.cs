namespace Artemis.Services
{
    public class LocalTenantCreateOptions
    {
    }
}
