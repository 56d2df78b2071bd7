/*
 * A MediatR notification that holds a DlpInformationMessage, which is assigned in the constructor
 * and readable through SourceMessage.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class DlpInformationDialogPresentedMessage : INotification
    {
        public DlpInformationMessage SourceMessage { get; }
        public DlpInformationDialogPresentedMessage(DlpInformationMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
        }
    }
}
