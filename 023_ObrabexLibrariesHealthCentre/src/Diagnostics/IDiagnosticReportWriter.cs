using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
///     Writer for diagnostic report content to a file.
/// </summary>
public interface IDiagnosticReportWriter
{
    /// <summary>
    ///     Writes the diagnostic report to a file.
    /// </summary>
    /// <param name="filePath">File path.</param>
    /// <param name="diagnosticReportData">Diagnostic report data.</param>
    /// <returns>Optional fault.</returns>
    Maybe<Fault> WriteDiagnosticReport(string filePath, DiagnosticReportData diagnosticReportData);
}
