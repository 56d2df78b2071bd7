/*
 * Reuses the gateway switch header step and changes only the processed value, which it takes from
 * the GatewayProcessedInfo that an earlier step put in the pipeline context, so one of those steps
 * must run before this one.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.ContextPart;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// Writes the same switch header as the gateway step, with the processed flag set earlier by
    /// ClientProcessed/GatewayProcessedPipelineOperation.
    /// </summary>
    internal class CreateSwitchHeaderPipelineOperation : CreateSwitchHeaderForGatewayPipelineOperation
    {
        public CreateSwitchHeaderPipelineOperation(IRequireUserAccountInfo userAccountInfo, IEmailSendSettings emailSendSettings)
            : base(userAccountInfo, emailSendSettings)
        {
        }

        /// <summary>
        /// The value comes from whichever processed step ran earlier in this pipeline, not from
        /// this class.
        /// </summary>
        protected override int Processed(IPipelineContext pipelineContext) => pipelineContext.Resolve<GatewayProcessedInfo>().Processed;

        public override string Name => "CreateSwitchHeaderPipelineOperation";
    }
}
