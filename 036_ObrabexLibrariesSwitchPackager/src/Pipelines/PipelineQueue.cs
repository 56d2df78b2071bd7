/*
 * Base queue of operation names. NextOperation returns the next dequeued name as Some, and once
 * the queue is empty it returns None carrying the queue that SwitchQueue picks, which is how
 * queues chain.
 */
using Optional;
using Optional.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public abstract class PipelineQueue : IOperationQueue
    {
        private readonly Queue<string> Queue = new Queue<string>();

        protected abstract IOperationQueue SwitchQueue();

        public virtual Option<string, IOperationQueue> NextOperation()
        {
            if (Queue.Any())
            {
                return Option.Some<string, IOperationQueue>(Queue.Dequeue());
            }

            return Option.None<string, IOperationQueue>(SwitchQueue());
        }
    }
}
