/*
 * Plans the days from the last completed work up to the current UTC day. The anchor is the newest
 * completed process and, when one exists, the sent time of the newest completed email. With no
 * completed process it plans nothing, and only the unprocessed dates remain.
 */
namespace Obrabex.Libraries.Ingestion
{
    using Contract;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class ProcessNewEmailStrategy : IEmailStrategy
    {
        public IEnumerable<DateTime> Execute(ProcessingState state)
        {
            List<DateTime> datesToReturn = new List<DateTime>();

            IngestionProcess lastCompletedProcess = state.IngestionProcesses.OrderByDescending(x => x.Date)
                .ToList()
                .FirstOrDefault(x => x.Completed);

            IngestedEmail lastCompletedEmail = state.Emails.OrderByDescending(x => x.SentUtc).ToList()
                .FirstOrDefault(x => x.Completed);

            // The email and process lookups above run first, but without a completed process
            // neither one is used.
            if (lastCompletedProcess == null)
            {
                return new List<DateTime>();
            }

            int daysRange;

            if (lastCompletedEmail == null)
            {
                DateTime now = DateTime.Now;
                now = now.ToUniversalTime();

                // Whole days from the completed process date to today, truncated. Example: a
                // process dated 1 June with today 4 June gives 3, which plans 4, 3 and 2 June and
                // does not repeat the process day.
                daysRange = (int) (now.Date - lastCompletedProcess.Date).TotalDays;

                datesToReturn.AddRange(DateTimeUtilities.GenerateDateTimesFromRange(DateTime.Now.ToUniversalTime(), daysRange));

                // A process dated today, or less than a day before today's midnight, gives 0 days.
                // Today is then added on its own so that at least one date is returned.
                if (datesToReturn.Count == 0)
                {
                    DateTime utcNow = DateTime.Now;
                    utcNow = utcNow.ToUniversalTime();

                    datesToReturn.Add(utcNow.Date);
                }
            }
            else
            {
                // The cursor is the later of the newest completed email's sent time and the
                // completed process date.
                DateTime lastSoughtEmailDate = lastCompletedEmail.SentUtc > lastCompletedProcess.Date
                    ? lastCompletedEmail.SentUtc
                    : lastCompletedProcess.Date;

                DateTime now = DateTime.Now;
                now = now.ToUniversalTime();
                // Whole days from the cursor's day, so every day after it is planned. Example:
                // now.Date 4 June and a cursor of 2 June 15:00 give 2 days: 4 and 3 June.
                daysRange = (int) (now.Date - lastSoughtEmailDate.Date).TotalDays;

                // On the cursor's own day, the last email's exact sent time is returned when it
                // was sent today, and today's midnight otherwise. A date with a time of day then
                // wins over a plain midnight for the same day in the collision pass.
                if (daysRange == 0)
                {
                    datesToReturn.Add(lastCompletedEmail.SentUtc.Date == DateTime.Now.ToUniversalTime().Date
                        ? lastCompletedEmail.SentUtc
                        : DateTime.Now.ToUniversalTime().Date);
                }

                DateTime utcNow = DateTime.Now;
                utcNow = utcNow.ToUniversalTime();

                datesToReturn.AddRange(DateTimeUtilities.GenerateDateTimesFromRange(utcNow.Date, daysRange));
            }

            return datesToReturn;
        }
    }
}
