/*
 * Issues signed JWT bearer tokens through four login routes: password login, WeChat OAuth login
 * that registers unknown accounts, switching to another account, and QR-ticket login. Each route
 * finds the tenant and asks the login manager for a result. On success, the identity's claims pass
 * through CreateJwtClaims and CreateAccessToken, and most routes also return a
 * SimpleStringCipher-encrypted copy of the token. Failed results become exceptions via the
 * result-type helper, except where the WeChat route reports pending activation in the response.
 * Token lifetime is RememberExpiration for switching, WeChat success and remember-me logins, and
 * the default Expiration otherwise.
 */
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.MultiTenancy;
using Abp.Runtime.Security;
using Abp.UI;
using Mirero.Saas.Authentication.External;
using Mirero.Saas.Authentication.JwtBearer;
using Mirero.Saas.Authorization;
using Mirero.Saas.Authorization.Users;
using Mirero.Saas.Authorization.Users.Dto;
using Mirero.Saas.Models.TokenAuth;
using Mirero.Saas.MultiTenancy;
using Mirero.Saas.SameIdentitys;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Saas.Dapper.Repositories;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Mirero.Framework.WeixinTicketDatas.Dos;
using Mirero.Framework.WeixinTicketDatas.DomainService;
using Mirero.Framework.WeixinTicketDatas.Repositories;
using Mirero.Saas.Utilitys;
using Saas.Weixin.OAuth;
using System.Security.Claims;



namespace Mirero.Saas.Controllers
{
    /// <summary>
    /// Every action here is a POST reached at api/MgAccount/ followed by the action name.
    /// </summary>
    [Route("api/[controller]/[action]")]
    public class MgAccountController : SaasControllerBase
    {
        private readonly UserManager _userManager;
        private readonly IWXAuthService _wXAuthService;
        private readonly LogInManager _logInManager;
        private readonly IMgTenantCache _tenantCache;
        private readonly AbpLoginResultTypeHelper _abpLoginResultTypeHelper;
        private readonly TokenAuthConfiguration _configuration;
        private readonly IExternalAuthConfiguration _externalAuthConfiguration;
        private readonly IExternalAuthManager _externalAuthManager;
        private readonly UserRegistrationManager _userRegistrationManager;
        /// <summary>
        /// Unlike the other fields this one is protected, so derived controllers can use it too.
        /// </summary>
        protected readonly ISameIdentityAppService _sameIdentityAppService;
        /// <summary>
        /// Ticket rows are read through this Dapper repository, while state changes are written
        /// back through the domain service below.
        /// </summary>
        private readonly IWeixinTicketDataDapperRepository _weixinTicketDataDapperRepository;
        private readonly IWeixinTicketDataManagerment _weixinTicketDataManagerment;

        public MgAccountController(
            LogInManager logInManager,
            IMgTenantCache tenantCache,
            AbpLoginResultTypeHelper abpLoginResultTypeHelper,
            TokenAuthConfiguration configuration,
            IExternalAuthConfiguration externalAuthConfiguration,
            IExternalAuthManager externalAuthManager,
            UserRegistrationManager userRegistrationManager,
            IWXAuthService wXAuthService,
            UserManager userManager, ISameIdentityAppService sameIdentityAppService, IWeixinTicketDataDapperRepository weixinTicketDataDapperRepository, IWeixinTicketDataManagerment weixinTicketDataManagerment)
        {
            this._logInManager = logInManager;
            this._tenantCache = tenantCache;
            this._abpLoginResultTypeHelper = abpLoginResultTypeHelper;
            this._configuration = configuration;
            this._externalAuthConfiguration = externalAuthConfiguration;
            this._externalAuthManager = externalAuthManager;
            this._userRegistrationManager = userRegistrationManager;
            _wXAuthService = wXAuthService;
            _userManager = userManager;
            _sameIdentityAppService = sameIdentityAppService;
            _weixinTicketDataDapperRepository = weixinTicketDataDapperRepository;
            _weixinTicketDataManagerment = weixinTicketDataManagerment;
        }

