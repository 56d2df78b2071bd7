/*
 * Builds a configuration group by handing the shared setting factory to the group's provider,
 * which chooses the settings to read and assembles the group. This class keeps no cache and calls
 * the provider on every Get; LoggingConfigurationGroupFactory can wrap it through the same
 * interface.
 */
namespace Obrabex.Libraries.Configuration.Internals
{
    internal sealed class ConfigurationGroupFactory<TConfigurationGroup> : IConfigurationGroupFactory<TConfigurationGroup>
        where TConfigurationGroup : IConfigurationGroup
    {
        private readonly IConfigurationGroupProvider<TConfigurationGroup> _configurationGroupProvider;
        private readonly IConfigurationSettingFactory _settingFactory;

        public ConfigurationGroupFactory(IConfigurationGroupProvider<TConfigurationGroup> configurationGroupProvider, IConfigurationSettingFactory settingFactory)
        {
            _configurationGroupProvider = configurationGroupProvider;
            _settingFactory = settingFactory;
        }

        public TConfigurationGroup Get()
        {
            return _configurationGroupProvider.Get(_settingFactory);
        }
    }
}
