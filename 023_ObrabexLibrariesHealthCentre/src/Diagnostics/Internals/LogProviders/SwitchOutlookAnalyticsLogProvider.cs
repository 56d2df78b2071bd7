/*
 * Collects analytics log files for today and the days before it by searching LogBase for names
 * that begin with a date stamp.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Extensions.Faults;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.LogProviders
{
    internal sealed class SwitchOutlookAnalyticsLogProvider : ILogProvider
    {
        private const string _logFileName = @"switch\logs\outlookanalytics-";

        public Result<IEnumerable<string>> GetLogs(LogProviderParameters parameters)
        {
            // Any files already gathered are discarded if a later search throws, because only the
            // fault is returned then.
            List<string> logFiles = new List<string>();

            try
            {
                var today = DateTime.Today;

                // With NoOfLogs set to 3, this searches today, yesterday and the day before, each
                // stamped as yyyyMMdd with any suffix after it. A NoOfLogs of zero or less
                // searches nothing and returns an empty success.
                for (var i = 0; i < parameters.NoOfLogs; i++)
                {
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
