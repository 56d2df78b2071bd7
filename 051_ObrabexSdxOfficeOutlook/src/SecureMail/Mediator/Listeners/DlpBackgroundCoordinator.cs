/*
 * Runs DLP processing without user interaction by sending a non-interactive start message on a
 * worker thread, then blocking until the handler container's event is set. The outcome is read
 * from the container entry keyed by the message's correlation id. An exception stored there
 * becomes None; otherwise the DEM result and the expansion results are wrapped in a
 * DlpProcessingResult.
 */
using System.Threading;
using MediatR;
using Optional;
using System;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal class DlpBackgroundCoordinator : IDlpMessageCoordinator
    {
        private readonly IMediator _mediator;
        private readonly IHandlerContainer _handlerContainer;

        public DlpBackgroundCoordinator(IMediator mediator, IHandlerContainer handlerContainer)
        {
            _mediator = mediator;
            _handlerContainer = handlerContainer;
        }

        public Option<DlpProcessingResult, Exception> DoDlpProcessing(DlpProcessingParameters dlpProcessingParameters)
        {
            // Replaced on each call so the Wait below ends only for this run.
            _handlerContainer.WaitingForMessages = new ManualResetEventSlim(false);

            var dlpStartMessage = DlpStartMessage.CreateNonInteractive(
                dlpProcessingParameters.DemSelectionParameters,
                dlpProcessingParameters.EmailJourney,
                dlpProcessingParameters.ComposeChangeMessage,
                dlpProcessingParameters.EmailRbpContext,
                dlpProcessingParameters.ExpansionContext);

            // No apartment state is set here, unlike the interactive coordinator.
            Thread thread = new Thread(() => _mediator.Send(dlpStartMessage)) { Name = "DlpBackgroundCoordinatorThread" };
            thread.Start();

            // A plain Wait with no timeout and no dispatcher pumping, so the calling thread stays
            // blocked until the event is set.
            _handlerContainer.WaitingForMessages.Wait();

            // The entry is expected to exist once the event is set. Returning on the exception
            // path leaves the entry in the container.
            var exception = _handlerContainer.Container[dlpStartMessage.CorrelationId].Input.Exception;

            if (exception is not null)
            {
                return Option.None<DlpProcessingResult, Exception>(exception);
            }

            // A null Result maps to Maybe None, and anything else maps to Some.
            var result = new DlpProcessingResult(
                _handlerContainer.Container[dlpStartMessage.CorrelationId].Result is not null
                ? Libraries.Core.Functional.Maybe<DataContracts.DemInfo>.Some(_handlerContainer.Container[dlpStartMessage.CorrelationId].Result) : Libraries.Core.Functional.Maybe<DataContracts.DemInfo>.None(),
                _handlerContainer.Container[dlpStartMessage.CorrelationId].Input.ExpansionResults);

            // Removing the entry after reading keeps the shared container from growing with each
            // run.
            _handlerContainer.Container.Remove(dlpStartMessage.CorrelationId);

            return Option.Some<DlpProcessingResult, Exception>(result);

        }
    }
}
