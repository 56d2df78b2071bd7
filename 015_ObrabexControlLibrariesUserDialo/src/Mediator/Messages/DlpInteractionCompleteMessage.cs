/*
 * A response type that is also a bool-returning request, carrying only its correlation id.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class DlpInteractionCompleteMessage: DialogResponse 
        , IRequest<bool>
    {
    }
}
