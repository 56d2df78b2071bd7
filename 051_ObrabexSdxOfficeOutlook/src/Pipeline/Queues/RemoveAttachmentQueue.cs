/*
 * Runs the single remove-attachment operation and then finishes with a CompleteQueue.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal sealed class RemoveAttachmentQueue : PipelineQueue
	{
		public RemoveAttachmentQueue()
		{
			Queue.Enqueue(nameof(Operations.PreDlp.RemoveAttachmentPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
