using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the GeneralDisplayErrorMessage request. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class GeneralDisplayErrorMessageReceiver
        : IRequestHandler<GeneralDisplayErrorMessage, bool>
    {
        public abstract Task<bool> HandleMessage(GeneralDisplayErrorMessage request, CancellationToken cancellationToken);

        public Task<bool> Handle(GeneralDisplayErrorMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
