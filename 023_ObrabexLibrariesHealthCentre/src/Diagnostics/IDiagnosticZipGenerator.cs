using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
///     Functionality related to generating a Diagnostic Zip.
/// </summary>
public interface IDiagnosticZipGenerator
{
    /// <summary>
    ///     Generates a Diagnostic Zip.
    /// </summary>
    /// <returns>The file location of the Diagnostic Zip.</returns>
    Result<string> GenerateDiagnosticZip();
}
