/*
 * Tenant entity in the Tenants table; an inactive tenant makes login fail with TenantIsNotActive.
 */
using Abp.Domain.Entities;

namespace Mirero.Saas.MultiTenancy
{
    public class Tenant : Entity
    {
        public string TenancyName { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
