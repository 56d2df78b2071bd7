/*
 * Writes a single trace record that holds the message's size figures, computed by
 * AttachmentProperties from the wrapper. The record also includes the gateway minimum size and the
 * force-gateway settings.
 */
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp
{
    internal class LogMessageSizesPipelineOperation : PipelineOperation
    {
        private readonly IGatewaySettings _gatwaySettings;

        public LogMessageSizesPipelineOperation(IGatewaySettings gatwaySettings)
        {
            _gatwaySettings = gatwaySettings;
        }
        public override void Process(IPipelineContext pipelineContext)
        {
            var msgProps = new AttachmentProperties(pipelineContext.WrapperFromContext(Name));

            // The arguments are passed by position to the ConvertingToSwitch trace code, so their
            // order decides how each value is labelled in the trace.
            pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.ConvertingToSwitch, msgProps.MessageSize,
                msgProps.AttachmentsSizeInKb, msgProps.MessageSizeTotalSizeKb, _gatwaySettings.MinimumSizeKB.Value,
                msgProps.ExchangeMaxSubmitMessageSize, _gatwaySettings.ForceGatewayMode.Value);
        }


        public override string Name => "LogMessageSizesPipelineOperation";
    }
}
