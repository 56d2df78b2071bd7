/*
 * Contract for one configuration source that reads typed settings described by a descriptor; a
 * failed read comes back as a fault in the Result, and an empty Maybe means no value.
 */
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Configuration
{
    public interface IConfigurationSettingStore
    {
        /// <summary>
        /// Names the source this store represents, the value a set of allowed sources can be
        /// matched against.
        /// </summary>
        ConfigurationSource Source { get; }

        Result<Maybe<ConfigurationSetting<bool>>> GetBool(ConfigurationSettingDescriptor<bool> configurationSettingDescriptor);
        Result<Maybe<ConfigurationSetting<int>>> GetInt(ConfigurationSettingDescriptor<int> configurationSettingDescriptor);
        Result<Maybe<ConfigurationSetting<string>>> GetString(ConfigurationSettingDescriptor<string> configurationSettingDescriptor);
        Result<Maybe<ConfigurationSetting<uint>>> GetUint(ConfigurationSettingDescriptor<uint> configurationSettingDescriptor);
    }
}
