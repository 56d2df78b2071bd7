using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    /// <summary>
    /// Saves the item, so the changes of the earlier steps are stored before it is sent.
    /// </summary>
    internal class SaveEmailPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            pipelineContext.WrapperFromContext(Name).Save();
        }

        public override string Name => "SaveEmailPipelineOperation";
    }
}
