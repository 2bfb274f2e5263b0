/*
 * Typed repository contract for WeixinTicketData, adding nothing to the generic one.
 */
using Saas.Dapper.Repositories;

namespace Mirero.Framework.WeixinTicketDatas.Repositories
{
    public interface IWeixinTicketDataDapperRepository : IDapperRepository<WeixinTicketData>
    {
    }
}
