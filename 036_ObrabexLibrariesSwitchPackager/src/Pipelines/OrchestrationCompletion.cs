/*
 * Holds the final outcome of an orchestration as one Option value. A SuccessResult is stored as
 * Some and a CancelResult as None, so callers match once to tell success from cancellation.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Optional;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public sealed class OrchestrationCompletion
    {
        public OrchestrationCompletion(CancelResult cancelResult)
        {
            Result = Option.None<SuccessResult, CancelResult>(cancelResult);
        }

        public OrchestrationCompletion(SuccessResult successResult)
        {
            Result = Option.Some<SuccessResult, CancelResult>(successResult);
        }

        public Option<SuccessResult, CancelResult> Result { get; }
    }
}
