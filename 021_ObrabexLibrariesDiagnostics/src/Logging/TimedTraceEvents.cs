/*
 * Event ids and message formats for TimedTrace; placeholders are filled, in order, by the id, the
 * elapsed seconds and the exception that TimedTrace passes.
 */
namespace Obrabex.Libraries.Diagnostics.Logging;

using System.Diagnostics;
using Common.Diagnostics;

internal enum TimedTraceEvents
{
    [TraceEventFormat(TraceEventType.Information, "Timed operation [{0}] started", 1)]
    TimedOperationStarted = 60550,

    [TraceEventFormat(TraceEventType.Information, "Timed operation [{0}] ended after [{1}] seconds", 2)]
    TimedOperationEnded = 60551,

    [TraceEventFormat(TraceEventType.Error, "Exception in timed operation [{0}] after [{1}] seconds. [{2}]", 3)]
    ExceptionTimedOperation = 60552
}
