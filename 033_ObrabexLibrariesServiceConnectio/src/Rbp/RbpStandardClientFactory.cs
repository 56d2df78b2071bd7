/*
 * Builds RBP clients against the standard service location. It mirrors the audit factory but reads
 * RbpServiceLocation and RbpServiceName, and gets tickets asynchronously. A rebuild happens when
 * no client exists, when the standard host changes, or when the user id changes, and each decision
 * is traced.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Rbp;

internal sealed class RbpStandardClientFactory : RbpClientFactory
{
    private readonly ITraceSource<ConnectionEventIds> _tracer;
    public RbpStandardClientFactory(
        IRbpTokenCache tokenCache,
        IRequireTicket requireTicket,
        IRequireThreatProtectionPolicy requireThreatProtectionPolicy,
        ITraceSource<ConnectionEventIds> tracer,
        IRequireUserAccountInfo requireUserAccountInfo)
        : base(tokenCache, requireTicket, requireThreatProtectionPolicy, requireUserAccountInfo)
    {
        _tracer = tracer;
    }

    protected override bool ShouldCreateNewClient(ThreatProtection threatProtection, UserAccountInfo userAccountInfo)
    {
        // Only the standard host is compared, so a change to the audit location alone leaves this
        // client in place.
        var result = RbpClient is null
                     || threatProtection?.RbpServiceLocation?.IdnHost != ThreatProtection?.RbpServiceLocation?.IdnHost
                     || userAccountInfo?.UserId != UserAccountInfo?.UserId;

        _tracer.Trace(result ? ConnectionEventIds.CreateNewRbpClientShouldCreate : ConnectionEventIds.CreateNewRbpClientShouldNotCreate);

        return result;
    }

    protected override RbpClient CreateClient() =>
        new(ThreatProtection?.RbpServiceLocation, ThreatProtection?.RbpServiceName, GetTicket, TokenCache);

    /// <summary>
    /// Bridges the client's ticket callback to GetTicketAsync, passing the nonce, service name and
    /// cancellation token with null as the third argument. The second string is ignored.
    /// </summary>
    private async Task<byte[]> GetTicket(string nonce, string _, string serviceName, CancellationToken cancel) =>
        await RequireTicket.GetTicketAsync(nonce, serviceName, null, cancel);
}
