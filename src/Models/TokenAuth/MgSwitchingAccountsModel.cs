/*
 * Target of an account switch; a null TenantId means a host user.
 */
namespace Mirero.Saas.Models.TokenAuth
{
    public class MgSwitchingAccountsModel
    {
        public int? TenantId { get; set; }
        public long UserId { get; set; }
    }
}
