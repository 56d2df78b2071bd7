/*
 * Callback the policy store uses to report synchronisation failures to a listener.
 */
namespace Obrabex.Libraries.Policies.Contracts
{
    using Obrabex.Libraries.Policies.Models;

    public interface IPolicyResult
    {
        void SynchronizeFailure(PolicyFailureModel failResult);
    }
}
