/*
 * A queue that marks a successful end. NextOperation never yields an operation name and returns
 * the queue itself as the None value. The orchestrator matches that value and puts ActiveDemInfo
 * under the key DemInfo into a SuccessResult.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Optional;
using Optional.Collections;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public sealed class CompleteQueue : PipelineQueue
    {
        public ActiveDEMInfo ActiveDemInfo { get; set; }
        public CompleteQueue() { }
        public CompleteQueue(ActiveDEMInfo activeDemInfo)
        {
            ActiveDemInfo = activeDemInfo;
        }
        public override Option<string, IOperationQueue> NextOperation()
        {
            return Option.None<string, IOperationQueue>(this);
        }

        protected override IOperationQueue SwitchQueue()
        {
            return this;
        }
    }
}
