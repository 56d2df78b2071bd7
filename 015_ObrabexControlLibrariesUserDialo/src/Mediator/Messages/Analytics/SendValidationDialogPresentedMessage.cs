/*
 * A MediatR notification that wraps a SendValidationMessage, which the constructor stores in the
 * read-only SourceMessage property.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class SendValidationDialogPresentedMessage : INotification
    {
        public SendValidationMessage SourceMessage { get; }
        public SendValidationDialogPresentedMessage(SendValidationMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
        }
    }
}
