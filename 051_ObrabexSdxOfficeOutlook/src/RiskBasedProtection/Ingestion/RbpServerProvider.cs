/*
 * Sends ingested mails to the risk-based protection service as a single batch built with policy
 * settings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obrabex.Libraries.IngestionLibrary.Contract;
using Obrabex.Libraries.IngestionLibrary.Models;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    internal sealed class RbpServerProvider : IRbpServer
    {
        private readonly IRbpService _rbpService;
        private readonly IPolicyProvider _policyProvider;

        public RbpServerProvider(IRbpService rbpService, IPolicyProvider policyProvider)
        {
            _rbpService = rbpService;
            _policyProvider = policyProvider;
        }

        public async Task<bool> SendRbpMessage(IEnumerable<IngestedMail> ingestedMailItems)
        {
            var message = PutMessageBatchBuilder.CreateFrom(ingestedMailItems, _policyProvider).Build();
            // A null response counts as failure; exceptions from the service are not caught here
            // and reach the caller.
            return await _rbpService.PutMessageResponse(message) != null;
        }
    }
}
