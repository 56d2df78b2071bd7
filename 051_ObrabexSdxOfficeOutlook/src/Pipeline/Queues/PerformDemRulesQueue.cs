/*
 * Adds missing attachments, builds the expansion context, performs Dlp, persists the expansion
 * cache and classifies the email. It then chooses the next queue from the DemInfo and the forced
 * gateway mode.
 */
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;


namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal class PerformDemRulesQueue : PipelineQueue
	{
		private readonly IProvidePipelineData _dataProvider;
		private readonly IGatewaySettings _gatewaySettings;

		public PerformDemRulesQueue(IProvidePipelineData dataProvider, IGatewaySettings gatewaySettings)
		{
			_dataProvider = dataProvider;
			_gatewaySettings = gatewaySettings;

			Queue.Enqueue(nameof(Operations.PreDlp.AddMissingAttachmentsPipelineOperation));
			Queue.Enqueue(nameof(Operations.PreDlp.CreateExpansionContextPipelineOperation));
			Queue.Enqueue(nameof(Operations.DlpOperations.PerformDlpPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.PersistExpansionCachePipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.EmailClassificationPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			// The checks run in order and the first match wins. SendOnly overrides any gateway
			// mode, AllEmail then takes every other type, and SecureMailOnly applies only to
			// WithAttachment or Standard. For example, SecureMailOnly with LargeFileTransfer
			// matches none of them and falls through to PrepareEmailForSendQueue.
			var demInfo = _dataProvider.Resolve<DemInfo>();


			if (demInfo.Mechanism.Type == DEMType.SendOnly)
			{
				return new UpdateBodyAndSendToGatewayQueue();
			}
			if ((GatewayMode)_gatewaySettings.ForceGatewayMode.Value == GatewayMode.AllEmail)
			{
				return new InstructGatewayQueue();
			}
			if ((GatewayMode)_gatewaySettings.ForceGatewayMode.Value == GatewayMode.SecureMailOnly &&
				(demInfo.Mechanism.Type == DEMType.WithAttachment || demInfo.Mechanism.Type == DEMType.Standard))
			{
				return new InstructGatewayQueue();
			}


			return new PrepareEmailForSendQueue(_dataProvider);
		}
	}
}
