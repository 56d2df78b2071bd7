/*
 * Contract for reading one typed setting by name with a fallback default; the optional delegate
 * configures the setting's descriptor, such as which registry stores may supply it.
 */
using System;

namespace Obrabex.Libraries.Configuration
{
    public interface IConfigurationSettingFactory
    {
        /// <summary>
        /// Providers omit the delegate for some settings, as LoggingSettingsProvider does for
        /// Logging.Tags, leaving the descriptor without registry stores enabled through this call.
        /// </summary>
        ConfigurationSetting<bool> GetBool(string settingName, bool defaultValue, Action<ConfigurationSettingDescriptorBuilder<bool>> configureSettingDescriptorDelegate = null);
        ConfigurationSetting<int> GetInt(string settingName, int defaultValue, Action<ConfigurationSettingDescriptorBuilder<int>> configureSettingDescriptorDelegate = null);
        ConfigurationSetting<string> GetString(string settingName, string defaultValue, Action<ConfigurationSettingDescriptorBuilder<string>> configureSettingDescriptorDelegate = null);
        ConfigurationSetting<uint> GetUint(string settingName, uint defaultValue, Action<ConfigurationSettingDescriptorBuilder<uint>> configureSettingDescriptorDelegate = null);
    }
}
