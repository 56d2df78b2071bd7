/*
 * Runs the Dlp pipeline for a mail being composed. Callers set the compose context on the
 * executor, register enrichers, then call RunDlp. RunDlp lets the registered enrichers add their
 * data to the executor's context and runs the pipeline operations only if that step succeeds.
 */
using System.Collections.Generic;
using Optional;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Libraries.SwitchPackager.Attributes;
using Obrabex.Sdx.Office.Outlook.Pipeline.Enricher;

namespace Obrabex.Sdx.Office.Outlook.Pipeline
{
	[PipelineEnricher(nameof(ProvideMailItemEnricher))]
	[PipelineEnricher(nameof(ProvideFlatAddressesEnricher))]
	[PipelineEnricher(nameof(ProvideMimeHeaders))]
	[PipelineEnricher(nameof(MailSizeVerifierEnricher))]
	[PipelineEnricher(nameof(MessageSizeCalculatorEnricher))]
	public class DlpPipeline : IDlpPipeline
	{
		private readonly IPipelineOperationExecutor _executor;
		/// <summary>
		/// Starts empty and grows only through WithEnricher, in call order.
		/// </summary>
		private readonly IList<IPipelineEnricher> _enrichers = new List<IPipelineEnricher>();

		public DlpPipeline(IPipelineOperationExecutor executor)
		{
			_executor = executor;
		}

		public IPipeline WithEnricher(IPipelineEnricher enricher)
		{
			_enrichers.Add(enricher);
			return this;
		}

		public IDlpPipeline WithCompositionContext(IMailComposeContext mailComposeContext)
		{
			_executor.WithConfiguredContext(mailComposeContext);
			return this;
		}

		public Option<SuccessResult, CancelResult> RunDlp()
		{
			// When EnrichContext reports false, no operation runs and the result is None holding a
			// CancelResult with a fixed message.
			return _executor.EnrichContext(_enrichers) ? _executor.RunPipelineOperation() : Option.None<SuccessResult, CancelResult>(new CancelResult("Dlp pipeline: Failed to enrich context"));
		}
	}
}
