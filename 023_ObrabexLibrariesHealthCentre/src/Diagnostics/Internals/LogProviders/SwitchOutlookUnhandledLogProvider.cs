/*
 * Collects the unhandled-exception log files, which sit directly under LogBase and are named with
 * a day-first date rather than inside the switch logs folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Extensions.Faults;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.LogProviders
{
    internal sealed class SwitchOutlookUnhandledLogProvider : ILogProvider
    {
        private const string _logFileName = @"switch-outlook-unhandled-";

        public Result<IEnumerable<string>> GetLogs(LogProviderParameters parameters)
        {
            List<string> logFiles = new List<string>();

            try
            {
                var today = DateTime.Today;

                for (var i = 0; i < parameters.NoOfLogs; i++)
                {
                    // This provider uses a ddMMyy stamp followed by a dash, unlike the yyyyMMdd
                    // stamp of the other providers. With NoOfLogs set to 2, it searches today and
                    // yesterday in that day, month and two-digit-year form.
                    logFiles.AddRange(Directory.GetFiles(parameters.LogBase, $"{_logFileName}{today.AddDays(-i).ToString("ddMMyy")}-*"));
                }

                // No match on any day leaves an empty list, which is still returned as a success.
                return logFiles;
            }
            catch (Exception e)
            {
                return new BoundaryFault(FaultSource.Create(), e);
            }
        }
    }
}
