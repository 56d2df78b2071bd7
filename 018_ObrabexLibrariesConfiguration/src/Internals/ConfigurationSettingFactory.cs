/*
 * Resolves typed settings for group providers. Each Get method builds a descriptor from the name
 * and default, lets the optional delegate adjust it, and asks the store accessor for a value from
 * the allowed stores. When no store returns one, it falls back to a setting tagged
 * ConfigurationSource.Default that carries the descriptor's default. It then calls
 * InvokeValueAdapter with the descriptor. The four public methods differ only in their value type.
 */
using Obrabex.Libraries.Configuration.Extensions.Configuration;
using System;

namespace Obrabex.Libraries.Configuration.Internals
{
    internal sealed class ConfigurationSettingFactory : IConfigurationSettingFactory
    {
        private readonly IConfigurationSettingStoreAccessor _storeAccessor;

        public ConfigurationSettingFactory(IConfigurationSettingStoreAccessor storeAccessor)
        {
            _storeAccessor = storeAccessor;
        }

        public ConfigurationSetting<bool> GetBool(string settingName, bool defaultValue, Action<ConfigurationSettingDescriptorBuilder<bool>> configureSettingDescriptorDelegate = null)
        {
            // Without a delegate the builder is left as created, so the descriptor allows neither
            // registry source and has no adapter.
            var descriptor = BuildConfigurationSettingDescriptor(ConfigurationSettingDescriptorBuilder<bool>.Create(settingName, defaultValue), configureSettingDescriptorDelegate);

            // InvokeValueAdapter is chained after the fallback, so it is called on the default
            // setting as well as on stored values.
            return _storeAccessor
                .GetBool(descriptor)
                .ValueOrDefault(() => GetDefault(descriptor))
                .InvokeValueAdapter(descriptor);
        }

        public ConfigurationSetting<int> GetInt(string settingName, int defaultValue, Action<ConfigurationSettingDescriptorBuilder<int>> configureSettingDescriptorDelegate = null)
        {
            var descriptor = BuildConfigurationSettingDescriptor(ConfigurationSettingDescriptorBuilder<int>.Create(settingName, defaultValue), configureSettingDescriptorDelegate);

            return _storeAccessor
                .GetInt(descriptor)
                .ValueOrDefault(() => GetDefault(descriptor))
                .InvokeValueAdapter(descriptor);
        }

        public ConfigurationSetting<string> GetString(string settingName, string defaultValue, Action<ConfigurationSettingDescriptorBuilder<string>> configureSettingDescriptorDelegate = null)
        {
            var descriptor = BuildConfigurationSettingDescriptor(ConfigurationSettingDescriptorBuilder<string>.Create(settingName, defaultValue), configureSettingDescriptorDelegate);

            return _storeAccessor
                .GetString(descriptor)
                .ValueOrDefault(() => GetDefault(descriptor))
                .InvokeValueAdapter(descriptor);
        }

        public ConfigurationSetting<uint> GetUint(string settingName, uint defaultValue, Action<ConfigurationSettingDescriptorBuilder<uint>> configureSettingDescriptorDelegate = null)
        {
            var descriptor = BuildConfigurationSettingDescriptor(ConfigurationSettingDescriptorBuilder<uint>.Create(settingName, defaultValue), configureSettingDescriptorDelegate);

            return _storeAccessor
                .GetUint(descriptor)
                .ValueOrDefault(() => GetDefault(descriptor))
                .InvokeValueAdapter(descriptor);
        }

        /// <summary>
        /// The delegate must run before Build, because Build reads the registry opt-ins and the
        /// adapter only at that moment.
        /// </summary>
        private ConfigurationSettingDescriptor<T> BuildConfigurationSettingDescriptor<T>(ConfigurationSettingDescriptorBuilder<T> builder, Action<ConfigurationSettingDescriptorBuilder<T>> configureSettingDescriptorDelegate = null)
        {
            configureSettingDescriptorDelegate?.Invoke(builder);

            return builder.Build();
        }

        /// <summary>
        /// Example: GetInt("X", 5) with no stored value yields a setting with source Default, name
        /// X and value 5 before the adapter step.
        /// </summary>
        private ConfigurationSetting<T> GetDefault<T>(ConfigurationSettingDescriptor<T> configurationSettingDescriptor)
        {
            return new ConfigurationSetting<T>(ConfigurationSource.Default, configurationSettingDescriptor.SettingName, configurationSettingDescriptor.DefaultValue);
        }
    }
}
