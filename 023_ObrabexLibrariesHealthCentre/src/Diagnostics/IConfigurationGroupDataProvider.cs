using System.Collections.Generic;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
///     Provide all configuration data
/// </summary>
public interface IConfigurationGroupDataProvider
{
    /// <summary>
    ///     Gets all configuration groups
    /// </summary>
    IEnumerable<ConfigurationGroupData> GetConfigurationGroups();
}
