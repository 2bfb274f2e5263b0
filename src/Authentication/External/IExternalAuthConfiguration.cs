/*
 * Empty contract for external authentication configuration.
 */
namespace Mirero.Saas.Authentication.External
{
    public interface IExternalAuthConfiguration
    {
    }
}
