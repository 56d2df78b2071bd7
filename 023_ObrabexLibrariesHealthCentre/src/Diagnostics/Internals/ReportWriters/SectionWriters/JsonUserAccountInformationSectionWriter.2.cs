/*
 * Writes the "userAccount" section of the report, either as an object of the account's fields or
 * as JSON null when the report has no account.
 */
using System;

using Obrabex.Libraries.Core.Extensions.Type;

using Newtonsoft.Json.Linq;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.ReportWriters.SectionWriters
{
    internal sealed class JsonUserAccountInformationSectionWriter : IJsonDiagnosticSectionWriter
    {
        /// <summary>
        /// Expects non-null report data. JsonDiagnosticReportWriter checks for that before it calls
        /// any section writer.
        /// </summary>
        public JProperty FormatSection(Models.DiagnosticReportData diagnosticReportData)
        {
            return new JProperty("userAccount",
                diagnosticReportData.MaybeUserAccountInformation
                .Map<JToken>(FormatUserAccountInformation, () => JValue.CreateNull()));
        }

        /// <summary>
        /// The property names of the anonymous type become the JSON keys Id, Type,
        /// AccountExpirationUtc, Country and Organisation. An account with no organisation produces
        /// "Organisation": null, because the default serializer keeps null values.
        /// </summary>
        private static JObject FormatUserAccountInformation(Models.UserAccountInformationData userAccountInformation)
        {
            return JObject.FromObject(new
            {
                userAccountInformation.Id,
                userAccountInformation.Type,
                userAccountInformation.AccountExpirationUtc,
                userAccountInformation.Country,
                Organisation = userAccountInformation.Organisation == null ? null : new
                {
                    userAccountInformation.Organisation.Id,
                    userAccountInformation.Organisation.Code,
                    userAccountInformation.Organisation.Name
                }
            });
        }
    }
}
