using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    /// <summary>Outcome of a user prompt: the chosen DEM, or a request for another prompt.</summary>
    public sealed class InteractionResult
    {
        public enum AlternativeInteraction
        {
            None,
            SecurityLevel
        }

        public InteractionResult(ActiveDEMInfo demInfo, AlternativeInteraction requiresAlternativeInteraction = AlternativeInteraction.None)
        {
            DemInfo = demInfo;
            RequiresAlternativeInteraction = requiresAlternativeInteraction;
        }

        public ActiveDEMInfo DemInfo { get; }

        public AlternativeInteraction RequiresAlternativeInteraction { get; }
    }
}
