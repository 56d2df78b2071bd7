/*
 * Picked by PerformDemRulesQueue for SendOnly. It creates the package info, updates the body, adds
 * MAPI tags and replaces the backing file. It then marks client processing, writes the switch
 * header, clears the switch message, sets categories and saves, ending in a CompleteQueue.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal sealed class UpdateBodyAndSendToGatewayQueue : PipelineQueue
	{
		public UpdateBodyAndSendToGatewayQueue()
		{
			Queue.Enqueue(nameof(Operations.CreatePackageInfoPipelineOperation));
			Queue.Enqueue(nameof(Operations.UpdateBodyPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.AddMapiTagsPipelineOperation));
			Queue.Enqueue(nameof(Operations.ReplaceBackingFilePipelineOperation));

			Queue.Enqueue(nameof(Operations.ClientProcessedPipelineOperation));
			Queue.Enqueue(nameof(Operations.CreateSwitchHeaderPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.ClearSwitchMessagePipelineOperation));
			Queue.Enqueue(nameof(Operations.MailCategoriesPipelineOperation));

			Queue.Enqueue(nameof(Operations.PostDlp.SaveEmailPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
