/*
 * Puts a MailSizeVerifier, built from the mail item wrapper and the ILftSettings, into the
 * pipeline context, where PrepareBodyLocallyQueue later resolves it.
 */
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Calculators;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Enricher
{
	internal class MailSizeVerifierEnricher : IPipelineEnricher
	{
		private readonly ILftSettings _lftSettings;

		public MailSizeVerifierEnricher(ILftSettings lftSettings)
		{
			_lftSettings = lftSettings;
		}

		public void Enrich(IPipelineContext pipelineContext)
		{
			// Fetched outside the try, so a failure here propagates as it is and is not wrapped.
			var itemWrapper = pipelineContext.WrapperFromContext(Name);

			try
			{
				pipelineContext.Add(new MailSizeVerifier(itemWrapper, _lftSettings));
			}
			catch (System.Exception e)
			{
				// Constructor or Add failures are rethrown tagged with this enricher's Name,
				// keeping the original as inner exception.
				throw new PipelineOperationException(Name, "Unable to add the mail size calculator to the pipeline context", e);
			}
		}

		public string Name => nameof(MailSizeVerifierEnricher);
	}
}
