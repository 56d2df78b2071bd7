/*
 * Builds the MIME header from the mail item wrapper and adds it to the pipeline context inside a
 * MimeHeader.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.ContextPart;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Enricher
{
	internal class ProvideMimeHeaders : IPipelineEnricher
	{
		public void Enrich(IPipelineContext pipelineContext)
		{
			var itemWrapper = pipelineContext.WrapperFromContext(Name);
			// There is no try here, so failures propagate unwrapped.
			pipelineContext.Add(new MimeHeader(itemWrapper.BuildMimeHeader()));
		}

		public string Name => nameof(ProvideMimeHeaders);
	}
}
