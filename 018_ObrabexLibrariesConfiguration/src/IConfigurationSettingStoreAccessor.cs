/*
 * Contract for reading a typed setting by descriptor, returning a Maybe without the Result wrapper
 * used by IConfigurationSettingStore, so callers see a value or nothing and no fault through the
 * return type.
 */
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Configuration
{
    public interface IConfigurationSettingStoreAccessor
    {
        Maybe<ConfigurationSetting<bool>> GetBool(ConfigurationSettingDescriptor<bool> configurationSettingDescriptor);
        Maybe<ConfigurationSetting<int>> GetInt(ConfigurationSettingDescriptor<int> configurationSettingDescriptor);
        Maybe<ConfigurationSetting<string>> GetString(ConfigurationSettingDescriptor<string> configurationSettingDescriptor);
        Maybe<ConfigurationSetting<uint>> GetUint(ConfigurationSettingDescriptor<uint> configurationSettingDescriptor);
    }
}
