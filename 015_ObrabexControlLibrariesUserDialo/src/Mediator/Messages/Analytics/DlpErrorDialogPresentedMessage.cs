/*
 * A MediatR notification that wraps a DlpErrorMessage, set once in the constructor and exposed
 * read-only.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class DlpErrorDialogPresentedMessage : INotification
    {
        public DlpErrorMessage SourceMessage { get; }
        public DlpErrorDialogPresentedMessage(DlpErrorMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
        }
    }
}
