/*
 * Takes the ComposeChangeMessage already in the pipeline context, traces its recipient count and
 * adds the flattened recipients of its content as an array.
 */
using System.Linq;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Enricher
{
	internal class ProvideFlatAddressesEnricher : IPipelineEnricher
	{
		public void Enrich(IPipelineContext pipelineContext)
		{
			var composedMessage = pipelineContext.Resolve<ComposeChangeMessage>();

			// The count traced is of Recipients, not of the flattened Content.Recipients list
			// added below.
			pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.MessageSentFlat, composedMessage.Recipients.Length);

			pipelineContext.Add(composedMessage?.Content.Recipients.Flatten().ToArray());
		}

		public string Name => nameof(ProvideFlatAddressesEnricher);
	}
}
