/*
 * A MediatR notification that holds an RbpConnectionWarningMessage, which the constructor assigns
 * to the read-only SourceMessage for later handlers.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class RbpConnectionWarningDialogPresentedMessage : INotification
    {
        public RbpConnectionWarningMessage SourceMessage { get; }

        public RbpConnectionWarningDialogPresentedMessage(RbpConnectionWarningMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
        }
    }
}
