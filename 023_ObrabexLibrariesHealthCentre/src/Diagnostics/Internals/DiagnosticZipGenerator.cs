/*
 * Builds a timestamped zip path in the temp folder, gets the zip data from the provider, and has
 * the zip writer write it there. On success it returns the path; any fault is wrapped in a
 * DiagnosticsZipGenerationFault.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Faults;
using System;
using System.IO;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals
{
    internal sealed class DiagnosticZipGenerator : IDiagnosticZipGenerator
    {
        private readonly IDiagnosticZipDataProvider _diagnosticZipDataProvider;
        private readonly IDiagnosticZipWriter _diagnosticZipWriter;

        public DiagnosticZipGenerator(IDiagnosticZipDataProvider diagnosticZipDataProvider, IDiagnosticZipWriter diagnosticsZipWriter)
        {
            _diagnosticZipWriter = diagnosticsZipWriter;
            _diagnosticZipDataProvider = diagnosticZipDataProvider;
        }

        public Result<string> GenerateDiagnosticZip()
        {
            var result = CreateDiagnosticZipLocation().Bind(WriteDiagnosticZipFile);
            // The success branch rewraps the path, and the failure branch nests f inside the zip
            // generation fault.
            return result.Map(location => location.ToResult(), f => new Result<string>(new DiagnosticsZipGenerationFault(FaultSource.Create(), f)));
        }

        private Result<string> CreateDiagnosticZipLocation()
        {
            // Like the report name, this uses UTC time to the second, so two zips made in the same
            // second get the same path.
            return Result<string>.Success(Path.Combine(Path.GetTempPath(), "Obrabex_Diagnostics_" + DateTime.UtcNow.ToString("yyyy_MM_dd_HH_mm_ss") + ".zip"));
        }

        private Result<string> WriteDiagnosticZipFile(string location)
        {
            // A fault from the writer becomes a failed Result, and no fault yields the location. A
            // failure from GetZipData skips the writer.
            return _diagnosticZipDataProvider.GetZipData().Bind(data => _diagnosticZipWriter.WriteDiagnosticZip(location, data)
                .Map(f => Result<string>.Failure(f), () => location.ToResult()));
        }
    }
}
