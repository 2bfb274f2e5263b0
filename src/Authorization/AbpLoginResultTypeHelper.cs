/*
 * Turns a failed AbpLoginResultType into a UserFriendlyException whose message starts with a
 * login-failed prefix and names the cause. Bad credentials get one message, and an unusable tenant
 * gets a message with its name. An inactive account gets a message with the login name, and every
 * other value, including UnknownExternalLogin, is reported as an unbound account.
 */
using Abp.Authorization;
using Abp.Dependency;
using Abp.UI;

namespace Mirero.Saas.Authorization
{
    public class AbpLoginResultTypeHelper : ITransientDependency
    {
        public UserFriendlyException CreateExceptionForFailedLoginAttempt(AbpLoginResultType result, string userNameOrEmailAddress, string tenancyName)
        {
            return new UserFriendlyException("登录失败," + result switch
            {
                AbpLoginResultType.InvalidUserNameOrEmailAddress or AbpLoginResultType.InvalidPassword => "用户名或密码错误",
                AbpLoginResultType.InvalidTenancyName or AbpLoginResultType.TenantIsNotActive => "租户不存在或不可用:" + tenancyName,
                AbpLoginResultType.UserIsNotActive => "账户未激活或已禁用:" + userNameOrEmailAddress,
                _ => "账户未绑定:" + userNameOrEmailAddress
            });
        }
    }
}
