/*
 * Adds the injected email journey to each context it enriches; it is the same instance every time,
 * so those contexts all share one journey.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Enricher
{
	internal class ProvideAnalyticsEnricher : IPipelineEnricher
	{
		private readonly IEmailJourney _emailJourney;

		public ProvideAnalyticsEnricher(IEmailJourney emailJourney)
		{
			_emailJourney = emailJourney;
		}

		public void Enrich(IPipelineContext pipelineContext)
		{
			pipelineContext.Add(_emailJourney);
		}

		public string Name => nameof(ProvideAnalyticsEnricher);
	}
}
