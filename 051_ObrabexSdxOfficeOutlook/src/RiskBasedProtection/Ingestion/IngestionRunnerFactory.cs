/*
 * Builds the background ingestion runner for the ingestion option in the settings, or returns an
 * empty Maybe when the option is neither V1 nor V2. The V1 branch wires a search executor into an
 * ingestion processor and a loader that runs on the configured interval. That loader passes its
 * events to a history log and to a server task. The V2 branch takes most of its parts from the
 * service locator. Nothing is started here, and the caller owns the runner it gets back.
 */
using System.Threading;
using CommonServiceLocator;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Ingestion;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.IngestionLibrary;
using Obrabex.Libraries.Ingestion.Logging;
using Obrabex.Libraries.Ingestion.V2;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    internal static class IngestionRunnerFactory
    {
        public static Maybe<IIngestionRunner> Create(NameSpace nameSpace, IngestionSettings settings, IServiceLocator serviceLocator)
        {
            switch (settings.ShouldIngest)
            {
                case IngestionSettings.IngestionOption.V1:
                {
                    IStateFileProcessor stateFileProcessor = StateFileProcessorFactory.Create(settings, serviceLocator);
                    var tracer = new TracerWrapper();
                    var session = serviceLocator.GetInstance<IEsiSession>();
                    // LoggedIn is a delegate, so the session's sign-in status is read each time
                    // the executor asks, not once when the executor is built.
                    var searchExecutor = new SearchExecutor(nameSpace.Application, new StateProcessor(stateFileProcessor), tracer) { LoggedIn = () => session.SessionStatus().IsSignedIn };
                    var rbpServer = new RbpServerProvider(serviceLocator.GetInstance<IRbpService>(), serviceLocator.GetInstance<IPolicyProvider>());
                    // One event object is shared by the loader and by the runner that wraps it.
                    var stop = new ManualResetEventSlim();
                    var loader = new RbpLoader(new IngestionProcessor(searchExecutor, tracer), stop, settings.IngestionInterval)
                        .SignalEventsTo(new RbpHistoryStore(new LoadLogWriter(settings.IngestionHistoryFilename())))
                        .SignalEventsTo(new RbpServerTask(rbpServer, tracer));
                    return new RbpLoaderRunner(loader, stop);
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
                // Any other option value means no ingestion, which is signalled by an empty Maybe
                // rather than by null.
                default:
                    return Maybe<IIngestionRunner>.None();
            }
        }
    }
}
