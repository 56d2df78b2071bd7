/*
 * Lists the full local path for wrapping a mail in a switch package: body update, removal of
 * normal attachments, package and DEM text creation, encryption setup, attaching the switch file,
 * then the processed marker, header and save, ending in a CompleteQueue.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal sealed class AttachSwitchPackageLocallyQueue : PipelineQueue
	{
		public AttachSwitchPackageLocallyQueue()
		{
			Queue.Enqueue(nameof(Operations.UpdateBodyPipelineOperation));
			// These are the same steps as AttachSwitchPackageQueue followed by FinalizeSendQueue,
			// except that here ClearSwitchMessage runs before ClientProcessed and
			// CreateSwitchHeader, not after them.
			Queue.Enqueue(nameof(Operations.PostDlp.RemoveAllNormalAttachmentsPipelineOperation));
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
			Queue.Enqueue(nameof(Operations.PostDlp.ClearSwitchMessagePipelineOperation));

			Queue.Enqueue(nameof(Operations.ClientProcessedPipelineOperation));
			Queue.Enqueue(nameof(Operations.CreateSwitchHeaderPipelineOperation));

			// Saving is the last step, so the stored email includes every change made above.
			Queue.Enqueue(nameof(Operations.PostDlp.SaveEmailPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
