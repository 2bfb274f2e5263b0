// Stand-in for Abp.ZeroCore: turns a failed IdentityResult into a user friendly error.
using Abp.Localization;
using Abp.UI;
using Microsoft.AspNetCore.Identity;

namespace Abp.IdentityFramework
{
    public static class IdentityResultExtensions
    {
        public static void CheckErrors(this IdentityResult identityResult, ILocalizationManager localizationManager)
        {
            if (!identityResult.Succeeded)
            {
                throw new UserFriendlyException(identityResult.ToString());
            }
        }
    }
}
