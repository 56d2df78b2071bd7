/*
 * Reads error-suppression settings from the session's threat protection policy on every property
 * read.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireRbpSuppression : IRequireRbpSuppression
    {
        private readonly IEsiSession _esiSession;

        public RequireRbpSuppression(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }


        /// <summary>
        /// A null session, Policies() result or threat policy ends the chain with null. In that
        /// case FailedThreshold becomes 1 and AllowSuppression becomes false.
        /// </summary>
        public int FailedThreshold => _esiSession?.Policies()?.GetThreatProtectionPolicy()?.SuppressErrorsCount ?? 1;

        public bool AllowSuppression => _esiSession?.Policies()?.GetThreatProtectionPolicy()?.SuppressErrorsOn ?? false;
    }
}
