/*
 * Returns the paths that match the Outlook warnings log file name under the log base.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Extensions.Faults;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.LogProviders
{
    internal sealed class OutlookWarningsLogProvider : ILogProvider
    {
        private const string _logFileName = @"switch\logs\outlook-warnings.log";

        public Result<IEnumerable<string>> GetLogs(LogProviderParameters parameters)
        {
            try
            {
                // When nothing matches, the result is an empty array that still counts as a
                // success. An exception from GetFiles, such as one for a missing base directory,
                // becomes a BoundaryFault.
                return Directory.GetFiles(parameters.LogBase, _logFileName);
            }
            catch (Exception e)
            {
                return new BoundaryFault(FaultSource.Create(), e);
            }
        }
    }
}
