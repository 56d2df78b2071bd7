/*
 * Carries a prompt's outcome: the DEM the user settled on, or none together with which further
 * prompt is needed.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    /// <summary>Outcome of a user prompt: the chosen DEM, or a request for another prompt.</summary>
    internal sealed class InteractionResult
    {
        /// <summary>
        /// None means no follow-up; SecurityLevel asks for the security level prompt next.
        /// </summary>
        public enum AlternativeInteraction
        {
            None,
            SecurityLevel
        }

        /// <summary>
        /// Leaving out the second argument gives None, so new InteractionResult(null) means no DEM
        /// and no follow-up.
        /// </summary>
        public InteractionResult(DemInfo demInfo, AlternativeInteraction requiresAlternativeInteraction = AlternativeInteraction.None)
        {
            DemInfo = demInfo;
            RequiresAlternativeInteraction = requiresAlternativeInteraction;
        }

        public DemInfo DemInfo { get; }

        public AlternativeInteraction RequiresAlternativeInteraction { get; }
    }
}
