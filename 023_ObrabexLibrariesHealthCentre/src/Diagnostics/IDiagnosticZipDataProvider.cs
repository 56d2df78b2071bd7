using System.Collections.Generic;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
/// Provider for diagnostic zip data.
/// </summary>
public interface IDiagnosticZipDataProvider
{
    /// <summary>
    /// Gets diagnostic zip data.
    /// </summary>
    /// <returns>Diagnostic zip data.</returns>
    Result<IEnumerable<string>> GetZipData();
}
