/*
 * Contract for obtaining a built configuration group of a given type.
 */
namespace Obrabex.Libraries.Configuration
{
    public interface IConfigurationGroupFactory<TConfigurationGroup>
        where TConfigurationGroup : IConfigurationGroup
    {
        TConfigurationGroup Get();
    }
}
