/*
 * Merges two plans: the days of processes left incomplete and the days since ingestion last
 * completed. It then keeps one entry per calendar day.
 */
namespace Obrabex.Libraries.Ingestion
{
    using Contract;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class NewAndUnprocessedEmailStrategy : IEmailStrategy
    {
        private readonly IEmailStrategy _unprocessedEmailStrategy;
        private readonly IEmailStrategy _newEmailStrategy;
        public NewAndUnprocessedEmailStrategy()
        {
            _unprocessedEmailStrategy = new UnprocessedEmailStrategy();
            _newEmailStrategy = new ProcessNewEmailStrategy();
        }

        public IEnumerable<DateTime> Execute(ProcessingState state)
        {
            List<DateTime> datesToReturn = new List<DateTime>();

            // Unprocessed dates go in first and new dates after them. The collision pass then
            // moves every day that appears twice to the end of the list.
            datesToReturn.AddRange(_unprocessedEmailStrategy.Execute(state));

            datesToReturn.AddRange(_newEmailStrategy.Execute(state));

            datesToReturn = ResolveCollisions(datesToReturn);

            return datesToReturn;
        }

        private List<DateTime> ResolveCollisions(List<DateTime> dates)
        {
            // For each calendar day seen more than once, all its entries are removed and the later
            // of its first and last entries is appended. Example: 3 June 00:00 and 3 June 14:10
            // leave only 3 June 14:10.
            foreach (DateTime duplicate in dates.GroupBy(x => x.Date).Where(d => d.Count() > 1).Select(y=>y.Key).ToList())
            {
                var toReplace = dates.Where(x => x.Date == duplicate).ToList();
                dates.RemoveAll(x => x.Date == duplicate.Date);
                dates.Add(toReplace.First() > toReplace.Last() ? toReplace.First() : toReplace.Last());
            }

            return dates;
        }
    }
}
