/*
 * A MediatR notification that wraps a GeneralDisplayErrorMessage, which the constructor stores in
 * the read-only SourceMessage property for handlers.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class GeneralDisplayErrorDialogPresentedMessage : INotification
    {
        public GeneralDisplayErrorMessage SourceMessage { get; }
        public GeneralDisplayErrorDialogPresentedMessage(GeneralDisplayErrorMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
        }
    }
}
