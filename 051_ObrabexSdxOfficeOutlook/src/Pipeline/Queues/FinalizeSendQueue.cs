/*
 * Carries on the send after AttachSwitchPackageQueue. It creates the package and DEM text, then
 * handles the body, MAPI tags and recipient expansion. It removes all attachments, sets up
 * encryption, applies DEM text parameters and attaches the switch file. Categories, the processed
 * marker, the header, clearing and save follow, ending in a CompleteQueue.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal class FinalizeSendQueue : PipelineQueue
	{
		public FinalizeSendQueue()
		{
			Queue.Enqueue(nameof(Operations.PostDlp.CreatePackagePipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.CreateDemTextPipelineOperation));
			Queue.Enqueue(nameof(Operations.EmailBodyPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.AddMapiTagsPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.ForceRecipientExpansionPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.RemoveAllAttachmentsPipelineOperation));
			Queue.Enqueue(nameof(Operations.ConfigureEncryptedSwitchMessagePipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.ApplyDemTextParametersPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.AttachSwitchFilePipelineOperation));
			Queue.Enqueue(nameof(Operations.MailCategoriesPipelineOperation));

			Queue.Enqueue(nameof(Operations.ClientProcessedPipelineOperation));
			Queue.Enqueue(nameof(Operations.CreateSwitchHeaderPipelineOperation));
			// Here ClearSwitchMessage comes after CreateSwitchHeader, whereas
			// AttachSwitchPackageLocallyQueue clears before the marker and header.
			Queue.Enqueue(nameof(Operations.PostDlp.ClearSwitchMessagePipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.SaveEmailPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
