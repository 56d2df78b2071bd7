/*
 * Declares a single-method contract that builds an ActiveDEMInfo value from the
 * DEMSelectionParameters it is given.
 */
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    public interface IDEMPolicy_Debugging
    {
        ActiveDEMInfo CreateActiveDEMInfo(DEMSelectionParameters conditions);
    }
}
