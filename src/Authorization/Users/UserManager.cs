/*
 * Looks up users through the Dapper repository in two ways. By email it searches every tenant and
 * returns null when none match. By id it searches within the current unit of work's tenant and
 * throws a user-facing error when the user is absent.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Services;
using Abp.UI;
using Saas.Dapper.Repositories;

namespace Mirero.Saas.Authorization.Users
{
    public class UserManager : DomainService
    {
        private readonly IDapperRepository<User> _userRepository;

        public UserManager(IDapperRepository<User> userRepository)
        {
            _userRepository = userRepository;
        }

        public async Task<User> GetUserByEmail(string emailAddress)
        {
            return (await _userRepository.GetAllAsync(u => u.EmailAddress == emailAddress)).FirstOrDefault();
        }

        public async Task<User> GetUserByIdAsync(long userId)
        {
            // A null tenant id matches only host users, since the in-memory comparison treats null
            // == null as true.
            var tenantId = CurrentUnitOfWork.GetTenantId();
            return (await _userRepository.GetAllAsync(u => u.TenantId == tenantId && u.Id == userId)).FirstOrDefault()
                ?? throw new UserFriendlyException("用户不存在:" + userId);
        }
    }
}
