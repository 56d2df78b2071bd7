/*
 * A notification response carrying only the inherited correlation id, with no source message.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class MatchesConfirmationResponse : DialogResponse, INotification
    {
    }
}
