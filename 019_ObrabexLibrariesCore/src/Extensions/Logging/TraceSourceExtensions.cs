/*
 * Writes exceptions and faults to the core trace source as error entries, recursing through inner
 * chains so each nested cause gets its own entry, outermost first.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Logging;
using System;

namespace Obrabex.Libraries.Core.Extensions.Logging
{
    public static class TraceSourceExtensions
    {
        public static void TraceException(
            this ITraceSource<CoreEventIds> traceSource,
            Exception exception)
        {
            // Only the short type name and message are logged, matching the two placeholders of
            // the GenericException format.
            traceSource.Trace(CoreEventIds.GenericException, exception.GetType().Name, exception.Message);

            if (exception.InnerException != null)
            {
                TraceException(traceSource, exception.InnerException);
            }
        }

        /// <summary>Logs the fault, then each inner fault, as GenericFault entries.</summary>
        public static void TraceFault(
            this ITraceSource<CoreEventIds> traceSource,
            Fault fault)
        {
            // The code is written as eight hex digits, e.g. 255 becomes 000000FF, to follow the 0x
            // prefix in the format.
            traceSource.Trace(CoreEventIds.GenericFault, fault.Code.ToString("X8"), fault.Problem,
                fault.Source.MemberName, fault.Source.SourceFilePath, fault.Source.SourceLineNumber);

            fault.InnerFault.MatchSome(inner => TraceFault(traceSource, inner));
        }
    }
}
