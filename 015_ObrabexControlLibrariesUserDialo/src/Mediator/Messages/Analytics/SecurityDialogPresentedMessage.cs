/*
 * A MediatR notification that carries a DlpSecurityMessage, fixed by the constructor and exposed
 * read-only.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class SecurityDialogPresentedMessage : INotification
    {
        public SecurityDialogPresentedMessage(DlpSecurityMessage message)
        {
            SourceMessage = message;
        }

        public DlpSecurityMessage SourceMessage { get; }
    }
}
