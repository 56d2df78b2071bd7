/*
 * Collects the options for one setting and turns them into a ConfigurationSettingDescriptor.
 * ConfigurationSettingFactory creates it with a name and default, passes it to the caller's
 * optional configure delegate, then calls Build. Every ConfigurationSource except Default is
 * allowed unless it is one of the two registry sources, and each of those needs its own opt-in
 * call.
 */
using Obrabex.Libraries.Core.Functional;
using System;
using System.Linq;
using System.Reflection;

namespace Obrabex.Libraries.Configuration
{
    public sealed class ConfigurationSettingDescriptorBuilder<T>
    {
        private readonly string _settingName;
        private readonly T _defaultValue;
        private bool _useCurrentUserRegistry;
        private bool _useLocalMachineRegistry;
        private Maybe<Func<T, T>> _valueAdapter = Maybe<Func<T, T>>.None();

        private ConfigurationSettingDescriptorBuilder(string settingName, T defaultValue)
        {
            _settingName = settingName;
            _defaultValue = defaultValue;
        }

        internal static ConfigurationSettingDescriptorBuilder<T> Create(string settingName, T defaultValue)
        {
            return new ConfigurationSettingDescriptorBuilder<T>(settingName, defaultValue);
        }

        public ConfigurationSettingDescriptorBuilder<T> UseCurrentUserRegistry()
        {
            _useCurrentUserRegistry = true;
            return this;
        }

        public ConfigurationSettingDescriptorBuilder<T> UseLocalMachineRegistry()
        {
            _useLocalMachineRegistry = true;
            return this;
        }

        /// <summary>
        /// Replaces any adapter set earlier, so only the last call is kept.
        /// </summary>
        public ConfigurationSettingDescriptorBuilder<T> WithValueAdapter(Func<T, T> valueAdapter)
        {
            _valueAdapter = valueAdapter;
            return this;
        }

        internal ConfigurationSettingDescriptor<T> Build()
        {
            // Enumerates the public static ConfigurationSource fields by reflection, so a source
            // added as such a field is allowed without changing this method.
            var allowedSources = typeof(ConfigurationSource)
                .GetFields()
                .Where(f => f.IsPublic && f.IsStatic && f.FieldType == typeof(ConfigurationSource))
                .Select(f => f.GetValue(null))
                .Cast<ConfigurationSource>()
                .Where(s => s != ConfigurationSource.Default); // the default value must never be a source

            // Example: after only UseLocalMachineRegistry, the result keeps RegistryLocalMachine
            // and the other non-default sources but drops RegistryCurrentUser.
            if (!_useCurrentUserRegistry)
                allowedSources = allowedSources.Where(s => s != ConfigurationSource.RegistryCurrentUser);

            if (!_useLocalMachineRegistry)
                allowedSources = allowedSources.Where(s => s != ConfigurationSource.RegistryLocalMachine);

            // ToArray runs the deferred query once, so the descriptor holds a fixed list instead
            // of re-reading the fields on every enumeration.
            return new ConfigurationSettingDescriptor<T>(_settingName, _defaultValue, allowedSources.ToArray(), _valueAdapter);
        }
    }
}
