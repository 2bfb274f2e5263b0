/*
 * Transfer object for a ticket record; AutoMap sets up mapping in both directions with
 * WeixinTicketData.
 */
using Abp.AutoMapper;

namespace Mirero.Framework.WeixinTicketDatas.Dos
{
    [AutoMap(typeof(WeixinTicketData))]
    public class WeixinTicketDataDo
    {
        public long Id { get; set; }
        public string Ticket { get; set; }
        public string TicketValue { get; set; }
        public string State { get; set; }
    }
}
