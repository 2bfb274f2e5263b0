/*
 * Tenant lookup by id, by TenancyName or by display Name, each returning null when nothing
 * matches.
 */
using System.Threading.Tasks;

namespace Mirero.Saas.MultiTenancy
{
    public interface IMgTenantCache
    {
        Tenant GetOrNull(int tenantId);
        Task<Tenant> GetOrNullAsync(int tenantId);
        Task<Tenant> GetOrNullAsync(string tenancyName);
        Tenant MgGetOrNull(string name);
    }
}
