/*
 * Applies a descriptor's optional value adapter to a setting read from a store, keeping the
 * setting's source and name.
 */
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Configuration.Extensions.Configuration
{
    internal static class ConfigurationSettingExtensions
    {
        internal static ConfigurationSetting<T> InvokeValueAdapter<T>(this ConfigurationSetting<T> originalSetting, ConfigurationSettingDescriptor<T> configurationSettingDescriptor)
        {
            // With no adapter present, the second branch returns the original setting instance
            // unchanged; otherwise a new setting wraps the adapted value.
            return configurationSettingDescriptor.ValueAdapter.Map(valueAdapter => new ConfigurationSetting<T>(originalSetting.Source, originalSetting.Name, valueAdapter(originalSetting.Value)), () => originalSetting);
        }
    }
}
