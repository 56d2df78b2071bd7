/*
 * Returns the dates of every process not yet completed, newest first, with their stored time of
 * day, so unfinished days are planned again.
 */
namespace Obrabex.Libraries.Ingestion
{
    using Contract;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class UnprocessedEmailStrategy : IEmailStrategy
    {
        public IEnumerable<DateTime> Execute(ProcessingState state)
        {
            List<DateTime> toReturn = new List<DateTime>();

            toReturn.AddRange(state.IngestionProcesses.OrderByDescending(x => x.Date)
                .Where(x => !x.Completed)
                .Select(x => x.Date));

            return toReturn;

        }
    }
}
