/*
 * Turns a chain of operation queues into concrete operations. Start builds the first queue from
 * the data provider and keeps the shared result builder. NextOperation takes operation names from
 * the current queue and looks each one up by Name in the list given to WithOperations. When a
 * queue runs dry it names the next queue, and the orchestrator either moves on to it or, for
 * CompleteQueue and CompleteFailedQueue, reports a final completion.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Optional;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public class PipelineOrchestrator : IPipelineOrchestrator
    {
        private readonly IPipelineQueueFactory _factory;
        private IOperationQueue _queue;
        private PipelineResultBuilder _pipelineResultBuilder;
        private IList<IPipelineOperation> _operations = new List<IPipelineOperation>();

        public PipelineOrchestrator(IPipelineQueueFactory factory)
        {
            _factory = factory;
        }

        public PipelineOrchestrator WithOperations(IList<IPipelineOperation> operations)
        {
            _operations = operations;
            return this;
        }

        public IPipelineOrchestrator Start(IProvidePipelineData dataProvider, PipelineResultBuilder pipelineResultBuilder)
        {
            _queue = _factory.CreateQueue(dataProvider);
            _pipelineResultBuilder = pipelineResultBuilder;
            return this;
        }

        Option<IPipelineOperation, OrchestrationCompletion> IPipelineOrchestrator.NextOperation()
        {
            string operation = null;
            IOperationQueue activeQueue = null;
            // The Match sets operation when the queue yields a name, or activeQueue when it yields
            // the queue to switch to.
            _queue.NextOperation().Match((some) => {operation = some; }, (none) =>
            {
                activeQueue = none;
            });

            // Final queues are detected by type. CompleteQueue adds its ActiveDemInfo under
            // DemInfo to the shared builder and returns the built result as success.
            switch (activeQueue)
            {
                case CompleteQueue q:
                    return Option.None<IPipelineOperation, OrchestrationCompletion>(new OrchestrationCompletion(new SuccessResult(_pipelineResultBuilder.WithData("DemInfo", q.ActiveDemInfo).Build())));
                case CompleteFailedQueue q:
                    return Option.None<IPipelineOperation, OrchestrationCompletion>(new OrchestrationCompletion(new CancelResult(new Completors.ErrorDialogResult(q.TitleKey, q.DescriptionKey))));
            }

            // A next queue that is not final becomes the current queue and is asked again by
            // recursion. This walks a chain of empty queues until a name or a final queue appears.
            if (operation == null)
            {
                _queue = activeQueue;
                return ((IPipelineOrchestrator)this).NextOperation();
            }

            // Single throws if no operation, or more than one, has that Name. That
            // InvalidOperationException is a SystemException, so the executor catches it.
            return Option.Some<IPipelineOperation, OrchestrationCompletion>(_operations.Single(x => x.Name == operation));
        }
    }

}
