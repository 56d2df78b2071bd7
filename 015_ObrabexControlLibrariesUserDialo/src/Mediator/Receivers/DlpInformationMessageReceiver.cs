using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the DlpInformationMessage request. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class DlpInformationMessageReceiver
        : IRequestHandler<DlpInformationMessage, bool>
    {
        public abstract Task<bool> HandleMessage(DlpInformationMessage request, CancellationToken cancellationToken);

        public Task<bool> Handle(DlpInformationMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
