using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the DlpTagRequestMessage request. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class DlpTagRequestMessageReceiver
        : IRequestHandler<DlpTagRequestMessage, bool>
    {
        public abstract Task<bool> HandleMessage(DlpTagRequestMessage request, CancellationToken cancellationToken);

        public Task<bool> Handle(DlpTagRequestMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
