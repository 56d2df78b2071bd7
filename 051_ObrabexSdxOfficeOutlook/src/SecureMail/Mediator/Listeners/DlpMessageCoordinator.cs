/*
 * Runs interactive DLP processing by sending an interactive start message on an STA thread and
 * blocking until the handler container's event is set. It traces a start event and a finish event
 * with the elapsed time. It then reads the entry stored under the message's correlation id,
 * turning a stored exception into None and anything else into a DlpProcessingResult.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Obrabex.Common.Diagnostics;
using MediatR;
using Optional;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal class DlpMessageCoordinator : IDlpMessageCoordinator
    {
        private readonly IMediator _mediator;
        private readonly IHandlerContainer _handlerContainer;
        private readonly ITraceSource<AddinEventIds> _tracer;

        public DlpMessageCoordinator(IMediator mediator, IHandlerContainer handlerContainer, ITraceSource<AddinEventIds> tracer)
        {
            _mediator = mediator;
            _handlerContainer = handlerContainer;
            _tracer = tracer;
        }

        public Option<DlpProcessingResult, Exception> DoDlpProcessing(DlpProcessingParameters dlpProcessingParameters)
        {
            // The stopwatch runs from before the start message until the event is set, so the
            // traced time covers all of the handling and waiting.
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            _tracer.Trace(AddinEventIds.DlpProcessingStarted);

            // A new unsignalled event per call; the Wait below returns only once it is set for
            // this run.
            _handlerContainer.WaitingForMessages = new ManualResetEventSlim(false);

            var dlpStartMessage = DlpStartMessage.CreateInteractive(
                dlpProcessingParameters.DemSelectionParameters,
                dlpProcessingParameters.EmailJourney,
                dlpProcessingParameters.ComposeChangeMessage,
                dlpProcessingParameters.EmailRbpContext,
                dlpProcessingParameters.ExpansionContext);

            // Uses an STA thread, which any WPF window created while handling the message needs.
            Thread thread = new(() => _mediator.Send(dlpStartMessage)) { Name = "DlpMessageCoordinatorThread" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // Unlike DialogMessageCoordinator, this wait does not pump the calling thread's
            // dispatcher.
            _handlerContainer.WaitingForMessages.Wait();

            stopWatch.Stop();
            // The finished event carries the elapsed TimeSpan, for example 00:00:03.2 for a run of
            // 3.2 seconds.
            _tracer.Trace(AddinEventIds.DlpProcessingFinished, stopWatch.Elapsed);

            // On this path the method returns before the entry is removed.
            var exception = _handlerContainer.Container[dlpStartMessage.CorrelationId].Input.Exception;

            if (exception is not null)
            {
                return Option.None<DlpProcessingResult, Exception>(exception);
            }

            // A null Result becomes Maybe None, and anything else becomes Some. The expansion
            // results are passed through as stored.
            var result = new DlpProcessingResult(
                _handlerContainer.Container[dlpStartMessage.CorrelationId].Result is not null
                ? Libraries.Core.Functional.Maybe<DataContracts.DemInfo>.Some(_handlerContainer.Container[dlpStartMessage.CorrelationId].Result) : Libraries.Core.Functional.Maybe<DataContracts.DemInfo>.None(),
                _handlerContainer.Container[dlpStartMessage.CorrelationId].Input.ExpansionResults);

            _handlerContainer.Container.Remove(dlpStartMessage.CorrelationId);

            return Option.Some<DlpProcessingResult, Exception>(result);
        }
    }
}
