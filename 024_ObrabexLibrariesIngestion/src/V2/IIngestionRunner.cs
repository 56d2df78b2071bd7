using System;
using System.Threading;

namespace Obrabex.Libraries.Ingestion.V2
{
    /// <summary>
    /// The ingestion runner that is responsible to perform ingestion
    /// </summary>
    public interface IIngestionRunner
    {
        /// <summary>
        /// Defines wether the thread is still running
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// Executes the ingestion runner and sets the interval to run
        /// </summary>
        Thread Execute(TimeSpan interval);

        /// <summary>
        /// Executes the ingestion runner
        /// </summary>
        Thread Execute();

        /// <summary>
        /// Stops the runner
        /// </summary>
        void Cancel();
    }
}
