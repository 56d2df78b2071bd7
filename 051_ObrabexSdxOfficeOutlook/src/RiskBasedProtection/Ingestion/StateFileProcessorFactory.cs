/*
 * Builds the V1 state file processor from two trace sources in the locator and a loader for the
 * state file.
 */
using CommonServiceLocator;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Logging;
using Obrabex.Libraries.Ingestion;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.Ingestion.Logging;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    internal static class StateFileProcessorFactory
    {
        public static IStateFileProcessor Create(IngestionSettings settings, IServiceLocator serviceLocator)
        {
            // The file name comes from IngestionFilename, so the state file shares its base name
            // with the history log.
            return new StateFileProcessor(
                 serviceLocator.GetInstance<ITraceSource<CoreEventIds>>(),
                 serviceLocator.GetInstance<ITraceSource<IngestEventIds>>(),
                 new StateStreamLoader(settings.IngestionFilename()));
        }
    }
}
