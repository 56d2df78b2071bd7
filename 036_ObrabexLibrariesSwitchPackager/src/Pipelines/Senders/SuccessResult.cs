/*
 * Carries the built PipelineResult as the success side of the outcome Option used by the
 * orchestrator and executor.
 */
using Obrabex.Libraries.SwitchPackager.Completors;

namespace Obrabex.Libraries.SwitchPackager.Pipelines.Senders
{
    public sealed class SuccessResult
    {
        public PipelineResult PipelineResult { get; }

        public SuccessResult(PipelineResult pipelineResult)
        {
            PipelineResult = pipelineResult;
        }
    }

}
