using System;

namespace Obrabex.Libraries.Ingestion.V2
{
    /// <summary>
    /// Operation methods that sends and configures the ingestion behaviour.
    /// </summary>
    /// <remarks>
    /// Note: These are strictly single threaded and should not be called in parallel.
    /// </remarks>
    public interface IIngestionPerformer
    {
        /// <summary>
        /// Performs a send and ingest of all unsent/uningested statistics to the remote server.
        /// </summary>
        void TriggerSend();

        /// <summary>
        /// Starts an interval timer after which <see cref="TriggerSend"/> will be called.
        /// </summary>
        void TriggerInterval(TimeSpan interval);

        /// <summary>
        /// Stop the previously started interval timer if running.
        /// </summary>
        void TriggerStop();
    }
}
