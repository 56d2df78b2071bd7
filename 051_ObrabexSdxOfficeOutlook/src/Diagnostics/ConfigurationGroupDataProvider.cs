/*
 * Turns each configuration group into a named list of its settings for diagnostics. For every
 * group, reflection finds the public properties whose type is exactly ConfigurationSetting<T> and
 * reads each value. Each value is converted into a non-generic ConfigurationSetting holding name,
 * source name and value, and the group's type name labels the result.
 */
using Obrabex.Libraries.Configuration;
using Obrabex.Libraries.HealthCentre.Diagnostics;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal sealed class ConfigurationGroupDataProvider : IConfigurationGroupDataProvider
    {
        private readonly IEnumerable<IConfigurationGroup> _configurationGroups;

        /// <summary>
        /// Copying to an array means later changes to the caller's sequence are not seen; a null
        /// input becomes an empty sequence, so GetConfigurationGroups returns an empty list.
        /// </summary>
        public ConfigurationGroupDataProvider(IEnumerable<IConfigurationGroup> configurationGroups) =>
            _configurationGroups = configurationGroups?.ToArray() ?? Enumerable.Empty<IConfigurationGroup>();

        public IEnumerable<ConfigurationGroupData> GetConfigurationGroups()
        {
            var configurationGroupData = new List<ConfigurationGroupData>();
            foreach (var group in _configurationGroups)
            {
                var type = group.GetType();
                // The first filter keeps generic types with one argument so MakeGenericType gets
                // exactly one; the second requires exact equality. For example,
                // ConfigurationSetting<int> passes, while List<string> passes the first filter but
                // fails the second.
                var configurationSettings = type.GetProperties()
                    .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GenericTypeArguments.Length == 1)
                    .Where(p => p.PropertyType == typeof(ConfigurationSetting<>).MakeGenericType(p.PropertyType.GenericTypeArguments))
                    .Select(p => GetConfigurationData(p.GetValue(group))).ToArray();
                configurationGroupData.Add(new ConfigurationGroupData(type.Name, configurationSettings));
            }

            return configurationGroupData;
        }
        
        /// <summary>
        /// Only int, uint, string and bool settings are converted; any other T gives null, and that
        /// null is still placed in the group's array.
        /// </summary>
        private ConfigurationSetting GetConfigurationData(object configurationGroup)
        {
            if (configurationGroup is ConfigurationSetting<int> int32)
            {
                return new ConfigurationSetting(int32.Name, int32.Source.Name, int32.Value);
            }
            if (configurationGroup is ConfigurationSetting<uint> uint32)
            {
                return new ConfigurationSetting(uint32.Name, uint32.Source.Name, uint32.Value);
            }
            if (configurationGroup is ConfigurationSetting<string> str)
            {
                return new ConfigurationSetting(str.Name, str.Source.Name, str.Value);
            }
            if (configurationGroup is ConfigurationSetting<bool> boolean)
            {
                return new ConfigurationSetting(boolean.Name, boolean.Source.Name, boolean.Value);
            }

            return null;
        }
    }
}
