using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	/// <summary>
	/// Same finishing steps as the local queue, but the message is cleared after the switch header
	/// is created.
	/// </summary>
	internal class FinalizeSendQueue : PipelineQueue
	{
		public FinalizeSendQueue()
		{
			Queue.Enqueue(nameof(Operations.CreatePackagePipelineOperation));
			Queue.Enqueue(nameof(Operations.CreateDemTextPipelineOperation));
			Queue.Enqueue(nameof(Operations.EmailBodyPipelineOperation));
			Queue.Enqueue(nameof(Operations.AddMapiTagsPipelineOperation));
			Queue.Enqueue(nameof(Operations.ForceRecipientExpansionPipelineOperation));
			Queue.Enqueue(nameof(Operations.RemoveAllAttachmentsPipelineOperation));
			Queue.Enqueue(nameof(Operations.ConfigureEncryptedSwitchMessagePipelineOperation));
			Queue.Enqueue(nameof(Operations.ApplyDemTextParametersPipelineOperation));
			Queue.Enqueue(nameof(Operations.AttachSwitchFilePipelineOperation));
			Queue.Enqueue(nameof(Operations.MailCategoriesPipelineOperation));

			Queue.Enqueue(nameof(Operations.ClientProcessedPipelineOperation));
			Queue.Enqueue(nameof(Operations.CreateSwitchHeaderPipelineOperation));
			// Runs after the switch header is created, which is the reverse of the order in
			// AttachSwitchPackageLocallyQueue.
			Queue.Enqueue(nameof(Operations.ClearSwitchMessagePipelineOperation));
			Queue.Enqueue(nameof(Operations.SaveEmailPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
