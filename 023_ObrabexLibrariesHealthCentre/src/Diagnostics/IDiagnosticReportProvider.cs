using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
/// Provider for the diagnostic report.
/// </summary>
public interface IDiagnosticReportProvider
{
    /// <summary>
    ///     Gets the diagnostic data.
    /// </summary>
    /// <returns>Diagnostic data result.</returns>
    Result<DiagnosticReportData> GetDiagnosticReportData();
}
