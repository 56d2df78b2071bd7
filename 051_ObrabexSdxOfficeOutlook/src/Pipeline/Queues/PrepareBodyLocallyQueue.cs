/*
 * Formats the body and adds additional recipients, then routes on the DemInfo. An invalid package
 * size for WithAttachment or Standard fails, LargeFileTransfer goes to LftQueue, and anything else
 * goes to AttachSwitchPackageLocallyQueue.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Pipeline.Calculators;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;


namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal sealed class PrepareBodyLocallyQueue : PipelineQueue
	{
		private readonly IProvidePipelineData _dataProvider;

		public PrepareBodyLocallyQueue(IProvidePipelineData dataProvider)
		{
			_dataProvider = dataProvider;

			Queue.Enqueue(nameof(Operations.PostDlp.BodyFormatterPipelineOperation));
			Queue.Enqueue(nameof(Operations.PostDlp.AddAdditionalRecipientsPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			// All three values are resolved before the type checks, even on paths that only use
			// DemInfo.
			var demInfo = _dataProvider.Resolve<DemInfo>();
			var mailValidationProcessor = _dataProvider.Resolve<MailSizeVerifier>();
			var packageInfo = _dataProvider.Resolve<IPackageInfo>();

			// The size check applies only to WithAttachment and Standard; for those types an
			// invalid size ends in a CompleteFailedQueue built from the two strings shown.
			if ((demInfo.Mechanism.Type == DEMType.WithAttachment || demInfo.Mechanism.Type == DEMType.Standard) && mailValidationProcessor.PackageSizeIsInvalid(packageInfo))
			{
				return new CompleteFailedQueue("LargeFilePlainSendErrorTitle", "LargeFilePlainSendErrorMessage");
			}
			if (demInfo.Mechanism.Type == DEMType.LargeFileTransfer)
			{
				return new LftQueue();
			}
			return new AttachSwitchPackageLocallyQueue();
		}
	}
}
