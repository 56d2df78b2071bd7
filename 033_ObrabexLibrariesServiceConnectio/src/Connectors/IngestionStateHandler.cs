using System;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Libraries.Ingestion.V2;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Connectors
{
    /// <summary>
    /// The V2 ingestion state held by the RBP server. The lease token of the last acquire (or of an
    /// update that renewed it) goes with each update; the job definition, which the server sends
    /// only once or when it changes, is kept between acquires.
    /// </summary>
    internal sealed class IngestionStateHandler : IIngestionStateHandler
    {
        private readonly IIngestionStateServiceConnector _connector;
        private string _leaseToken;
        private IngestJobDefinition _job = new IngestJobDefinition();

        public IngestionStateHandler(IIngestionStateServiceConnector connector)
        {
            _connector = connector;
        }

        public async Task<StateInformation> LockIngestionAsync(string version)
        {
            AcquireIngestStateResponse response = null;
            Exception fault = null;
            await _connector.AcquireIngestionStateAndLockAsync(
                new AcquireIngestionStateInteractionRequest(new AcquireIngestStateRequest { Software = new RbpSoftware { Version = version } })
                { OnSuccess = r => response = r, OnException = e => fault = e },
                CancellationToken.None);
            if (fault != null)
            {
                throw fault;
            }
            _leaseToken = response.LeaseToken;
            _job = response.Job ?? _job;
            return ToStateInformation(response.State);
        }

        /// <summary>Sends the cursors; the state returned is the one the server accepted.</summary>
        public async Task<StateInformation> UpdateStateAsync(StateInformation state, string version)
        {
            var request = new UpdateIngestStateRequest
            {
                LeaseToken = _leaseToken,
                State = new IngestState { CurrentCursorUtc = ToCursor(state.State.CurrentCursor), HistoricalCursorUtc = ToCursor(state.State.HistoricalCursor) },
                Software = new RbpSoftware { Version = version }
            };
            Exception fault = null;
            await _connector.UpdateIngestStateAsync(
                new UpdateIngestionStateInteractionRequest(request) { OnSuccess = r => _leaseToken = r.LeaseToken ?? _leaseToken, OnException = e => fault = e },
                CancellationToken.None);
            if (fault != null)
            {
                throw fault;
            }
            return state;
        }

        /// <summary>
        /// Historical ingestion walks back from the newer end (To) to the older (From); a range the
        /// job does not enable maps to the job's unset date, which yields no dates.
        /// </summary>
        private StateInformation ToStateInformation(IngestState state)
        {
            return new StateInformation
            {
                Configuration =
                {
                    CurrentStart = _job.IsCurrentEnabled ? _job.CurrentFromUtc : IngestJobDefinition.DefaultDate,
                    HistoricalStart = _job.IsHistoricalEnabled ? _job.HistoricalToUtc : IngestJobDefinition.DefaultDate,
                    HistoricalEnd = _job.IsHistoricalEnabled ? _job.HistoricalFromUtc : IngestJobDefinition.DefaultDate
                },
                State =
                {
                    CurrentCursor = state?.CurrentCursorUtc ?? DateTime.MinValue,
                    HistoricalCursor = state?.HistoricalCursorUtc ?? DateTime.MinValue
                }
            };
        }

        /// <summary>DateTime.MinValue is the unset cursor, which is not sent.</summary>
        private static DateTime? ToCursor(DateTime cursor) => cursor == DateTime.MinValue ? null : cursor;
    }
}
