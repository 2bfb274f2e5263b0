/*
 * Empty external auth configuration class, registered as a container singleton.
 */
using Abp.Dependency;

namespace Mirero.Saas.Authentication.External
{
    public class ExternalAuthConfiguration : IExternalAuthConfiguration, ISingletonDependency
    {
    }
}
