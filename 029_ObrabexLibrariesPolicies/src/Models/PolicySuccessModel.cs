/*
 * Success counterpart to PolicyFailureModel; it carries no data.
 */
namespace Obrabex.Libraries.Policies.Models
{
    public class PolicySuccessModel
    {
        public PolicySuccessModel()
        {
        }
    }
}
