/*
 * Keeps ingestion bookkeeping on top of the state file. It picks the dates to ingest, records a
 * pending process for each new day, and marks days and emails as done. Every public method reads
 * the state fresh from the file, and the ones that change it write it straight back. No state is
 * held in memory between calls.
 */
namespace Obrabex.Libraries.Ingestion
{
    using Contract;
    using Models;
    using Obrabex.Libraries.IngestionLibrary.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class StateProcessor : IStateProcessor
    {
        private readonly IStateFileProcessor _stateFileProcessor;
        public StateProcessor(IStateFileProcessor stateFileProcessor)
        {
            _stateFileProcessor = stateFileProcessor;
        }

        /// <summary>
        /// Gets the processing times.
        /// </summary>
        /// <returns>IEnumerable&lt;DateTime&gt;.</returns>
        public IEnumerable<DateTime> ProcessingTimes()
        {
            List<DateTime> toReturn = new List<DateTime>();

            ProcessingState state = _stateFileProcessor.ReadFromFile();

            // The strategy depends on whether any process has been recorded yet, so the first call
            // plans a full year and later calls plan only pending and new days.
            IEmailStrategy strategy = EmailStrategyFactory.CreateStrategy(state);

            toReturn.AddRange(strategy.Execute(state));

            // Dates are recorded before they are returned. A day handed out here comes back as
            // unprocessed on later calls until MarkCompleted is called for it.
            AddDatesToProcessingState(state, toReturn);

            return toReturn;
        }

        private void AddDatesToProcessingState(ProcessingState state, IEnumerable<DateTime> dates)
        {
            List<IngestionProcess> processes = state.IngestionProcesses.ToList();

            foreach (DateTime date in dates)
            {
                // Matching is by calendar day against the processes as read from the file. A day
                // that already has a process, completed or not, gets no new entry.
                IngestionProcess existingProcess =
                    state.IngestionProcesses.FirstOrDefault(x => x.Date.Date == date.Date);

                if (existingProcess == null)
                {
                    processes.Add(new IngestionProcess()
                    {
                        Completed = false,
                        Date = date,
                        Id = Guid.NewGuid()
                    });
                }
            }

            state.IngestionProcesses = processes;

            _stateFileProcessor.WriteToFile(state);
        }

        /// <summary>
        /// Determines whether the email with this id has been ingested.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>True if the email id has been seen and its ingestion completed, otherwise false.</returns>
        public bool HasBeenIngested(string id)
        {
            return _stateFileProcessor.ReadFromFile().Emails.Any(x => x.MessageId == id && x.Completed);
        }

        public void MarkCompleted(DateTime date, IEnumerable<IngestableMail> sent)
        {
            ProcessingState state = _stateFileProcessor.ReadFromFile();

            // Every process on the given calendar day is marked completed, whatever its time of
            // day.
            foreach (IngestionProcess process in state.IngestionProcesses.Where(x => x.Date.Date == date.Date))
            {
                process.Completed = true;
            }

            // Each sent mail is appended as a completed email without looking for an existing
            // MessageId. HasBeenIngested then finds it, and ProcessNewEmailStrategy can use its
            // SentUtc as a cursor.
            state.Emails = state.Emails.Concat(sent.Select(m => new IngestedEmail { MessageId = m.MessageId, SentUtc = m.SentUtc, Completed = true })).ToList();

            _stateFileProcessor.WriteToFile(state);
        }
    }
}
