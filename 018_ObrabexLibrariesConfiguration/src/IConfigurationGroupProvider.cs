/*
 * Contract for building a configuration group by reading its settings through a supplied setting
 * factory.
 */
namespace Obrabex.Libraries.Configuration
{
    public interface IConfigurationGroupProvider<TConfigurationGroup>
        where TConfigurationGroup : IConfigurationGroup
    {
        TConfigurationGroup Get(IConfigurationSettingFactory settingFactory);
    }
}
