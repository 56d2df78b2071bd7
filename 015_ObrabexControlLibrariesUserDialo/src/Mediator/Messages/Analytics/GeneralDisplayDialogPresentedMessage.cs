/*
 * A MediatR notification that carries a GeneralDisplayMessage, fixed at construction and exposed
 * as the read-only SourceMessage property.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class GeneralDisplayDialogPresentedMessage : INotification
    {
        public GeneralDisplayMessage SourceMessage { get; }
        public GeneralDisplayDialogPresentedMessage(GeneralDisplayMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
        }
    }
}
