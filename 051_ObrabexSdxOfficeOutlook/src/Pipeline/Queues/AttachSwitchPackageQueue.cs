/*
 * Runs the body update and the removal of normal attachments, then picks the next queue from the
 * DemInfo in pipeline data: LftQueue for LargeFileTransfer and FinalizeSendQueue for any other
 * mechanism type.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal sealed class AttachSwitchPackageQueue : PipelineQueue
	{
		private readonly IProvidePipelineData _dataProvider;

		public AttachSwitchPackageQueue(IProvidePipelineData dataProvider)
		{
			_dataProvider = dataProvider;

			Queue.Enqueue(nameof(Operations.UpdateBodyPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.RemoveAllNormalAttachmentsPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			// Resolved only once both operations have been handed out, so it reads the data as it
			// stands at that point.
			var demInfo = _dataProvider.Resolve<DemInfo>();
			if (demInfo.Mechanism.Type == DEMType.LargeFileTransfer)
			{
				return new LftQueue();
			}
			return new FinalizeSendQueue();
		}
	}
}
