/*
 * Concrete repository for the WeixinTicketDatas table. All behavior comes from DapperRepository,
 * and ITransientDependency lets convention registration expose it by its interface.
 */
using Abp.Dependency;
using Microsoft.Extensions.Configuration;
using Saas.Dapper.Repositories;

namespace Mirero.Framework.WeixinTicketDatas.Repositories
{
    public class WeixinTicketDataDapperRepository : DapperRepository<WeixinTicketData>, IWeixinTicketDataDapperRepository, ITransientDependency
    {
        public WeixinTicketDataDapperRepository(IConfiguration configuration)
            : base(configuration)
        {
        }
    }
}
