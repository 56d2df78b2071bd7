using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.ContextPart;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// The client has done the processing: the switch header tells the gateway the message is processed (1). CreateSwitchHeaderPipelineOperation reads it.
    /// </summary>
    internal class ClientProcessedPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            pipelineContext.Add(new GatewayProcessedInfo(true));
        }

        public override string Name => "ClientProcessedPipelineOperation";
    }
}
