/*
 * Takes a mail whose DEM type is LargeFileTransfer through these steps in order: server upload
 * preparation, message body creation, setting the download URL, the upload, the Outlook large-file
 * task, inline attachments and the send itself. It then ends in a CompleteQueue.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;


namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal class LftQueue : PipelineQueue
	{
		public LftQueue()
		{
			Queue.Enqueue(nameof(Operations.PostDlp.PrepareServerUploadOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.CreateMessageBodyOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.SetDownloadUrlOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.UploadEmailTaskOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.CreateOutlookLargeFileTaskOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.LftAddInlineAttachmentsOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.LftSendOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
