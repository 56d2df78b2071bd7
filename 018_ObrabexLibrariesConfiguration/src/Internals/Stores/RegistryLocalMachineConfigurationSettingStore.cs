/*
 * Reads configuration settings from the local machine registry area through an
 * IEsiRegistryAccessor and labels each found value with the RegistryLocalMachine source. Every
 * typed getter reads the value named by the descriptor from the accessor, then hands the returned
 * Maybe to GetSetting, which pairs it with the source and setting name. The store performs no
 * conversion or error handling of its own: a value the accessor cannot find stays an empty
 * success, and accessor failures are returned as they come.
 */
using Obrabex.Libraries.Configuration.Internals.Registry;
using Obrabex.Libraries.Configuration.Internals.Stores.Contracts;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Stores;

/// <summary>
/// An implementation of <see cref="IConfigurationSettingStore" /> that reads value of registry local machine-based configuration settings.
/// </summary>
internal sealed class RegistryLocalMachineConfigurationSettingStore : IConfigurationSettingStore
{
    /// <summary>
    /// This accessor is bound to local machine settings by its type argument, and it is the only
    /// data source this store reads.
    /// </summary>
    private readonly IEsiRegistryAccessor<ILocalMachineSettings> _esiRegistryAccessor;

    /// <summary>
    /// Initializes an instance of the <see cref="RegistryLocalMachineConfigurationSettingStore" /> class.
    /// </summary>
    /// <param name="esiRegistryAccessor">An instance of <see cref="IEsiRegistryAccessor{T}" /> for local machine-based configuration settings.</param>
    public RegistryLocalMachineConfigurationSettingStore(IEsiRegistryAccessor<ILocalMachineSettings> esiRegistryAccessor)
    {
        _esiRegistryAccessor = esiRegistryAccessor;
    }

    /// <inheritdoc />
    public ConfigurationSource Source => ConfigurationSource.RegistryLocalMachine;

    /// <inheritdoc />
    public Result<Maybe<ConfigurationSetting<bool>>> GetBool(ConfigurationSettingDescriptor<bool> configurationSettingDescriptor)
    {
        // The accessor does the typed registry read, and Bind applies the wrapping only when that
        // read succeeds.
        return _esiRegistryAccessor.GetBool(configurationSettingDescriptor.SettingName)
            .Bind(maybeValue => GetSetting(configurationSettingDescriptor.SettingName, maybeValue).ToResult());
    }

    /// <inheritdoc />
    public Result<Maybe<ConfigurationSetting<int>>> GetInt(ConfigurationSettingDescriptor<int> configurationSettingDescriptor)
    {
        return _esiRegistryAccessor.GetInt(configurationSettingDescriptor.SettingName)
            .Bind(maybeValue => GetSetting(configurationSettingDescriptor.SettingName, maybeValue).ToResult());
    }

    /// <inheritdoc />
    public Result<Maybe<ConfigurationSetting<string>>> GetString(ConfigurationSettingDescriptor<string> configurationSettingDescriptor)
    {
        return _esiRegistryAccessor.GetString(configurationSettingDescriptor.SettingName)
            .Bind(maybeValue => GetSetting(configurationSettingDescriptor.SettingName, maybeValue).ToResult());
    }

    /// <inheritdoc />
    public Result<Maybe<ConfigurationSetting<uint>>> GetUint(ConfigurationSettingDescriptor<uint> configurationSettingDescriptor)
    {
        return _esiRegistryAccessor.GetUint(configurationSettingDescriptor.SettingName)
            .Bind(maybeValue => GetSetting(configurationSettingDescriptor.SettingName, maybeValue).ToResult());
    }

    /// <summary>
    /// Attaches this store's Source and the setting name to a found value; an empty Maybe stays
    /// empty.
    /// </summary>
    private Maybe<ConfigurationSetting<T>> GetSetting<T>(string settingName, Maybe<T> maybeValue) =>
        maybeValue.Map(value => new ConfigurationSetting<T>(Source, settingName, value), () => Maybe<ConfigurationSetting<T>>.None());
}
