/*
 * Exchanges a WeChat OAuth code for that user's profile.
 */
using System.Threading.Tasks;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;

namespace Saas.Weixin.OAuth
{
    public interface IWXAuthService
    {
        Task<OAuthUserInfo> Authorize(string code, string serviceKey);
    }
}
