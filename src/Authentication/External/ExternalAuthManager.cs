/*
 * Empty external auth manager class, registered as a transient dependency.
 */
using Abp.Dependency;

namespace Mirero.Saas.Authentication.External
{
    public class ExternalAuthManager : IExternalAuthManager, ITransientDependency
    {
    }
}
