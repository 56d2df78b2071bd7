/*
 * Runs a user interaction for DEM selection parameters and active DEM info, tagged with a
 * correlation id, and returns its result.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    internal interface IRequireUserInteraction
    {
        InteractionResult PerformInteraction(DEMSelectionParameters demSelectionParameters, ActiveDEMInfo activeDemInfo, Guid correlationId);
    }
}
