/*
 * A MediatR notification that holds a DlpMechanismMessage, set once by the constructor and exposed
 * read-only.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class MechanismDialogPresentedMessage : INotification
    {
        public DlpMechanismMessage SourceMessage { get; }
        public MechanismDialogPresentedMessage(DlpMechanismMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
        }
    }
}
