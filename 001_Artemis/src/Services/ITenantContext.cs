/*
 * Contract for a tenant registry: a list of tenant profiles, one active tenant chosen by id, and
 * calls to load, add or update, and remove profiles.
 */
using System.Collections.Generic;

namespace Artemis.Services
{
    public interface ITenantContext
    {
        TenantProfile ActiveTenant { get; }
        string ActiveTenantId { get; }
        bool IsActiveTenantLocal { get; }
        IReadOnlyList<TenantProfile> Tenants { get; }

        void Load();

        bool SetActive(string tenantId);

        TenantProfile AddOrUpdate(TenantProfile profile);

        bool Remove(string tenantId);
    }
}
