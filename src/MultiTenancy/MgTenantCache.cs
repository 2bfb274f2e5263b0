/*
 * Answers tenant lookups by querying the tenant repository on every call, keeping nothing between
 * calls. Each lookup returns the first matching tenant, or null.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Saas.Dapper.Repositories;

namespace Mirero.Saas.MultiTenancy
{
    public class MgTenantCache : IMgTenantCache, ITransientDependency
    {
        private readonly IDapperRepository<Tenant> _tenantRepository;

        public MgTenantCache(IDapperRepository<Tenant> tenantRepository)
        {
            _tenantRepository = tenantRepository;
        }

        public Tenant GetOrNull(int tenantId)
        {
            // Blocks on the async lookup and returns its result.
            return GetOrNullAsync(tenantId).Result;
        }

        public async Task<Tenant> GetOrNullAsync(int tenantId)
        {
            return (await _tenantRepository.GetAllAsync(t => t.Id == tenantId)).FirstOrDefault();
        }

        public async Task<Tenant> GetOrNullAsync(string tenancyName)
        {
            return (await _tenantRepository.GetAllAsync(t => t.TenancyName == tenancyName)).FirstOrDefault();
        }

        public Tenant MgGetOrNull(string name)
        {
            // Matches the display Name rather than TenancyName, and blocks on the repository call.
            return _tenantRepository.GetAllAsync(t => t.Name == name).Result.FirstOrDefault();
        }
    }
}
