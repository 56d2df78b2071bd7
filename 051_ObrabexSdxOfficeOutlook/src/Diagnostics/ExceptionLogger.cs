/*
 * Static holder for the exception tracer: it starts as a NullTraceSource until ExceptionHandler
 * installs a tracer, and Log then forwards to that tracer.
 */
using Obrabex.Common.Diagnostics;
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal static class ExceptionLogger
    {
        private static ITraceSource<AddinEventIds> _tracer = new NullTraceSource<AddinEventIds>();

        public static void ExceptionHandler(ITraceSource<AddinEventIds> tracer) => _tracer = tracer;

        public static void Log(AddinEventIds eventId, Exception exception) => _tracer.Trace(eventId, exception);
    }
}
