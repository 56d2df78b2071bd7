using System.Collections.Generic;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
/// Functionality related to providing lines from a log file from a given log file path.
/// </summary>
public interface ILogProvider
{
    /// <summary>
    /// Gets log lines from file.
    /// </summary>
    /// <returns>Log lines.</returns>
    Result<IEnumerable<string>> GetLogs(LogProviderParameters parameters);
}
