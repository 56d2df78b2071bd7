using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.ContextPart;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// The gateway does the processing: the switch header carries processed 0. CreateSwitchHeaderPipelineOperation reads it.
    /// </summary>
    internal class GatewayProcessedPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            pipelineContext.Add(new GatewayProcessedInfo(false));
        }

        public override string Name => "GatewayProcessedPipelineOperation";
    }
}
