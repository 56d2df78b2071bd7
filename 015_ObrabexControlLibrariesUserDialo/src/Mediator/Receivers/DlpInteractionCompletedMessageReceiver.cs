using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the DlpInteractionCompleteMessage request. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class DlpInteractionCompletedMessageReceiver
        : IRequestHandler<DlpInteractionCompleteMessage, bool>
    {
        public abstract Task<bool> HandleMessage(DlpInteractionCompleteMessage request, CancellationToken cancellationToken);

        public Task<bool> Handle(DlpInteractionCompleteMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
