/*
 * Picks the send path for a message: the gateway queue when the gateway settings report the
 * gateway as enabled, otherwise the client-handled queue. Each call builds a fresh configuration
 * and queue around the given data provider.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues.Factories
{
    using Obrabex.Libraries.Configuration.PolicySettings;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Sdx.Office.Outlook.Internal;
    using Obrabex.Sdx.Office.Outlook.Pipeline.Queues.Configuration;

    /// <summary>
    /// Send pipeline queue factory
    /// </summary>
    internal class SendPipelineQueueFactory : IPipelineQueueFactory
    {
        private readonly IGatewaySettings _gatewaySettings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gatewaySettings">Gateway settings</param>
        public SendPipelineQueueFactory(IGatewaySettings gatewaySettings)
        {
            _gatewaySettings = gatewaySettings;
        }

        /// <summary>
        /// Creates a queue
        /// </summary>
        /// <param name="dataProvider">Pipeline data provider</param>
        /// <returns>Operation queue</returns>
        public IOperationQueue CreateQueue(IProvidePipelineData dataProvider)
        {
            // The gateway check runs on every call, so each send chooses its path at the time it
            // starts.
            if (_gatewaySettings.IsGatewayEnabled())
            {
                return new GatewayConfiguration(dataProvider, _gatewaySettings).StartQueue();
            }

            // The client-handled path takes only the data provider; the gateway settings are not
            // passed to it.
            return new ClientHandledConfiguration(dataProvider).StartQueue();
        }
    }
}
