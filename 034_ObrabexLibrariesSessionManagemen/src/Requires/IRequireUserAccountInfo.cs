/*
 * Declares a dependency that exposes the user's account information as a read-only property.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequireUserAccountInfo
    {
        UserAccountInfo UserAccountInfo { get; }
    }
}
