/*
 * Base for these controllers: it sets the localization source to "Saas" and gives subclasses
 * CheckErrors, which hands an IdentityResult to ABP's localized error check.
 */
using Abp.AspNetCore.Mvc.Controllers;
using Abp.IdentityFramework;
using Microsoft.AspNetCore.Identity;

namespace Mirero.Saas.Controllers
{
    public abstract class SaasControllerBase : AbpController
    {
        protected SaasControllerBase()
        {
            LocalizationSourceName = "Saas";
        }

        protected void CheckErrors(IdentityResult identityResult)
        {
            identityResult.CheckErrors(LocalizationManager);
        }
    }
}
