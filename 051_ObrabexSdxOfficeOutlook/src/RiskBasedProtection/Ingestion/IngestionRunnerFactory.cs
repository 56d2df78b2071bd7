using CommonServiceLocator;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.Ingestion.Logging;
using Obrabex.Libraries.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    internal static class IngestionRunnerFactory
    {
        /// <summary>
        /// Returns None when the settings choose neither V1 nor V2. Only V1 builds a state-file
        /// processor; V2 takes its state from an IIngestionStateHandler that the locator resolves.
        /// </summary>
        public static Maybe<IngestionRunner> Create(NameSpace nameSpace, IngestionSettings settings, IServiceLocator serviceLocator)
        {
            switch (settings.ShouldIngest)
            {
                case IngestionSettings.IngestionOption.V1:
                {
                    IStateFileProcessor stateFileProcessor = StateFileProcessorFactory.Create(settings, serviceLocator);
                    // Every dependency is resolved from the service locator when the runner is
                    // created, so each one must be registered before this call.
                    var ingestionProcessor = new IngestionV1Processor(nameSpace, stateFileProcessor, serviceLocator.GetInstance<IRbpServer>(), serviceLocator.GetInstance<IMailFinder>(),
                        serviceLocator.GetInstance<ITraceSource<AddinEventIds>>());
                    return new IngestionRunner(ingestionProcessor, serviceLocator.GetInstance<ITraceSource<IngestEventIds>>());
                }
                case IngestionSettings.IngestionOption.V2:
                {
                    var ingestionProcessor = new IngestionV2Processor(nameSpace, serviceLocator.GetInstance<IRbpServer>(), 
                        serviceLocator.GetInstance<IMailFinder>(),
                        serviceLocator.GetInstance<IIngestionStateHandler>(),
                        serviceLocator.GetInstance<IIngestionRateAccessor>(),
                        serviceLocator.GetInstance<ITraceSource<AddinEventIds>>());
                    return new IngestionRunner(ingestionProcessor, serviceLocator.GetInstance<ITraceSource<IngestEventIds>>());
                }
                default:
                    return Maybe<IngestionRunner>.None();
            }
        }
    }
}
