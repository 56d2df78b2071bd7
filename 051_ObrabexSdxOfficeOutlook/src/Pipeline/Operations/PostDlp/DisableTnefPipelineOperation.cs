using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    /// <summary>
    /// Turns off TNEF (winmail.dat) for the item, so the gateway receives plain MIME.
    /// </summary>
    internal class DisableTnefPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            pipelineContext.WrapperFromContext(Name).UnderlyingWrapper.SetUseTnef(false);
        }

        public override string Name => "DisableTnefPipelineOperation";
    }
}
