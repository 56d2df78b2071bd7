/*
 * Holds every registered setting store, copied into an array once at construction, and selects the
 * ones a descriptor allows.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.Configuration.Internals
{
    internal sealed class ConfigurationSettingStoresCollection : IConfigurationSettingStoresCollection
    {
        private readonly IConfigurationSettingStore[] _configurationSettingStores;

        public ConfigurationSettingStoresCollection(IEnumerable<IConfigurationSettingStore> configurationSettingStores)
        {
            _configurationSettingStores = configurationSettingStores.ToArray();
        }

        public IEnumerable<IConfigurationSettingStore> GetAll(IEnumerable<ConfigurationSource> allowedSources)
        {
            // The query is deferred and runs again on each enumeration. Stores come back by
            // ascending Source.Order, and stores with equal order keep their registration order
            // because OrderBy is stable. An empty allowedSources yields no stores.
            return _configurationSettingStores
                .Where(store => allowedSources.Any(allowedSource => allowedSource == store.Source))
                .OrderBy(store => store.Source.Order);
        }
    }
}
