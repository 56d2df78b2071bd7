/*
 * Hands the OutlookLargeFileTask built earlier in the pipeline to the session's task collection.
 * It then finishes the pipeline with a discard result.
 */
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class LftSendOperation : PipelineOperation
    {
        private readonly IEsiSession _session;

        public LftSendOperation(IEsiSession session)
        {
            _session = session;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var task = pipelineContext.Resolve<OutlookLargeFileTask>();

            _session.Tasks().Add(task);

            // The discard is issued only after the task has been added. If Add throws, no finisher
            // result is set here.
            pipelineContext.Finisher.Discard(Name).OperationComplete();
        }

        public override string Name => "LftSendOperation";
    }
}
