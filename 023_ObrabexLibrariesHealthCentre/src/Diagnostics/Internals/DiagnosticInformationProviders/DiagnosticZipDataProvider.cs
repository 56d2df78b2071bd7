/*
 * Assembles the entries for a diagnostic zip, with the generated report first and the collected
 * logs after it.
 */
using System.Collections.Generic;
using System.Linq;

using Obrabex.Libraries.Core.Extensions.Functions;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.DiagnosticInformationProviders
{
    internal sealed class DiagnosticZipDataProvider : IDiagnosticZipDataProvider
    {
        private readonly IDiagnosticReportGenerator _diagnosticReportGenerator;
        private readonly IDiagnosticLogProvider _diagnosticLogProvider;

        public DiagnosticZipDataProvider(IDiagnosticReportGenerator diagnosticReportGenerator,
            IDiagnosticLogProvider diagnosticsLogProvider)
        {
            _diagnosticReportGenerator = diagnosticReportGenerator;
            _diagnosticLogProvider = diagnosticsLogProvider;
        }

        /// <summary>
        /// If report generation fails, Bind skips the lambda and the fault is returned without the
        /// logs being read. On success, the sequence holds the report followed by whatever GetLogs
        /// returned, and it is empty of logs when none were found.
        /// </summary>
        public Result<IEnumerable<string>> GetZipData()
        {
            return _diagnosticReportGenerator.GenerateReport()
                .Bind(diagnosticReport =>
                    new string[] { diagnosticReport }.Concat(_diagnosticLogProvider.GetLogs())
                    .ToResult());
        }
    }
}
