/*
 * Response of a password login: the issued access token, its lifetime in seconds, the user id and
 * the tenancy.
 */
namespace Mirero.Saas.Models.TokenAuth
{
    public class MgAuthenticateResultModel
    {
        public string TenancyName { get; set; }
        public string AccessToken { get; set; }
        public string EncryptedAccessToken { get; set; }
        public int ExpireInSeconds { get; set; }
        public long UserId { get; set; }
    }
}
