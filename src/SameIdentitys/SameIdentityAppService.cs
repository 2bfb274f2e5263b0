/*
 * Allows an account switch only when the caller and the target user share an external login. At
 * least one provider and key bound to the caller must also be bound to the target in the target
 * tenant.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Authorization.Users;
using Abp.UI;
using Saas.Dapper.Repositories;

namespace Mirero.Saas.SameIdentitys
{
    public class SameIdentityAppService : ApplicationService, ISameIdentityAppService
    {
        private readonly IDapperRepository<UserLogin> _userLoginRepository;

        public SameIdentityAppService(IDapperRepository<UserLogin> userLoginRepository)
        {
            _userLoginRepository = userLoginRepository;
        }

        public async Task IsAccountAvailableAsync(int? tenantId, long userId)
        {
            var callerId = AbpSession.UserId;
            // One query loads both sides: the caller's logins and the target's logins in tenantId.
            var logins = (await _userLoginRepository.GetAllAsync(l => l.UserId == callerId || (l.TenantId == tenantId && l.UserId == userId))).ToList();
            // For example, a caller holding Weixin/K passes if target user 9 in tenant 2 also
            // holds Weixin/K. With no session user, callerId is null, no caller row matches, and
            // the check throws.
            if (!logins.Any(c => c.UserId == callerId && logins.Any(t => t.TenantId == tenantId && t.UserId == userId && t.LoginProvider == c.LoginProvider && t.ProviderKey == c.ProviderKey)))
            {
                throw new UserFriendlyException("不是您的关联账户,无法切换");
            }
        }
    }
}
