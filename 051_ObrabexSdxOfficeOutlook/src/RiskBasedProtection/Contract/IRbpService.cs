using Obrabex.Sdx.Rbp.Client.Models;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Models;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract
{
    /// <summary>
    /// Sends an opinion request and returns the result, and puts ingested messages.
    /// </summary>
    internal interface IRbpService
    {
        Task<OpinionResult> GetOpinionResponse(GetOpinionRequest request);

        Task<PutMessageResponse> PutMessageResponse(PutMessageInformation[] messages);
    }
}
