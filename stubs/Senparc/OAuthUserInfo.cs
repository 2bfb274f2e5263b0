// Stand-in for Senparc.Weixin.MP: the WeChat user behind an OAuth code.
namespace Senparc.Weixin.MP.AdvancedAPIs.OAuth
{
    public class OAuthUserInfo
    {
        public string openid { get; set; }
        public string unionid { get; set; }
        public string nickname { get; set; }
    }
}
