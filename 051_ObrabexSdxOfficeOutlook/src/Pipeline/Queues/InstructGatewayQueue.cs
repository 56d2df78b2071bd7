/*
 * Prepares the mail for the gateway instead of wrapping it locally: MAPI tags, backing file
 * replacement, categories, the gateway-processed marker and the switch header, then a
 * CompleteQueue. PerformDemRulesQueue picks this queue in the gateway modes.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal sealed class InstructGatewayQueue : PipelineQueue
	{
		public InstructGatewayQueue()
		{
			Queue.Enqueue(nameof(Operations.PostDlp.AddMapiTagsPipelineOperation));
			Queue.Enqueue(nameof(Operations.ReplaceBackingFilePipelineOperation));
			Queue.Enqueue(nameof(Operations.MailCategoriesPipelineOperation));

			Queue.Enqueue(nameof(Operations.GatewayProcessedPipelineOperation));
			Queue.Enqueue(nameof(Operations.CreateSwitchHeaderPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
