using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the DlpMechanismMessage request. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class DlpMechanismMessageReceiver
        : IRequestHandler<DlpMechanismMessage, bool>
    {
        public abstract Task<bool> HandleMessage(DlpMechanismMessage request, CancellationToken cancellationToken);

        public Task<bool> Handle(DlpMechanismMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
