/*
 * Report section listing every configuration setting as a fixed array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class ConfigurationSettingsInformationData
    {
        internal ConfigurationSettingsInformationData(IEnumerable<ConfigurationSettingData> configurationSettings)
        {
            // The input is copied into a new array once; null throws ArgumentNullException, while
            // an empty sequence gives an empty list.
            if (configurationSettings?.ToArray() is ConfigurationSettingData[] settingsData)
            {
                ConfigurationSettings = settingsData;
            }
            else
            {
                throw new ArgumentNullException(nameof(configurationSettings));
            }
        }

        public IEnumerable<ConfigurationSettingData> ConfigurationSettings { get; }
    }
}
