/*
 * Resolves a WeChat OAuth code to user info, using the AppId and AppSecret of the account named by
 * serviceKey.
 */
using System.Threading.Tasks;
using Abp.Dependency;
using Microsoft.Extensions.Configuration;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;

namespace Saas.Weixin.OAuth
{
    public class WXAuthService : IWXAuthService, ITransientDependency
    {
        private readonly IConfiguration _configuration;

        public WXAuthService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<OAuthUserInfo> Authorize(string code, string serviceKey)
        {
            // serviceKey picks the section: for example, "Weixin" reads "Weixin:Weixin". A missing
            // section gives a null AppId and AppSecret.
            var account = _configuration.GetSection("Weixin:" + serviceKey);
            return OAuthApi.GetUserInfoAsync(account["AppId"], account["AppSecret"], code);
        }
    }
}
