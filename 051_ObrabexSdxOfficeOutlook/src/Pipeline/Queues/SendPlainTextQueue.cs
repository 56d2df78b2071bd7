/*
 * Sends without attaching a switch file. It replaces the local backing file, creates the package
 * and DEM text, and applies DEM text parameters to the subject. It then sets categories, clears
 * the switch message, marks client processing, writes the switch header and saves, ending in a
 * CompleteQueue.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal sealed class SendPlainTextQueue : PipelineQueue
	{
		public SendPlainTextQueue()
		{
			Queue.Enqueue(nameof(Operations.PostDlp.ReplaceLocalBackingFilePipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.CreatePackagePipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.CreateDemTextPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.ApplyDemTextParametersSubjectPipelineOperation));
			Queue.Enqueue(nameof(Operations.MailCategoriesPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.ClearSwitchMessagePipelineOperation));

			Queue.Enqueue(nameof(Operations.ClientProcessedPipelineOperation));
			Queue.Enqueue(nameof(Operations.CreateSwitchHeaderPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.SaveEmailPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
