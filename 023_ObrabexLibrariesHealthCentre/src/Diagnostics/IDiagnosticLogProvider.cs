using System.Collections.Generic;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
///     Provide logs to be used in the diagnostics report
/// </summary>
public interface IDiagnosticLogProvider
{
    /// <summary>
    ///     Gets the logs.
    /// </summary>
    /// <returns>Enumerable of log entries.</returns>
    IEnumerable<string> GetLogs();
}
