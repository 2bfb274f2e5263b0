// Stand-in for Abp.ZeroCore: the login results that this program uses.
namespace Abp.Authorization
{
    public enum AbpLoginResultType
    {
        Success = 1,
        InvalidUserNameOrEmailAddress,
        InvalidPassword,
        UserIsNotActive,
        InvalidTenancyName,
        TenantIsNotActive,
        UnknownExternalLogin
    }
}
