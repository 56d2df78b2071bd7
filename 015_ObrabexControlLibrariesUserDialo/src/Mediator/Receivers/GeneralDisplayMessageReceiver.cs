using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the GeneralDisplayMessage request. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class GeneralDisplayMessageReceiver
        : IRequestHandler<GeneralDisplayMessage, bool>
    {
        public abstract Task<bool> HandleMessage(GeneralDisplayMessage request, CancellationToken cancellationToken);

        public Task<bool> Handle(GeneralDisplayMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
