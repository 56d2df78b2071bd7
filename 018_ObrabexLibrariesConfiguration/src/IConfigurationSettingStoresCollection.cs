/*
 * Contract for obtaining the setting stores that match a set of allowed configuration sources.
 */
using System.Collections.Generic;

namespace Obrabex.Libraries.Configuration
{
    public interface IConfigurationSettingStoresCollection
    {
        IEnumerable<IConfigurationSettingStore> GetAll(IEnumerable<ConfigurationSource> allowedSources);
    }
}
