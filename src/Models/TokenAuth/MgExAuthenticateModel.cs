/*
 * External login request: an OAuth code, the key naming the account configuration, the tenancy and
 * the preferred last account.
 */
namespace Mirero.Saas.Models.TokenAuth
{
    public class MgExAuthenticateModel
    {
        public string ServiceAccessCode { get; set; }
        public string ServiceKey { get; set; }
        public string TenancyName { get; set; }
        public string UserLastAccount { get; set; }
    }
}
