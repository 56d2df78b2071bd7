/*
 * Returns a new RemoveAttachmentQueue for each request; the data provider argument is ignored, so
 * this factory passes the queue no pipeline data.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues.Factories
{
    using Obrabex.Libraries.SwitchPackager.Pipelines;

    internal sealed class RemoveAttachmentQueueFactory : IPipelineQueueFactory
    {
        #region IPipelineQueueFactory Members

        /// <summary>
        /// Create the queue
        /// </summary>
        public IOperationQueue CreateQueue(IProvidePipelineData dataProvider)
        {
            return new RemoveAttachmentQueue();
        }

        #endregion
    }
}
