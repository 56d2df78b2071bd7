/*
 * Named group of configuration settings, validated on construction and held as an array snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class ConfigurationGroupData
    {
        public ConfigurationGroupData(string group, IEnumerable<ConfigurationSetting> configurationSettings)
        {
            // A null or empty group name throws before the settings are looked at.
            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentException($"'{nameof(group)}' cannot be null or empty.", nameof(group));
            }

            // ToArray enumerates the input once into a new array, so later changes to the source
            // do not show here; a null sequence fails the pattern and throws.
            if (configurationSettings?.ToArray() is not(null) and
                ConfigurationSetting[] settings)
            {
                Settings = settings;
                Group = group;
            }
            else
            {
                throw new ArgumentException(
                    $"'{nameof(configurationSettings)}' cannot be null or empty.",
                    nameof(configurationSettings));
            }
        }

        public string Group { get; }

        public IEnumerable<ConfigurationSetting> Settings { get; }
    }
}
