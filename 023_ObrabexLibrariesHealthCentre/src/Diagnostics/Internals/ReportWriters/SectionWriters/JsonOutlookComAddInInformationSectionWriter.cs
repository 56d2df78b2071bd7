/*
 * Turns the Outlook COM add-in data into an "outlookComAddIns" JSON object that lists enabled and
 * disabled add-ins separately, each entry with its progId and description.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.ReportWriters.SectionWriters
{
    internal sealed class JsonOutlookComAddInInformationSectionWriter : IJsonDiagnosticSectionWriter
    {
        public JProperty FormatSection(DiagnosticReportData diagnosticReportData)
        {
            // The Select sequences are enumerated when FromObject serializes them, so each one
            // becomes a JSON array, and an empty list becomes an empty array.
            return new JProperty("outlookComAddIns", JObject.FromObject(new
            {
                enabled = diagnosticReportData.OutlookComAddInInformation.EnabledComAddIns.Select(x => new
                {
                    progId = x.ProgId,
                    description = x.Description
                }),
                disabled = diagnosticReportData.OutlookComAddInInformation.DisabledComAddIns.Select(x => new
                {
                    progId = x.ProgId,
                    description = x.Description
                })
            }));
        }
    }
}
