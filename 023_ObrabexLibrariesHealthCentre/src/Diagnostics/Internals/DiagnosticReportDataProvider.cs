/*
 * Gathers the six kinds of diagnostic data that make up a report and combines them into one
 * DiagnosticReportData. Each provider's GetData call is made inside the Bind continuation of the
 * previous result, in a fixed order: environment, Outlook COM add-ins, resiliency keys, switch
 * registry keys, configuration settings and user account. A provider runs only if Bind invokes the
 * continuation that holds it. The values gathered so far are captured by the nested lambdas until
 * the innermost one builds the report.
 */
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals
{
    internal sealed class DiagnosticReportDataProvider : IDiagnosticReportProvider
    {
        private readonly IDiagnosticInformationProvider<BasicEnvironmentalInformationData> _basicEnvironmentalInformationDataProvider;
        private readonly IDiagnosticInformationProvider<OutlookComAddInInformationData> _outlookComAddInInformationDataProvider;
        private readonly IDiagnosticInformationProvider<ResiliencyKeyInformationData> _resiliencyKeyInformationDataProvider;
        private readonly IDiagnosticInformationProvider<SwitchRegistryKeyInformationData> _switchRegistryKeyInformationDataProvider;
        private readonly IDiagnosticInformationProvider<ConfigurationSettingsInformationData> _configurationSettingsInformationDataProvider;

        /// <summary>
        /// The user account data arrives as a Maybe inside the Result, so a successful result can
        /// still carry no account; the report keeps that Maybe as it is.
        /// </summary>
        private readonly IDiagnosticInformationProvider<Maybe<UserAccountInformationData>> _maybeUserAccountInformationDataProvider;

        /// <summary>
        /// The parameter registryKeyInformationDataProvider feeds the switch registry key field;
        /// the assignments below do not follow the parameter order, but each one targets a
        /// different field.
        /// </summary>
        public DiagnosticReportDataProvider(IDiagnosticInformationProvider<BasicEnvironmentalInformationData> basicEnvironmentalInformationDataProvider,
            IDiagnosticInformationProvider<OutlookComAddInInformationData> outlookComAddInInformationDataProvider,
            IDiagnosticInformationProvider<ResiliencyKeyInformationData> resiliencyKeyInformationDataProvider,
            IDiagnosticInformationProvider<SwitchRegistryKeyInformationData> registryKeyInformationDataProvider,
            IDiagnosticInformationProvider<ConfigurationSettingsInformationData> configurationSettingsInformationDataProvider,
            IDiagnosticInformationProvider<Maybe<UserAccountInformationData>> maybeUserAccountInformationDataProvider)
        {
            _basicEnvironmentalInformationDataProvider = basicEnvironmentalInformationDataProvider;
            _switchRegistryKeyInformationDataProvider = registryKeyInformationDataProvider;
            _outlookComAddInInformationDataProvider = outlookComAddInInformationDataProvider;
            _resiliencyKeyInformationDataProvider = resiliencyKeyInformationDataProvider;
            _configurationSettingsInformationDataProvider = configurationSettingsInformationDataProvider;
            _maybeUserAccountInformationDataProvider = maybeUserAccountInformationDataProvider;
        }

        /// <summary>
        /// The nesting order sets the order of the provider calls. Moving a call to another level
        /// changes which providers are reached when an earlier Bind does not run its continuation.
        /// </summary>
        public Result<DiagnosticReportData> GetDiagnosticReportData()
        {
            var basicEnvironmentalInformationResult = _basicEnvironmentalInformationDataProvider.GetData();
            return basicEnvironmentalInformationResult.Bind(basicEnvironmentalInformationData =>
            {
                var outlookComAddInResult = _outlookComAddInInformationDataProvider.GetData();
                return outlookComAddInResult.Bind(outlookComAddInInformationData =>
                {
                    var resiliencyKeyResult = _resiliencyKeyInformationDataProvider.GetData();
                    return resiliencyKeyResult.Bind(resiliencyKeyInformationData =>
                    {
                        var switchRegistryKeyResult = _switchRegistryKeyInformationDataProvider.GetData();
                        return switchRegistryKeyResult.Bind(registryKeyInformationData =>
                        {
                            var configurationSettingsResult = _configurationSettingsInformationDataProvider.GetData();
                            return configurationSettingsResult.Bind(configurationSettingsInformationData =>
                            {
                                var maybeUserAccountInformationResult = _maybeUserAccountInformationDataProvider.GetData();
                                // The arguments follow the DiagnosticReportData constructor order.
                                // The switch data is passed as registryKeyInformationData, the
                                // name given to it in the fourth Bind.
                                return maybeUserAccountInformationResult.Bind(maybeUserAccountInformationData => new DiagnosticReportData(basicEnvironmentalInformationData,
                                    outlookComAddInInformationData, resiliencyKeyInformationData,
                                    registryKeyInformationData, configurationSettingsInformationData,
                                    maybeUserAccountInformationData).ToResult());
                            });
                        });
                    });
                });
            });
        }
    }
}
