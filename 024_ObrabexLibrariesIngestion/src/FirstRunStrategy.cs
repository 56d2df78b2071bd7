/*
 * Plans a first run as the past 365 UTC calendar days, newest first.
 */
namespace Obrabex.Libraries.Ingestion
{
    using Contract;
    using Models;
    using System;
    using System.Collections.Generic;

    internal class FirstRunStrategy : IEmailStrategy
    {
        public IEnumerable<DateTime> Execute(ProcessingState state)
        {
            DateTime now = DateTime.Now;
            // Taking Date after the UTC conversion makes the range end on the current UTC day,
            // which can differ from the local day near midnight.
            now = now.ToUniversalTime();
            return DateTimeUtilities.GenerateDateTimesFromRange(now.Date, 365);
        }
    }
}
