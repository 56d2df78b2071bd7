using Obrabex.Libraries.SwitchPackager.Pipelines;


namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	/// <summary>
	/// Large file transfer: prepares the upload, builds the body with the download link, uploads,
	/// then sends.
	/// </summary>
	internal class LftQueue : PipelineQueue
	{
		public LftQueue()
		{
			Queue.Enqueue(nameof(Operations.PrepareServerUploadOperation));
			Queue.Enqueue(nameof(Operations.CreateMessageBodyOperation));
			// The download URL must be set before the upload and send steps run.
			Queue.Enqueue(nameof(Operations.SetDownloadUrlOperation));
			Queue.Enqueue(nameof(Operations.UploadEmailTaskOperation));
			Queue.Enqueue(nameof(Operations.CreateOutlookLargeFileTaskOperation));
			Queue.Enqueue(nameof(Operations.LftAddInlineAttachmentsOperation));
			Queue.Enqueue(nameof(Operations.LftSendOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			return new CompleteQueue();
		}
	}
}
