/*
 * Supplies the first queue of the gateway send path, passing on the pipeline data provider and
 * gateway settings it was built with. StartQueue creates a new GatewayQueue on each call, so no
 * queue state carries over from one send to the next.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues.Configuration
{
    using Obrabex.Libraries.Configuration.PolicySettings;
    using Obrabex.Libraries.SwitchPackager.Configuration;
    using Obrabex.Libraries.SwitchPackager.Pipelines;

    /// <summary>
    /// Gateway configuration
    /// </summary>
    internal sealed class GatewayConfiguration : IOrchestrationConfiguration
    {
        /// <summary>
        /// Held only to be handed to each new GatewayQueue.
        /// </summary>
        private readonly IProvidePipelineData _providePipelineData;
        private readonly IGatewaySettings _gatewaySettings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="providePipelineData">Provides pipeline data</param>
        /// <param name="gatewaySettings">Gateway settings</param>
        public GatewayConfiguration(IProvidePipelineData providePipelineData, IGatewaySettings gatewaySettings)
        {
            _providePipelineData = providePipelineData;
            _gatewaySettings = gatewaySettings;
        }

        /// <summary>
        /// Start queue
        /// </summary>
        /// <returns>Operation queue</returns>
        public IOperationQueue StartQueue()
        {
            // A fresh queue is built on every call rather than reused.
            return new GatewayQueue(_providePipelineData, _gatewaySettings);
        }
    }
}
