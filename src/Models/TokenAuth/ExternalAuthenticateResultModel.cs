/*
 * Response model for an external login: the issued tokens, their lifetime in seconds, the user id,
 * and the provider key and tenancy used.
 */
namespace Mirero.Saas.Models.TokenAuth
{
    public class ExternalAuthenticateResultModel
    {
        public string AccessToken { get; set; }
        public string EncryptedAccessToken { get; set; }
        public int ExpireInSeconds { get; set; }
        public bool WaitingForActivation { get; set; }
        public long UserId { get; set; }
        public string ProviderKey { get; set; }
        public string TenancyName { get; set; }
    }
}
