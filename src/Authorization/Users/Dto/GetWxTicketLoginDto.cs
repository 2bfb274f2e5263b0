/*
 * Ticket login request naming the ticket and the target tenant and user.
 */
namespace Mirero.Saas.Authorization.Users.Dto
{
    public class GetWxTicketLoginDto
    {
        public string Ticket { get; set; }
        public int TenantId { get; set; }
        public long UserId { get; set; }
    }
}
