using System.Collections.Generic;

using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Extensions.Faults;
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
    }
}
