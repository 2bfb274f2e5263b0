/*
 * Resolves a login attempt to an AbpLoginResult by one of three routes: name, email or phone with
 * a password; an external provider key; or a direct switch to a known user id. Each public method
 * builds a function that picks the user and, for passwords, a check function. It then hands them
 * to CreateLoginResultAsync, which loads the tenant's users, applies the checks in a fixed order
 * and attaches a claims identity only on success. Tenants come from IMgTenantCache by name or id,
 * and users and external logins come from Dapper repositories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.Runtime.Security;
using Microsoft.AspNetCore.Identity;
using Mirero.Saas.Authorization.Users;
using Mirero.Saas.MultiTenancy;
using Saas.Dapper.Repositories;

namespace Mirero.Saas.Authorization
{
    public class LogInManager : ITransientDependency
    {
        private readonly IMgTenantCache _tenantCache;
        private readonly IDapperRepository<User> _userRepository;
        private readonly IDapperRepository<UserLogin> _userLoginRepository;

        public LogInManager(IMgTenantCache tenantCache, IDapperRepository<User> userRepository, IDapperRepository<UserLogin> userLoginRepository)
        {
            _tenantCache = tenantCache;
            _userRepository = userRepository;
            _userLoginRepository = userLoginRepository;
        }

        public Task<AbpLoginResult<Tenant, User>> MgLoginAsync(string userNameOrEmailOrPhone, string password, string tenancyName, bool shouldLockout)
        {
            // Picks the first user in the tenant whose UserName, EmailAddress or PhoneNumber
            // equals the input, so one string may match on any of the three fields. Only
            // PasswordVerificationResult.Failed is rejected, so SuccessRehashNeeded counts as a
            // match.
            return LoginAsync(tenancyName, users => users.FirstOrDefault(u => new[] { u.UserName, u.EmailAddress, u.PhoneNumber }.Contains(userNameOrEmailOrPhone)),
                user => new PasswordHasher<User>().VerifyHashedPassword(user, user.Password, password) != PasswordVerificationResult.Failed);
        }

        public async Task<AbpLoginResult<Tenant, User>> MgLoginAsync(UserLoginInfo login, string tenancyName, string userLastAccount)
        {
            // Collects the ids of users bound to this provider and key in any tenant; the tenant
            // filter is applied later in CreateLoginResultAsync.
            var userIds = (await _userLoginRepository.GetAllAsync(l => l.LoginProvider == login.LoginProvider && l.ProviderKey == login.ProviderKey)).Select(l => l.UserId).ToList();
            // OrderBy on a bool puts false first, so a user whose UserName equals userLastAccount
            // wins. For example, with ids {3, 5} where user 5 has that name, user 5 is chosen.
            // With no match, the first bound user in repository order is taken, and because no
            // password check is passed, a miss yields UnknownExternalLogin.
            return await LoginAsync(tenancyName, users => users.Where(u => userIds.Contains(u.Id)).OrderBy(u => u.UserName != userLastAccount).FirstOrDefault());
        }

        public Task<AbpLoginResult<Tenant, User>> LoginAsync(UserLoginInfo login, string tenancyName)
        {
            // Passing null as the last account means no preference among several bound users.
            return MgLoginAsync(login, tenancyName, null);
        }

        public async Task<AbpLoginResult<Tenant, User>> MgSwitchingLoginAsync(int? tenantId, long userId)
        {
            // A null tenantId selects host users, those with a null TenantId. No credential is
            // checked here. If the id has no tenant row, users are still filtered by that id, and
            // the tenant-active check is skipped because tenant stays null.
            var tenant = tenantId.HasValue ? await _tenantCache.GetOrNullAsync(tenantId.Value) : null;
            return await CreateLoginResultAsync(tenant, tenantId, users => users.FirstOrDefault(u => u.Id == userId));
        }

        private async Task<AbpLoginResult<Tenant, User>> LoginAsync(string tenancyName, Func<IEnumerable<User>, User> findUser, Func<User, bool> checkPassword = null)
        {
            // An empty or null tenancyName selects the host: tenant and tenant id both stay null.
            var tenant = string.IsNullOrEmpty(tenancyName) ? null : await _tenantCache.GetOrNullAsync(tenancyName);
            if (tenant == null && !string.IsNullOrEmpty(tenancyName))
            {
                // A named but unknown tenant stops here, before any user is loaded.
                return new AbpLoginResult<Tenant, User> { Result = AbpLoginResultType.InvalidTenancyName };
            }

            return await CreateLoginResultAsync(tenant, tenant?.Id, findUser, checkPassword);
        }

        private async Task<AbpLoginResult<Tenant, User>> CreateLoginResultAsync(Tenant tenant, int? tenantId, Func<IEnumerable<User>, User> findUser, Func<User, bool> checkPassword = null)
        {
            // Loads every user of the given tenant (a null id loads host users) and lets the
            // caller's function choose one.
            var user = findUser(await _userRepository.GetAllAsync(u => u.TenantId == tenantId));
            // The checks run in this order, and the first one that fails names the result: missing
            // user, inactive tenant, wrong password, inactive user. A missing user reads as
            // UnknownExternalLogin when no password check was supplied, and as
            // InvalidUserNameOrEmailAddress otherwise. A wrong password on an inactive tenant
            // therefore reports TenantIsNotActive.
            var result = user == null ? (checkPassword == null ? AbpLoginResultType.UnknownExternalLogin : AbpLoginResultType.InvalidUserNameOrEmailAddress)
                : tenant?.IsActive == false ? AbpLoginResultType.TenantIsNotActive
                : checkPassword?.Invoke(user) == false ? AbpLoginResultType.InvalidPassword
                : !user.IsActive ? AbpLoginResultType.UserIsNotActive
                : AbpLoginResultType.Success;
            var loginResult = new AbpLoginResult<Tenant, User> { Result = result, Tenant = tenant, User = user };
            if (result == AbpLoginResultType.Success)
            {
                // Identity is set only on Success; failed results carry Tenant and User but a null
                // Identity.
                loginResult.Identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()), new Claim(ClaimTypes.Name, user.UserName) });
                if (user.TenantId.HasValue)
                {
                    // The tenant claim comes from the user's own TenantId and is left out for host
                    // users.
                    loginResult.Identity.AddClaim(new Claim(AbpClaimTypes.TenantId, user.TenantId.ToString()));
                }
            }

            return loginResult;
        }
    }
}
