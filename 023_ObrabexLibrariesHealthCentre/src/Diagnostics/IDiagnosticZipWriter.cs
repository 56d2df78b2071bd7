using System.Collections.Generic;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
///     Writer for diagnostic zip content to a file.
/// </summary>
public interface IDiagnosticZipWriter
{
    /// <summary>
    ///     Writes the diagnostic zip to a file.
    /// </summary>
    /// <param name="location">Diagnostic zip file location.</param>
    /// <param name="files">Text files to zip.</param>
    /// <returns>Optional fault.</returns>
    Maybe<Fault> WriteDiagnosticZip(string location, IEnumerable<string> files);
}
