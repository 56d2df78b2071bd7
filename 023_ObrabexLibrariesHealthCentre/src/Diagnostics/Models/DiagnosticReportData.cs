/*
 * Root object of a diagnostic report, joining the environment, Outlook COM add-in, resiliency key,
 * switch registry key and configuration sections with optional user account details. Construction
 * is internal and checks every argument for null, so any instance has all six parts set.
 */
using System;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class DiagnosticReportData
    {
        /// <summary>
        /// Arguments are checked in parameter order, so the exception names the first null one.
        /// </summary>
        internal DiagnosticReportData(
            BasicEnvironmentalInformationData basicEnvironmentalInformation,
            OutlookComAddInInformationData outlookComAddInInformationData,
            ResiliencyKeyInformationData resiliencyKeyInformationData,
            SwitchRegistryKeyInformationData switchRegistryKeyInformationData,
            ConfigurationSettingsInformationData configurationSettingsInformationData,
            Maybe<UserAccountInformationData> maybeUserAccountInformationData)
        {
            BasicEnvironmentalInformation = basicEnvironmentalInformation
                ?? throw new ArgumentNullException(nameof(basicEnvironmentalInformation));

            OutlookComAddInInformation = outlookComAddInInformationData
                ?? throw new ArgumentNullException(nameof(outlookComAddInInformationData));

            ResiliencyKeyInformation = resiliencyKeyInformationData
                ?? throw new ArgumentNullException(nameof(resiliencyKeyInformationData));

            SwitchRegistryKeyInformation = switchRegistryKeyInformationData
                ?? throw new ArgumentNullException(nameof(switchRegistryKeyInformationData));

            ConfigurationSettingsInformation = configurationSettingsInformationData
                ?? throw new ArgumentNullException(nameof(configurationSettingsInformationData));

            // The user account part is optional through Maybe, but the Maybe object itself must be
            // supplied; because ?? applies to it, Maybe is a reference type and a null here still
            // throws.
            MaybeUserAccountInformation = maybeUserAccountInformationData
                ?? throw new ArgumentNullException(nameof(maybeUserAccountInformationData));
        }

        public BasicEnvironmentalInformationData BasicEnvironmentalInformation { get; }

        public OutlookComAddInInformationData OutlookComAddInInformation { get; }

        public ResiliencyKeyInformationData ResiliencyKeyInformation { get; }

        public SwitchRegistryKeyInformationData SwitchRegistryKeyInformation { get; }

        public ConfigurationSettingsInformationData ConfigurationSettingsInformation { get; }

        /// <summary>
        /// Callers see absence as an empty Maybe, never as null.
        /// </summary>
        public Maybe<UserAccountInformationData> MaybeUserAccountInformation { get; }
    }
}
