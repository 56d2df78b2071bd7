namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues.Configuration
{
    using Obrabex.Libraries.SwitchPackager.Configuration;
    using Obrabex.Libraries.SwitchPackager.Pipelines;

    /// <summary>
    /// Client handled configuration
    /// </summary>
    internal sealed class ClientHandledConfiguration : IOrchestrationConfiguration
    {
        private readonly IProvidePipelineData _providePipelineData;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="providePipelineData">Provides pipeline data</param>
        public ClientHandledConfiguration(IProvidePipelineData providePipelineData)
        {
            _providePipelineData = providePipelineData;
        }

        /// <summary>
        /// Start queue
        /// </summary>
        /// <returns>Operation queue</returns>
        public IOperationQueue StartQueue()
        {
            // A new ClientHandledQueue is built on every call, so no queue state is shared between
            // sends.
            return new ClientHandledQueue(_providePipelineData);
        }
    }
}
