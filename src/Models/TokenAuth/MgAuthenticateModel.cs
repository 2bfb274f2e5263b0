/*
 * Password login request; UserNameOrEmailOrPhone may hold any of the three identifiers.
 */
namespace Mirero.Saas.Models.TokenAuth
{
    public class MgAuthenticateModel
    {
        public string TenancyName { get; set; }
        public string UserNameOrEmailOrPhone { get; set; }
        public string Password { get; set; }
        public bool RememberClient { get; set; }
    }
}
