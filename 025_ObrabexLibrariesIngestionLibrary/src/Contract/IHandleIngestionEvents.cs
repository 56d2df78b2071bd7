using System;

namespace Obrabex.Libraries.IngestionLibrary.Contract
{
    /// <summary>Hears when an ingestion run starts and ends (024's RbpHistoryStore logs both).</summary>
    public interface IHandleIngestionEvents
    {
        void ProcessingStarted(DateTime startTime);

        void ProcessingCompleted(DateTime endTime);
    }
}