        /// <summary>
        /// Logs in directly as the user given by TenantId and UserId, with no password check in
        /// this method.
        /// </summary>
        [HttpPost]
        public virtual async Task<ExternalAuthenticateResultModel> SwitchingAccountsAsync([FromBody] MgSwitchingAccountsModel model)
        {
            // Nothing this call returns is used, so it can only stop the switch by throwing before
            // the login below runs.
            await _sameIdentityAppService.IsAccountAvailableAsync(model.TenantId,model.UserId);
            var loginResult = await _logInManager.MgSwitchingLoginAsync(model.TenantId, model.UserId);
            switch (loginResult.Result)
            {
                case AbpLoginResultType.Success:

                    var claims = CreateJwtClaims(loginResult.Identity);
                    // A remembered lifetime is used here, and ExpireInSeconds truncates it to
                    // whole seconds, so seven days gives 604800.
                    var expiration = _configuration.RememberExpiration;
                    string accessToken = CreateAccessToken(claims, expiration);
                    return new ExternalAuthenticateResultModel
                    {
                        AccessToken = accessToken,
                        EncryptedAccessToken = GetEncryptedAccessToken(accessToken),
                        ExpireInSeconds = (int) expiration.TotalSeconds,
                        UserId = loginResult.User.Id
                    };
                case AbpLoginResultType.UnknownExternalLogin:
                    throw new UserFriendlyException("账户异常,请重新绑定!");
                case AbpLoginResultType.UserIsNotActive:
                    throw new UserFriendlyException("账户受限登录,请联系管理员");
                // Any other result goes to the helper; user and tenant are read null-safely
                // because a failed result may lack them.
                default:
                    throw _abpLoginResultTypeHelper.CreateExceptionForFailedLoginAttempt(loginResult.Result, loginResult.User?.UserChName, loginResult.Tenant?.TenancyName);
            }
        }
        /// <summary>
        /// Exchanges the service access code for a WeChat user and logs in through an external
        /// login whose provider is ServiceKey. An unknown login is registered on the spot and then
        /// logged in again.
        /// </summary>
        [HttpPost]
        public virtual async Task<ExternalAuthenticateResultModel> ExternalAuthenticateAsync([FromBody] MgExAuthenticateModel model)
        {

            var wechatUser = await _wXAuthService.Authorize(model.ServiceAccessCode, model.ServiceKey);

            // A non-empty unionid replaces openid as the provider key, so one key serves the same
            // person across apps sharing that union.
            var providerKey = wechatUser.openid;
            if (!string.IsNullOrEmpty(wechatUser.unionid))
                providerKey = wechatUser.unionid;

            //判断租户名是否含有中文
            if (StrUtility.HasChinese(model.TenancyName))
            {
                // A tenancy name containing Chinese is treated as a display name and mapped to the
                // real one; an unmatched name becomes null and falls to the session tenant below.
                model.TenancyName = _tenantCache.MgGetOrNull(model.TenancyName)?.TenancyName;
            }
            if (string.IsNullOrEmpty(model.TenancyName))
                model.TenancyName = GetTenancyNameOrNull();

            // ServiceKey is both login provider and display name, and UserLastAccount is passed so
            // the manager can choose among accounts.
            var loginResult = await _logInManager.MgLoginAsync(new UserLoginInfo(model.ServiceKey, providerKey, model.ServiceKey), model.TenancyName, model.UserLastAccount);
            switch (loginResult.Result)
            {
                case AbpLoginResultType.Success:

                    var claims = CreateJwtClaims(loginResult.Identity);
                    var expiration = _configuration.RememberExpiration;
                    string accessToken = CreateAccessToken(claims, expiration);
                    return new ExternalAuthenticateResultModel
                    {
                        AccessToken = accessToken,
                        EncryptedAccessToken = GetEncryptedAccessToken(accessToken),
                        ExpireInSeconds = (int)expiration.TotalSeconds,
                        UserId = loginResult.User.Id,
                        ProviderKey = model.ServiceKey
                    };
                // The new account gets a placeholder email built from the provider key and the
                // WeChat nickname as its name.
                case AbpLoginResultType.UnknownExternalLogin:
                    //匿名注册  
                    var newUser = await RegisterExUserAsync(new ExternalAuthUserInfo()
                    {
                        EmailAddress = providerKey + "@mail.example",
                        Name = wechatUser.nickname,
                        Provider = model.ServiceKey,
                        ProviderKey = providerKey,
                        TenancyName = model.TenancyName
                    });


                    // An inactive new account gets no token, only its id, the provider key and
                    // WaitingForActivation set.
                    if (!newUser.IsActive)
                    {
                        return new ExternalAuthenticateResultModel
                        {
                            WaitingForActivation = true,
                            UserId = newUser.Id,
                            ProviderKey = providerKey
                        };
                    }
                    //登录创建用户
                    loginResult = await _logInManager.LoginAsync(new UserLoginInfo(model.ServiceKey, providerKey, model.ServiceKey), model.TenancyName);
                    // This second attempt uses plain LoginAsync without UserLastAccount, and on
                    // failure reports the access code where the other branches report a user name.
                    if (loginResult.Result != AbpLoginResultType.Success)
                    {
                        throw _abpLoginResultTypeHelper.CreateExceptionForFailedLoginAttempt(
                            loginResult.Result,
                            model.ServiceAccessCode,
                            model.TenancyName
                        );
                    }
                    // This response uses the default Expiration and carries neither
                    // EncryptedAccessToken nor ProviderKey, unlike the direct success branch.
                    return new ExternalAuthenticateResultModel
                    {
                        AccessToken = CreateAccessToken(CreateJwtClaims(loginResult.Identity)),
                        ExpireInSeconds = (int)_configuration.Expiration.TotalSeconds,
                        UserId = loginResult.User.Id
                    };
                case AbpLoginResultType.UserIsNotActive://此用户已匿名注册，但未激活，或已禁用
                    // With no user attached, the caller gets UserId 0 and WaitingForActivation
                    // false instead of an exception.
                    if (loginResult.User == null)
                    {
                        return new ExternalAuthenticateResultModel()
                        {
                            ProviderKey = providerKey,
                            WaitingForActivation = false,
                            UserId = 0
                        };
                    }
                    // The id is looked up again by the result user's email address rather than
                    // taken from loginResult.User.
                    return new ExternalAuthenticateResultModel
                    {
                        ProviderKey = providerKey,
                        WaitingForActivation = true,
                        UserId = (await _userManager.GetUserByEmail(loginResult.User.EmailAddress)).Id
                    };
                default:
                    throw _abpLoginResultTypeHelper.CreateExceptionForFailedLoginAttempt(
                        loginResult.Result,
                        providerKey,
                        model.TenancyName);
            }
        }


