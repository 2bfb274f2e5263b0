/*
 * Ticket entity in the WeixinTicketDatas table, holding the ticket, its value and its state.
 */
using Abp.Domain.Entities;

namespace Mirero.Framework.WeixinTicketDatas
{
    public class WeixinTicketData : Entity<long>
    {
        public string Ticket { get; set; }
        public string TicketValue { get; set; }
        public string State { get; set; }
    }
}
