/*
 * Castle DynamicProxy interceptor that inspects calls made on an OpinionServiceConnector target
 * before letting them run. It looks at every argument, whether a single opinion interaction or an
 * enumerable of them, and for each recipient with an empty email it writes a trace event. It never
 * blocks or changes a call.
 */
using System.Collections;
using System.Collections.Generic;
using Castle.DynamicProxy;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Connectors;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Interceptors;

public sealed class OpinionConnectorValidator : IInterceptor
{
    private readonly ITraceSource<ConnectionEventIds> _tracer;
    public OpinionConnectorValidator(ITraceSource<ConnectionEventIds> tracer)
    {
        _tracer = tracer;
    }

    public void Intercept(IInvocation invocation)
    {
        // Only calls on an OpinionServiceConnector target are inspected. Every other call goes
        // straight to Proceed.
        if (invocation.TargetType == typeof(OpinionServiceConnector) && invocation.Arguments is not null)
        {
            foreach (var argument in invocation.Arguments)
            {
                if (argument is InteractionRequest<GetOpinionRequest, GetOpinionResponse> request)
                {
                    CheckRecipients(request.Request.Recipients);
                }
                else if (argument is IEnumerable<InteractionRequest<GetOpinionRequest, GetOpinionResponse>> collection)
                {
                    foreach (var cycledRequest in collection)
                    {
                        CheckRecipients(cycledRequest.Request.Recipients);
                    }
                }
            }
        }

        // Runs on every path, so a missing recipient email only produces a trace and the call
        // still goes ahead.
        invocation.Proceed();
    }

    private void CheckRecipients(ICollection<Recipient> recipients)
    {
        foreach (var recipient in recipients)
        {
            // A null or empty email counts as missing, and the recipient's Display value is logged
            // instead.
            if (string.IsNullOrEmpty(recipient.Email))
            {
                _tracer.Trace(ConnectionEventIds.OpinionRecipientNoSmtp, recipient.Display);
            }
        }
    }
}
