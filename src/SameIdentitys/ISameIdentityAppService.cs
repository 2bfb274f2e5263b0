/*
 * Application service contract that throws unless the caller may switch to the given account.
 */
using System.Threading.Tasks;
using Abp.Application.Services;

namespace Mirero.Saas.SameIdentitys
{
    public interface ISameIdentityAppService : IApplicationService
    {
        Task IsAccountAvailableAsync(int? tenantId, long userId);
    }
}
