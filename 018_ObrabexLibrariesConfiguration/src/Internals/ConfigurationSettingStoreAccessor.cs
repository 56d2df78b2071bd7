/*
 * Looks a setting up across the registered stores. Each typed Get method hands the matching store
 * call to GetSetting. GetSetting asks the store collection for the stores whose source the
 * descriptor allows, already sorted by source order, and queries them in turn. The first store
 * that returns a value wins. A store that reports a fault is traced and treated as having no
 * value, so one failing store does not stop the search.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Extensions.Logging;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Core.Logging;

namespace Obrabex.Libraries.Configuration.Internals
{
    internal sealed class ConfigurationSettingStoreAccessor : IConfigurationSettingStoreAccessor
    {
        private readonly IConfigurationSettingStoresCollection _configurationSettingStoresCollection;
        private readonly ITraceSource<CoreEventIds> _coreTraceSource;

        public ConfigurationSettingStoreAccessor(IConfigurationSettingStoresCollection configurationSettingStoresCollection, ITraceSource<CoreEventIds> coreTraceSource)
        {
            _configurationSettingStoresCollection = configurationSettingStoresCollection;
            _coreTraceSource = coreTraceSource;
        }

        public Maybe<ConfigurationSetting<bool>> GetBool(ConfigurationSettingDescriptor<bool> configurationSettingDescriptor)
        {
            return GetSetting(configurationSettingDescriptor, store => store.GetBool(configurationSettingDescriptor));
        }

        public Maybe<ConfigurationSetting<int>> GetInt(ConfigurationSettingDescriptor<int> configurationSettingDescriptor)
        {
            return GetSetting(configurationSettingDescriptor, store => store.GetInt(configurationSettingDescriptor));
        }

        public Maybe<ConfigurationSetting<string>> GetString(ConfigurationSettingDescriptor<string> configurationSettingDescriptor)
        {
            return GetSetting(configurationSettingDescriptor, store => store.GetString(configurationSettingDescriptor));
        }

        public Maybe<ConfigurationSetting<uint>> GetUint(ConfigurationSettingDescriptor<uint> configurationSettingDescriptor)
        {
            return GetSetting(configurationSettingDescriptor, store => store.GetUint(configurationSettingDescriptor));
        }

        /// <summary>
        /// Returns None when no allowed store exists or none has a value;
        /// ConfigurationSettingFactory then supplies the default.
        /// </summary>
        private Maybe<ConfigurationSetting<T>> GetSetting<T>(ConfigurationSettingDescriptor<T> configurationSettingDescriptor, System.Func<IConfigurationSettingStore, Result<Maybe<ConfigurationSetting<T>>>> storeFunc)
        {
            var allStores = _configurationSettingStoresCollection.GetAll(configurationSettingDescriptor.AllowedSources);

            foreach (var store in allStores)
            {
                // Example: with stores of order 1 and 2, if the first returns a fault and the
                // second a value, the fault is traced and the second store's setting is returned.
                var result = storeFunc(store)
                    .Map(x => x, f =>
                    {
                        _coreTraceSource.TraceFault(f);

                        return Maybe<ConfigurationSetting<T>>.None();
                    });

                // Stopping at the first value means a lower-order store hides any value held by
                // later stores.
                if (result.HasValue)
                    return result;
            }

            return Maybe<ConfigurationSetting<T>>.None();
        }
    }
}
