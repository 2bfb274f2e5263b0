/*
 * Identity data of an external login: the provider and its key, plus email, name and tenancy.
 */
namespace Mirero.Saas.Authentication.External
{
    public class ExternalAuthUserInfo
    {
        public string EmailAddress { get; set; }
        public string Name { get; set; }
        public string Provider { get; set; }
        public string ProviderKey { get; set; }
        public string TenancyName { get; set; }
    }
}
