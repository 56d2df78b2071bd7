/*
 * Builds RBP clients against the audit service location. It relies on the base factory's caching
 * and adds the rule for rebuilding a client. A new client is needed when none exists, when the
 * audit host in the policy changes, or when the user id changes. Each decision is traced as either
 * should-create or should-not-create.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Rbp;

internal sealed class RbpAuditClientFactory : RbpClientFactory
{
    private readonly ITraceSource<ConnectionEventIds> _tracer;
    public RbpAuditClientFactory(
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
        // Compares the incoming values with those stored at the last build. Example: stored user
        // "u1" and incoming "u2" gives true. If both policies are null, both hosts are null and
        // compare equal, so that part alone does not force a rebuild.
        var result = RbpClient is null  
                     || threatProtection?.RbpAuditServiceLocation?.IdnHost != ThreatProtection?.RbpAuditServiceLocation?.IdnHost
                     || userAccountInfo?.UserId != UserAccountInfo?.UserId;

        _tracer.Trace(result ? ConnectionEventIds.CreateNewRbpAuditClientShouldCreate : ConnectionEventIds.CreateNewRbpAuditClientShouldNotCreate);

        return result;
    }

    protected override RbpClient CreateClient() =>
        new(ThreatProtection?.RbpAuditServiceLocation, ThreatProtection?.RbpAuditServiceName, GetTicket, TokenCache);

    /// <summary>
    /// Adapts the client's three-string ticket callback to the synchronous ticket call, which needs
    /// only the nonce and service name. The middle argument is ignored.
    /// </summary>
    private byte[] GetTicket(string nonce, string _, string serviceName) => RequireTicket.GetTicket(nonce, serviceName);
}
