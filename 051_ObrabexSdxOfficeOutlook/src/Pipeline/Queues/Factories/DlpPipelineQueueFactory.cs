/*
 * Builds a new background DLP queue for each request and hands it the caller's data provider; the
 * factory keeps no state.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues.Factories
{
    using Obrabex.Libraries.SwitchPackager.Pipelines;

    internal class DlpPipelineQueueFactory : IPipelineQueueFactory
    {
        #region IPipelineQueueFactory Members

        /// <summary>
        /// Create the DLP queue
        /// </summary>
        public IOperationQueue CreateQueue(IProvidePipelineData dataProvider)
        {
            return new BackgroundDlpQueue(dataProvider);
        }

        #endregion
    }
}
