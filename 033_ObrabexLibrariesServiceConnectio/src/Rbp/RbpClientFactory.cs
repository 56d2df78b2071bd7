/*
 * Base factory that hands out one cached, wrapped RBP client and rebuilds it only when a subclass
 * decides it must. Create reads the current policy and user, then, under a lock, either returns
 * the cached client or records the new state, clears the token cache and builds a new client.
 * Subclasses supply the rebuild rule and the raw client construction, and both read the protected
 * state fields.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Rbp;

internal abstract class RbpClientFactory : IRbpClientFactory
{
    /// <summary>
    /// Serializes the check, the state update and the client swap, so concurrent callers cannot
    /// build two clients or see half-updated state.
    /// </summary>
    private readonly object _clientCreation = new();

    protected readonly IRbpTokenCache TokenCache;
    protected readonly IRequireTicket RequireTicket;
    protected readonly IRequireThreatProtectionPolicy RequireThreatProtectionPolicy;
    protected readonly IRequireUserAccountInfo RequireUserAccountInfo;

    /// <summary>
    /// RbpClient, ThreatProtection and UserAccountInfo hold the client and the inputs it was built
    /// from. ShouldCreateNewClient compares against the last two, and CreateClient reads
    /// ThreatProtection.
    /// </summary>
    protected IRbpServiceClient RbpClient;
    protected ThreatProtection ThreatProtection;
    protected UserAccountInfo UserAccountInfo;

    protected RbpClientFactory(IRbpTokenCache tokenCache, IRequireTicket requireTicket, IRequireThreatProtectionPolicy requireThreatProtectionPolicy,  IRequireUserAccountInfo requireUserAccountInfo)
    {
        TokenCache = tokenCache;
        RequireTicket = requireTicket;
        RequireThreatProtectionPolicy = requireThreatProtectionPolicy;
        RequireUserAccountInfo = requireUserAccountInfo;
    }

    public IRbpServiceClient Create()
    {
        // The policy and user are fetched before the lock is taken, so the provider calls are made
        // outside the critical section.
        var currentThreatProtectionPolicy = RequireThreatProtectionPolicy.ProvideThreatProtection();
        var currentUserInfo = RequireUserAccountInfo.UserAccountInfo;

        lock (_clientCreation)
        {
            if (!ShouldCreateNewClient(currentThreatProtectionPolicy, currentUserInfo))
            {
                return RbpClient;
            }

            // The state has to be stored before CreateClient runs, because CreateClient reads
            // ThreatProtection to get the service location and name.
            ThreatProtection = currentThreatProtectionPolicy;
            UserAccountInfo = currentUserInfo;

            // Tokens cached for the previous user or host are dropped so the new client does not
            // reuse them. This only happens when the cache supports clearing.
            if (TokenCache is IClearableCache clearableCache)
            {
                clearableCache.ClearCache();
            }

            var clearRbpClient = CreateClient();
            clearRbpClient.SetUserAgent(RbpSoftwareType.MJML_SDK, AuthServerProfile.ClientVersion);
            // Sets a CSLibCustomProxy built with two null arguments as the raw client's proxy
            // before the client is wrapped.
            clearRbpClient.Proxy = new CSLibCustomProxy(null, null);
            RbpClient = new RbpServiceClient(clearRbpClient);
        }
        
        return RbpClient;
    }

    protected abstract bool ShouldCreateNewClient(ThreatProtection threatProtection, UserAccountInfo userAccountInfo);
    protected abstract RbpClient CreateClient();
}
