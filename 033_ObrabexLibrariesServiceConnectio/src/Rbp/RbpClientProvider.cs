/*
 * Turns the factory's client creation into an Option. A successful Create returns Some with the
 * client. Any exception is traced with its message and returned as None carrying the exception, so
 * callers branch on the result instead of catching.
 */
using System;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Logging;
using Optional;

namespace Obrabex.Libraries.ServiceConnections.Rbp;

internal sealed class RbpClientProvider : IRbpClientProvider
{
    private readonly IRbpClientFactory _rbpClientFactory;
    private readonly ITraceSource<ConnectionEventIds> _tracer;

    public RbpClientProvider(IRbpClientFactory rbpClientFactory, ITraceSource<ConnectionEventIds> tracer)
    {
        _rbpClientFactory = rbpClientFactory;
        _tracer = tracer;
    }
    public Option<IRbpServiceClient, Exception> ProvideRbpClient()
    {
        try
        {
            _tracer.Trace(ConnectionEventIds.CreateRbpClient);
            return Option.Some<IRbpServiceClient, Exception>(_rbpClientFactory.Create());
        }
        catch (Exception e)
        {
            _tracer.Trace(ConnectionEventIds.CreateRbpClientException, e.Message);
            return Option.None<IRbpServiceClient, Exception>(e);
        }
    }
}
