/*
 * Runs the configured pipeline operations behind a throbber dialog. ShowThrobber wires the dialog
 * to the parent window and to the analysis launcher, hands RunPipeline to the launcher as its job
 * and returns what the launch yields. RunPipeline holds a named system mutex for the whole run, so
 * runs are serialized with any other holder of that name.
 */
using System;
using System.Threading;
using Optional;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Libraries.SessionRequirements;

namespace Obrabex.Sdx.Office.Outlook.Pipeline
{
	internal class PipelineExecutioner : IUserInterface
	{
		private readonly IDialogLifetimeController _dialogLifetimeController;
		private readonly IAnalysisLauncher _analysisLauncher;
		private readonly IPipelineOperationExecutor _pipelineOperation;
		private readonly IRequirePolicyInformation _requirePolicyInformation;
		private readonly ITraceSource<AddinEventIds> _traceSource;
		private const string ObrabexDlpMutexName = "ObrabexDlpMutex";

		public PipelineExecutioner(IDialogLifetimeController dialogLifetimeController,
			IAnalysisLauncher analysisLauncher,
			IPipelineOperationExecutor pipelineOperation,
			IRequirePolicyInformation requirePolicyInformation,
			ITraceSource<AddinEventIds> traceSource)
		{
			_dialogLifetimeController = dialogLifetimeController;
			_analysisLauncher = analysisLauncher;
			_pipelineOperation = pipelineOperation;
			_requirePolicyInformation = requirePolicyInformation;
			_traceSource = traceSource;
		}

		public Option<SuccessResult, CancelResult> ShowThrobber(IntPtr hwnd)
		{
			_dialogLifetimeController.DialogParent = hwnd;
			// The cast throws InvalidCastException unless the launcher also implements
			// ICanHideWindow.
			_dialogLifetimeController.WindowToHide = (ICanHideWindow)_analysisLauncher;
			_analysisLauncher.ConfigureAnalysis(new AnalysisLauncher.Job(RunPipeline));
			// Launch returns an object, and this cast expects it to be the Option that RunPipeline
			// returned.
			return (Option<SuccessResult, CancelResult>)_analysisLauncher.Launch(_dialogLifetimeController.DialogParent);
		}

		private object RunPipeline()
		{
			// OpenExisting throws if no mutex of this name exists yet, so it must be created
			// before any run; WaitOne then blocks with no timeout.
			var dlpMutex = Mutex.OpenExisting(ObrabexDlpMutexName);
			dlpMutex.WaitOne();
			_traceSource.Trace(AddinEventIds.MutexAcquired, nameof(RunPipeline));
			try
			{
				return _pipelineOperation.RunPipelineOperation();
			}
			finally
			{
				// Released in finally on the thread that acquired it, as Mutex requires, even when
				// the operation throws.
				dlpMutex.ReleaseMutex();
				_traceSource.Trace(AddinEventIds.MutexReleased, nameof(RunPipeline));
			}
		}
	}
}