        /// <summary>
        /// Registers through ExRegisterAsync, passing EmailAddress for two consecutive arguments
        /// and a random password. The attached UserLogin pairs provider and key, so the follow-up
        /// LoginAsync can find the account by that external login.
        /// </summary>
        private async Task<User> RegisterExUserAsync(ExternalAuthUserInfo externalUser)
        {
            return await _userRegistrationManager.ExRegisterAsync(
                externalUser.Name,
                externalUser.EmailAddress,
                externalUser.EmailAddress,
                Authorization.Users.User.CreateRandomPassword(),
                new Abp.Authorization.Users.UserLogin() { LoginProvider = externalUser.Provider, ProviderKey = externalUser.ProviderKey },
                externalUser.TenancyName
                );
        }


        /// <summary>
        /// Password login. Here the session-tenant fallback runs before the Chinese-name check, the
        /// reverse of ExternalAuthenticateAsync, and an unmatched Chinese name fails as
        /// TenantIsNotActive instead of falling back.
        /// </summary>
        [HttpPost]
        public async Task<MgAuthenticateResultModel> Authenticate([FromBody] MgAuthenticateModel model)
        {
            if (string.IsNullOrEmpty(model.TenancyName))
                model.TenancyName = GetTenancyNameOrNull();

            //判断租户名是否含有中文
            if (StrUtility.HasChinese(model.TenancyName))
            {
                var tenantName = _tenantCache.MgGetOrNull(model.TenancyName)?.TenancyName;
                if (string.IsNullOrWhiteSpace(tenantName))
                {
                    throw _abpLoginResultTypeHelper.CreateExceptionForFailedLoginAttempt(
                        AbpLoginResultType.TenantIsNotActive,
                        model.UserNameOrEmailOrPhone,
                        model.TenancyName
                    );
                }
                model.TenancyName = tenantName;
            }
            // Only the identifier is trimmed; the password is passed as typed.
            var loginResult = await GetLoginResultAsync(model.UserNameOrEmailOrPhone.Trim(), model.Password, model.TenancyName);

            var claims = CreateJwtClaims(loginResult.Identity);
            // The LoginName claim keeps the identifier untrimmed, exactly as the client sent it.
            AddMgUserClaims(claims, loginResult.User, model);

            // RememberClient selects the longer RememberExpiration; otherwise the default
            // Expiration applies.
            var expiration = _configuration.Expiration;
            if (model.RememberClient)
                expiration = _configuration.RememberExpiration;
            string accessToken = CreateAccessToken(claims, expiration);
            return new MgAuthenticateResultModel
            {
                TenancyName = model.TenancyName,
                AccessToken = accessToken,
                EncryptedAccessToken = GetEncryptedAccessToken(accessToken),
                ExpireInSeconds = (int)expiration.TotalSeconds,
                UserId = loginResult.User.Id
            };
        }

