/*
 * Queues the add-attachment operation and then score calculation, and finishes with a
 * CompleteQueue once both have been handed out.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal sealed class AddAttachmentQueue : PipelineQueue
	{
		public AddAttachmentQueue()
		{
			Queue.Enqueue(nameof(Operations.PreDlp.AddAttachmentPipelineOperation));
			Queue.Enqueue(nameof(Operations.ScoreCalculationPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
