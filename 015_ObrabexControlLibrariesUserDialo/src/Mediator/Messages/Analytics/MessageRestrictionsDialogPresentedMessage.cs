/*
 * A MediatR notification that carries a MessageRestrictionsMessage, which is assigned once in the
 * constructor and read through SourceMessage afterwards.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class MessageRestrictionsDialogPresentedMessage: INotification
    {
        public MessageRestrictionsMessage SourceMessage { get; }
        public MessageRestrictionsDialogPresentedMessage(MessageRestrictionsMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
        }
    }
}
