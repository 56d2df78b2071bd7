/*
 * Saves the email, confirms sending, disables TNEF and logs message sizes. It then uses the
 * MessageSizeCalculator from pipeline data to choose SendToGatewayQueue when the size is valid for
 * a gateway send, or PerformDemRulesQueue otherwise.
 */
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Calculators;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal sealed class GatewayQueue : PipelineQueue
	{
		private readonly IProvidePipelineData _dataProvider;
		private readonly IGatewaySettings _gatewaySettings;

		public GatewayQueue(IProvidePipelineData dataProvider, IGatewaySettings gatewaySettings)
		{
			_dataProvider = dataProvider;
			_gatewaySettings = gatewaySettings;

			Queue.Enqueue(nameof(Operations.PostDlp.SaveEmailPipelineOperation));
			Queue.Enqueue(nameof(Operations.PreDlp.ConfirmSendOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.DisableTnefPipelineOperation));
			Queue.Enqueue(nameof(Operations.PreDlp.LogMessageSizesPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			var messageSizeCalculator =_dataProvider.Resolve<MessageSizeCalculator>();

			// The cast gives the conditional a common type, since neither queue class converts to
			// the other. Both dependencies are passed on to PerformDemRulesQueue.
			return messageSizeCalculator.MessageSizeIsValidForGatewaySend() ? (IOperationQueue)new SendToGatewayQueue() : new PerformDemRulesQueue(_dataProvider, _gatewaySettings);

		}
	}
}
