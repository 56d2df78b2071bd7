using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the DlpErrorMessage request. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class DlpErrorMessageReceiver
        : IRequestHandler<DlpErrorMessage, bool>
    {
        public abstract Task<bool> HandleMessage(DlpErrorMessage request, CancellationToken cancellationToken);

        public Task<bool> Handle(DlpErrorMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
