namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
    using Obrabex.Libraries.SwitchPackager.Pipelines;

    /// <summary>
    /// Send to gateway queue
    /// </summary>
    internal sealed class SendToGatewayQueue : PipelineQueue
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SendToGatewayQueue()
        {
            Queue.Enqueue("ReplaceBackingFilePipelineOperation");
            Queue.Enqueue("BodyFormatterPipelineOperation");
            // The gateway switch header is written before the gateway processed marker. The
            // general switch header is written after it.
            Queue.Enqueue("CreateSwitchHeaderForGatewayPipelineOperation");
            Queue.Enqueue("GatewayProcessedPipelineOperation");
            Queue.Enqueue("CreateSwitchHeaderPipelineOperation");
            Queue.Enqueue("ClearSwitchMessagePipelineOperation");
            Queue.Enqueue("MailCategoriesPipelineOperation");
            Queue.Enqueue("SaveEmailPipelineOperation");
        }

        /// <summary>
        /// Switched queue that records the successful end to the pipeline and ensures that the re-run nature does not execute already run manager queues and results
        /// in failures within the routine
        /// </summary>
        /// <returns>Returns the complete queue</returns>
        protected override IOperationQueue SwitchQueue()
        {
            // This always ends in CompleteQueue, so a rerun does not replay queues that have
            // already run.
            return new CompleteQueue();
        }
    }
}
