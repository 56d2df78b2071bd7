/*
 * Builds the composed message from the mail item wrapper and adds it to the pipeline context,
 * passing the DEM policy's RequiresExpandedDistributionLists result to ComposedMessage.
 */
using System;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Enricher
{
	internal class ProvideMailItemEnricher : IPipelineEnricher
	{
		private readonly IRequirePolicyInformation _requirePolicyInformation;

		public ProvideMailItemEnricher(IRequirePolicyInformation requirePolicyInformation)
		{
			_requirePolicyInformation = requirePolicyInformation;
		}

		public void Enrich(IPipelineContext pipelineContext)
		{
			var itemWrapper = pipelineContext.WrapperFromContext(Name);

			try
			{
				// The policy lookup is inside the try as well, so a failure reading DemPolicy is
				// wrapped in the same PipelineOperationException as a failure building the
				// message.
				pipelineContext.Add(itemWrapper.ComposedMessage(_requirePolicyInformation.DemPolicy.RequiresExpandedDistributionLists()));
			}
			catch (Exception e)
			{
				throw new PipelineOperationException(Name, "Unable to add the email to the pipeline context", e);
			}
		}

		public string Name => nameof(ProvideMailItemEnricher);
	}
}
