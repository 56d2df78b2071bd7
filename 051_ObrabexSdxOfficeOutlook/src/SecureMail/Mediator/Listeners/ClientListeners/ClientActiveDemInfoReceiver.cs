/*
 * Handles a DlpActiveDemInfoMessage by recording its active DEM info on the correlation's entry in
 * the shared handler container, then passing the same info and correlation id to the emitter
 * carried on the message, and returning true.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.Core.Collections;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.ClientListeners
{
    internal sealed class ClientActiveDemInfoReceiver : IRequestHandler<DlpActiveDemInfoMessage, bool>
    {
        private readonly IMediator _mediator;
        private readonly IHandlerContainer _handlerContainer;
        private readonly IDialogMessageEmitter _dialogMessageEmitter;

        public ClientActiveDemInfoReceiver(IMediator mediator, IHandlerContainer handlerContainer, IDialogMessageEmitter dialogMessageEmitter)
        {
            _mediator = mediator;
            _handlerContainer = handlerContainer;
            _dialogMessageEmitter = dialogMessageEmitter;
        }

        public Task<bool> Handle(DlpActiveDemInfoMessage request, CancellationToken cancellationToken)
        {
            // Expects an entry already created for this CorrelationId by ClientDlpStartReceiver;
            // the info is stored before the emitter is called so it is already recorded when
            // emitting starts.
            _handlerContainer.Container[request.CorrelationId].AdditionalInformation = request.ActiveDemInfo;
            
            request.Emitter.Emit(request.ActiveDemInfo, request.CorrelationId);

            return Task.FromResult(true);
        }
    }
}
