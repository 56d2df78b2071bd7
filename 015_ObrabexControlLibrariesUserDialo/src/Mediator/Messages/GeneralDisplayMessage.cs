/*
 * A bool request with only the shared dialog fields; its implicit public constructor allows
 * creation anywhere.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class GeneralDisplayMessage : DialogMessage, IRequest<bool>
    {
    }
}
