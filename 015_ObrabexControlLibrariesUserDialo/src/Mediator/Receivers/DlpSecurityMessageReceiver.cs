using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the DlpSecurityMessage request. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class DlpSecurityMessageReceiver
        : IRequestHandler<DlpSecurityMessage, bool>
    {
        public abstract Task<bool> HandleMessage(DlpSecurityMessage request, CancellationToken cancellationToken);

        public Task<bool> Handle(DlpSecurityMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
