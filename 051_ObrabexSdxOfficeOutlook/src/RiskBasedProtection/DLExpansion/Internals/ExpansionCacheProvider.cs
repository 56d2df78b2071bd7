/*
 * Hands out the shared expansion cache and refreshes its settings from the threat protection
 * policy on every request while the ESI session is both connected and signed in. When the session
 * is offline, signed out or has no policy, the cache comes back with whatever settings it last
 * received.
 */
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals
{
    internal sealed class ExpansionCacheProvider : IExpansionCacheProvider
    {
        private readonly IExpansionCacheInitialiser _expansionCacheInitialiser;
        private readonly IEsiSession _esiSession;

        public ExpansionCacheProvider(IExpansionCacheInitialiser expansionCacheInitialiser, IEsiSession esiSession)
        {
            _expansionCacheInitialiser = expansionCacheInitialiser;
            _esiSession = esiSession;
        }

        public IExpansionCacheWrapper GetExpansionCache()
        {
            // The cache is fetched before the session check, so the first call loads it from disk
            // even when the session is offline.
            IExpansionCacheWrapper expansionCache = _expansionCacheInitialiser.GetExistingOrInitialiseNew();
            if (_esiSession.SessionStatus().IsConnected && _esiSession.SessionStatus().IsSignedIn)
            {
                ThreatProtection threatProtectionPolicy = _esiSession.Policies().GetThreatProtectionPolicy();
                if (threatProtectionPolicy != null)
                {
                    expansionCache.ApplySettingsFromPolicy(threatProtectionPolicy);
                }
            }
            return expansionCache;
        }
    }
}
