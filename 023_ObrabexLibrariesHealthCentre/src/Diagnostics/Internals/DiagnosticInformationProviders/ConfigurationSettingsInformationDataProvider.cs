/*
 * Flattens the grouped configuration settings from the injected provider into one array of
 * ConfigurationSettingData, tagging each setting with the name of the group it came from.
 */
using System.Linq;

using Obrabex.Libraries.Core.Extensions.Functions;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Obrabex.Libraries.HealthCentre.Faults;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.DiagnosticInformationProviders
{
    internal sealed class ConfigurationSettingsInformationDataProvider : IDiagnosticInformationProvider<ConfigurationSettingsInformationData>
    {
        private readonly IConfigurationGroupDataProvider _configurationGroupDataProvider;

        public ConfigurationSettingsInformationDataProvider(IConfigurationGroupDataProvider configurationGroupDataProvider)
        {
            _configurationGroupDataProvider = configurationGroupDataProvider;
        }

        /// <summary>
        /// Keeps the provider's group order and each group's setting order, so group A with two
        /// settings and group B with one give three entries: A, A, B. A group with no settings adds
        /// nothing. ToArray reads everything now, so any error from the provider surfaces in this
        /// call.
        /// </summary>
        public Result<ConfigurationSettingsInformationData> GetData()
        {
            return new ConfigurationSettingsInformationData(_configurationGroupDataProvider.GetConfigurationGroups()
                .SelectMany(configurationGroupData => configurationGroupData.Settings.Select(setting =>
                    ConvertToConfigurationSettingData(configurationGroupData.Group, setting))).ToArray());
        }

        /// <summary>
        /// The setting's name comes first, then the group, the source and the value.
        /// </summary>
        private ConfigurationSettingData ConvertToConfigurationSettingData(string group, ConfigurationSetting configurationData)
        {
            return new ConfigurationSettingData(configurationData.Name,
                group,
                configurationData.Source,
                configurationData.Value);
        }
    }
}
