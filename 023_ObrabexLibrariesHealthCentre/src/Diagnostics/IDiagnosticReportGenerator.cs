using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
///     Functionality related to generating a Diagnostic Report.
/// </summary>
public interface IDiagnosticReportGenerator
{
    /// <summary>
    ///     Generates a Diagnostic Report.
    /// </summary>
    /// <returns>The file location of the Diagnostic Report.</returns>
    Result<string> GenerateReport();
}
