// Stand-in for Abp.ZeroCore: an external login (provider and key) bound to a user.
using Abp.Domain.Entities;

namespace Abp.Authorization.Users
{
    public class UserLogin : Entity<long>
    {
        public int? TenantId { get; set; }
        public long UserId { get; set; }
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
    }
}
