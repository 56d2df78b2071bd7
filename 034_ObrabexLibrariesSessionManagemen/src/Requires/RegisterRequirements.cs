/*
 * Builds the requirement objects that expose parts of one IEsiSession to callers through narrow
 * interfaces. The session given to the constructor goes to every wrapper made here, so all of them
 * read policies, services, queries and tasks from that same session. Each method makes a new
 * wrapper on every call and caches nothing, so two calls give two distinct objects over one
 * session. The session-status wrapper differs from the rest: it receives the status object rather
 * than the session.
 */
using Obrabex.Libraries.SessionRequirements;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RegisterRequirements
    {
        private readonly IEsiSession _esiSession;

        /// <summary>
        /// The session is stored without a null check, so a null session throws only when it is
        /// first dereferenced. That happens here in RequireSessionStatus, or later inside a
        /// wrapper's call. RequireRbpSuppression falls back to defaults instead.
        /// </summary>
        public RegisterRequirements(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public IRequirePolicyInformation RequiresPolicyInfo()
        {
            return new RequirePolicyInformation(_esiSession);
        }

        public IRequireTokenInformation RequiresTokenInfo()
        {
            return new RequireTokenInformation(_esiSession);
        }

        public IRequireMediaAccessInformation RequiresMediaAccessInfo()
        {
            return new RequireMediaAccessInformation(_esiSession);
        }

        public IRequirePolicyNotes RequiresPolicyNotes()
        {
            return new RequirePolicyNotes(_esiSession);
        }

        public IRequireMediaInformation RequiresMediaInformation()
        {
            return new RequireMediaInformation(_esiSession);
        }

        public IRequireSendAccessRequest RequireSendAccessRequest()
        {
            return new RequireSendAccessRequest(_esiSession);
        }

        public IRequireClassificationPolicy RequireClassificationPolicy()
        {
            return new RequireClassificationPolicy(_esiSession);
        }

        public IRequireUpdateProperties RequireUpdateProperties()
        {
            return new RequireUpdateProperties(_esiSession);
        }

        public IRequireReplyUrl RequireReplyUrl()
        {
            return new RequireReplyUrl(_esiSession);
        }

        public IRequirePackageRegistration RequirePackageRegistration()
        {
            return new RequirePackageRegistration(_esiSession);
        }

        public IRequirePackageSearch RequirePackageSearch()
        {
            return new RequirePackageSearch(_esiSession);
        }

        public IRequireThreatProtectionPolicy RequireThreatProtectionPolicy()
        {
            return new RequireThreatProtectionPolicy(_esiSession);
        }

        public IRequireUserAccountInfo RequireUserAccountInfo()
        {
            return new RequireUserAccountInfo(_esiSession);
        }

        public IRequireTicket RequireTicket()
        {
            return new RequireTicket(_esiSession);
        }

        public IRequireRbpSuppression RequireRbpSuppression()
        {
            return new RequireRbpSuppression(_esiSession);
        }

        public IRequireSettingsPolicy RequireSettingsPolicy()
        {
            return new RequireSettingsPolicy(_esiSession);
        }

        public IRequireTaskUpdate RequireTaskUpdate()
        {
            return new RequireTaskUpdate(_esiSession);
        }

        /// <summary>
        /// SessionStatus() is called once, when the wrapper is made, and the wrapper reads from the
        /// returned object afterwards. Calling this method again fetches the status object anew.
        /// </summary>
        public IRequireSessionStatus RequireSessionStatus()
        {
            return new RequireSessionStatus(_esiSession.SessionStatus());
        }
    }
}
