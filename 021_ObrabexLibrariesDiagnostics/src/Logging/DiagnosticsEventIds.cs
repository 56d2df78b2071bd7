/*
 * Event id for the startup message the trace factory logs when constructed.
 */
namespace Obrabex.Libraries.Diagnostics.Logging;

using System.Diagnostics;
using Common.Diagnostics;

internal enum DiagnosticsEventIds
{
    [TraceEventFormat(TraceEventType.Information, "Obrabex.Libraries.Diagnostics startup event", 0)]
    LoggingStarted = 60500
}
