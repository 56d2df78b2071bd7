/*
 * Runs the client-side send sequence and then chooses the next queue from the delivery mechanism.
 * The constructor fixes the operation names in the order they are enqueued. SwitchQueue reads the
 * resolved DEM info and, for plain-text large-file sends only, checks the package size. It then
 * hands over to a plain-text send, a failed completion, or local body preparation.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Sdx.Office.Outlook.Pipeline.Calculators;
    using Obrabex.Sdx.Office.Outlook.DataContracts;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

    /// <summary>
    /// Client handled queue
    /// </summary>
    internal sealed class ClientHandledQueue : PipelineQueue
    {
        /// <summary>
        /// Resolves data produced by earlier operations; only SwitchQueue reads it.
        /// </summary>
        private readonly IProvidePipelineData _dataProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataProvider">A pipeline data provider</param>
        public ClientHandledQueue(IProvidePipelineData dataProvider)
        {
            _dataProvider = dataProvider;
            // Names are enqueued in this order; AddMissingAttachments comes before PerformDlp, so
            // attachments added to the container are in place before the DLP step is queued to
            // run.
            Queue.Enqueue("SaveEmailPipelineOperation");
            Queue.Enqueue("ConfirmSendOperation");
            Queue.Enqueue("DisableTnefPipelineOperation");
            Queue.Enqueue("AddMissingAttachmentsPipelineOperation");
            Queue.Enqueue("CreateExpansionContextPipelineOperation");
            Queue.Enqueue("PerformDlpPipelineOperation");
            Queue.Enqueue("PersistExpansionCachePipelineOperation");
            Queue.Enqueue("AddMapiTagsPipelineOperation");
            Queue.Enqueue("CreatePackageInfoPipelineOperation");
        }

        /// <summary>
        /// Switch queue
        /// </summary>
        /// <returns>Operation queue</returns>
        protected override IOperationQueue SwitchQueue()
        {
            // Only the LftPlainText mechanism reaches the size check; every other mechanism goes
            // to PrepareBodyLocallyQueue without one.
            if (_dataProvider.Resolve<DemInfo>().Mechanism.Type == DEMType.LftPlainText)
            {
                var mailSizeVerifier = _dataProvider.Resolve<MailSizeVerifier>();
                var packageInfo = _dataProvider.Resolve<Obrabex.Sdx.PackageProcessor.IPackageInfo>();

                if (mailSizeVerifier.LftPackageSizeIsInvalid(packageInfo))
                {
                    // The two strings are lookup keys for the error title and message, and the
                    // message key is the same one ValidateAttachmentSize uses.
                    return new CompleteFailedQueue("LargeFilePlainSendErrorTitle", "LargeFilePlainSendErrorMessage");
                }

                return new SendPlainTextQueue();
            }

            return new PrepareBodyLocallyQueue(_dataProvider);
        }
    }
}
