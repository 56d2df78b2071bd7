/*
 * Holds a request of type T1 and the callbacks for its outcome. Each callback starts as a no-op,
 * so callers only set the ones they need.
 */
using System;

namespace Obrabex.Libraries.ServiceConnections.Interactions;

public abstract class InteractionRequest<T1, T2>
{

    protected InteractionRequest(T1 request)
    {
        Request = request;
    }

    public T1 Request { get; }

    public Action<T2> OnSuccess { get; set; } = _ => { };
    public Action<Exception> OnException { get; set; } = _ => { };
    public Action<Exception> OnRetry { get; set; } = _ => { };
    
}
