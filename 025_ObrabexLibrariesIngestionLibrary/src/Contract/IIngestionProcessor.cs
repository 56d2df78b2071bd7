namespace Obrabex.Libraries.IngestionLibrary.Contract
{
    public interface IIngestionProcessor
    {
        /// <summary>
        /// Runs one ingestion pass; false asks the loader to back off before the next run.
        /// </summary>
        bool StartIngestingFrom();

        void AcceptIngestionEvents(IHandleIngestionEvents ingestionEvents);

        void AcceptIngestionProcessEvents(IHandleIngestionProcessEvent processEvents);
    }
}
