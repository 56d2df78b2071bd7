/*
 * Wraps any DialogMessage and implements both INotification and IBaseRequest, so MediatR accepts
 * it as either.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class DlpCancelledMessage : INotification, IBaseRequest
    {
        public DialogMessage SourceMessage { get; }
        public DlpCancelledMessage(DialogMessage dialogMessage)
        {
            SourceMessage = dialogMessage;
        }
    }
}
