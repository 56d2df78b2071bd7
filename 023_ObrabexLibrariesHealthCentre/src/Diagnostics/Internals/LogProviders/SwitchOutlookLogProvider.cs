/*
 * Collects the main Outlook log files from LogBase, searching one date-stamped name per day from
 * today backwards.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Extensions.Faults;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.LogProviders
{
    internal sealed class SwitchOutlookLogProvider : ILogProvider
    {
        /// <summary>
        /// The date digits that follow this prefix keep the pattern from matching
        /// outlook-warnings.log, and the outlookanalytics- files do not begin with this prefix.
        /// </summary>
        private const string _logFileName = @"switch\logs\outlook-";

        public Result<IEnumerable<string>> GetLogs(LogProviderParameters parameters)
        {
            List<string> logFiles = new List<string>();

            try
            {
                var today = DateTime.Today;

                for (var i = 0; i < parameters.NoOfLogs; i++)
                {
                    // Each day i back from today adds the files named with that day's yyyyMMdd
                    // stamp plus any suffix. NoOfLogs set to 7 covers today and the six days
                    // before it.
                    logFiles.AddRange(Directory.GetFiles(parameters.LogBase, $"{_logFileName}{today.AddDays(-i).ToString("yyyyMMdd")}*"));
                }

                return logFiles;
            }
            catch (Exception e)
            {
                return new BoundaryFault(FaultSource.Create(), e);
            }
        }
    }
}
