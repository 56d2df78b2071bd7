using System.Collections.Generic;
using System.IO;
using System.Linq;

using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Extensions.Faults;
using Obrabex.Libraries.Core.Extensions.Logging;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Core.Logging;
using Obrabex.Libraries.HealthCentre.Faults;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.LogProviders
{
    /// <summary>
    /// Holds every registered ILogProvider and a trace source keyed by CoreEventIds. Both are set
    /// only in the constructor and never reassigned.
    /// </summary>
    internal sealed class DiagnosticLogProvider : IDiagnosticLogProvider
    {
        private readonly IEnumerable<ILogProvider> _logProviders;
        private readonly ITraceSource<CoreEventIds> _traceSource;

        public DiagnosticLogProvider(IEnumerable<ILogProvider> logProviders,
            ITraceSource<CoreEventIds> traceSource)
        {
            _logProviders = logProviders;
            _traceSource = traceSource;
        }

        /// <summary>
        /// Asks each provider for the logs of the last NoOfDays days in the temp folder, where the
        /// add-in writes them. A provider's fault is traced and its logs are left out.
        /// </summary>
        public IEnumerable<string> GetLogs()
        {
            var parameters = new LogProviderParameters(Path.GetTempPath(), NoOfDays);
            return _logProviders
                .SelectMany(logProvider => logProvider.GetLogs(parameters).Map(
                    logs => logs,
                    fault =>
                    {
                        _traceSource.TraceFault(fault);
                        return Enumerable.Empty<string>();
                    }))
                .ToArray();
        }

        private const int NoOfDays = 7;
    }
}
