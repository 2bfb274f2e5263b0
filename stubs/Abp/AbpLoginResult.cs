// Stand-in for Abp.ZeroCore: the outcome of a login attempt.
using System.Security.Claims;

namespace Abp.Authorization.Users
{
    public class AbpLoginResult<TTenant, TUser>
    {
        public AbpLoginResultType Result { get; set; }
        public TTenant Tenant { get; set; }
        public TUser User { get; set; }
        public ClaimsIdentity Identity { get; set; }
    }
}
