/*
 * Creates an IRequireUserInteraction either for given active DEM info or for security.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    internal interface IRequireUserInteractionFactory
    {
        IRequireUserInteraction Create(ActiveDEMInfo activeDemInfo);
        IRequireUserInteraction CreateSecurityUserInteraction();
    }
}
