/*
 * Turns the configuration settings of a report into a "configurationSettings" JSON array, one
 * object per setting.
 */
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.ReportWriters.SectionWriters
{
    internal sealed class JsonConfigurationSettingsInformationSectionWriter : IJsonDiagnosticSectionWriter
    {
        public JProperty FormatSection(DiagnosticReportData diagnosticReportData)
        {
            // Settings keep their source order, and an empty collection gives an empty array; each
            // object holds name, group, source and value.
            return new JProperty("configurationSettings", JArray.FromObject(diagnosticReportData.ConfigurationSettingsInformation.ConfigurationSettings.Select(x => new
            {
                name = x.Name,
                group = x.Group,
                source = x.Source,
                value = x.Value
            })));
        }
    }
}
