/*
 * Describes the trace source for this library, tying the ConnectionEventIds event type to the
 * source name used for its logging.
 */
using System;
using Obrabex.Libraries.Diagnostics.Contracts;

namespace Obrabex.Libraries.ServiceConnections.Logging;

public sealed class ServiceConnectionsTraceLogging : DoLogging
{
    public override Type OfType { get; } = typeof(ConnectionEventIds);
    public override string SourceName { get; } = "Obrabex.Libraries.ServiceConnections";
}
