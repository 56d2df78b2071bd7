using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Newtonsoft.Json.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
/// Defines a component that encapsulates the logic to format a discreet section of a diagnostic report.
/// </summary>
public interface IJsonDiagnosticSectionWriter
{
    /// <summary>
    /// Format a spcific section of the diagnostics report.
    /// </summary>
    /// <param name="diagnosticReportData">The Report Data</param>
    /// <returns>A formatted json section.</returns>
    JProperty FormatSection(DiagnosticReportData diagnosticReportData);
}
