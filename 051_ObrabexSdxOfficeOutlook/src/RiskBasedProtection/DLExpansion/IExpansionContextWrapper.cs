/*
 * Applies DEM selection parameters to get expansion results, takes captures and keywords, updates
 * an outgoing opinion request and processes the opinion response.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion
{
    public interface IExpansionContextWrapper
    {
        Sdx.ClientServer.CSLib.Rbp.ExpansionResults Apply(Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.DEMSelectionParameters demSelectionParameters);
        void ProcessOpinion(Sdx.Rbp.Client.Models.GetOpinionResponse getOpinionResponse);
        void SetCaptures(Sdx.ClientServer.CSLib.Rbp.CapturesAndKeywords capturesAndKeywords);
        void UpdateRequest(Sdx.Rbp.Client.Models.GetOpinionRequest getOpinionRequest);
    }
}
