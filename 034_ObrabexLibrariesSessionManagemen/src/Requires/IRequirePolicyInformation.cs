/*
 * Declares a dependency that exposes the current DEM policy as a read-only property.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequirePolicyInformation
    {
        DEMPolicy DemPolicy { get; }
    }
}
