/*
 * Registers a user together with an external login binding. It resolves the tenant by name, builds
 * the user and hashes the plain password. It then inserts the user to obtain its id, stamps that
 * id and tenant onto the supplied UserLogin, and inserts the login, so the binding points at the
 * new user. The two inserts are separate repository calls.
 */
using System.Threading.Tasks;
using Abp.Authorization.Users;
using Abp.Domain.Services;
using Abp.UI;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Mirero.Saas.MultiTenancy;
using Saas.Dapper.Repositories;

namespace Mirero.Saas.Authorization.Users
{
    public class UserRegistrationManager : DomainService
    {
        private readonly IMgTenantCache _tenantCache;
        private readonly IDapperRepository<User> _userRepository;
        private readonly IDapperRepository<UserLogin> _userLoginRepository;
        private readonly IConfiguration _configuration;

        public UserRegistrationManager(IMgTenantCache tenantCache, IDapperRepository<User> userRepository, IDapperRepository<UserLogin> userLoginRepository, IConfiguration configuration)
        {
            _tenantCache = tenantCache;
            _userRepository = userRepository;
            _userLoginRepository = userLoginRepository;
            _configuration = configuration;
        }

        public async Task<User> ExRegisterAsync(string name, string emailAddress, string userName, string plainPassword, UserLogin login, string tenancyName)
        {
            var tenant = string.IsNullOrEmpty(tenancyName) ? null : await _tenantCache.GetOrNullAsync(tenancyName);
            // A given name must resolve to an active tenant; an empty name registers a host user
            // with a null TenantId.
            if (tenant?.IsActive != true && !string.IsNullOrEmpty(tenancyName))
            {
                throw new UserFriendlyException("租户不存在或不可用:" + tenancyName);
            }

            var user = new User { TenantId = tenant?.Id, UserName = userName, UserChName = name, EmailAddress = emailAddress };
            user.Password = new PasswordHasher<User>().HashPassword(user, plainPassword);
            // GetValue<bool> yields false when the key is absent, so new users start inactive, and
            // fail login with UserIsNotActive, unless configured otherwise.
            user.IsActive = _configuration.GetValue<bool>("App:IsNewRegisteredUserActiveByDefault");
            // The id comes back from the insert and must be set before the login row below refers
            // to it.
            user.Id = await _userRepository.InsertAndGetIdAsync(user);
            login.TenantId = user.TenantId;
            login.UserId = user.Id;
            await _userLoginRepository.InsertAndGetIdAsync(login);
            return user;
        }
    }
}
