using System;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Common.RestClient;

namespace Obrabex.Libraries.ServiceConnections.Rbp
{
    /// <summary>
    ///     Represents an RBP client capable of communicating with the RBP server.
    /// </summary>
    public interface IRbpServiceClient
    {
        /// <summary>
        ///     Executes a request against the RBP server.
        /// </summary>
        /// <typeparam name="TResponse">The expected result from the operation.</typeparam>
        /// <param name="requestGenerator">A function which returns the request to execute.</param>
        /// <param name="cancellationToken">The operation cancellation token.</param>
        /// <returns>The requested operations result.</returns>
        Task<TResponse> ExecuteAsync<TResponse>(Func<RbpRequestFactory, RestRequest<TResponse, IRbpRequest>> requestGenerator, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Gets the Base address for the Rbp client.
        /// </summary>
        string BaseAddress { get; }
    }
}
