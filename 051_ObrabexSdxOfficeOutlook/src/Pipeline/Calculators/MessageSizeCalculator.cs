/*
 * Tells whether an item, counting its own size plus that of its backing-file attachments, falls
 * below the gateway's minimum size in KB.
 */
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Calculators
{
    internal class MessageSizeCalculator
    {
        private readonly IGatewaySettings _gatewaySettings;
        private readonly ISdxItemWrapperAbstraction _wrapper;

        public MessageSizeCalculator(
            IGatewaySettings gatewaySettings,
            ISdxItemWrapperAbstraction wrapper)
        {
            _gatewaySettings = gatewaySettings;
            _wrapper = wrapper;
        }

        public bool MessageSizeIsValidForGatewaySend()
        {
            // The test is strictly below: 3072 KB of backing files plus a 1024 KB item is 4096 KB,
            // which passes a 5120 KB minimum but fails a 4096 KB one.
            return (_wrapper.AttachmentsViewModel.Attachments.Where(a => a.IsBackingFile()).Sum(a => a.Size) + _wrapper.Size) / 1024 < _gatewaySettings.MinimumSizeKB.Value;
        }
    }
}
