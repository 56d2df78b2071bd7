/*
 * Writes a diagnostic report to a timestamped file in the temp folder and returns that file's
 * path. A location is built first, then the report data is fetched and handed to the report
 * writer. Any failure on that path is wrapped in a DiagnosticReportGenerationFault that keeps the
 * original fault.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Obrabex.Libraries.HealthCentre.Faults;
using System;
using System.IO;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals
{
    internal sealed class DiagnosticReportGenerator : IDiagnosticReportGenerator
    {
        private readonly IDiagnosticReportProvider _diagnosticReportProvider;
        private readonly IDiagnosticReportWriter _diagnosticReportWriter;

        public DiagnosticReportGenerator(IDiagnosticReportProvider diagnosticReportProvider,
            IDiagnosticReportWriter diagnosticReportWriter)
        {
            _diagnosticReportProvider = diagnosticReportProvider;
            _diagnosticReportWriter = diagnosticReportWriter;
        }

        public Result<string> GenerateReport()
        {
            // GetDiagnosticReportLocation always returns a success, so WriteDiagnosticReport is
            // what decides the outcome.
            var result = GetDiagnosticReportLocation().Bind(WriteDiagnosticReport);
            // Success passes the path through unchanged; on failure the inner fault f becomes the
            // cause of a new generation fault.
            return result.BiBind(s => s.ToResult(),
                f => new Result<string>(new DiagnosticReportGenerationFault(FaultSource.Create(), f)));
        }

        private Result<string> GetDiagnosticReportLocation()
        {
            // The name holds UTC time to the second, for example
            // Obrabex_Diagnostic_Report_2024_03_05_14_07_09.json. Two reports in the same second
            // share a name.
            return Result<string>.Success(Path.Combine(Path.GetTempPath(),
                "Obrabex_Diagnostic_Report_" + DateTime.UtcNow.ToString("yyyy_MM_dd_HH_mm_ss") + ".json"));
        }

        private Result<string> WriteDiagnosticReport(string location)
        {
            // The writer reports only a Maybe<Fault>. Map turns a present fault into a failed
            // Result and an absent one into the written file's location.
            return _diagnosticReportProvider.GetDiagnosticReportData().Bind(data =>
                _diagnosticReportWriter.WriteDiagnosticReport(location, data)
                    .Map(f => Result<string>.Failure(f), () => location.ToResult()));
        }
    }
}