        /// <summary>
        /// Appends four claims to the given list in place and returns that same list, so callers
        /// may ignore the return value. A null user name, UserChName or login name makes the Claim
        /// constructor throw.
        /// </summary>
        private static List<Claim> AddMgUserClaims(List<Claim> identityJwtClaims, User user, MgAuthenticateModel model)
        {
            identityJwtClaims.AddRange(new[]
            {
                new Claim("UserName",user.UserName),
                new Claim("UserChName",user.UserChName ),
                new Claim("UserId",user.Id.ToString()),
                new Claim("LoginName",model.UserNameOrEmailOrPhone)
            });
            return identityJwtClaims;
        }

        /// <summary>
        /// Copies the identity's claims and adds the registered JWT claims: sub, equal to the
        /// NameIdentifier value, a fresh jti GUID per token, and iat as Unix seconds typed
        /// Integer64. First throws InvalidOperationException when the identity has no
        /// NameIdentifier claim.
        /// </summary>
        private static List<Claim> CreateJwtClaims(ClaimsIdentity identity)
        {

            var jwtClaims = identity.Claims.ToList();
            var claimUserNameIdentifier = jwtClaims.First(c => c.Type == ClaimTypes.NameIdentifier);
            //need to do this so token is valid with ASOS validation

            jwtClaims.AddRange(new[]
            {
                new Claim(JwtRegisteredClaimNames.Sub, claimUserNameIdentifier.Value),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()),
                new Claim(JwtRegisteredClaimNames.Iat, DateTimeOffset.Now.ToUnixTimeSeconds().ToString(), ClaimValueTypes.Integer64)
            });

            return jwtClaims;
        }

        /// <summary>
        /// Builds the token from configured issuer, audience and signing credentials. It is valid
        /// from now in UTC until now plus the given expiration, or the default Expiration when
        /// null, and is serialized to the compact JWT string.
        /// </summary>
        private string CreateAccessToken(IEnumerable<Claim> claims, TimeSpan? expiration = null)
        {
            var now = DateTime.UtcNow;

            var jwtSecurityToken = new JwtSecurityToken(
                issuer: _configuration.Issuer,
                audience: _configuration.Audience,
                claims: claims,
                notBefore: now,
                expires: now.Add(expiration ?? _configuration.Expiration),
                signingCredentials: _configuration.SigningCredentials
            );

            return new JwtSecurityTokenHandler().WriteToken(jwtSecurityToken);
        }
        /// <summary>
        /// Returns the result only on success; every other result type is thrown as the helper's
        /// exception, so callers can read Identity and User without checks.
        /// </summary>
        private async Task<AbpLoginResult<Tenant, User>> GetLoginResultAsync(string usernameOrEmailAddress, string password, string tenancyName = null)
        {
            var loginResult = await _logInManager.MgLoginAsync(usernameOrEmailAddress, password, tenancyName, true);

            switch (loginResult.Result)
            {
                case AbpLoginResultType.Success:
                    return loginResult;
                default:
                    throw _abpLoginResultTypeHelper.CreateExceptionForFailedLoginAttempt(loginResult.Result, usernameOrEmailAddress, tenancyName);
            }
        }

