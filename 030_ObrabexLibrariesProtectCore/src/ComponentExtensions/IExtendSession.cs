/*
 * Extension point that takes a session and returns a session to use.
 */
using Obrabex.Libraries.SessionManagement;

namespace Obrabex.Libraries.ProtectCore.ComponentExtensions
{
    public interface IExtendSession
    {
        IEsiSession ExtendedSession(IEsiSession session);
    }
}
