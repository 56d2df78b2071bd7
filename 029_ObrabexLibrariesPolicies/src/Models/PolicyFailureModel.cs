/*
 * Carries the kind of policy failure passed to IPolicyResult listeners.
 */
namespace Obrabex.Libraries.Policies.Models
{
    public class PolicyFailureModel
    {
        public PolicyFailureModel(PolicyFailureType type)
        {
            Type = type;
        }

        public PolicyFailureType Type { get; }
    }
}
