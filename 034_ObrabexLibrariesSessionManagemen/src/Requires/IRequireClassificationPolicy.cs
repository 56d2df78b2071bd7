using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SessionRequirements
{
    /// <summary>
    /// Contract the session layer calls to get a classification policy; implementations return null
    /// when the user is not entitled.
    /// </summary>
    public interface IRequireClassificationPolicy
    {
        /// <summary>
        /// Provides a classification policy if the user is entitled to one.
        /// </summary>
        /// <returns>The user's classification policy, if available; otherwise <c>null</c>.</returns>
        ClassificationPolicy ProvideClassificationPolicy();
    }
}
