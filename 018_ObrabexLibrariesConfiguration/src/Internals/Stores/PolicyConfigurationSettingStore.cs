/*
 * Reads configuration settings from the session's settings policy and returns each as a Result
 * holding a Maybe of a ConfigurationSetting tagged with the Policy source. Every public getter
 * first calls ReadSettingFromPolicy, which yields no value while the session is disconnected or
 * not signed in, and otherwise applies a reader to the policy provided at that moment. The getter
 * then passes the result to GetSetting, which wraps a found value with the source and setting
 * name. Exceptions thrown while obtaining or reading the policy become a
 * PolicyStoreReadSettingFault instead of escaping, while absent values are successful empty
 * results.
 */
using System;
using Obrabex.Libraries.Configuration.Faults;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Configuration.Internals.Stores.Contracts;
using Obrabex.Libraries.SessionRequirements;

namespace Obrabex.Libraries.Configuration.Internals.Stores;

/// <summary>
/// An implementation of <see cref="IConfigurationSettingStore" /> that reads value of policy-based configuration settings.
/// </summary>
internal sealed class PolicyConfigurationSettingStore : IConfigurationSettingStore
{
    private readonly IRequireSessionStatus _sessionStatus;
    private readonly IRequireSettingsPolicy _settingsPolicy;

    /// <summary>
    /// Initializes an instance of the <see cref="PolicyConfigurationSettingStore" /> class.
    /// </summary>
    /// <param name="sessionStatus">An instance of <see cref="IRequireSessionStatus" /> which will provide access to the session status.</param>
    /// <param name="settingsPolicy">An instance of <see cref="IRequireSettingsPolicy" /> which will provide access to the settings policy.</param>
    public PolicyConfigurationSettingStore(IRequireSessionStatus sessionStatus, IRequireSettingsPolicy settingsPolicy)
    {
        _sessionStatus = sessionStatus;
        _settingsPolicy = settingsPolicy;
    }

    /// <inheritdoc />
    public ConfigurationSource Source => ConfigurationSource.Policy;

    /// <inheritdoc />
    public Result<Maybe<ConfigurationSetting<bool>>> GetBool(ConfigurationSettingDescriptor<bool> configurationSettingDescriptor)
    {
        // Booleans are held in the policy as integers and only 1 maps to true, so 0, 2 or -1 all
        // read as false; a missing entry stays empty rather than becoming false.
        return ReadSettingFromPolicy(configurationSettingDescriptor.SettingName, s => s?.GetInt(configurationSettingDescriptor.SettingName))
            .Bind(maybeValue => GetSetting(configurationSettingDescriptor.SettingName, maybeValue, value => value == 1).ToResult());
    }

    /// <inheritdoc />
    public Result<Maybe<ConfigurationSetting<int>>> GetInt(ConfigurationSettingDescriptor<int> configurationSettingDescriptor)
    {
        return ReadSettingFromPolicy(configurationSettingDescriptor.SettingName, s => s?.GetInt(configurationSettingDescriptor.SettingName))
            .Bind(maybeValue => GetSetting(configurationSettingDescriptor.SettingName, maybeValue).ToResult());
    }

    /// <inheritdoc />
    public Result<Maybe<ConfigurationSetting<string>>> GetString(ConfigurationSettingDescriptor<string> configurationSettingDescriptor)
    {
        return ReadSettingFromPolicy(configurationSettingDescriptor.SettingName, s => s?.GetString(configurationSettingDescriptor.SettingName))
            .Bind(maybeValue => GetSetting(configurationSettingDescriptor.SettingName, maybeValue).ToResult());
    }

    /// <inheritdoc />
    public Result<Maybe<ConfigurationSetting<uint>>> GetUint(ConfigurationSettingDescriptor<uint> configurationSettingDescriptor)
    {
        // The value is read as a long and then cast to uint, so a policy value of 5 becomes 5u.
        return ReadSettingFromPolicy(configurationSettingDescriptor.SettingName, s => s?.GetLong(configurationSettingDescriptor.SettingName))
            .Bind(maybeValue => GetSetting(configurationSettingDescriptor.SettingName, maybeValue, value => (uint)value).ToResult());
    }

    /// <summary>
    /// Overload for value-type readers, where T? is Nullable&lt;T&gt;. A null result becomes
    /// Maybe.None, including when the policy itself is null and the reader's ?. short-circuits.
    /// </summary>
    private Result<Maybe<T>> ReadSettingFromPolicy<T>(string settingName, Func<Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.SettingsPolicy?, T?> readFunc) where T : struct =>
         HandleException(settingName, () =>
         {
             // Checked on every call rather than cached, so the store returns values only while
             // the session is both connected and signed in; otherwise the read is an empty
             // success, not a fault.
             if (_sessionStatus.IsConnected == false || _sessionStatus.IsSignedIn == false)
             {
                 return null;
             }

             return readFunc(_settingsPolicy.ProvideSettingsPolicy());
         })
            .Bind<T?, Maybe<T>>(value => value.HasValue ? value.Value : Maybe<T>.None());

    /// <summary>
    /// Same flow for reference types such as string, where absence is a null reference rather than
    /// an empty Nullable, so the emptiness check differs.
    /// </summary>
    private Result<Maybe<T>> ReadSettingFromPolicy<T>(string settingName, Func<Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.SettingsPolicy?, T> readFunc) where T : class =>
        HandleException(settingName, () =>
        {
            if (_sessionStatus.IsConnected == false || _sessionStatus.IsSignedIn == false)
            {
                return null;
            }

            return readFunc(_settingsPolicy.ProvideSettingsPolicy());
        })
        .Bind<T, Maybe<T>>(value => value is not null ? value : Maybe<T>.None());

    private Maybe<ConfigurationSetting<T>> GetSetting<T>(string settingName, Maybe<T> maybeValue) =>
        maybeValue.Map(value => new ConfigurationSetting<T>(Source, settingName, value), () => Maybe<ConfigurationSetting<T>>.None());

    /// <summary>
    /// Converts the raw policy value with valueAdapter before wrapping it; an empty input stays
    /// empty and the adapter is not called.
    /// </summary>
    private Maybe<ConfigurationSetting<TOut>> GetSetting<TIn, TOut>(string settingName, Maybe<TIn> maybeValue, Func<TIn, TOut> valueAdapter) =>
        maybeValue.Map(value => new ConfigurationSetting<TOut>(Source, settingName, valueAdapter(value)), () => Maybe<ConfigurationSetting<TOut>>.None());

    private Result<T> HandleException<T>(string settingName, Func<T> func)
    {
        try
        {
            return func();
        }
        catch (Exception e)
        {
            // The exception is nested in a BoundaryFault inside a fault that names the setting,
            // and it is returned as a failed result, so callers see a fault rather than a thrown
            // exception.
            return new PolicyStoreReadSettingFault(FaultSource.Create(), settingName, new BoundaryFault(FaultSource.Create(), e));
        }
    }
}
