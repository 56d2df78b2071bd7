/*
 * Catches any exception thrown while a DlpStartMessage is handled, so the DLP flow still finishes
 * instead of faulting.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR.Pipeline;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Pipeline
{
    internal sealed class DlpStartMessageErrorHandler : IRequestExceptionHandler<DlpStartMessage, bool, System.Exception>
    {
        private readonly IDataProviderMessageEmitter _dataProviderMessageEmitter;
        private readonly IDialogMessageEmitter _dialogMessageEmitter;
        private readonly IHandlerContainer _handlerContainer;
        
        public DlpStartMessageErrorHandler(IDataProviderMessageEmitter dataProviderMessageEmitter, 
                                           IDialogMessageEmitter dialogMessageEmitter, 
                                           IHandlerContainer handlerContainer)
        {
            _dataProviderMessageEmitter = dataProviderMessageEmitter;
            _dialogMessageEmitter = dialogMessageEmitter;
            _handlerContainer = handlerContainer;
        }

        public Task Handle(DlpStartMessage request, System.Exception exception, RequestExceptionHandlerState<bool> state,
            CancellationToken cancellationToken)
        {
            // The exception is kept on the request for later readers. SetHandled(true) both stops
            // MediatR from rethrowing and makes true the response returned to the sender.
            request.Exception = exception;
            state.SetHandled(true);

            // A completion with a null result is emitted for the same correlation id, so listeners
            // for that id see the run end without a DEM result.
            _dataProviderMessageEmitter.DlpCompletionEmitter().Emit(request.CorrelationId, null);
            
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
