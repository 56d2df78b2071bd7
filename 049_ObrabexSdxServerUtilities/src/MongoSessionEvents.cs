/*
 * Defines trace event ids 30400 to 30402 for a Mongo session storage provider. Each attribute
 * gives a trace level, a format string and an argument count, which the name's numeric suffix
 * repeats.
 */
namespace Obrabex.Sdx.Server.Utilities
{
    using System.Diagnostics;
    using Obrabex.Common.Diagnostics;

    internal enum MongoSessionEvents
    {
        [TraceEventFormat(TraceEventType.Start, "[{0}]. Mongo session storage provider created. useLocks={1}, maxLockAge={2}, sessionTimeout={3}", 4)]
        MongoStart4 = 30400,
        [TraceEventFormat(TraceEventType.Warning, "[{0}]. An error occurred: [{1}]", 2)]
        MongoError2 = 30401,
        [TraceEventFormat(TraceEventType.Verbose, "[{0}]. Key=[{1}]. DBG: [{2}]", 3)]
        MongoDebug3 = 30402,
    }
}