        /// <summary>
        /// Returns null when the session has no tenant or the tenant cache has no entry for its id.
        /// </summary>
        private string GetTenancyNameOrNull()
        {
            if (!AbpSession.TenantId.HasValue)
            {
                return null;
            }

            return _tenantCache.GetOrNull(AbpSession.TenantId.Value)?.TenancyName;
        }

        private string GetEncryptedAccessToken(string accessToken)
        {
            // This is the shared cipher instance, so decrypting needs the same cipher settings.
            return SimpleStringCipher.Instance.Encrypt(accessToken);
        }

        /// <summary>
        /// Completes a QR-ticket login. It loads the ticket and the tenant's user, then logs in
        /// through a Weixin external login keyed by tenant, user and ticket value, and marks the
        /// ticket used.
        /// </summary>
        [HttpPost]
        public async Task<ExternalAuthenticateResultModel> WxTicketLogin([FromBody] GetWxTicketLoginDto input)
        {
            // Only a ticket still in state NoLogin matches, so a ticket marked LoggedIn below is
            // rejected the next time.
            var ticketData = (await _weixinTicketDataDapperRepository.GetAllAsync(u =>
                u.Ticket == input.Ticket && u.State == "NoLogin")).FirstOrDefault() ?? throw new UserFriendlyException("二维码无效");
            var tenant = await _tenantCache.GetOrNullAsync(input.TenantId) ?? throw new UserFriendlyException("租户不存在:" + input.TenantId);
            User user;
            // The tenant filter is switched to the requested tenant only for the user lookup and
            // reverts when the using block ends.
            using (UnitOfWorkManager.Current.SetTenantId(tenant.Id))
            {
                user = await _userManager.GetUserByIdAsync(input.UserId);
            }
            // For example, tenant 3, user 42 and ticket value abc give the key 3_42_abc; login
            // succeeds only if such a Weixin login is linked to an account.
            string wxOpenId = user.TenantId + "_" + user.Id + "_" + ticketData.TicketValue;

            var loginResult = await _logInManager.LoginAsync(new UserLoginInfo("Weixin", wxOpenId, "Weixin"), tenant.TenancyName);
            if (loginResult.Result != AbpLoginResultType.Success)
                throw _abpLoginResultTypeHelper.CreateExceptionForFailedLoginAttempt(loginResult.Result, user.UserChName, tenant.TenancyName);
            var claims = CreateJwtClaims(loginResult.Identity);
            AddMgUserClaims(claims, loginResult.User, new MgAuthenticateModel()
            {
                UserNameOrEmailOrPhone = user.UserChName
            });

            string accessToken = CreateAccessToken(claims);
            // The state changes only after login and token creation succeed, so a failed attempt
            // leaves the ticket usable; the row is mapped to the domain object before updating.
            ticketData.State = "LoggedIn";
            await _weixinTicketDataManagerment.UpdateAsync(ObjectMapper.Map<WeixinTicketDataDo>(ticketData));
            return new ExternalAuthenticateResultModel
            {
                AccessToken = accessToken,
                EncryptedAccessToken = GetEncryptedAccessToken(accessToken),
                ExpireInSeconds = (int)_configuration.Expiration.TotalSeconds,
                UserId = loginResult.User.Id,
                TenancyName = tenant.TenancyName
            };
        }
    }
}
