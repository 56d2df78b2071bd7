/*
 * Turns the switch registry key data into a "switchRegistryKeys" JSON object that holds two
 * arrays, one for expected keys and one for unexpected keys, built the same way.
 */
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.ReportWriters.SectionWriters
{
    internal sealed class JsonSwitchRegistryKeyInformationSectionWriter : IJsonDiagnosticSectionWriter
    {
        public JProperty FormatSection(DiagnosticReportData diagnosticReportData)
        {
            return new JProperty("switchRegistryKeys", new JObject(
                new JProperty("expectedRegistryKeys", GetRegistryKeyInformation(diagnosticReportData.SwitchRegistryKeyInformation.ExpectedItems)),
                new JProperty("unexpectedRegistryKeys", GetRegistryKeyInformation(diagnosticReportData.SwitchRegistryKeyInformation.UnexpectedItems))));
        }

        /// <summary>
        /// Each item becomes an object with a single switchRegistryKey property holding the name,
        /// value and location. An empty sequence gives an empty array.
        /// </summary>
        private JArray GetRegistryKeyInformation(IEnumerable<SwitchRegistryKeyData> items)
        {
            return JArray.FromObject(items.Select(x => JObject.FromObject(new
            {
                switchRegistryKey = JObject.FromObject(new { 
                    name = x.Name,
                    value = x.Value,
                    location = x.Location
                })
            })));
        }
    }
}
