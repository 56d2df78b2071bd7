/*
 * Builds a list of calendar dates that counts back one day at a time from a start day.
 */
namespace Obrabex.Libraries.Ingestion
{
    using System;
    using System.Collections.Generic;

    internal sealed class DateTimeUtilities
    {
        public static IEnumerable<DateTime> GenerateDateTimesFromRange(DateTime start, int days)
        {
            List<DateTime> results = new List<DateTime>();

            // Example: start 4 June 15:00 and days 3 give 4, 3 and 2 June at midnight. Zero or
            // negative days give an empty list.
            for (int day = 0; day < days; day++)
            {
                results.Add(start.AddDays(-day).Date);
            }

            return results;
        }
    }
}
