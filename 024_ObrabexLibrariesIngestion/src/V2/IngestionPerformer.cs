/*
 * Forwards triggers to the ingestion runner with no logic of its own. A send starts a run, an
 * interval starts a run with that interval, and a stop cancels the runner.
 */
namespace Obrabex.Libraries.Ingestion.V2
{
    using System;

    public sealed class IngestionPerformer : IIngestionPerformer
    {
        private readonly IIngestionRunner _ingestionRunner;

        public IngestionPerformer(IIngestionRunner ingestionRunner)
        {
            _ingestionRunner = ingestionRunner;
        }

        public void TriggerSend()
        {
            _ingestionRunner.Execute();
        }

        public void TriggerInterval(TimeSpan interval)
        {
           _ingestionRunner.Execute(interval);
        }

        public void TriggerStop()
        {
            _ingestionRunner.Cancel();
        }
    }
}
