/*
 * Saves ticket records by mapping the WeixinTicketDataDo to the entity with ABP's object mapper
 * and updating the row with the same Id.
 */
using System.Threading.Tasks;
using Mirero.Framework.WeixinTicketDatas.Dos;
using Mirero.Framework.WeixinTicketDatas.Repositories;

namespace Mirero.Framework.WeixinTicketDatas.DomainService
{
    public class WeixinTicketDataManagerment : Abp.Domain.Services.DomainService, IWeixinTicketDataManagerment
    {
        private readonly IWeixinTicketDataDapperRepository _weixinTicketDataDapperRepository;

        public WeixinTicketDataManagerment(IWeixinTicketDataDapperRepository weixinTicketDataDapperRepository)
        {
            _weixinTicketDataDapperRepository = weixinTicketDataDapperRepository;
        }

        public Task UpdateAsync(WeixinTicketDataDo input)
        {
            // The update writes every column, so a property left null in input overwrites the
            // stored value with null.
            return _weixinTicketDataDapperRepository.UpdateAsync(ObjectMapper.Map<WeixinTicketData>(input));
        }
    }
}
