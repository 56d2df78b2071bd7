using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Factories;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    internal static class RbpServiceExtensions
    {
        /// <summary>Puts an ingestion batch through the RBP client that RbpServiceFactory configured for the service.</summary>
        public static Task<PutMessageResponse> PutMessageResponse(this IRbpService rbpService, PutMessageInformation[] messages) =>
            RbpServiceFactory.RbpClient.ExecuteAsAsync<PutMessageResponse>(null, f => f.PutMessage(messages));
    }
}
