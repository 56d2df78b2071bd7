/*
 * Declares how ExecutionContext work is run, for one context or for a collection of them under one
 * cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Libraries.ServiceConnections.Executors
{
    public interface IServiceExecutor<T1, T2>
    {
        Task ExecuteAsync(ExecutionContext<T1, T2> request, CancellationToken token);
        Task ExecuteAsync(IEnumerable<ExecutionContext<T1, T2>> requests, CancellationToken token);
    }
}
