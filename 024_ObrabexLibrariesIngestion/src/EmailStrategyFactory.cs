/*
 * Picks how ingestion dates are planned from the saved state. A state with no recorded processes
 * is treated as a first run; otherwise unfinished days are combined with the days since work last
 * completed.
 */
namespace Obrabex.Libraries.Ingestion
{
    using Contract;
    using Models;
    using System.Linq;

    internal static class EmailStrategyFactory
    {
        public static IEmailStrategy CreateStrategy(ProcessingState state)
        {
            IEmailStrategy toReturn;
            if (!state.IngestionProcesses.Any())
            {
                toReturn = new FirstRunStrategy();
            }
            else
            {
                toReturn = new NewAndUnprocessedEmailStrategy();
            }

            return toReturn;
        }
    }
}
