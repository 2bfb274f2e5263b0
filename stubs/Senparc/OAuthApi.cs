// Stand-in for WeChat's OAuth server (can't be reached here): the code names the WeChat person.
using System;
using System.Threading.Tasks;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;

namespace Senparc.Weixin.MP.AdvancedAPIs
{
    public static class OAuthApi
    {
        public static Task<OAuthUserInfo> GetUserInfoAsync(string appId, string appSecret, string code)
        {
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(appSecret) || string.IsNullOrEmpty(code))
            {
                throw new InvalidOperationException("invalid appid, secret or code");
            }

            return Task.FromResult(new OAuthUserInfo { openid = appId + "_" + code, unionid = code, nickname = "微信用户" + code });
        }
    }
}
