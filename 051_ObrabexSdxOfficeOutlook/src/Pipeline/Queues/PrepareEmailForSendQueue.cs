namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
    using Calculators;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Sdx.Office.Outlook.DataContracts;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

    /// <summary>
    /// Prepare email for send queue
    /// </summary>
    internal sealed class PrepareEmailForSendQueue : PipelineQueue
    {
        private readonly IProvidePipelineData _dataProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataProvider">A pipeline data provider</param>
        public PrepareEmailForSendQueue(IProvidePipelineData dataProvider)
        {
            _dataProvider = dataProvider;
            // Operations are enqueued by name and run in this order: the body is formatted before
            // package info is built, and recipients are added last.
            Queue.Enqueue("BodyFormatterPipelineOperation");
            Queue.Enqueue("CreatePackageInfoPipelineOperation");
            Queue.Enqueue("AddAdditionalRecipientsPipelineOperation");
        }

        /// <summary>
        /// Switch queue
        /// </summary>
        /// <returns>Operation queue</returns>
        protected override IOperationQueue SwitchQueue()
        {
            var mailSizeVerifier = _dataProvider.Resolve<MailSizeVerifier>();
            var packageInfo = _dataProvider.Resolve<Obrabex.Sdx.PackageProcessor.IPackageInfo>();
            var demInfo = _dataProvider.Resolve<DemInfo>();

            // The size check runs for the OutlookPreview, Lft, attachment and standard mechanisms.
            // Every other mechanism goes straight to attaching the package.
            if (demInfo.Mechanism.Type == DEMType.OutlookPreview || demInfo.Mechanism.Type == DEMType.Lft ||
                demInfo.Mechanism.Type == DEMType.WithAttachment || demInfo.Mechanism.Type == DEMType.Standard)
            {
                if (mailSizeVerifier.PackageSizeIsInvalid(packageInfo))
                {
                    // An oversized package ends the pipeline with a failure that carries resource
                    // keys for the title and message, so nothing is attached.
                    return new CompleteFailedQueue("LargeFilePlainSendErrorTitle", "LargeFilePlainSendErrorMessage");
                }
            }

            return new AttachSwitchPackageQueue(_dataProvider);
        }
    }
}
