/*
 * Domain service contract for saving WeChat ticket records by id.
 */
using System.Threading.Tasks;
using Abp.Domain.Services;
using Mirero.Framework.WeixinTicketDatas.Dos;

namespace Mirero.Framework.WeixinTicketDatas.DomainService
{
    public interface IWeixinTicketDataManagerment : IDomainService
    {
        Task UpdateAsync(WeixinTicketDataDo input);
    }
}
