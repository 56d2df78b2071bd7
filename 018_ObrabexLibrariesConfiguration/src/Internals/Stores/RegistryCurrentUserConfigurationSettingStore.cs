/*
 * Reads configuration settings from the current user's registry area through an
 * IEsiRegistryAccessor and tags each found value with the RegistryCurrentUser source. Each typed
 * getter asks the accessor for the value under the descriptor's setting name and passes the
 * resulting Maybe to GetSetting, which wraps it in a ConfigurationSetting together with the source
 * and name. Type conversion and failure reporting are left to the accessor; this store only
 * relabels what the accessor returns, so an absent value stays an empty success.
 */
using Obrabex.Libraries.Configuration.Internals.Registry;
using Obrabex.Libraries.Configuration.Internals.Stores.Contracts;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Registrar.CurrentUser;

namespace Obrabex.Libraries.Configuration.Internals.Stores;

/// <summary>
/// An implementation of <see cref="IConfigurationSettingStore" /> that reads value of registry current user-based configuration settings.
/// </summary>
internal sealed class RegistryCurrentUserConfigurationSettingStore : IConfigurationSettingStore
{
    /// <summary>
    /// This accessor is scoped to current-user settings by its type argument, and every read in
    /// this store goes through it.
    /// </summary>
    private readonly IEsiRegistryAccessor<ICurrentUserSettings> _esiRegistryAccessor;

    /// <summary>
    /// Initializes an instance of the <see cref="RegistryCurrentUserConfigurationSettingStore" /> class.
    /// </summary>
    /// <param name="esiRegistryAccessor">An instance of <see cref="IEsiRegistryAccessor{T}" /> for current user-based configuration settings.</param>
    public RegistryCurrentUserConfigurationSettingStore(IEsiRegistryAccessor<ICurrentUserSettings> esiRegistryAccessor)
    {
        _esiRegistryAccessor = esiRegistryAccessor;
    }

    /// <inheritdoc />
    public ConfigurationSource Source => ConfigurationSource.RegistryCurrentUser;

    /// <inheritdoc />
    public Result<Maybe<ConfigurationSetting<bool>>> GetBool(ConfigurationSettingDescriptor<bool> configurationSettingDescriptor)
    {
        // Bind wraps only the value of a successful read, so an accessor failure is carried
        // through; ToResult then lifts the wrapped Maybe back into a Result.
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
    /// Builds the setting with this store's Source so callers can tell which store supplied the
    /// value; None maps to None.
    /// </summary>
    private Maybe<ConfigurationSetting<T>> GetSetting<T>(string settingName, Maybe<T> maybeValue) =>
        maybeValue.Map(value => new ConfigurationSetting<T>(Source, settingName, value), () => Maybe<ConfigurationSetting<T>>.None());
}
