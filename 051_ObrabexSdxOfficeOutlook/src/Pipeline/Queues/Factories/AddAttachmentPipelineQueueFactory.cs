namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues.Factories
{
    using Obrabex.Libraries.SessionRequirements;
    using Obrabex.Libraries.SwitchPackager.Pipelines;

    /// <summary>
    /// Add attachment pipeline queue factory
    /// </summary>
    internal sealed class AddAttachmentPipelineQueueFactory : IPipelineQueueFactory
    {
        private readonly IRequireSessionStatus _requireSessionStatus;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requireSessionStatus">Requires session status</param>
        public AddAttachmentPipelineQueueFactory(IRequireSessionStatus requireSessionStatus)
        {
            _requireSessionStatus = requireSessionStatus;
        }

        /// <summary>
        /// Creates a queue
        /// </summary>
        /// <param name="dataProvider">Data provider</param>
        /// <returns>Operation queue</returns>
        public IOperationQueue CreateQueue(IProvidePipelineData dataProvider)
        {
            // Users who are not signed in get CompleteQueue, which ends the pipeline without
            // adding the attachment.
            if (_requireSessionStatus.IsSignedIn)
            {
                return new AddAttachmentQueue();
            }

            return new CompleteQueue();
        }
    }
}
