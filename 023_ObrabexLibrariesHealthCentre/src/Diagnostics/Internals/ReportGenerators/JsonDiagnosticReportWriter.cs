/*
 * Validates the target path and the report data, collecting both faults so that a caller sees
 * every problem at once. Only when both checks pass does it ask each section writer for a JSON
 * property, combine the properties into one object and write it to the file. Any failure during
 * that writing is returned as a BoundaryFault, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Extensions.Faults;
using Obrabex.Libraries.Core.Functional;

using Newtonsoft.Json.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.ReportGenerators
{
    internal sealed class JsonDiagnosticReportWriter : IDiagnosticReportWriter
    {
        private readonly IEnumerable<IJsonDiagnosticSectionWriter> _jsonDiagnosticSectionWriters;

        public JsonDiagnosticReportWriter(IEnumerable<IJsonDiagnosticSectionWriter> jsonDiagnosticSectionWriters)
        {
            _jsonDiagnosticSectionWriters = jsonDiagnosticSectionWriters;
        }

        /// <summary>
        /// Both checks always run, so a blank path together with null data yields two collected
        /// faults. The result is None on success.
        /// </summary>
        public Maybe<Fault> WriteDiagnosticReport(string filePath, Models.DiagnosticReportData diagnosticReportData)
        {
            var faultMessages = new List<Fault>();

            EnsureFilePathIsValid(filePath)
                .Collect(faultMessages);

            EnsureDiagnosticReportDataIsNotNull(diagnosticReportData)
                .Collect(faultMessages);

            // Reduce gives a fault when any were collected, and that fault is returned. The file
            // is written only when Reduce gives none.
            return faultMessages.Reduce()
                .Map(f => (Maybe<Fault>)f,
                    () => InternalWriteDiagnosticReport(filePath, diagnosticReportData));
        }

        private Maybe<Fault> EnsureFilePathIsValid(string filePath)
        {
            // A path of only spaces, such as "   ", fails here along with null or empty paths.
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                return Maybe<Fault>.None();
            }

            return new ValidationFault(FaultSource.Create(),
                $"'{nameof(filePath)}' cannot be null or whitespace.");
        }

        private Maybe<Fault> EnsureDiagnosticReportDataIsNotNull(Models.DiagnosticReportData diagnosticReportData)
        {
            if (diagnosticReportData != null)
            {
                return Maybe<Fault>.None();
            }

            return new ValidationFault(FaultSource.Create(),
                $"'{nameof(diagnosticReportData)}' must not be null.");
        }

        private Maybe<Fault> InternalWriteDiagnosticReport(string filePath, Models.DiagnosticReportData diagnosticReportData)
        {
            try
            {
                // Each section writer supplies one property. Two writers that use the same name
                // would make the JObject constructor throw, and the catch below turns that into a
                // BoundaryFault, as it does for an exception from any writer.
                var jObject = new JObject(_jsonDiagnosticSectionWriters
                    .Select(x => x.FormatSection(diagnosticReportData))
                    .ToArray());

                // WriteAllText replaces any existing file. JObject.ToString produces indented
                // JSON.
                System.IO.File.WriteAllText(filePath, jObject.ToString());

                return Maybe<Fault>.None();
            }
            catch (Exception e)
            {
                return new BoundaryFault(FaultSource.Create(), e);
            }
        }
    }
}
