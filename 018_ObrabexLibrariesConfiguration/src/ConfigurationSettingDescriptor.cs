/*
 * Describes one setting: its name, the default used when no store has a value, the sources it may
 * be read from and an optional T-to-T adapter. Only ConfigurationSettingDescriptorBuilder creates
 * it, through the internal constructor, and every property is get-only.
 */
using Obrabex.Libraries.Core.Functional;
using System;
using System.Collections.Generic;

namespace Obrabex.Libraries.Configuration
{
    public sealed class ConfigurationSettingDescriptor<T>
    {
        internal ConfigurationSettingDescriptor(string settingName, T defaultValue, IEnumerable<ConfigurationSource> allowedSources, Maybe<Func<T, T>> valueAdapter)
        {
            SettingName = settingName;
            DefaultValue = defaultValue;
            AllowedSources = allowedSources;
            ValueAdapter = valueAdapter;
        }

        public string SettingName { get; }

        public T DefaultValue { get; }

        /// <summary>
        /// Holds the fixed array built by the builder; stores whose source is not listed here are
        /// never queried for this setting.
        /// </summary>
        public IEnumerable<ConfigurationSource> AllowedSources { get; }

        public Maybe<Func<T, T>> ValueAdapter { get; }
    }
}
