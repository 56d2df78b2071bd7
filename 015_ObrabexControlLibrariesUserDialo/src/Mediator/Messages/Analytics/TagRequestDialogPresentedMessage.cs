/*
 * A MediatR notification that holds a DlpTagRequestMessage, assigned in the constructor and
 * exposed through the read-only SourceMessage.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class TagRequestDialogPresentedMessage : INotification
    {
        public DlpTagRequestMessage SourceMessage { get; }

        public TagRequestDialogPresentedMessage(DlpTagRequestMessage dlpTagRequestMessage)
        {
            SourceMessage = dlpTagRequestMessage;
        }
    }
}
