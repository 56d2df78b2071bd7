/*
 * Turns the basic environment data of a report into an "environment" JSON property, with the time
 * zone nested as its own object. The anonymous member names become the JSON keys, so renaming one
 * changes the output.
 */
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Newtonsoft.Json.Linq;
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.ReportWriters.SectionWriters
{
    internal sealed class JsonBasicEnvironmentalInformationSectionWriter : IJsonDiagnosticSectionWriter
    {
        public JProperty FormatSection(DiagnosticReportData diagnosticReportData)
        {
            // TimeZone must not be null, because its StandardName and UtcOffset are read directly.
            // Every other value is passed to JObject.FromObject as is.
            return new JProperty("environment", JObject.FromObject(new
            {
                operatingSystemVersion = diagnosticReportData.BasicEnvironmentalInformation.OperatingSystemVersion,
                is64BitOperatingSystem = diagnosticReportData.BasicEnvironmentalInformation.Is64BitOperatingSystem,
                is64BitProcess = diagnosticReportData.BasicEnvironmentalInformation.Is64BitProcess,
                addInVersion = diagnosticReportData.BasicEnvironmentalInformation.AddInVersion,
                outlookVersion = diagnosticReportData.BasicEnvironmentalInformation.OutlookVersion,
                webView2Version = diagnosticReportData.BasicEnvironmentalInformation.WebView2Version,
                currentCulture = diagnosticReportData.BasicEnvironmentalInformation.CurrentCulture,
                currentUICulture = diagnosticReportData.BasicEnvironmentalInformation.CurrentUICulture,
                timeZone = new
                {
                    standardName = diagnosticReportData.BasicEnvironmentalInformation.TimeZone.StandardName,
                    utcOffset = diagnosticReportData.BasicEnvironmentalInformation.TimeZone.UtcOffset,
                },
                localTime = diagnosticReportData.BasicEnvironmentalInformation.LocalTime,
                utcTime = diagnosticReportData.BasicEnvironmentalInformation.UtcTime
            }));
        }
    }
}
