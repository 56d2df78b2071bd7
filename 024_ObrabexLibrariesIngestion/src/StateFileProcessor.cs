/*
 * Loads the ingestion state from its JSON file and saves it back through the stream loader. Read
 * and parse failures become faults instead of exceptions. A failure is traced, the file is deleted
 * and reinitialised, and the read is tried once more. A second failure, or an exception while
 * recreating, reaches ReadFromFile, which traces it and throws. Writes are passed straight to the
 * loader with no recovery.
 */
namespace Obrabex.Libraries.Ingestion
{
    using Common.Diagnostics;
    using Contract;
    using Core;
    using Core.Extensions.Logging;
    using Core.Functional;
    using Faults;
    using Logging;
    using Models;
    using System;
    using System.IO;
    using Core.Logging;

    using Newtonsoft.Json;

    public sealed class StateFileProcessor : IStateFileProcessor
    {
        private readonly ITraceSource<CoreEventIds> _coreTracer;
        private readonly ITraceSource<IngestEventIds> _ingestTracer;
        private readonly IStateStreamLoader _loader;

        public StateFileProcessor(ITraceSource<CoreEventIds> coreTracer, ITraceSource<IngestEventIds> ingestTracer, IStateStreamLoader loader)
        {
            _coreTracer = coreTracer;
            _ingestTracer = ingestTracer;
            _loader = loader;

            
        }

        public void WriteToFile(ProcessingState state)
        {
            _loader.WriteToFile(state);
        }

        public ProcessingState ReadFromFile()
        {
            // Passing true allows exactly one recreate-and-retry before a fault is returned.
            OneOf<ProcessingState, Fault> result = InternalReadFromFile(true);

            return result.Map(
                (ProcessingState processingState) => { return processingState; },
                (Fault fault) =>
                {
                    _coreTracer.TraceFault(fault);
                    // The fault is traced before the throw, and the thrown exception carries no
                    // inner exception.
                    throw new Exception("An unrecoverable fault occurred while attempting to read ingestion state file.");
                });
        }

        private Result<ProcessingState> InternalReadFromFile(bool allowRecreate)
        {
            // A read fault and a parse fault take the same recovery path. A file that opens but
            // holds bad JSON is replaced just like one that cannot be read.
            return ReadFile()
                .BiBind(
                    (string contents) => DeserialiseContents(contents)
                        .BiBind((ProcessingState processingState) => processingState.ToResult(),
                            (Fault fault) => LogFaultAndRecreateFile(fault, allowRecreate)),
                    (Fault fault) => LogFaultAndRecreateFile(fault, allowRecreate));
        }

        private Result<string> ReadFile()
        {
            try
            {
                using (Stream stream = _loader.ProvideStateStream())
                {
                    using (StreamReader reader = (new StreamReader(stream)))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from obtaining or reading the stream, including one from the
                // loader, becomes a read fault that wraps the exception.
                return new IngestionStateFileReadFault(
                    FaultSource.Create(nameof(ReadFile)), new BoundaryFault(
                        FaultSource.Create(nameof(ReadFile)), ex));
            }
        }

        private Result<ProcessingState> DeserialiseContents(string contents)
        {
            try
            {
                ProcessingState result = JsonConvert.DeserializeObject<ProcessingState>(contents);

                // A null result counts as a deserialisation fault. Empty contents or the JSON
                // literal null both produce one, so an empty file also triggers recreation.
                return result != null
                    ? result.ToResult()
                    : new IngestionStateFileDeserialisationFault(
                        FaultSource.Create(nameof(DeserialiseContents)),
                        "Deserisliation of the ingestion state file content failed.");
            }
            catch (Exception ex)
            {
                return new IngestionStateFileDeserialisationFault(
                    FaultSource.Create(nameof(DeserialiseContents)), new BoundaryFault(
                        FaultSource.Create(nameof(DeserialiseContents)), ex));
            }
        }

        private Result<ProcessingState> LogFaultAndRecreateFile(Fault fault, bool allowRecreate)
        {
            _coreTracer.TraceFault(fault);

            if (allowRecreate)
            {
                try
                {
                    // Deleting before InitilizeFile matters because the loader only writes the
                    // empty default state when no file exists.
                    _loader.DeleteStream();
                    _loader.InitilizeFile();
                    _ingestTracer.Trace(IngestEventIds.IngestionStateFileRecreated);
                    // try again once.  If we are supposed to recreate the file then we don't expect second read attempt to fail as it should be a valid file after recreation.
                    return InternalReadFromFile(false);
                }
                catch (Exception ex)
                {
                    // An exception from deleting or reinitialising becomes a recreate fault.
                    // ReadFromFile then turns it into an exception.
                    return new RecreateIngestionStateFileFault(
                        FaultSource.Create(nameof(LogFaultAndRecreateFile)), new BoundaryFault(
                            FaultSource.Create(nameof(LogFaultAndRecreateFile)), ex));
                }
            }
            else
            {
                // On the retry the new fault is returned unchanged. Its trace was written above.
                return fault;
            }
        }
    }
}
