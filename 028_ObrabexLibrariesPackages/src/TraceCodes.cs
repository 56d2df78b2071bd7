/*
 * Trace event ids 55001 to 55004 for access-denied, generic, connection-point and web exceptions,
 * each traced at Information level with a format that puts a value into {0}.
 */
using Obrabex.Common.Diagnostics;
using System.Diagnostics;

namespace Obrabex.Libraries.Packages
{
    public enum TraceCodes
    {
        [TraceEventFormat(TraceEventType.Information, "Access Denied Exception: {0}", 1)]
        AccessDeniedException = 55001,

        [TraceEventFormat(TraceEventType.Information, "Generic Exception: {0}", 1)]
        GenericException = 55002,

        [TraceEventFormat(TraceEventType.Information, "Connection Point Exception: {0}", 1)]
        ConnectionPointException = 55003,

        [TraceEventFormat(TraceEventType.Information, "Web Exception: {0}", 1)]
        WebException = 55004,
    }
}
