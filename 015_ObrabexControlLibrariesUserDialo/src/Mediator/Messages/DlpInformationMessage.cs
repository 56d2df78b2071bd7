/*
 * A bool request whose internal constructor limits creation to this assembly's builder code.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class DlpInformationMessage : DialogMessage, IRequest<bool>
    {
        internal DlpInformationMessage() { }
    }
}
