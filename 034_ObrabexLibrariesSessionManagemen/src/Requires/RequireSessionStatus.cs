/*
 * Exposes four connection and sign-in flags of one ISessionStatus object. Each flag is read from
 * that object on every access, so the values follow its current state rather than being captured
 * when the wrapper is made.
 */
using Obrabex.Libraries.SessionRequirements;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    internal sealed class RequireSessionStatus : IRequireSessionStatus
    {
        private readonly ISessionStatus _sessionStatus;

        public RequireSessionStatus(ISessionStatus sessionStatus)
        {
            _sessionStatus = sessionStatus;
        }

        public bool IsConnected => _sessionStatus.IsConnected;

        public bool IsConnecting => _sessionStatus.IsConnecting;

        public bool IsSignedIn => _sessionStatus.IsSignedIn;

        public bool IsSuspendMode => _sessionStatus.IsSuspendMode;
    }
}
