/*
 * Base for the operation queues. NextOperation hands out queued operation names one at a time.
 * Once the queue is empty, it returns None carrying the next queue from SwitchQueue, which builds
 * a new instance on each such call.
 */
using System.Collections.Generic;
using System.Linq;
using Optional;
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal abstract class PipelineQueue : IOperationQueue
	{
		protected readonly Queue<string> Queue = new Queue<string>();
		protected abstract IOperationQueue SwitchQueue();

		public virtual Option<string, IOperationQueue> NextOperation()
		{
			return Queue.Any() ? Option.Some<string, IOperationQueue>(Queue.Dequeue()) : Option.None<string, IOperationQueue>(SwitchQueue());
		}
	}
}
