using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the DlpQuestionMessage request. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class DlpQuestionMessageReceiver
        : IRequestHandler<DlpQuestionMessage, bool>
    {
        public abstract Task<bool> HandleMessage(DlpQuestionMessage request, CancellationToken cancellationToken);

        public Task<bool> Handle(DlpQuestionMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
