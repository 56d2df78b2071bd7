/*
 * Copies the security label id from the active DemInfo onto the wrapper's ClassificationId, with
 * no error handling, so any failure propagates out of Process.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal sealed class EmailClassificationPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);
            var demInfo = pipelineContext.Resolve<DemInfo>();
            // The wrapper's previous classification is overwritten unconditionally.
            wrapper.ClassificationId = demInfo.ActiveDemInfo.SecurityLabelId;
        }

        public override string Name => "EmailClassificationPipelineOperation";
    }
}
