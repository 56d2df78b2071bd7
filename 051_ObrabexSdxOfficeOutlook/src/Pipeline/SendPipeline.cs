/*
 * Runs the send pipeline for a composed mail. Callers set the compose context, user interface,
 * dialog parent and enrichers, then call ProcessMail. ProcessMail lets the registered enrichers
 * fill the executor's context. Only if that succeeds does it hand control to the user interface's
 * ShowThrobber with the stored window handle.
 */
using System;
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
	public class SendPipeline : ISendPipeline
	{
		private readonly IPipelineOperationExecutor _executor;
		private readonly IList<IPipelineEnricher> _enrichers = new List<IPipelineEnricher>();
		/// <summary>
		/// Must be set through AddUserInterfaceToPipeline before ProcessMail, which calls it
		/// without a null check.
		/// </summary>
		private IUserInterface _userInterface;

		/// <summary>
		/// Stays IntPtr.Zero unless WithDialogParent is called.
		/// </summary>
		private IntPtr _hwnd = IntPtr.Zero;

		public SendPipeline(IPipelineOperationExecutor operations)
		{
			_executor = operations;
		}

		public void AddUserInterfaceToPipeline(IUserInterface userInterface)
		{
			_userInterface = userInterface;
		}

		public ISendPipeline WithCompositionContext(IMailComposeContext mailComposeContext)
		{
			_executor.WithConfiguredContext(mailComposeContext);
			return this;
		}

		public IPipeline WithEnricher(IPipelineEnricher enricher)
		{
			_enrichers.Add(enricher);
			return this;
		}

		public Option<SuccessResult, CancelResult> ProcessMail()
		{
			return _executor.EnrichContext(_enrichers) ? _userInterface.ShowThrobber(_hwnd) : Option.None<SuccessResult, CancelResult>(new CancelResult("SendPipeline: Failed to enrich context"));
		}

		public ISendPipeline WithDialogParent(IntPtr hwnd)
		{
			_hwnd = hwnd;
			return this;
		}
	}
}
