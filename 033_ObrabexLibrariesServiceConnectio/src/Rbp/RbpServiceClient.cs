/*
 * Thin adapter that exposes a REST client base as an IRbpServiceClient. It forwards request
 * execution with the caller's cancellation token and reports the base address as a string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.RestClient;
using Obrabex.Sdx.Rbp.Client;

namespace Obrabex.Libraries.ServiceConnections.Rbp;

internal sealed class RbpServiceClient : IRbpServiceClient
{
    private readonly RestClientBase<RbpRequestFactory, IRbpRequest> _rbpClient;

    public RbpServiceClient(RestClientBase<RbpRequestFactory, IRbpRequest> rbpClient)
    {
        _rbpClient = rbpClient;
    }

    public async Task<TResponse> ExecuteAsync<TResponse>(
        Func<RbpRequestFactory, RestRequest<TResponse, IRbpRequest>> requestGenerator,
        CancellationToken cancellationToken = default(CancellationToken)) =>
        await _rbpClient.ExecuteAsync(requestGenerator, cancellationToken);

    public string BaseAddress => _rbpClient.BaseAddress.ToString();
}
