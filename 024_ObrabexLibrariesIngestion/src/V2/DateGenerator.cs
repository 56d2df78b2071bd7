#nullable enable
namespace Obrabex.Libraries.Ingestion.V2
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Ingestion.Models;

    public sealed class DateGenerator
    {
        public IngestionDates DatesFrom(StateInformation stateInformation)
        {
            return new IngestionDates
            {
                Historical = HistoricalDates(stateInformation),
                Current = CurrentDates(stateInformation)
            };
        }

        /// <summary>
        /// Walks from the cursor, or the configured start if the cursor is unset, back to
        /// HistoricalEnd. After the reverse, the newest date is pushed last and so pops first.
        /// </summary>
        private ConcurrentStack<DateTime> HistoricalDates(StateInformation state)
        {
            ConcurrentStack<DateTime> datesToReturn = new ConcurrentStack<DateTime>();

            DateTime end = state.Configuration.HistoricalEnd;

            DateTime start = state.State.HistoricalCursor == DateTime.MinValue
                ? state.Configuration.HistoricalStart
                : state.State.HistoricalCursor;

            // The loop runs while day < span, so a fractional span rounds up. Example: span 2.5
            // gives 3 dates. A span of zero or less gives none.
            AddDatesInRange((start - end).TotalDays, start, datesToReturn, true);

            return datesToReturn;
        }

        /// <summary>
        /// Steps back from now over (end - start), so the dates cover start to now. Example: start
        /// 10 May, now 12 May 06:00 gives 12, 11 and 10 May.
        /// </summary>
        private ConcurrentStack<DateTime> CurrentDates(StateInformation state)
        {
            ConcurrentStack<DateTime> datesToReturn = new ConcurrentStack<DateTime>();

            DateTime end = DateTime.UtcNow;

            DateTime start = state.State.CurrentCursor == DateTime.MinValue
                ? state.Configuration.CurrentStart
                : state.State.CurrentCursor;

            AddDatesInRange((end - start).TotalDays, end, datesToReturn, false);

            return datesToReturn;
        }
        private static void AddDatesInRange(double span, DateTime start, ConcurrentStack<DateTime> dates, bool decendingOrder)
        {
            List<DateTime> toAdd = new List<DateTime>();
            for (int day = 0; day < span; day++)
            {
                toAdd.Add(start.AddDays(-day));
            }

            if (decendingOrder)
            {
                toAdd.Reverse();
            }

            // PushRange on an empty array throws, so an empty range is skipped.
            if (toAdd.Count > 0)
            {
                dates.PushRange(toAdd.ToArray());
            }
        }
    }

    public sealed class IngestionDates
    {

        public ConcurrentStack<DateTime> Historical { get; set; }

        public ConcurrentStack<DateTime> Current { get; set; }
    }
}
#nullable disable
