/*
 * Writes the optional user account data as a "userAccount" JSON property whose value is JSON null
 * when no account is present.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Newtonsoft.Json.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.ReportWriters.SectionWriters
{
    internal sealed class JsonUserAccountInformationSectionWriter : IJsonDiagnosticSectionWriter
    {
        public JProperty FormatSection(DiagnosticReportData diagnosticReportData)
        {
            // Mode is written as its ToString text, not as a raw value.
            var property = new JProperty("userAccount", diagnosticReportData.MaybeUserAccountInformation.Map(x => JObject.FromObject(new
            {
                directoryServicesIpAddress = x.DirectoryServicesIpAddress,
                troubleshootingMode = x.Mode.ToString()
            }), () => null));

            return property;
        }
    }
}
