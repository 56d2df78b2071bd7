/*
 * Puts a MessageSizeCalculator, built from the gateway settings and the mail item wrapper, into
 * the pipeline context. GatewayQueue resolves it to choose between SendToGatewayQueue and
 * PerformDemRulesQueue.
 */
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Calculators;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Enricher
{
	internal class MessageSizeCalculatorEnricher : IPipelineEnricher
	{
		private readonly IGatewaySettings _gatewaySettings;

		public MessageSizeCalculatorEnricher(IGatewaySettings gatewaySettings)
		{
			_gatewaySettings = gatewaySettings;
		}

		public void Enrich(IPipelineContext pipelineContext)
		{
			var itemWrapper = pipelineContext.WrapperFromContext(Name);

			try
			{
				// The argument order here, settings then wrapper, is the reverse of the order
				// MailSizeVerifier's constructor takes.
				pipelineContext.Add(new MessageSizeCalculator(_gatewaySettings, itemWrapper));
			}
			catch (System.Exception e)
			{
				throw new PipelineOperationException(Name, "Unable to add the message size calculator to the pipeline context", e);
			}
		}

		public string Name => nameof(MessageSizeCalculatorEnricher);
	}
}
