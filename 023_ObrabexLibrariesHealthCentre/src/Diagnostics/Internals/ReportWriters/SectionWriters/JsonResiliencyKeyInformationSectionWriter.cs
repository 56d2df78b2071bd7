/*
 * Turns the resiliency key data into a "resiliencyKeys" JSON array. For each item it writes the
 * expected key, the actual key, the status and any fault. A missing actual key or fault is written
 * as JSON null, and a fault is written together with its chain of inner faults.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.ReportWriters.SectionWriters
{
    internal sealed class JsonResiliencyKeyInformationSectionWriter : IJsonDiagnosticSectionWriter
    {
        public JProperty FormatSection(DiagnosticReportData diagnosticReportData)
        {
            // Map takes the first function when the Maybe holds a value and returns null
            // otherwise. For example, an item with no actual key and no fault gets "actualKey":
            // null and "fault": null next to its expected key and status.
            return new JProperty("resiliencyKeys", JArray.FromObject(diagnosticReportData.ResiliencyKeyInformation.Items.Select(x => JObject.FromObject(new
            {
                expectedKey = JObject.FromObject(new
                {
                    location = x.ExpectedKey.Location,
                    name = x.ExpectedKey.Name,
                    kind = x.ExpectedKey.Kind,
                    data = x.ExpectedKey.Data
                }),
                actualKey = x.ActualKey.Map(y => JObject.FromObject(new
                {
                    location = y.Location,
                    name = y.Name,
                    kind = y.Kind,
                    data = y.Data
                }), () => null),
                status = x.Status,
                fault = x.Fault.Map(FaultToJObject, () => null)
            }))));
        }

        /// <summary>
        /// Calls itself on InnerFault, so a fault with two inner faults gives three nested objects,
        /// and the last one has innerFault set to null.
        /// </summary>
        private JObject FaultToJObject(Fault fault)
        {
            return JObject.FromObject(new
            {
                code = fault.Code,
                problem = fault.Problem,
                source = new
                {
                    sourceFilePath = fault.Source.SourceFilePath,
                    sourceLineNumber = fault.Source.SourceLineNumber,
                    memberName = fault.Source.MemberName
                },
                innerFault = fault.InnerFault.Map(FaultToJObject, () => null)
            });
        }
    }
}
